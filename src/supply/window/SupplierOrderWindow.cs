/*
 * Shows one supplier's statement of supply documents as a paged list, with totals, printing and
 * per-document detail windows. RetrieveOrders either starts a fresh load (pid null) or appends the
 * next page after the last row's Supply Id, turning each Supply into a DzSupply row with payment
 * or product sub-rows. _st and _et hold the date range in milliseconds: a search sets them, or the
 * first response's St and Et fill them, and paging and printing reuse them. _loading serialises
 * the list and print fetches, and _onOpenDetail serialises the two detail openers. Window_OnLoaded
 * must run first, because it binds the list and starts the first load.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using BririRia.app;
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.model;
using BririRia.common.utils;
using BririRia.confirm.window;
using BririRia.customize;
using BririRia.print.model;
using BririRia.print.utils;
using BririRia.result;
using BririRia.supply.model;
using BririRia.supply.window;
using BririRia.tenant.model;
using BririRia.vip.model;
using Newtonsoft.Json;
using HttpMethod = System.Net.Http.HttpMethod;

namespace BririRia.supply.window
{
    /// <summary>
    ///     SupplierOrderWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SupplierOrderWindow : Window
    {
        #region paras

        /// <summary>
        /// Rows bound to OrderList. A fresh load clears it and paging appends to it. Its count is
        /// compared with the server's record count before printing.
        /// </summary>
        private readonly ObservableCollection<DzSupply> _observedJsSupplyList =
            new ObservableCollection<DzSupply>();

        /// <summary>
        /// Summary bound to PageGrid, filled by ResetTotalInfo and read back by PrintButton_Click.
        /// </summary>
        private readonly SalePageInfo _bySalePage = new SalePageInfo();
        /// <summary>
        /// Bound to HeaderGrid for the date pickers. Search_Click turns its dates into _st and _et.
        /// </summary>
        private readonly HeaderModel _headerModel = new HeaderModel();

        /// <summary>
        /// Null until a search or the first response with St. Once set, each fresh load writes it
        /// back into the header's StartTime.
        /// </summary>
        private long? _st;
        /// <summary>
        /// Paired with _st; it is written and read together with it everywhere.
        /// </summary>
        private long? _et;
        /// <summary>
        /// The same object the caller passed in. ResetTotalInfo writes the server's balances into
        /// it.
        /// </summary>
        private readonly Supplier _supplier;
        private readonly string _weightUnit;

        //访问服务器同步标识
        private volatile bool _loading;

        //scrollViewer
        private volatile ScrollViewer _orderListScrollViewer;

        //标识 是否存在数据
        private volatile bool _hasMore = true;

        //点详情
        private volatile bool _onOpenDetail = false;

        #endregion

        /// <summary>
        /// Both pickers start at the current moment, but the first request sends no st or et until
        /// a range exists.
        /// </summary>
        public SupplierOrderWindow(Window owner, Supplier supplier)
        {
            InitializeComponent();
            Owner = owner;

            _supplier = supplier;
            _bySalePage.Show = Visibility.Hidden;
            PageGrid.DataContext = _bySalePage;

            HeaderGrid.DataContext = _headerModel;
            _headerModel.EndTime = DateTime.Now;
            _headerModel.StartTime = _headerModel.EndTime;
            _weightUnit = TenantConfig.GetProductWeightUnit();


            SupplierNameTextBlock.Text = $@"供商: {supplier.SupplierName}";
            // A null balance shows as 0 with two decimals, until a fresh load's response replaces
            // it.
            SupplierAbTextBlock.Text =
                MathCalculateUtil.RoundAsStringWithDecimalExactly(supplier.AccountBalance ?? 0, 2);
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // Back is ignored while a list or print fetch is running.
            if (_loading) return;
            // Bindings are detached and the rows cleared before the window closes.
            PageGrid.DataContext = null;
            OrderList.ItemsSource = null;
            HeaderGrid.DataContext = null;
            _observedJsSupplyList.Clear();
            //非模态窗口
            Owner.Activate();
            Close();
        }

        private void Window_OnLoaded(object sender, RoutedEventArgs e)
        {
            var mr = (double) Application.Current.Resources["BasicFontSize"];
            // Must run in Loaded, because ActualHeight is 0 before layout. Example: height 600 and
            // font size 16 give floor(600 / 40) = 15.
            _bySalePage.PageSize = (int) Math.Floor(OrderList.ActualHeight / (mr * 2.5));
            OrderList.ItemsSource = _observedJsSupplyList;
//            执行
            Task.Run(() =>
            {
                // Queued back onto the UI thread from a pool thread, so the first load starts
                // after Loaded has returned.
                Dispatcher.Invoke(() => { RetrieveOrders(null); });
            });
        }


        //下拉分页
        private async void RetrieveOrders(string pid)
        {
            // Returns at once while another load runs, so repeated scroll events do not fetch the
            // same page twice.
            if (_loading) return;
            _loading = true;
            try
            {
                // Matches the pageSize=20 in the url; a page shorter than this ends paging.
                var pageSize = 20;
                var index = 0;
                // A fresh load empties the list, scrolls to the top and re-enables paging. The
                // scroll viewer is looked up once and cached.
                if (pid == null)
                {
                    _observedJsSupplyList.Clear();
                    if (_orderListScrollViewer == null) _orderListScrollViewer = ControlHelper.GetScrollViewer(OrderList);
                    _orderListScrollViewer.ScrollToTop();
                    _hasMore = true;
                }
                else if (_observedJsSupplyList.Count > 0)
                {
                    var last = _observedJsSupplyList.Last();
                    index = last.Index;
                }

                // Once a range exists, the header is reset to it, so it shows the range in use and
                // not unsearched picker edits.
                if (_st.HasValue)
                {
                    _headerModel.StartTime = DateTimeUtils.ConvertToDateTimeFromMillisecond(_st.GetValueOrDefault());
                    _headerModel.EndTime = DateTimeUtils.ConvertToDateTimeFromMillisecond(_et.GetValueOrDefault());
                }

                Result<List<Supply>> result = null;
                LoadingWindow.Current.Show(this);
                // Only fresh loads add the Query-Stat header, so only their responses are expected
                // to carry the statistics that ResetTotalInfo reads.
                var header =
                    new Dictionary<string, string>
                    {
                        {"Bellanix-Request-Items", "product,sz"}
                    };
                // st and et are added only when known, so the very first load sends no range.
                var url = "/tenant/supplies/dz?state=1&sortType=asc&pageSize=" + 20 + "&supplierId=" +
                          _supplier.Id + "&dzType=3";
                if (_st.HasValue) url += "&st=" + _st;
                if (_et.HasValue) url += "&et=" + _et;
                if (pid != null) url += "&pid=" + pid;
                else header["Bellanix-Query-Stat"] = "1";
                // The request runs on a pool thread. The await resumes on the UI thread, where the
                // bound collection is changed.
                result = await Task.Run(() => ByHttpClient.Get<List<Supply>>(url, header));
                // Also repeated in finally, so the loading window closes on early returns and
                // exceptions.
                LoadingWindow.Current.Hide();
                // Code "1" is success; anything else goes to HandleErrorMessage.
                if (result.Code == "1")
                {
                    // Totals are reset on every fresh load, even when the page turns out empty.
                    if (pid == null) ResetTotalInfo(result);
                    var dzSuppliesAsList = result.Data;
                    // A null or empty page stops paging and adds no rows.
                    if (dzSuppliesAsList == null || dzSuppliesAsList.Count == 0)
                    {
                        _hasMore = false;
                        return;
                    }

                    // Example: 20 rows leave paging on, while 13 rows switch it off.
                    if (dzSuppliesAsList.Count < pageSize)
                        _hasMore = false;
                    else
                        _hasMore = true;

                    if (pid == null)
                    {
                        // Without a search, the server's St and Et become the range, so later
                        // pages and the print fetch send the same range.
                        if (!_st.HasValue)
                        {
                            if (result.St.HasValue)
                                try
                                {
                                    _st = result.St;
                                    _et = result.Et;
                                    _headerModel.StartTime =
                                        DateTimeUtils.ConvertToDateTimeFromMillisecond(_st.GetValueOrDefault());
                                    _headerModel.EndTime =
                                        DateTimeUtils.ConvertToDateTimeFromMillisecond(_et.GetValueOrDefault());
                                }
                                catch (Exception e)
                                {
                                }
                        }
                    }

                    foreach (var supply in dzSuppliesAsList)
                    {
                        // A null CreatedTime becomes DateTime's default and shows as 01-01
                        // 00:00:00.
                        var dzSupply = new DzSupply(supply, _supplier)
                        {
                            DocumentTypeAsString =
                                DocumentTypeEnum.FromCode(supply.DocumentType).Name,
                            OrderCode = supply.SupplyCode,
                            CreatedTime = supply.CreatedTime.GetValueOrDefault().ToString("MM-dd HH:mm:ss"),
                            QkMoney = supply.QkMoney ?? 0,
                            QkPaidMoney = supply.QkPaidMoney ?? 0,
                            DzSupplyItemList = new List<DzSupplyItem>(),
                            Index = ++index
                        };
                        // These four document types get payment sub-rows; JH and JT get product
                        // sub-rows; any other type gets only the main row.
                        if (supply.DocumentType == "GSJS" ||
                            supply.DocumentType == "GSXDJS" ||
                            supply.DocumentType == "GSYF" ||
                            supply.DocumentType == "GSTK")
                        {
                            var iIndex = 1;
                            // A nonzero PayDiscountMoney adds a first sub-row, which pushes the
                            // payment row's index from 1 to 2.
                            if ((supply.PayDiscountMoney ?? 0) != 0)
                            {
                                dzSupply.DzSupplyItemList.Add(new DzSupplyItem
                                {
                                    Index = iIndex,
                                    Name = "抹零",
                                    PayMoney = MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                        supply.PayDiscountMoney ?? 0, 2)
                                });
                                iIndex++;
                            }

                            // For GSXDJS the enum's name is replaced with a fixed label.
                            if (supply.DocumentType == "GSXDJS")
                                dzSupply.DocumentTypeAsString = "结算";
                            // The payment row takes its name from ZFFS and its amount from
                            // ActualPaidMoney, rounded to two decimals.
                            dzSupply.DzSupplyItemList.Add(new DzSupplyItem
                            {
                                Index = iIndex,
                                Name = supply.ZFFS,
                                PayMoney = MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                    supply.ActualPaidMoney ?? 0,
                                    2)
                            });
                        }
                        else if (supply.DocumentType == "JH" ||
                                 supply.DocumentType == "JT")
                        {
                            // Count and weight show up to two decimals, and a zero or null shows
                            // as a backslash. Example: 12.50 shows "12.5", and 0 shows "\".
                            dzSupply.Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                supply.RealMoney ?? 0,
                                2);
                            dzSupply.Count = (supply.TotalCount ?? 0) != 0 ? MathCalculateUtil.ToString(
                                supply.TotalCount ?? 0,
                                "0.##") : "\\";
                            dzSupply.Weight = (supply.TotalWeight ?? 0) != 0 ? MathCalculateUtil.ToString(
                                supply.TotalWeight ?? 0,
                                "0.##") : "\\";

                            // Product rows are numbered from 1 in ProductList order. A null or
                            // empty list adds no sub-rows.
                            var jIndex = 1;
                            if (supply.ProductList != null && supply.ProductList.Count > 0)
                                foreach (var product in supply.ProductList)
                                {
                                    var item = new DzSupplyItem
                                    {
                                        Index = jIndex,
                                        Name = product.ProductName,
                                        Count = (product.ProductCount ?? 0) != 0 ? MathCalculateUtil.ToString(
                                            product.ProductCount ?? 0,
                                            "0.##") : "\\",
                                        Weight = (product.SupplyWeight ?? 0) != 0 ? MathCalculateUtil.ToString(
                                            product.SupplyWeight ?? 0,
                                            "0.##") : "\\",
                                        Price =
                                            MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                                product.SupplyPrice ?? 0, 2),
                                        Money =
                                            MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                                product.RealMoney ?? 0, 2)
                                    };
                                    jIndex++;
                                    dzSupply.DzSupplyItemList.Add(item);
                                }
                        }

                        // Each row is added to the bound collection as soon as it is complete.
                        _observedJsSupplyList.Add(dzSupply);
                    }
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result, this);
                }
            }
            finally
            {
                // Releases _loading on every path, including the early return on an empty page.
                LoadingWindow.Current.Hide();
                _loading = false;
            }
        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Escape goes through BackButton_Click, so its _loading check applies too.
            if (Keyboard.IsKeyDown(Key.Escape))
            {
                BackButton_Click(null, null);
                return;
            }
        }

        private void Search_Click(object sender, RoutedEventArgs e)
        {
            // The start and end dates become day-boundary timestamps through DateTimeUtils, then
            // the list reloads from the top.
            _st = DateTimeUtils.GetDateStartTimestamp(_headerModel.StartTime);
            _et = DateTimeUtils.GetDateEndTimestamp(_headerModel.EndTime);
            RetrieveOrders(null);
            Activate();
        }

        //总信息
        private void ResetTotalInfo(Result<List<Supply>> result)
        {
            // A conversion failure anywhere is logged. The fields set before it keep their new
            // values, and the balance update after it is skipped.
            try
            {
                var statistics = result.Statistics;
                if (statistics != null)
                {
                    // A missing key counts as 0. A zero count or weight then shows as an empty
                    // string, not "0".
                    var recordCount = statistics.ContainsKey("recordCount")
                        ? Convert.ToInt32(statistics["recordCount"])
                        : 0;
                    var productCount = statistics.ContainsKey("supplyCount")
                        ? Convert.ToDecimal(statistics["supplyCount"])
                        : 0;
                    var productWeight = statistics.ContainsKey("supplyWeight")
                        ? Convert.ToDecimal(statistics["supplyWeight"])
                        : 0;
                    var saleMoney = statistics.ContainsKey("realMoney")
                        ? Convert.ToDecimal(statistics["realMoney"])
                        : 0;
                    _bySalePage.Count = recordCount;
                    _bySalePage.ProductCountAsString = productCount == 0 ? "" :
                        MathCalculateUtil.ToString(productCount, "0.##");
                    if (productWeight == 0)
                    {
                        _bySalePage.ProductWeightAsString = "";
                    }
                    else
                    {
                        _bySalePage.ProductWeightAsString = MathCalculateUtil.ToString(productWeight, "0.##");
                        var productWeightUnit = TenantConfig.GetProductWeightUnitCode();
                        // Unit code "1" divides by 2000 and "2" by 1000, then appends the result
                        // after a slash with up to four decimals. Example: 3000 with code "1"
                        // shows "3000/1.5". Any other code shows the weight alone.
                        if (productWeightUnit == "1")
                        {
                            var weightInJin = productWeight / 2000;
                            _bySalePage.ProductWeightAsString += "/" + weightInJin.ToString("0.####");
                        }
                        else if (productWeightUnit == "2")
                        {
                            var weightInJin = productWeight / 1000;
                            _bySalePage.ProductWeightAsString += "/" + weightInJin.ToString("0.####");
                        }
                    }

                    _bySalePage.ProductMoney = saleMoney;
                }


                // The balance changes only when Others holds both keys. It is written into the
                // shared Supplier and into the text block.
                if (result.Others == null) return;
                if (!result.Others.ContainsKey("accountBalance") || !result.Others.ContainsKey("timeAccountBalance"))
                    return;
                var accountBalance = Convert.ToDecimal(result.Others["accountBalance"]);
                var timeAccountBalance = Convert.ToDecimal(result.Others["timeAccountBalance"]);
                _supplier.AccountBalance = accountBalance;
                _supplier.TimeAccountBalance = timeAccountBalance;
                SupplierAbTextBlock.Text =
                    MathCalculateUtil.RoundAsStringWithDecimalExactly(_supplier.AccountBalance ?? 0, 2);
            }
            catch (Exception e)
            {
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
            }
        }

        private void MouseLeftButton_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            var dzSupply = (DzSupply) OrderList.SelectedItem;
        }

        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            // Printing stops here when PrintUtils.CanPrint refuses.
            if (!PrintUtils.CanPrint(this)) return;

            var dzSummaryInfo = new DzSummaryInfo()
            {
                Count = _bySalePage.Count,
                ProductCountAsString = _bySalePage.ProductCountAsString,
                ProductWeightAsString = _bySalePage.ProductWeightAsString,
                ProductMoney = _bySalePage.ProductMoney
            };
            // When fewer rows are loaded than the server counted, all records are fetched for
            // printing. Example: a count of 45 with 40 rows loaded triggers a fetch; 45 of 45
            // prints the loaded rows.
            if (_bySalePage.Count != _observedJsSupplyList.Count)
            {
                RetrieveForPrint(dzSummaryInfo);
                return;
            }

            var orderList = new List<Supply>();
            foreach (var dzSupply in _observedJsSupplyList) orderList.Add(dzSupply.Supply);

            PrintUtils.PrintSupplierCkzd(orderList, _supplier, dzSummaryInfo);
        }

        private async void RetrieveForPrint(DzSummaryInfo dzSummaryInfo)
        {
            // Shares _loading with RetrieveOrders, so a print fetch and a list load never overlap.
            if (_loading) return;
            _loading = true;
            try
            {
                LoadingWindow.Current.Show(this);
                var header =
                    new Dictionary<string, string>
                    {
                        {"Bellanix-Request-Items", "product"},
                        {"Bellanix-Query-Stat", "1"}
                    };
                // One request of up to 10000 records without pid, starting from the first record
                // in the current range.
                var url = "/tenant/supplies/dz?state=1&sortType=asc&pageSize=" + 10000 + "&supplierId=" +
                          _supplier.Id + "&dzType=3";
                url += "&st=" + _st;
                url += "&et=" + _et;
                var result = await Task.Run(() => ByHttpClient.Get<List<Supply>>(url, header));
                LoadingWindow.Current.Hide();
                if (result.Code == "1")
                {
                    // Prints the fetched documents with the summary taken from the screen, not
                    // from this response.
                    PrintUtils.PrintSupplierCkzd(result.Data, _supplier, dzSummaryInfo);
                    return;
                }

                ByHttpClient.HandleErrorMessage(result, this);
            }
            finally
            {
                LoadingWindow.Current.Hide();
                _loading = false;
                // Focus returns to this window after the loading window has been hidden.
                Focus();
            }
        }

        private async void Pay(string payMode, decimal money, decimal yh, string desc, bool print)
        {
        }

        private void ListView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Events from any other source are ignored.
            var scrollViewer = e.OriginalSource as ScrollViewer;
            if (scrollViewer == null) return;
            // Distance left to the bottom. Example: extent 2000, offset 1500 and viewport 460
            // leave 40, which is within 48, so the next page loads after the last row's Id. An
            // offset of 0 never triggers a load.
            var scrollAmount = scrollViewer.ExtentHeight - scrollViewer.VerticalOffset - scrollViewer.ViewportHeight;
            if (scrollViewer.VerticalOffset > 0 && scrollAmount <= 48)
                if (_observedJsSupplyList.Count > 0)
                    if (_hasMore)
                        RetrieveOrders(_observedJsSupplyList.Last().Supply.Id);
        }

        private async void DoLoadSupply(Supply supply)
        {
            // Clicks while a detail fetch is pending are ignored; this flag is separate from
            // _loading.
            if (_onOpenDetail) return;
            _onOpenDetail = true;
            var needReload = false;
            try
            {
                LoadingWindow.Current.Show(this);
                // The /u path is requested with product and pay items.
                var result = await Task.Run(() => ByHttpClient.Get<Supply>("/tenant/supplies/" + supply.Id + "/u",
                    new Dictionary<string, string>(1)
                    {
                        {"Bellanix-Request-Items", "product,pay"}
                    }));
                LoadingWindow.Current.Hide();
                if (result.Code == "1")
                {
                    var orderSupply = result.Data;
                    if (orderSupply == null) return;
                    // A rejected document shows a message, and the list reloads in finally.
                    if (orderSupply.State == OrderStateEnum.Rejected.Code)
                    {
                        new MessageWindow("该单据已作废！", false, false, this, MessageType.Info).ShowDialog();
                        needReload = true;
                        return;
                    }

                    if (orderSupply.Id != supply.Id) //如果初始数据id和查询的数据id不一样标记 需要重新加载数据
                        needReload = true;
                    // Opened non-modally, so finally and any reload run right after it opens, not
                    // after it closes.
                    new SupplyOrderWindowMaximized(this, orderSupply).Show();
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
                // The reload runs after the flag is cleared. It does nothing if a list load is
                // already running.
                if (needReload) RetrieveOrders(null);
            }
        }

        public void Reload()
        {
            // Starts a fresh load from the top with the current range.
            RetrieveOrders(null);
        }

        private void Detail_Click(object sender, RoutedEventArgs routedEventArgs)
        {
            var btn = sender as Button;
            // The button's Tag carries its row. JH and JT go to DoLoadSupply, the four payment
            // types go to DoLoadJs, and other types do nothing.
            var dzSupply = btn.Tag as DzSupply;
            if (dzSupply == null) return;
            
            if (dzSupply.Supply.DocumentType == "JH" ||
                dzSupply.Supply.DocumentType == "JT")
            {
                DoLoadSupply(dzSupply.Supply);
            }
            else if (dzSupply.Supply.DocumentType == "GSJS" ||
                     dzSupply.Supply.DocumentType == "GSXDJS" ||
                     dzSupply.Supply.DocumentType == "GSYF" ||
                     dzSupply.Supply.DocumentType == "GSTK")
            {
                DoLoadJs(dzSupply.Supply);
            }
        }


        private async void DoLoadJs(Supply supply)
        {
            if (_onOpenDetail) return;
            _onOpenDetail = true;
            var needReload = false;
            try
            {
                // A missing supply or a blank Id shows a message without any request.
                if (supply == null ||
                    string.IsNullOrWhiteSpace(supply.Id))
                {
                    new MessageWindow("数据异常！", false, false, this, MessageType.Info).ShowDialog();
                    return;
                }

                LoadingWindow.Current.Show(this);
                // The detail is fetched without extra request headers.
                var result =
                    await Task.Run(() =>
                        ByHttpClient.Get<Supply>("/tenant/supplies/" + supply.Id));
                LoadingWindow.Current.Hide();
                if (result.Code == "1")
                {
                    if (result.Data == null) return;
                    if (OrderStateEnum.Rejected.Code == result.Data.State)
                    {
                        new MessageWindow("该单据已作废！", false, false, this, MessageType.Info).ShowDialog();
                        needReload = true;
                        return;
                    }

                    // The dialog is chosen by the fetched type; GSXDJS shares the GSJS window. A
                    // type that matches none of them opens nothing.
                    if (DocumentTypeEnum.GSTK.Code == result.Data.DocumentType)
                    {
                        new SupplierTkOrderWindow(result.Data, this).ShowDialog();
                    }
                    else if (DocumentTypeEnum.GSYF.Code == result.Data.DocumentType)
                    {
                        new SupplierYfOrderWindow(result.Data, this).ShowDialog();
                    }
                    else if (DocumentTypeEnum.GSJS.Code == result.Data.DocumentType ||
                             "GSXDJS" == result.Data.DocumentType)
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
                // Reloads only after a rejected document.
                if (needReload) RetrieveOrders(null);
            }
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            // Marked handled so the click goes no further up the tree.
            e.Handled = true;
            var btn = sender as Button;
            var dzSupply = btn.Tag as DzSupply;
            if (dzSupply == null) return;
            // Rows without HasJs open nothing; the others open a modal popup for the supply's Id.
            if (!dzSupply.HasJs) return;
            new SupplyPayListPopupWindow(this, dzSupply.Supply.Id).ShowDialog();
        }
    }
}
