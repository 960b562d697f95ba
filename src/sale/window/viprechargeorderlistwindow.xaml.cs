/*
 * Lists a member's recharge-type sale orders for a date range, page by page, and opens each one's
 * detail window. RetrieveRechargeOrders fills the bound collection and the shared pager from the
 * server's sales list, with start and end dates, an optional keyword and an optional member id.
 * Search, Enter and the page buttons all route through RetrieveRechargeOrders. When a detail
 * lookup finds a voided order, RemoveAndReload drops that row, corrects the totals and refills the
 * page, fetching one extra record or moving back a page. The _loading flag keeps list requests
 * from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BririRia.app;
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.utils;
using BririRia.common.model;
using BririRia.confirm.window;
using BririRia.result;
using BririRia.sale.model;

namespace BririRia.sale.window
{
    /// <summary>
    /// 会员充值订单查询
    /// </summary>
    public partial class VipRechargeOrderListWindow : Window
    {
        /// <summary>
        /// Bound as the list's ItemsSource on load; every load, removal and refill changes this one
        /// collection.
        /// </summary>
        private readonly ObservableCollection<Sale> _observedSaleList = new ObservableCollection<Sale>();
        /// <summary>
        /// Pager state bound to PageGrid: zero-based PageIndex, PageSize, total Count and the two
        /// money totals.
        /// </summary>
        private readonly JsPageInfo _byJsPage = new JsPageInfo();
        /// <summary>
        /// Dates of the last load that returned rows; paging and refills reuse them rather than the
        /// header's current values.
        /// </summary>
        private DateTime _startTime;
        private DateTime _endTime;
        /// <summary>
        /// Bound to the header; supplies the dates and keyword for a new search.
        /// </summary>
        private readonly HeaderModel _headerModel = new HeaderModel();
        /// <summary>
        /// Optional member filter; when set, it is appended to list queries.
        /// </summary>
        private readonly string _vipId;
        /// <summary>
        /// Set while a list request is in flight; a call to RetrieveRechargeOrders or
        /// GetOneAndAddToObserved that arrives meanwhile returns at once.
        /// </summary>
        private volatile bool _loading;
        /// <summary>
        /// Keeps a second detail from opening while one is loading or its dialog is still open.
        /// </summary>
        private volatile bool _onOpenDetail;

        public VipRechargeOrderListWindow(Window owner, string vipId)
        {
            InitializeComponent();
            Owner = owner;
            _vipId = vipId;
            // The pager starts hidden.
            _byJsPage.Show = Visibility.Hidden;
            PageGrid.DataContext = _byJsPage;
            HeaderGrid.DataContext = _headerModel;
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // Leaving is refused while a list request runs, so its results never land in a closing
            // window.
            if (_loading)
            {
                return;
            }
            // Bindings are cleared before closing, and focus goes back to the owner.
            PageGrid.DataContext = null;
            RechargeList.ItemsSource = null;
            HeaderGrid.DataContext = null;
            _observedSaleList.Clear();
            Owner.Activate();
            Close();
        }

        private void Window_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Page size is the number of rows that fit: each row is taken as 2.5 times the base
            // font size. With a font size of 16 and a list height of 600, that is 600 / 40 = 15
            // rows.
            var screenHeight = (double)(Application.Current.Resources["BasicFontSize"]) * 2.5;
            _byJsPage.PageSize = (int)Math.Floor(RechargeList.ActualHeight / screenHeight);

            if (!string.IsNullOrWhiteSpace(_vipId))
            {
                // With a fixed member the search box is hidden, so results depend only on the
                // dates.
                SearchTextBlock.Visibility = Visibility.Hidden;
            }

            RechargeList.ItemsSource = _observedSaleList;
            // Queues the first load back onto the UI thread, so it runs after layout has finished.
            Task.Run(() =>
            {
                Dispatcher.Invoke(() => RetrieveRechargeOrders(_headerModel.StartTime, _headerModel.EndTime));
            });
        }

        /// <summary>
        /// 获取指定日期段的会员充值订单
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        private async void RetrieveRechargeOrders(DateTime startTime, DateTime endTime)
        {
            // A request already running wins, and this call is dropped.
            if (_loading)
            {
                return;
            }
            var reload = false;
            try
            {
                _loading = true;
                // Old rows are cleared before the request, so a failed request leaves an empty
                // list and no stale page.
                _observedSaleList.Clear();
                LoadingWindow.Current.Show(this);
                // The server's page index is one-based, so the local index is sent plus one. The
                // dates go out as day-start and day-end timestamps.
                var url = "/tenant/sales/pay?state=1&sortType=desc&pageIndex=" + (_byJsPage.PageIndex + 1) +
                          "&pageSize=" + _byJsPage.PageSize + "&st=" + DateTimeUtils.GetDateStartTimestamp(startTime) +
                          "&et=" + DateTimeUtils.GetDateEndTimestamp(endTime);
                if (!string.IsNullOrWhiteSpace(_headerModel.Keyword))
                {
                    url += "&kw=" + Uri.EscapeDataString(_headerModel.Keyword.Trim());
                }
                if (!string.IsNullOrWhiteSpace(_vipId))
                {
                    url += "&&vipId=" + _vipId;
                }

                // The request carries the Lcyg-Query-Stat header, and the response's Statistics
                // feed the totals below.
                var result = await Task.Run(() => ByHttpClient.Get<List<Sale>>(url, new Dictionary<string, string> { { "Lcyg-Query-Stat", "1" } }));
                LoadingWindow.Current.Hide();

                if (result.Code == "1")
                {
                    ResetTotalInfo(result.Statistics);
                    var vipPays = result.Data;
                    if (vipPays == null || vipPays.Count == 0)
                    {
                        // An empty page: on the first page the count is set from the server. On a
                        // later page the index steps back one and the list reloads. For example,
                        // if page 3 turns up empty, index 2 is reloaded.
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
                    // Count and the stored dates are updated only when the page has rows.
                    _byJsPage.Count = result.Total;

                    // 后台序号--前台
                    var index = _byJsPage.PageIndex * _byJsPage.PageSize + 1;
                    _observedSaleList.Clear();
                    foreach (var item in vipPays)
                    {
                        item.Index = index;
                        index += 1;
                        _observedSaleList.Add(item);
                    }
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
                // Hidden again here, which covers early returns and exceptions.
                LoadingWindow.Current.Hide();
                _loading = false;
                if (reload)
                {
                    // The reload waits until _loading is cleared just above; any earlier and its
                    // own guard would drop it.
                    RetrieveRechargeOrders(startTime, endTime);
                }
                Focus();
            }
        }

        private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double click acts on the selected row; a click with nothing selected does nothing.
            var selected = (Sale)RechargeList.SelectedItem;
            if (selected == null)
            {
                return;
            }
            DoLoadVipPay(selected);
        }

        private async void DoLoadVipPay(Sale vipPay)
        {
            // The flag is cleared in finally only after any opened dialog closes, since ShowDialog
            // blocks until then.
            if (_onOpenDetail)
            {
                return;
            }
            try
            {
                _onOpenDetail = true;
                // A row without an id cannot be looked up, so a message is shown instead.
                if (vipPay == null || string.IsNullOrWhiteSpace(vipPay.Id))
                {
                    new MessageWindow("数据异常！", false, false, this).ShowDialog(false);
                    return;
                }

                LoadingWindow.Current.Show(this);
                // Each open fetches the order again, so the state and type checked below come from
                // the server, not from the list row.
                var result = await Task.Run(() => ByHttpClient.Get<Sale>("/tenant/sales/" + vipPay.Id));
                LoadingWindow.Current.Hide();

                if (result.Code == "1")
                {
                    if (result.Data == null)
                    {
                        return;
                    }

                    // A voided order is not opened; its row leaves the list and the totals.
                    if (OrderStateEnum.Rejected.Code == result.Data.State)
                    {
                        new MessageWindow("该单据已作废！", false, false, this).ShowDialog(false);
                        RemoveAndReload(vipPay);
                        return;
                    }

                    // The fetched sale and the list row are passed to BeanUtils.CopyProperties.
                    // This is queued on the dispatcher, not run in line.
                    Dispatcher.BeginInvoke(new Action(() => BeanUtils.CopyProperties(result.Data, vipPay)));
                    // Which detail window opens depends on the document type. HYTK, HYCZ, and HYJS
                    // or HYXDJS each get their own window; any other type opens nothing.
                    if (DocumentTypeEnum.HYTK.Code == result.Data.DocumentType)
                    {
                        var vipTkOrderWindow = new VipTkOrderWindow(result.Data, this);
                        vipTkOrderWindow.ShowDialog();
                        return;
                    }
                    if (DocumentTypeEnum.HYCZ.Code == result.Data.DocumentType)
                    {
                        var vipCzOrderWindow = new CzOrderWindow(result.Data, this);
                        vipCzOrderWindow.ShowDialog();
                        return;
                    }
                    if (DocumentTypeEnum.HYJS.Code == result.Data.DocumentType || DocumentTypeEnum.HYXDJS.Code == result.Data.DocumentType)
                    {
                        var vipJsOrderWindow = new JsOrderWindow(result.Data, this);
                        vipJsOrderWindow.ShowDialog();
                        return;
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

        private void PreviousPageButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The index is shifted first, then the last loaded date range is fetched again.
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
            // Escape goes the same way as the back button, including its refusal while loading.
            if (Keyboard.IsKeyDown(Key.Escape))
            {
                BackButton_Click(null, null);
            }
        }

        /// <summary>
        /// 搜索
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Search_Click(object sender, RoutedEventArgs e)
        {
            // A new search starts at the first page and takes the header's current dates.
            ResetPageIndex(0);
            RetrieveRechargeOrders(_headerModel.StartTime, _headerModel.EndTime);
            var eventSender = (Button)sender;
            eventSender.Focus();
        }

        /// <summary>
        /// 重置分页索引
        /// </summary>
        /// <param name="pageIndex"></param>
        private void ResetPageIndex(long pageIndex)
        {
            _byJsPage.PageIndex = pageIndex;
        }

        private void SearchTextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter in the search box runs the same search as the button.
                ResetPageIndex(0);
                RetrieveRechargeOrders(_headerModel.StartTime, _headerModel.EndTime);
                var eventSender = (TextBox)sender;
                eventSender.Focus();
            }
        }

        /// <summary>
        /// 去除观察对象并重新调整数据
        /// </summary>
        /// <param name="sale">观察对象</param>
        public void RemoveAndReload(Sale sale)
        {
            // Only the first row whose Id matches is removed. If none matches, the totals and
            // count stay as they are.
            if (sale == null)
            {
                return;
            }

            Sale foundSal = null;
            foreach (Sale observedSal in _observedSaleList)
            {
                if (observedSal.Id != sale.Id)
                {
                    continue;
                }
                foundSal = observedSal;
                _observedSaleList.Remove(observedSal);
                break;
            }

            if (foundSal == null)
            {
                return;
            }

            // The removed row's paid and discount amounts come off the page totals, rounded to 2
            // decimals. A null discount counts as 0.
            _byJsPage.TotalPaidMoney = MathCalculateUtil.Round(_byJsPage.TotalPaidMoney - Convert.ToDecimal(foundSal.ActualPaidMoneyAsString), 2);
            _byJsPage.TotalPayDiscountMoney = MathCalculateUtil.Round(_byJsPage.TotalPayDiscountMoney - (foundSal.PayDiscountMoney ?? 0), 2);
            // The remaining rows are renumbered from the page's first number, so there are no
            // gaps.
            var index = _byJsPage.PageIndex * _byJsPage.PageSize + 1;
            foreach (Sale observedSal in _observedSaleList)
            {
                observedSal.Index = index;
                index += 1;
            }

            // 小于等于一页的情况
            if (_byJsPage.Count <= _byJsPage.PageSize)
            {
                // With every record on one page, only the count changes and nothing needs
                // refetching.
                _byJsPage.Count -= 1;
                return;
            }

            // 删除最后一页最后一条数据时需要向前一页
            if (_byJsPage.PageIndex == _byJsPage.TotalPage - 1)
            {
                // On the last page nothing follows to pull in. If the page is now empty, the list
                // reloads, and RetrieveRechargeOrders then steps back to the previous page.
                _byJsPage.Count -= 1;
                if (_observedSaleList.Count == 0 && _byJsPage.PageIndex >= 0)
                {
                    RetrieveRechargeOrders(_startTime, _endTime);
                }
                return;
            }

            // 删除当前页最后一条数据
            _byJsPage.Count -= 1;
            if (_byJsPage.Count > 0)
            {
                // 仍存在当前数据页数据
                if (_observedSaleList.Count > 0)
                {
                    // 追加一条
                    GetOneAndAddToObserved(_startTime, _endTime, _observedSaleList.Last().RecordedTime.GetValueOrDefault());
                    return;
                }

                if (_byJsPage.PageIndex > 0)
                {
                    // 数据已删除完毕，需要向前一页
                    PreviousPageButton_OnClick(null, null);
                }
            }
        }

        /// <summary>
        /// 获取一条数据添加到观察对象中
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="pageTime"></param>
        private async void GetOneAndAddToObserved(DateTime startTime, DateTime endTime, DateTime pageTime)
        {
            if (_loading)
            {
                return;
            }
            try
            {
                _loading = true;

                // Asks for one record, on page one, of types HYJS, HYCZ or HYTK. The dates are the
                // same, and pt is the given time.
                var url = "/tenant/sales/pay?documentType=HYJS,HYCZ,HYTK&state=1&sortType=desc&pageIndex=1&pageSize=1&st=" +
                          DateTimeUtils.GetDateStartTimestamp(startTime) + "&et=" + DateTimeUtils.GetDateEndTimestamp(endTime) + "&pt=" + DateTimeUtils.ConvertDateTimeToInt(pageTime);
                // The refill keeps the list's keyword and member, or it could bring in another
                // member's row.
                if (!string.IsNullOrWhiteSpace(_headerModel.Keyword))
                {
                    url += "&kw=" + Uri.EscapeDataString(_headerModel.Keyword.Trim());
                }
                if (!string.IsNullOrWhiteSpace(_vipId))
                {
                    url += "&vipId=" + _vipId;
                }

                // No statistics header is sent here, so the money totals are not refreshed by this
                // call.
                var result = await Task.Run(() => ByHttpClient.Get<List<Sale>>(url));

                if (result.Code == "1")
                {
                    var vipPays = result.Data;
                    // Only an exact single record is added; an empty result leaves the page one
                    // row short.
                    if (vipPays != null && vipPays.Count == 1)
                    {
                        Sale preSal = null;
                        if (_observedSaleList.Count > 0)
                        {
                            preSal = _observedSaleList.Last();
                        }
                        // The new row's number follows the current last row. If the list is empty,
                        // it gets 0.
                        vipPays[0].Index = preSal == null ? 0 : (preSal.Index + 1);
                        _observedSaleList.Add(vipPays[0]);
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

        private void ResetTotalInfo(Dictionary<string, object> statistics)
        {
            try
            {
                // A missing key or null statistics gives 0 for that total.
                var totalPaidMoney = 0.0m;
                var totalPayDiscountMoney = 0.0m;
                if (statistics != null)
                {
                    totalPaidMoney = statistics.ContainsKey("payMoney") ? Convert.ToDecimal(statistics["payMoney"]) : 0.0m;
                    totalPayDiscountMoney = statistics.ContainsKey("payDiscountMoney") ? Convert.ToDecimal(statistics["payDiscountMoney"]) : 0.0m;
                }
                _byJsPage.TotalPaidMoney = totalPaidMoney;
                _byJsPage.TotalPayDiscountMoney = totalPayDiscountMoney;
            }
            catch (Exception ex)
            {
                // If a value fails to convert, the exception comes before the assignments above,
                // so the totals keep their earlier values and the error is only logged.
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
            }
        }

        private void OpenDetail_Click(object sender, RoutedEventArgs e)
        {
            // Each row's button carries its Sale in Tag; any other tag is ignored.
            if (!(((Button)sender).Tag is Sale vipPay))
            {
                return;
            }
            DoLoadVipPay(vipPay);
        }

        private void OpenMx_Click(object sender, RoutedEventArgs e)
        {
            if (!(((Button)sender).Tag is Sale vipPay))
            {
                return;
            }
            // The pay list opens without blocking, unlike the order detail dialogs.
            new PaySaleListWindow(this, vipPay).Show();
        }
    }
}
