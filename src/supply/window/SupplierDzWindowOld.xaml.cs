/*
 * Lists one supplier's supply documents for a time range, loads more pages as the list is
 * scrolled, and lets the user print the documents or open one in a detail window. RetrieveOrders
 * builds a query URL from the supplier id and the optional _st/_et millisecond range. It fetches
 * one page on a background task and turns each Supply into a DzSupply row, whose item lines depend
 * on the document type code. A call without a pid restarts the list and refreshes totals and
 * balance through ResetTotalInfo; a call with the last row's id appends the page after it. The
 * _loading flag keeps list and print fetches from overlapping, and _onOpenDetail does the same for
 * the two detail loaders, which reload the list when a document comes back rejected.
 */
using BririRia.app;
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.utils;
using BririRia.confirm.window;
using BririRia.print.utils;
using BririRia.result;
using BririRia.supply.model;
using BririRia.tenant.model;
using BririRia.vip.model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BririRia.common.model;
using BririRia.print.model;
using BririRia.sale.model;

namespace BririRia.supply.window
{
    /// <summary>
    /// SupplierDzWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SupplierDzWindowOld : Window
    {
        /// <summary>
        /// Rows bound to OrderList in Window_OnLoaded; cleared on a fresh query and appended to by
        /// paging, with each row's Index continuing the numbering of the page before it.
        /// </summary>
        private readonly ObservableCollection<DzSupply> _observedJsSupplyList = new ObservableCollection<DzSupply>();

        /// <summary>
        /// Start of the query range in milliseconds. It stays null until a search sets it or the
        /// first unfiltered response supplies St, and from then on it is sent as st on every list
        /// and print request.
        /// </summary>
        private long? _st;

        /// <summary>
        /// End of the query range in milliseconds, always set together with _st.
        /// </summary>
        private long? _et;

        /// <summary>
        /// Summary and paging model bound to PageGrid. It holds the PageSize computed at load and
        /// the totals written by ResetTotalInfo; PrintButton_Click compares its Count with the rows
        /// loaded so far.
        /// </summary>
        private readonly SalePageInfo _bySalePage = new SalePageInfo();

        /// <summary>
        /// Supplier whose documents are listed; its Id goes into every query, and its balances are
        /// overwritten from fresh-load responses.
        /// </summary>
        private readonly Supplier _supplier;

        /// <summary>
        /// Bound to HeaderGrid; Search_Click reads its StartTime and EndTime, and RetrieveOrders
        /// writes them back from _st/_et.
        /// </summary>
        private readonly HeaderModel _headerModel = new HeaderModel();

        /// <summary>
        /// 商品单位
        /// </summary>
        private readonly string _weightUnit;

        /// <summary>
        /// Set while RetrieveOrders or RetrieveForPrint runs; both return at once if it is already
        /// set, and BackButton_Click ignores clicks so the window is not closed in the middle of a
        /// fetch.
        /// </summary>
        private volatile bool _loading;
        /// <summary>
        /// Found lazily on the first fresh load and then reused to scroll back to the top.
        /// </summary>
        private volatile ScrollViewer _orderListScrollViewer;
        /// <summary>
        /// Cleared when a page returns fewer than 20 records or none; ListView_ScrollChanged only
        /// asks for more rows while it is set.
        /// </summary>
        private volatile bool _hasMore = true;

        /// <summary>
        /// Guards DoLoadSupply and DoLoadJs, so a second Detail click while one document is loading
        /// is ignored.
        /// </summary>
        private volatile bool _onOpenDetail;

        /// <summary>
        /// Binds the models and hides the paging panel before any load runs, then shows the
        /// supplier name and its balance rounded to 2 decimals, a null balance counting as 0.
        /// </summary>
        public SupplierDzWindowOld(Window owner, Supplier supplier)
        {
            InitializeComponent();
            Owner = owner;
            _supplier = supplier;
            _bySalePage.Show = Visibility.Hidden;
            PageGrid.DataContext = _bySalePage;
            HeaderGrid.DataContext = _headerModel;

            _weightUnit = TenantConfig.GetProductWeightUnit();

            VipNameTextBlock.Text = "供商: " + supplier.SupplierName;
            SupplierAbTextBlock.Text = MathCalculateUtil.RoundAsStringWithDecimalExactly(supplier.AccountBalance.GetValueOrDefault(), 2);
        }

        /// <summary>
        /// Ignored while a fetch runs; otherwise it unbinds the controls, empties the rows and
        /// hands focus back to the owner before closing.
        /// </summary>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (_loading) return;
            PageGrid.DataContext = null;
            OrderList.ItemsSource = null;
            HeaderGrid.DataContext = null;
            _observedJsSupplyList.Clear();
            Owner.Activate();
            Close();
        }

