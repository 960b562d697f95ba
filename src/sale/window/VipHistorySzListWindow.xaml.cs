/*
 * A window that shows one page at a time of sale documents fetched from the server for a date
 * range and optional keyword, with paging, search and a double-click detail view. The
 * ObservableCollection feeds RechargeList, _byJsPage holds paging and the money total shown in
 * PageGrid, and _headerModel holds the keyword and dates shown in HeaderGrid. Window_OnLoaded
 * sizes the page from the list height and then starts the first load. The _loading flag makes page
 * loads and single-row refills wait their turn. When a detail fetch finds a rejected document,
 * RemoveAndReload drops it from the page, corrects the count and total, and may fetch one row to
 * fill the gap.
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
using BririRia.common.model;
using BririRia.common.utils;
using BririRia.confirm.window;
using BririRia.result;
using BririRia.sale.model;

namespace BririRia.sale.window
{
    /// <summary>
    /// VipHistorySzListWindow.xaml 的交互逻辑
    /// </summary>
    public partial class VipHistorySzListWindow
    {
        /// <summary>
        /// Rows bound to RechargeList in Window_OnLoaded; cleared before every page load and when
        /// the window closes.
        /// </summary>
        private readonly ObservableCollection<Sale> _observedSaleList = new ObservableCollection<Sale>();

        /// <summary>
        /// PageIndex is zero-based here and sent to the server as PageIndex + 1; PageSize is set
        /// once from the list height.
        /// </summary>
        private readonly JsPageInfo _byJsPage = new JsPageInfo();
        private readonly HeaderModel _headerModel = new HeaderModel();

        /// <summary>
        /// Date range of the last load that returned rows; paging, reloads and refills reuse it
        /// instead of dates the user may have edited but not searched.
        /// </summary>
        private DateTime _startTime;
        private DateTime _endTime;
        /// <summary>
        /// Set while a page load or single-row refill runs; any call to either one made meanwhile
        /// returns at once and does nothing.
        /// </summary>
        private volatile bool _loading = false;

        /// <summary>
        /// Blocks a second detail fetch while one is in progress.
        /// </summary>
        private volatile bool _onOpenDetail = false;

        public VipHistorySzListWindow(Window owner,string keyword)
        {
            InitializeComponent();
            Owner = owner;
            _byJsPage.Show = Visibility.Hidden;
            _headerModel.Keyword = keyword;

            PageGrid.DataContext = _byJsPage;
            HeaderGrid.DataContext = _headerModel;
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing is ignored during a load, so the load's finally block never runs against a
            // closed window.
            if (_loading)
            {
                return;
            }
            //释放绑定数据
            PageGrid.DataContext = null;

            // Bindings and item sources are detached before Close so the window no longer
            // references the models or the collection.
            RechargeList.ItemsSource = null;
            HeaderGrid.DataContext = null;

            _observedSaleList.Clear();

            // The owner is activated first so focus returns to it when this window closes.
            Owner.Activate();
            Close();
        }

        private void Window_OnLoaded(object sender, RoutedEventArgs e)
        {
            var fontSize = (double)Application.Current.Resources["BasicFontSize"];
            // Rows are assumed to be 2.5 font sizes high, e.g. a 500 high list with font size 16
            // gives floor(500 / 40) = 12 rows per page; ActualHeight is only known once layout is
            // done, hence Loaded.
            _byJsPage.PageSize = (int)Math.Floor(RechargeList.ActualHeight / (fontSize * 2.5));
            RechargeList.ItemsSource = _observedSaleList;
            // The hop through Task.Run and back to the dispatcher makes the first load start after
            // this handler has returned.
            Task.Run(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    RetrieveRechargeOrders(_headerModel.StartTime, _headerModel.EndTime);
                });
            });
        }

        /// <summary>
        /// Fetches the page at PageIndex for the given range; an empty page after the first steps
        /// back one page and loads again.
        /// </summary>
        private async void RetrieveRechargeOrders(DateTime startTime, DateTime endTime)
        {
            if (_loading)
            {
                return;
            }
            var reloadData = false;
            _loading = true;
            try
            {
                // Old rows are cleared before the request so they don't stay visible while the
                // page loads.
                _observedSaleList.Clear();
                LoadingWindow.Current.Show(this);
                // st and et are timestamps that DateTimeUtils derives from startTime and endTime;
                // the pageIndex parameter is one-based.
                var url = "/tenant/sales/qk?documentType=HYQK&state=1&sortType=desc"
                          + "&pageIndex=" + (_byJsPage.PageIndex + 1) + "&pageSize=" + _byJsPage.PageSize + "&st="
                          + DateTimeUtils.GetDateStartTimestamp(startTime) + "&et="
                          + DateTimeUtils.GetDateEndTimestamp(endTime);

                // A blank keyword is left out; otherwise it is trimmed and URL-escaped.
                if (!string.IsNullOrWhiteSpace(_headerModel.Keyword))
                {
                    url += "&kw=" + Uri.EscapeDataString(_headerModel.Keyword.Trim());
                }

                // The request runs off the UI thread; its extra header is sent only here, not in
                // the single-row refill, and the reply's Statistics feed ResetTotalInfo.
                var result = await Task.Run<Result<List<Sale>>>(() =>
                {
                    //加载单据
                    return ByHttpClient.Get<List<Sale>>(url, new Dictionary<string, string> { { "Bellanix-Query-Stat", "1" } });
                });
                LoadingWindow.Current.Hide();
                if (result.Code == "1")
                {
                    // The money total is refreshed even when the page comes back empty.
                    ResetTotalInfo(result.Statistics);
                    var list = result.Data;
                    if (list == null || list.Count == 0)
                    {
                        // On the first page an empty result just takes the server total; on page 3
                        // (index 2) it moves to index 1 and sets reloadData so finally loads that
                        // page.
                        if (_byJsPage.PageIndex <= 0)
                        {
                            _byJsPage.Count = result.Total;
                        }
                        else
                        {
                            _byJsPage.PageIndex -= 1;
                            reloadData = true;
                        }
                    }
                    else
                    {
                        _byJsPage.Count = result.Total;
                        // Numbering continues across pages, e.g. PageIndex 2 with PageSize 12
                        // numbers the first row 25.
                        var startIndex = _byJsPage.PageIndex * _byJsPage.PageSize + 1;
                        _observedSaleList.Clear();
                        foreach (var sale in list)
                        {
                            sale.Index = startIndex;
                            startIndex++;
                            _observedSaleList.Add(sale);
                        }

                        // The range is stored and copied back to the header only when rows came
                        // back.
                        _startTime = startTime;
                        _endTime = endTime;

                        _headerModel.StartTime = _startTime;
                        _headerModel.EndTime = _endTime;
                    }
                }
                else
                {
                    // On failure the error is shown and the list stays empty.
                    ByHttpClient.HandleErrorMessage(result, this, false);
                }
            }
            finally
            {
                LoadingWindow.Current.Hide();
                _loading = false;

                // The reload waits until _loading has been cleared, since the guard at the top
                // would otherwise drop it.
                if (reloadData)
                {
                    RetrieveRechargeOrders(startTime, endTime);
                }

                // Focus returns to the window after each load so its key handling, such as Escape,
                // keeps working.
                Focus();
            }
        }

        private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The selected row is used rather than the clicked element; with nothing selected the
            // double-click is ignored.
            var vipPay = (Sale) RechargeList.SelectedItem;
            if (vipPay == null)
            {
                return;
            }
            DoLoadVipPay(vipPay);
        }

        /// <summary>
        /// Fetches the full document for a row; a rejected one is removed from the list, otherwise
        /// its fields are copied onto the row and a detail dialog opens for the HYQK document type.
        /// </summary>
        private async void DoLoadVipPay(Sale vipPay)
        {
            if (_onOpenDetail)
            {
                return;
            }
            _onOpenDetail = true;
            try
            {
                if (vipPay == null || string.IsNullOrWhiteSpace(vipPay.Id))
                {
                    new MessageWindow("数据异常！", false, false, this).ShowDialog();
                    return;
                }
                LoadingWindow.Current.Show(this);
                var result = await Task.Run<Result<Sale>>(() =>
                {
                    //加载单据
                    return ByHttpClient.Get<Sale>("/tenant/sales/" + vipPay.Id);
                });
                LoadingWindow.Current.Hide();
                if (result.Code == "1")
                {
                    if (result.Data == null)
                    {
                        return;
                    }

                    // The row is removed and the page refilled so the list matches the server
                    // state.
                    if (OrderStateEnum.Rejected.Code == result.Data.State)
                    {
                        new MessageWindow("该单据已作废！", false, false, this).ShowDialog();

                        RemoveAndReload(vipPay);
                        return;
                    }

                    // The fresh fields are copied onto the existing row object, so the row stays
                    // in place in the collection.
                    Dispatcher.BeginInvoke(() =>
                    {
                        BeanUtils.CopyProperties(result.Data, vipPay);
                    });

                    //取款业务
                    if (DocumentTypeEnum.HYQK.Code == result.Data.DocumentType)
                    {
                        // After the modal dialog closes, finally clears _onOpenDetail.
                        new QkOrderWindow(result.Data, this).ShowDialog();
                        return;
                    }

                    //充值业务
                    if (DocumentTypeEnum.HYCZ.Code == result.Data.DocumentType)
                    {
                        return;
                    }

                    //积分业务
                    if (DocumentTypeEnum.HYJS.Code == result.Data.DocumentType)
                    {
                       //不存在积分消费业务
                    }
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result, this, false);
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
            // Paging uses the stored range from the last load that returned rows, not the header's
            // current dates.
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
            // Keyboard.IsKeyDown reads the live key state rather than e.Key.
            if (Keyboard.IsKeyDown(Key.Escape))
            {
                BackButton_Click(null, null);
            }
        }

        private void Search_Click(object sender, RoutedEventArgs e)
        {
            // A new search starts at the first page and takes the dates from the header.
            ResetPageIndex(0);
            RetrieveRechargeOrders(_headerModel.StartTime, _headerModel.EndTime);

            ((Button)sender).Focus();
        }

        private void ResetPageIndex(long pageIndex)
        {
            _byJsPage.PageIndex = pageIndex;
        }

        private void SearchTextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
            {
                return;
            }
            ResetPageIndex(0);
            RetrieveRechargeOrders(_headerModel.StartTime, _headerModel.EndTime);

            ((TextBox)sender).Focus();
        }

        /// <summary>
        /// Removes the row whose Id matches, subtracts its RealMoney (null counts as 0) from the
        /// total, renumbers the rows and then decides whether a replacement row is needed.
        /// </summary>
        public void RemoveAndReload(Sale sale)
        {
            if (sale == null)
            {
                return;
            }
            Sale removeItem = null;
            foreach (var s in _observedSaleList)
            {
                if (s.Id == sale.Id)
                {
                    removeItem = s;
                    _observedSaleList.Remove(s);
                    break;
                }
            }

            if (removeItem == null)
            {
                return;
            }

            // Rounded to 2 places, e.g. 100.50 minus 20.25 leaves 80.25.
            _byJsPage.TotalMoney = MathCalculateUtil.Round(_byJsPage.TotalMoney - removeItem.RealMoney.GetValueOrDefault(), 2);
            //重置当前列表的索引
            var startIndex = _byJsPage.PageIndex * _byJsPage.PageSize + 1;
            foreach (var s in _observedSaleList)
            {
                s.Index = startIndex;
                startIndex++;
            }
            // When Count is at most PageSize everything fits on one page, so there is nothing to
            // pull in.
            if (_byJsPage.Count <= _byJsPage.PageSize)
            {
                _byJsPage.Count -= 1;
            }
            else
            {
                //正好是最后一页,只移除，不需要加载下一条
                if (_byJsPage.PageIndex == _byJsPage.TotalPage-1)
                {
                    _byJsPage.Count -= 1;

                    // If the last page is now empty the same index is loaded again, and an empty
                    // result there steps back a page.
                    if (_observedSaleList.Count == 0 && _byJsPage.PageIndex >= 0)
                    {
                        RetrieveRechargeOrders(_startTime, _endTime);
                    }

                    return;
                }
                else
                {
                    // On an earlier page, one row recorded after the current last row is fetched
                    // to refill the page; if the page is empty, move to the previous page.
                    _byJsPage.Count -= 1;
                    if (_byJsPage.Count > 0)
                    {
                        if (_observedSaleList.Count > 0)
                        {
                            GetOneAndAddToObserved(_startTime, _endTime, _observedSaleList.Last().RecordedTime.GetValueOrDefault());
                        }
                        else
                        {
                            if (_byJsPage.PageIndex > 0)
                            {
                                PreviousPageButton_OnClick(null, null);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Requests a single row (pageSize=1) from the stored range, positioned by pt after the
        /// given time, and appends it to the page.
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
                var url = "/tenant/sales/qk?documentType=HYQK&state=1&sortType=desc"
                          + "&pageIndex=1&pageSize=1&st="
                                      + DateTimeUtils.GetDateStartTimestamp(startTime) + "&et="
                                      + DateTimeUtils.GetDateEndTimestamp(endTime)
                                      + "&pt="+DateTimeUtils.ConvertDateTimeToInt(pageTime);
                // The refill keeps the list's keyword, or it could bring in another member's row.
                if (!string.IsNullOrWhiteSpace(_headerModel.Keyword))
                {
                    url += "&kw=" + Uri.EscapeDataString(_headerModel.Keyword.Trim());
                }
                var result = await Task.Run<Result<List<Sale>>>(() =>
                {
                    //加载单据
                    return ByHttpClient.Get<List<Sale>>(url);
                });
                if (result.Code == "1")
                {
                    var data = result.Data;
                    if (data != null && data.Count == 1)
                    {
                        Sale lastSale = null;
                        if (_observedSaleList.Count > 0)
                        {
                            lastSale = _observedSaleList.Last();
                        }
                        // The new row continues the numbering, e.g. last Index 24 gives 25; it
                        // gets 0 if the list is empty.
                        data[0].Index = lastSale == null ? 0 : lastSale.Index + 1;
                        _observedSaleList.Add(data[0]);
                    }
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result, this, false);
                }
            }
            finally
            {
                _loading = false;
            }
        }

        /// <summary>
        /// Reads "realMoney" from the reply statistics into TotalMoney; null statistics or a
        /// missing key give 0, and a failed conversion is logged and leaves the total unchanged.
        /// </summary>
        private void ResetTotalInfo(Dictionary<string, object> statistics)
        {
            try
            {
                decimal realMoney = 0;
                if (statistics != null)
                {
                    realMoney = statistics.ContainsKey("realMoney") ? Convert.ToDecimal(statistics["realMoney"]) : 0;
                }
                _byJsPage.TotalMoney = realMoney;
            }
            catch (Exception e)
            {
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
            }
        }
    }
}
