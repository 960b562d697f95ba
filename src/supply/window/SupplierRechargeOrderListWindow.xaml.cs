/*
 * Shows a paged list of supplier payment orders and lets the user open, search and page through
 * them. RetrieveRechargeOrders fetches one page, with the keyword, date range and optional
 * supplier filter, and numbers the rows. It fills the observable collection bound to RechargeList
 * and sets the page count and the paid and discount totals held in _byJsPage. The _loading flag
 * keeps page retrievals and single-row refills from overlapping. When an opened order turns out to
 * be voided, RemoveAndReload takes it out of the list, fixes the totals and numbering, and fetches
 * one more row or moves back a page to fill the gap.
 */
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.model;
using BririRia.common.utils;
using BririRia.confirm.window;
using BririRia.customize;
using BririRia.result;
using BririRia.supply.model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BririRia.sale.model;

namespace BririRia.supply.window
{
    /// <summary>
    /// SupplierRechargeOrderListWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SupplierRechargeOrderListWindow
    {
        /// <summary>
        /// Rows bound to RechargeList; each retrieval clears it, and RemoveAndReload and
        /// GetOneAndAddToObserved edit it in place.
        /// </summary>
        private readonly ObservableCollection<Supply> _observedSupplyOrderVos = new ObservableCollection<Supply>();
        /// <summary>
        /// Paging state bound to PageGrid: PageIndex is zero-based here but sent one-based, plus
        /// Count, PageSize and the two money totals.
        /// </summary>
        private readonly JsPageInfo _byJsPage = new JsPageInfo();
        private readonly HeaderModel _headerModel = new HeaderModel();
        /// <summary>
        /// Date range of the last successful page load; paging buttons and the single-row refill
        /// reuse it rather than the header's current values.
        /// </summary>
        private DateTime _startTime;
        private DateTime _endTime;
        /// <summary>
        /// When set, every query is filtered to this supplier and the search box is hidden.
        /// </summary>
        private readonly string _supplierId;


        /**加载中防重复modal*/
        private volatile bool _loading;


        public SupplierRechargeOrderListWindow(Window owner, string supplierId)
        {
            InitializeComponent();

            Owner = owner;
            _supplierId = supplierId;

            // The pager area starts hidden.
            _byJsPage.Show = Visibility.Hidden;
            PageGrid.DataContext = _byJsPage;
            HeaderGrid.DataContext = _headerModel;
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing is ignored while a page retrieval is in flight.
            if (_loading)
            {
                return;
            }

            // Detaches the bindings and empties the list before the window closes, then brings the
            // owner window forward.
            PageGrid.DataContext = null;
            RechargeList.ItemsSource = null;
            HeaderGrid.DataContext = null;

            _observedSupplyOrderVos.Clear();

            Owner.Activate();
            Close();
        }

        private void Window_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Page size is the number of rows that fit, each taken as 2.5 times the base font
            // size: a 700-pixel list with a 14-point font gives floor(700 / 35) = 20 rows.
            var fontSize = (double)Application.Current.Resources["BasicFontSize"];
            _byJsPage.PageSize = (int)Math.Floor(RechargeList.ActualHeight / (fontSize * 2.5));

            if (!string.IsNullOrWhiteSpace(_supplierId))
            {
                SearchTextBlock.Visibility = Visibility.Collapsed;
            }

            RechargeList.ItemsSource = _observedSupplyOrderVos;

            // Queues the first retrieval back onto the UI thread through the dispatcher instead of
            // running it inside this handler; it uses the header's initial dates.
            Task.Run(() =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    RetrieveRechargeOrders(_headerModel.StartTime, _headerModel.EndTime);
                });
            });
        }

        /// <summary>
        /// Loads the page at _byJsPage.PageIndex for the given range; async void, so callers do not
        /// wait for it, and a call made while another is loading is dropped.
        /// </summary>
        private async void RetrieveRechargeOrders(DateTime startTime, DateTime endTime)
        {
            if (_loading)
            {
                return;
            }

            _loading = true;
            // The list is emptied before the request, so a failed query leaves no rows on screen.
            _observedSupplyOrderVos.Clear();

            LoadingWindow.Current.Show(this);

            var reload = false;

            try
            {
                var url = "/tenant/supplies/pay?state=1&sortType=desc&pageIndex=" + (_byJsPage.PageIndex + 1) + "&pageSize=" + _byJsPage.PageSize + "&st=" + DateTimeUtils.GetDateStartTimestamp(startTime) + "&et=" + DateTimeUtils.GetDateEndTimestamp(endTime);

                if (!string.IsNullOrWhiteSpace(_headerModel.Keyword))
                {
                    url += "&kw=" + Uri.EscapeDataString(_headerModel.Keyword.Trim());
                }

                if (!string.IsNullOrWhiteSpace(_supplierId))
                {
                    url += "&&supplierId=" + _supplierId;
                }

                // The query runs off the UI thread. The Bellanix-Query-Stat header is sent only on
                // this page query, whose Statistics set the totals below.
                var result = await Task.Run(() => ByHttpClient.Get<List<Supply>>(url, new Dictionary<string, string> { { "Bellanix-Query-Stat", "1" } }, true));

                // The loading window is hidden as soon as the response arrives; the finally block
                // hides it again for the early-return and error paths.
                LoadingWindow.Current.Hide();

                if ("1" == result.Code)
                {
                    ResetTotalInfo(result.Statistics);

                    var list = result.Data;

                    // An empty page beyond the first means the page no longer exists: PageIndex
                    // steps back and the finally block reloads. For example, if page 3 (index 2)
                    // comes back empty, the reload fetches index 1.
                    if (list == null || list.Count == 0)
                    {
                        if (_byJsPage.PageIndex <= 0)
                        {
                            _byJsPage.Count = result.Total;
                        }
                        else
                        {
                            _byJsPage.PageIndex -= 1;

                            reload = true;
                        }
                        return;
                    }

                    _byJsPage.Count = result.Total;

                    // Row numbers continue across pages: with PageSize 20 and PageIndex 2 the
                    // first row is numbered 41.
                    var i = _byJsPage.PageSize * _byJsPage.PageIndex + 1;


                    _observedSupplyOrderVos.Clear();
                    foreach (var supplyPay in list)
                    {
                        supplyPay.Index = i;
                        i += 1;
                        _observedSupplyOrderVos.Add(supplyPay);
                    }

                    // The range and header are only updated after a successful page, so paging
                    // keeps using the last range that loaded.
                    _startTime = startTime;
                    _endTime = endTime;
                    _headerModel.StartTime = _startTime;
                    _headerModel.EndTime = _endTime;
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result, this);
                }
            }
            finally
            {
                LoadingWindow.Current.Hide();
                _loading = false;

                // The reload happens after _loading is cleared, since otherwise the guard would
                // drop the nested call.
                if (reload)
                {
                    RetrieveRechargeOrders(startTime, endTime);
                }

                Focus();
            }
        }

        private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var supplyPay = (Supply)RechargeList.SelectedItem;

            if (supplyPay == null) return;

            DoLoadSupplyPay(supplyPay);
        }

        /// <summary>
        /// Separate guard so that a double-click and a detail button cannot open two detail loads
        /// at once; it does not block page retrievals.
        /// </summary>
        private volatile bool _onOpenDetail;
        /// <summary>
        /// Fetches the full order by Id and opens the matching document window modally; document
        /// types other than those checked open nothing.
        /// </summary>
        private async void DoLoadSupplyPay(Supply supplyPay)
        {
            if (_onOpenDetail)
            {
                return;
            }

            _onOpenDetail = true;

            try
            {
                if (supplyPay == null || string.IsNullOrWhiteSpace(supplyPay.Id))
                {
                    new MessageWindow("数据异常！", false, false, this).ShowDialog();

                    return;
                }

                LoadingWindow.Current.Show(this);

                var result = await Task.Run(() => ByHttpClient.Get<Supply>("/tenant/supplies/" + supplyPay.Id, null, true));

                LoadingWindow.Current.Hide();

                if ("1" == result.Code)
                {
                    if (result.Data == null)
                    {
                        return;
                    }

                    // A voided order is reported and removed from this list instead of being
                    // opened.
                    if (OrderStateEnum.Rejected.Code == result.Data.State && result.Data.State != null)
                    {
                        new MessageWindow("该单据已作废！", false, false, this).ShowDialog();
                        RemoveAndReload(supplyPay);
                        return;
                    }

                    // Queues the copy of the fetched fields onto the row object shown in the list,
                    // so the row reflects the latest data.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        BeanUtils.CopyProperties(result.Data, supplyPay);
                    }));

                    if (DocumentTypeEnum.GSTK.Code == result.Data.DocumentType)
                    {
                        new SupplierTkOrderWindow(result.Data, this).ShowDialog();
                    }
                    else if (DocumentTypeEnum.GSYF.Code == result.Data.DocumentType)
                    {
                        new SupplierYfOrderWindow(result.Data, this).ShowDialog();
                    }
                    else if (
                        DocumentTypeEnum.GSJS.Code == result.Data.DocumentType
                        || "GSXDJS" == result.Data.DocumentType
                    )
                    {
                        new SupplierJsOrderWindow(result.Data, this).ShowDialog();
                    }
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result, this);
                }
            }
            finally
            {
                LoadingWindow.Current.Hide();
                _onOpenDetail = false;
            }
        }

        /// <summary>
        /// Paging keeps _startTime and _endTime, not the header's unsaved dates; the pager's own
        /// bounds decide whether these buttons can go past the ends.
        /// </summary>
        private void PreviousPageButton_OnClick(object sender, RoutedEventArgs e)
        {
            _byJsPage.PageIndex -= 1;
            RetrieveRechargeOrders(_startTime, _endTime);
        }

        private void NextPageButton_OnClick(object sender, RoutedEventArgs e)
        {
            _byJsPage.PageIndex += 1;
            RetrieveRechargeOrders(_startTime, _endTime);
        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Checks the live key state rather than e.Key; BackButton_Click ignores its arguments,
            // so nulls are passed.
            if (Keyboard.IsKeyDown(Key.Escape))
            {
                BackButton_Click(null, null);
            }
        }

        /// <summary>
        /// A new search always starts from the first page and takes its range from the header.
        /// </summary>
        private void Search_Click(object sender, RoutedEventArgs e)
        {
            ResetPageIndex();
            RetrieveRechargeOrders(_headerModel.StartTime, _headerModel.EndTime);
            ((Button)sender).Focus();
        }

        private void ResetPageIndex(long pageIndex = 0)
        {
            _byJsPage.PageIndex = pageIndex;
        }

        private void SearchTextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                ResetPageIndex();
                RetrieveRechargeOrders(_headerModel.StartTime, _headerModel.EndTime);
                // Focus returns to the text box after the search starts.
                TextBox tb = (TextBox)sender;
                tb.Focus();
            }
        }

        /// <summary>
        /// Takes a row out of the current page without a full reload and keeps totals, numbering
        /// and Count consistent; ids not on the page are ignored.
        /// </summary>
        public void RemoveAndReload(Supply supply)
        {
            if (supply == null)
            {
                return;
            }

            Supply removed = null;
            foreach (var s in _observedSupplyOrderVos)
            {
                if (s.Id == supply.Id)
                {
                    removed = s;
                    _observedSupplyOrderVos.Remove(s);
                    break;
                }
            }

            if (removed == null)
            {
                return;
            }

            // Subtracts the removed row from the totals, rounded to two places; a missing discount
            // counts as zero.
            _byJsPage.TotalPaidMoney = MathCalculateUtil.Round(_byJsPage.TotalPaidMoney - Convert.ToDecimal(removed.ActualPaidMoneyAsString), 2);
            _byJsPage.TotalPayDiscountMoney = MathCalculateUtil.Round(_byJsPage.TotalPayDiscountMoney - (removed.PayDiscountMoney ?? 0), 2);
            var i = _byJsPage.PageIndex * _byJsPage.PageSize + 1;
            foreach (var s in _observedSupplyOrderVos)
            {
                s.Index = i;
                i += 1;
            }

            // A single page of results only needs the count lowered.
            if (_byJsPage.Count <= _byJsPage.PageSize)
            {
                _byJsPage.Count -= 1;
            }
            else if (_byJsPage.PageIndex == _byJsPage.TotalPage - 1)
            {
                _byJsPage.Count -= 1;
                if (_observedSupplyOrderVos.Count == 0 && _byJsPage.PageIndex >= 0)
                {
                    RetrieveRechargeOrders(_startTime, _endTime);
                }
            }
            else
            {
                // On an earlier page, one row from the next page moves up to fill the gap, or, if
                // this page is now empty, the previous page is shown.
                _byJsPage.Count -= 1;
                if (_byJsPage.Count > 0)
                {
                    if (_observedSupplyOrderVos.Count > 0)
                    {
                        GetOneAndAddToObserved(_startTime, _endTime, _observedSupplyOrderVos.Last().RecordedTime.GetValueOrDefault());
                    }
                    else if (_byJsPage.PageIndex > 0)
                    {
                        PreviousPageButton_OnClick(null, null);
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the single record that follows pageTime in the same filtered, descending order
        /// and appends it. It shares the _loading guard, so it is skipped while a page is loading
        /// and shows no loading window.
        /// </summary>
        private async void GetOneAndAddToObserved(DateTime startTime, DateTime endTime, DateTime pageTime)
        {
            if (_loading)
            {
                return;
            }

            _loading = true;

            try
            {
                var url = "/tenant/supplies/pay?documentType=GSJS,GSYF,GSTK&state=1&sortType=desc&pageIndex=1&pageSize=1&st=" + DateTimeUtils.GetDateStartTimestamp(startTime) + "&et=" + DateTimeUtils.GetDateEndTimestamp(endTime) + "&pt=" + DateTimeUtils.ConvertDateTimeToInt(pageTime);

                if (!string.IsNullOrWhiteSpace(_headerModel.Keyword))
                {
                    url += "&kw=" + Uri.EscapeDataString(_headerModel.Keyword.Trim());
                }

                if (!string.IsNullOrWhiteSpace(_supplierId))
                {
                    url += "&supplierId=" + _supplierId;
                }

                var result = await Task.Run(() => ByHttpClient.Get<List<Supply>>(url, null, true));

                if ("1" == result.Code)
                {
                    var list = result.Data;

                    if (list != null && list.Count == 1)
                    {
                        Supply candidate = null;

                        if (_observedSupplyOrderVos.Count > 0)
                        {
                            candidate = _observedSupplyOrderVos.Last();
                        }

                        // The appended row is numbered one past the current last row.
                        list[0].Index = candidate != null ? candidate.Index + 1 : 0L;
                        _observedSupplyOrderVos.Add(list[0]);
                    }
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result, this);
                }
            }
            finally
            {
                _loading = false;
            }
        }

        /// <summary>
        /// Replaces both totals from the statistics map; a null map or a missing key gives zero.
        /// </summary>
        private void ResetTotalInfo(Dictionary<string, object> statistics)
        {
            var totalPaidMoney = new decimal(0);
            var totalPayDiscountMoney = new decimal(0);

            if (statistics != null)
            {
                totalPaidMoney = statistics.ContainsKey("payMoney") ? Convert.ToDecimal(statistics["payMoney"]) : new decimal(0);

                totalPayDiscountMoney = statistics.ContainsKey("payDiscountMoney") ? Convert.ToDecimal(statistics["payDiscountMoney"]) : new decimal(0);
            }

            _byJsPage.TotalPaidMoney = totalPaidMoney;
            _byJsPage.TotalPayDiscountMoney = totalPayDiscountMoney;
        }

        private void OpenMx_Click(object sender, RoutedEventArgs e)
        {
            // Each row's button carries its Supply in Tag.
            var supplyPay = ((Button)sender).Tag as Supply;

            if (supplyPay == null) return;

            // Opens the payment list for this order as a non-modal window.
            new PaySupplyListWindow(this, supplyPay).Show();
        }

        private void OpenDetail_Click(object sender, RoutedEventArgs e)
        {
            var supplyPay = ((Button)sender).Tag as Supply;

            if (supplyPay == null) return;

            DoLoadSupplyPay(supplyPay);
        }
    }
}