        /// <summary>
        /// Page size assumes each row is 2.5 times the base font size; for example, a 500-unit-high
        /// list with font size 16 gives floor(500 / 40) = 12.
        /// </summary>
        private void Window_OnLoaded(object sender, RoutedEventArgs e)
        {
            var appBasicFontSize = (double) Application.Current.Resources["BasicFontSize"];
            _bySalePage.PageSize = (int) Math.Floor(OrderList.ActualHeight/(appBasicFontSize*2.5));

            OrderList.ItemsSource = _observedJsSupplyList;
            // The load is queued through a background task that marshals straight back to the
            // dispatcher, so RetrieveOrders, which touches controls and the bound collection, runs
            // on the UI thread.
            Task.Run(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    RetrieveOrders();
                });
            });
        }

        /// <summary>
        /// With pid null the list is rebuilt from the first page; with a pid, which is the id of
        /// the last loaded row, the page after that document is appended.
        /// </summary>
        private async void RetrieveOrders(string pid = null)
        {
            if (_loading) return;
            try
            {
                _loading = true;
                // Numbering carries on from the last row; if it has Index 20, the next page starts
                // at 21.
                int index = 0;
                if (pid == null)
                {
                    _observedJsSupplyList.Clear();
                    if (_orderListScrollViewer == null)
                    {
                        _orderListScrollViewer = ControlHelper.GetScrollViewer(OrderList);
                    }
                    _orderListScrollViewer.ScrollToTop();
                    _hasMore = true;
                }
                else if (_observedJsSupplyList.Count > 0)
                {
                    var last = _observedJsSupplyList.Last();
                    index = last.Index;
                }
                // Once a range is known, the header shows it before the request goes out.
                if (_st != null)
                {
                    _headerModel.StartTime = DateTimeUtils.ConvertToDateTimeFromMillisecond(_st.GetValueOrDefault());
                    _headerModel.EndTime = DateTimeUtils.ConvertToDateTimeFromMillisecond(_et.GetValueOrDefault());
                }

                LoadingWindow.Current.Show(this);
                // The request-items header asks for product data so ProductList is filled; on
                // fresh loads a stat header is added as well, which is what brings back Statistics
                // and Others for ResetTotalInfo.
                var header = new Dictionary<string, string>() { { "Bellanix-Request-Items", "product"} };
                // The page size in the URL is 20, and the check below treats any shorter page as
                // the last one.
                var url = "/tenant/supplies/dz?state=1&sortType=asc&pageSize=" + 20 + "&supplierId=" + _supplier.Id + "&dzType=0";
                if (_st != null) url += "&st=" + _st;
                if(_et != null) url += "&et=" + _et;
                if (pid != null)
                {
                    url += "&pid=" + pid;
                }
                else
                {
                    header["Bellanix-Query-Stat"] = "1";
                }

                // The HTTP call runs on the thread pool; the await resumes on the UI thread, so
                // the collection is only changed there.
                var task = Task.Run((() => ByHttpClient.Get<List<Supply>>(url, header, true)));
                var result = await task;
                // Hidden here as soon as the response arrives, and again in finally so that an
                // exception still hides it.
                LoadingWindow.Current.Hide();

                // Code "1" means success; any other code goes to HandleErrorMessage and leaves the
                // rows as they were.
                if (result.Code == "1")
                {
                    if (pid == null)
                    {
                        // Totals are only refreshed on a fresh load, because only that request
                        // sent the stat header.
                        ResetTotalInfo(result);
                    }

                    var records = result.Data;
                    // An empty page ends paging; on a fresh load the list then stays empty, since
                    // it was already cleared.
                    if (records == null || records.Count == 0)
                    {
                        _hasMore = false;
                        return;
                    }

                    // A full page of 20 means more may follow; 13 records, for example, marks the
                    // last page.
                    if (records.Count < 20){
                        _hasMore = false;
                    } else
                    {
                        _hasMore = true;
                    }
                    // When nothing fixed the range, the server's St/Et is adopted, so later pages
                    // and printing use the same range and the header displays it. If a conversion
                    // throws, _st/_et stay set but the header keeps its old dates.
                    if (pid == null && _st == null)
                    {
                        if (result.St != null)
                        {
                            try
                            {
                                _st = result.St;
                                _et = result.Et;
                                _headerModel.StartTime =
                                    DateTimeUtils.ConvertToDateTimeFromMillisecond(_st.GetValueOrDefault());
                                _headerModel.EndTime = DateTimeUtils.ConvertToDateTimeFromMillisecond(_et.GetValueOrDefault());
                            }
                            catch (Exception)
                            {
                                // ignored
                            }
                        }
                    }

                    foreach (var supply in records)
                    {
                        // Each row keeps its source Supply for printing and detail lookups; a null
                        // CreatedTime is formatted as the default DateTime.
                        var jsSupply = new DzSupply(supply, _supplier)
                        {
                            DocumentTypeAsString = DocumentTypeEnum.FromCode(supply.DocumentType).Name,
                            OrderCode = supply.SupplyCode,
                            CreatedDate = supply.CreatedTime.GetValueOrDefault().ToString("MM-dd"),
                            CreatedTime = supply.CreatedTime.GetValueOrDefault().ToString("MM-dd HH:mm:ss"),
                            QkMoney = supply.QkMoney ?? 0,
                            QkPaidMoney = supply.QkPaidMoney ?? 0,

                            DzSupplyItemList = new List<DzSupplyItem>(),
                            Index = ++index // 序号
                        };
                        // Rows with these codes get payment lines: an optional 抹零 line when
                        // PayDiscountMoney is non-zero, then one line named by ZFFS carrying
                        // ActualPaidMoney. For example, a discount of 0.5 gives the 抹零 line as 1
                        // and the payment line as 2; with no discount the payment line is 1.
                        if (supply.DocumentType == "GSJS" || supply.DocumentType == "GSXDJS" || supply.DocumentType == "GSYF" || supply.DocumentType == "GSTK")
                        {
                            var j = 1;
                            if (supply.PayDiscountMoney.GetValueOrDefault() != 0)
                            {
                                jsSupply.DzSupplyItemList.Add(new DzSupplyItem
                                {
                                    Index = j,
                                    Name = "抹零",
                                    PayMoney = MathCalculateUtil.RoundAsStringWithDecimalExactly(supply.PayDiscountMoney.GetValueOrDefault(), 2)
                                });
                                j++;
                            }

                            // GSXDJS rows replace the label taken from DocumentTypeEnum with 结算.
                            if (supply.DocumentType == "GSXDJS")
                            {
                                jsSupply.DocumentTypeAsString = "结算";
                            }
                            jsSupply.DzSupplyItemList.Add(new DzSupplyItem
                            {
                                Index = j,
                                Name = supply.ZFFS,
                                PayMoney = MathCalculateUtil.RoundAsStringWithDecimalExactly(supply.ActualPaidMoney.GetValueOrDefault(), 2)
                            });
                        }
                        else if (supply.DocumentType == "JH" || supply.DocumentType == "JT")
                        {
                            // JH/JT rows show their money, count and weight, and a zero count or
                            // weight is shown as a backslash rather than 0.
                            jsSupply.Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(supply.RealMoney.GetValueOrDefault(), 2);
                            jsSupply.Count = supply.TotalCount.GetValueOrDefault() != 0 ? MathCalculateUtil.ToString(supply.TotalCount.GetValueOrDefault(), "0.##") : "\\";
                            jsSupply.Weight = supply.TotalWeight.GetValueOrDefault() != 0 ? MathCalculateUtil.ToString(supply.TotalWeight.GetValueOrDefault(), "0.##") : "\\";

                            // One item line per product, numbered from 1; a null or empty
                            // ProductList leaves the row with no item lines.
                            var k = 1;
                            if (supply.ProductList != null && supply.ProductList.Count > 0)
                            {
                                foreach (var supplyProduct in supply.ProductList)
                                {
                                    var dzSupplyItem = new DzSupplyItem()
                                    {
                                        Index = k,
                                        Name = supplyProduct.ProductName,
                                        Count = supplyProduct.ProductCount.GetValueOrDefault() != 0 ? MathCalculateUtil.ToString(supplyProduct.ProductCount.GetValueOrDefault(), "0.##") : "\\",
                                        Weight = supplyProduct.SupplyWeight.GetValueOrDefault() != 0 ? MathCalculateUtil.ToString(supplyProduct.SupplyWeight.GetValueOrDefault(), "0.##") : "\\",
                                        Price = MathCalculateUtil.RoundAsStringWithDecimalExactly(supplyProduct.SupplyPrice.GetValueOrDefault(), 2),
                                        Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(supplyProduct.RealMoney.GetValueOrDefault(), 2)
                                    };
                                    k++;
                                    jsSupply.DzSupplyItemList.Add(dzSupplyItem);
                                }
                            }
                        }

                        // Rows with any other code are added with only the base fields and no item
                        // lines.
                        _observedJsSupplyList.Add(jsSupply);
                    }
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result, this);
                }
            }
            finally
            {
                // Always clears the flag, even after an exception, so later loads are not blocked.
                LoadingWindow.Current.Hide();
                _loading = false;
            }
        }

        /// <summary>
        /// Escape acts like the Back button, and is likewise ignored while a fetch runs.
        /// </summary>
        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Escape))
            {
                BackButton_Click(null, null);
            }
        }

        /// <summary>
        /// Turns the header dates into the start of the first day and the end of the last day in
        /// milliseconds and starts a fresh load. Because _st is now set, the server's range is not
        /// adopted.
        /// </summary>
        private void Search_Click(object sender, RoutedEventArgs e)
        {
            _st = DateTimeUtils.GetDateStartTimestamp(_headerModel.StartTime);
            _et = DateTimeUtils.GetDateEndTimestamp(_headerModel.EndTime);
            RetrieveOrders();
            Activate();
        }

        /// <summary>
        /// Missing statistic keys count as 0, and a zero count or weight is shown as an empty
        /// string. Any conversion error is logged, and updates made before it stay in place.
        /// </summary>
        private void ResetTotalInfo(Result<List<Supply>> result)
        {
            try
            {
                var statistics = result.Statistics;
                if (statistics != null)
                {
                    int recordCount = statistics.ContainsKey("recordCount") ? Convert.ToInt32(statistics["recordCount"]) : 0;
                    decimal supplyCount = statistics.ContainsKey("supplyCount") ? Convert.ToDecimal(statistics["supplyCount"]) : 0;
                    decimal supplyWeight = statistics.ContainsKey("supplyWeight") ? Convert.ToDecimal(statistics["supplyWeight"]) : 0;
                    decimal realMoney = statistics.ContainsKey("realMoney") ? Convert.ToDecimal(statistics["realMoney"]) : 0;

                    _bySalePage.Count = recordCount;
                    _bySalePage.ProductCountAsString = supplyCount == 0 ? "" : MathCalculateUtil.ToString(supplyCount, "0.##");
                    if (supplyWeight == 0)
                    {
                        _bySalePage.ProductWeightAsString = "";
                    }
                    else
                    {
                        _bySalePage.ProductWeightAsString = MathCalculateUtil.ToString(supplyWeight, "0.##");
                        // Depending on the tenant's weight unit code, the weight string gets a
                        // second figure: the weight divided by 2000 for code "1" or by 1000 for
                        // code "2". For example, 5000 with code "1" becomes "5000/2.5"; other
                        // codes add nothing.
                        var weightUnitCode = TenantConfig.GetProductWeightUnitCode();
                        if (weightUnitCode == "1")
                        {
                            var ww = supplyWeight / 2000;
                            _bySalePage.ProductWeightAsString += "/" + ww.ToString("0.####");
                        }
                        else if (weightUnitCode == "2")
                        {
                            var ww = supplyWeight / 1000;
                            _bySalePage.ProductWeightAsString += "/" + ww.ToString("0.####");
                        }
                    }
                    _bySalePage.ProductMoney = realMoney;
                }

                // Without Others or an accountBalance entry the shown balance is left as it was;
                // timeAccountBalance is only read once accountBalance has been applied.
                if (result.Others == null)
                {
                    return;
                }

                if (!result.Others.ContainsKey("accountBalance"))
                {
                    return;
                }

                var ab = Convert.ToDecimal(result.Others["accountBalance"]);
                _supplier.AccountBalance = ab;
                SupplierAbTextBlock.Text = MathCalculateUtil.RoundAsStringWithDecimalExactly(_supplier.AccountBalance.GetValueOrDefault(), 2);
                if (!result.Others.ContainsKey("timeAccountBalance"))
                {
                    return;
                }
                var tab = Convert.ToDecimal(result.Others["timeAccountBalance"]);
                _supplier.TimeAccountBalance = tab;
            }
            catch (Exception e)
            {
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
            }
        }

        private void MouseLeftButton_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            var item = (DzSupply) OrderList.SelectedItem;

        }

        /// <summary>
        /// The summary is copied from the current totals. If the totals report more records than
        /// are loaded, every document is fetched in one request for printing; otherwise the loaded
        /// rows' Supply objects are printed directly.
        /// </summary>
        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            if (!PrintUtils.CanPrint(this)) return;
            var summaryInfo = new DzSummaryInfo {
                Count = _bySalePage.Count,
                ProductCountAsString = _bySalePage.ProductCountAsString,
                ProductWeightAsString = _bySalePage.ProductWeightAsString,
                ProductMoney = _bySalePage.ProductMoney
            };
            if(_bySalePage.Count != _observedJsSupplyList.Count)
            {
                RetrieveForPrint(summaryInfo);
                return;
            }

            var supplies = new List<Supply>();
            foreach (var js in _observedJsSupplyList)
            {
                supplies.Add(js.Supply);
            }
            PrintUtils.PrintSupplierDz(supplies, _supplier, summaryInfo);
        }

        /// <summary>
        /// Uses the same range as the list but asks for up to 10000 records with dzType=2 and the
        /// stat header. It shares _loading with RetrieveOrders, so printing and paging cannot
        /// overlap, and it returns focus to the window afterwards.
        /// </summary>
        private async void RetrieveForPrint(DzSummaryInfo dzSummaryInfo)
        {
            if (_loading) return;
            try
            {
                _loading = true;

                LoadingWindow.Current.Show(this);
                var header = new Dictionary<string, string>() { { "Bellanix-Request-Items", "product" } };
                var url = "/tenant/supplies/dz?state=1&sortType=asc&pageSize=10000&supplierId=" + _supplier.Id + "&dzType=2";
                if (_st != null) url += "&st=" + _st;
                if (_et != null) url += "&et=" + _et;
                header["Bellanix-Query-Stat"] = "1";

                var task = Task.Run((() => ByHttpClient.Get<List<Supply>>(url, header, true)));
                var result = await task;
                LoadingWindow.Current.Hide();

                if (result.Code == "1")
                {
                    PrintUtils.PrintSupplierDz(result.Data, _supplier, dzSummaryInfo);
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
                Focus();
            }
        }

        private async void Pay(string payMode, decimal money, decimal yh, string desc, bool print)
        {
        }

        /// <summary>
        /// d is the distance left to the bottom; for example, an extent of 1000, an offset of 560
        /// and a viewport of 400 give 40, which is within 48, so the page after the last row's
        /// Supply.Id is requested. A zero offset never triggers a load, and repeated events during
        /// a fetch are dropped by _loading.
        /// </summary>
        private void ListView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var scrollViewer = e.OriginalSource as ScrollViewer;
            if (scrollViewer == null) return;
            var d = scrollViewer.ExtentHeight - scrollViewer.VerticalOffset - scrollViewer.ViewportHeight;
            if (scrollViewer.VerticalOffset > 0 && d <= 48 && _observedJsSupplyList.Count > 0 && _hasMore)
            {
                RetrieveOrders(_observedJsSupplyList.Last().Supply.Id);
            }
        }

        /// <summary>
        /// The row comes from the button's Tag. JH/JT documents open through DoLoadSupply and the
        /// payment codes through DoLoadJs; other codes do nothing.
        /// </summary>
        private void Detail_Click(object sender, RoutedEventArgs e)
        {
            var dzSupply = (sender as Button).Tag as DzSupply;
            if (dzSupply == null) return;

            if (dzSupply.Supply.DocumentType == "JH" || dzSupply.Supply.DocumentType == "JT")
            {
                DoLoadSupply(dzSupply.Supply);
            }
            else if (dzSupply.Supply.DocumentType == "GSJS" || dzSupply.Supply.DocumentType == "GSXDJS" || dzSupply.Supply.DocumentType == "GSYF" || dzSupply.Supply.DocumentType == "GSTK")
            {
                DoLoadJs(dzSupply.Supply);
            }
        }

        /// <summary>
        /// Loads the document together with its product and pay data. A rejected document shows a
        /// notice and reloads the list. If the server returns a different id, the detail window
        /// still opens, and because Show does not block, the reload in finally runs while that
        /// window is open.
        /// </summary>
        private async void DoLoadSupply(Supply supply)
        {
            if (_onOpenDetail) return;
            bool f5 = false;
            try
            {
                _onOpenDetail = true;

                LoadingWindow.Current.Show(this);
                var task = Task.Run((() => ByHttpClient.Get<Supply>("/tenant/supplies/" + supply.Id + "/u",
                    new Dictionary<string, string>(1) { { "Bellanix-Request-Items", "product,pay" }}, true)));
                var result = await task;
                LoadingWindow.Current.Hide();

                if (result.Code == "1")
                {
                    var loaded = result.Data;
                    if (loaded == null) return;
                    if (loaded.State == OrderStateEnum.Rejected.Code)
                    {
                        var messageWindow = new MessageWindow("该单据已作废！", false, false, this, MessageType.Info);
                        messageWindow.ShowDialog(false);
                        f5 = true;
                        return;
                    }
                    if (loaded.Id != supply.Id)
                    {
                        f5 = true;
                    }
                    new SupplyOrderWindowMaximized(this, loaded).Show();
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
                if (f5)
                {
                    RetrieveOrders();
                }
            }
        }

        /// <summary>
        /// Fetches the document and opens the modal window that matches its type code; finally runs
        /// only after that window closes. Only a rejected document triggers a reload.
        /// </summary>
        private async void DoLoadJs(Supply supply)
        {
            if (_onOpenDetail) return;
            bool f5 = false;
            try
            {
                _onOpenDetail = true;
                // A missing or blank id shows a message and sends no request.
                if (supply == null || string.IsNullOrWhiteSpace(supply.Id))
                {
                    var messageWindow = new MessageWindow("数据异常！", false, false, this, MessageType.Info);
                    messageWindow.ShowDialog(false);
                    return;
                }

                LoadingWindow.Current.Show(this);
                var task = Task.Run((() => ByHttpClient.Get<Supply>("/tenant/supplies/" + supply.Id, null, true)));
                var result = await task;
                LoadingWindow.Current.Hide();

                if (result.Code == "1")
                {
                    if (result.Data == null) return;
                    if (OrderStateEnum.Rejected.Code == result.Data.State)
                    {
                        var messageWindow = new MessageWindow("该单据已作废！", false, false, this, MessageType.Info);
                        messageWindow.ShowDialog(false);
                        f5 = true;
                        return;
                    }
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
                if (f5)
                {
                    RetrieveOrders();
                }
            }
        }

        /// <summary>
        /// Starts a fresh load with the current range, like a search without changing the dates; it
        /// is ignored while another fetch runs.
        /// </summary>
        public void Reload()
        {
            RetrieveOrders();
        }
    }
}
