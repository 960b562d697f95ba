/*
 * A WPF window that lists the documents tied to one payment supply record (matched by its Id as
 * `payId`) and can print them. The constructor fills the header labels. `Window_OnLoaded` binds
 * the list, sets the totals and starts the first page load. Scrolling near the bottom fetches
 * further 20-row pages, using the last row's `CreatedTimestamp` as the `pt` cursor. Printing
 * either reuses the rows already loaded or fetches up to 1000 rows in one request. The shared
 * `_loading` flag keeps loads, prints and closing from overlapping.
 */
using BririRia.app;
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.model;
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


namespace BririRia.supply.window
{
    /// <summary>
    /// PaySupplyListWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PaySupplyListWindow
    {
        
        private readonly Supply _supply;

        /// <summary>
        /// Rows bound to `OrderList`. Each row's `Index` keeps counting across pages, so page two
        /// continues from the last `Index` of page one.
        /// </summary>
        private readonly ObservableCollection<DzSupply> _observedSupplyList = new ObservableCollection<DzSupply>();
        /// <summary>
        /// Bound to `PageGrid`. It holds the server's total row count from the first page, the
        /// computed `PageSize` and the payment totals.
        /// </summary>
        private readonly SalePageInfo _bySalePage = new SalePageInfo();

        private readonly string _weightUnit;

        /// <summary>
        /// Set while a request runs. `RetrieveOrders`, `RetrieveForPrint` and `BackButton_Click`
        /// all return at once while it is true.
        /// </summary>
        private volatile bool _loading;
        /// <summary>
        /// Cleared once a page comes back short or empty, which stops the scroll handler from
        /// asking for more.
        /// </summary>
        private volatile bool _hasMore = true;

        public PaySupplyListWindow(Window owner, Supply supply)
        {
            InitializeComponent();
            Owner = owner;
            _supply = supply;

            _bySalePage.Show = Visibility.Hidden;
            PageGrid.DataContext = _bySalePage;

            VipNameTextBlock.Text = "供商: " + supply.SupplierName;

            // The label depends on the document type. For `GSTK` the amount label also changes and
            // `MlPanel` is hidden.
            if (supply.DocumentType == DocumentTypeEnum.GSXDJS.Code)
            {
                JsTextBlock.Text = "选单结算: " + supply.SupplyCode;
            }
            else if (supply.DocumentType == DocumentTypeEnum.GSJS.Code)
            {
                JsTextBlock.Text = "结算: " + supply.SupplyCode;
            }
            else if (supply.DocumentType == DocumentTypeEnum.GSTK.Code)
            {
                JsTextBlock.Text = "退款: " + supply.SupplyCode;
                PayMoneyTextBlock.Text = "退款金额:";
                MlPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                JsTextBlock.Text = "单号: " + supply.SupplyCode;
            }

            _weightUnit = TenantConfig.GetProductWeightUnit();
        }

        /// <summary>
        /// A null `pt` means a fresh first page: the list is cleared, scrolled to top and
        /// `_hasMore` reset. Otherwise rows are appended, numbering on from the last row (e.g. last
        /// `Index` 20, so new rows start at 21).
        /// </summary>
        private async void RetrieveOrders(long? pt)
        {
            if (_loading)
                return;

            _loading = true;

            var dataI = 0;
            if (pt == null)
            {
                _observedSupplyList.Clear();
                ScrollViewer.ScrollToTop();
                _hasMore = true;
            }
            else
            {
                if (_observedSupplyList.Count > 0)
                {
                    dataI = _observedSupplyList.Last().Index;
                }
            }

            // The loading window is hidden right after the await and again in `finally`, so it
            // also closes when the request throws.
            LoadingWindow.Current.Show(this);

            var header = new Dictionary<string, string>();
            header.Add("Bellanix-Request-Items", "product");
            // The request size is fixed at 20, matching the short-page check below. The computed
            // `_bySalePage.PageSize` is not used here.
            var url = "/tenant/supplies?st=0&et=0&sortType=asc&pageSize="
                  + 20 + "&payId=" + _supply.Id;
            if (pt != null)
            {
                url += "&pt=" + pt;
            }
            else
            {
                // Only the first page asks for a total count, and only then is `_bySalePage.Count`
                // updated.
                header["Bellanix-Query-Count"] = "1";
            }

            try
            {
                var result = await Task.Run(() => ByHttpClient.Get<List<Supply>>(url, header, true));
                LoadingWindow.Current.Hide();
                if (result.Code == "1")
                {
                    if (pt == null)
                    {
                        _bySalePage.Count = result.Total;
                    }
                    var supplyList = result.Data;
                    // An empty page ends paging and adds no rows.
                    if (supplyList == null || supplyList.Count == 0)
                    {
                        _hasMore = false;
                        return;
                    }

                    // A full page of 20 keeps paging on. A page of 13, for example, is taken as
                    // the last one.
                    if (supplyList.Count < 20)
                    {
                        _hasMore = false;
                    }
                    else
                    {
                        _hasMore = true;
                    }
                    foreach (var item in supplyList)
                    {
                        var dzOrder = new DzSupply(item, null)
                        {
                            OrderCode = item.SupplyCode,
                            CreatedTime = item.CreatedTime.GetValueOrDefault().ToString("MM-dd HH:mm:ss"),
                            QkMoney = item.QkMoney.GetValueOrDefault(),
                            QkPaidMoney = item.QkPaidMoney.GetValueOrDefault(),
                            DzSupplyItemList = new List<DzSupplyItem>(),
                            Index = ++dataI,
                        };

                        // Only `JH` and `JT` documents get money, count, weight and product lines;
                        // other types keep an empty item list. Zero counts or weights show as a
                        // backslash. Non-zero values use "0.##", so 3 shows as "3" and 2.5 as
                        // "2.5".
                        if (item.DocumentType == "JH" || item.DocumentType == "JT")
                        {
                            dzOrder.Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(item.RealMoney.GetValueOrDefault(), 2);
                            var totalCount = item.TotalCount.GetValueOrDefault();
                            dzOrder.Count = totalCount != 0 ? MathCalculateUtil.ToString(totalCount, "0.##") : "\\";
                            var totalWeight = item.TotalWeight.GetValueOrDefault();
                            dzOrder.Weight = totalWeight != 0 ? MathCalculateUtil.ToString(totalWeight, "0.##") : "\\";
                            // Product lines are numbered from 1 within each document.
                            var i = 1;
                            if (item.ProductList != null && item.ProductList.Count > 0)
                            {
                                foreach (var supplyProduct in item.ProductList)
                                {
                                    var dzOrderItem = new DzSupplyItem
                                    {
                                        Index = i,
                                        Name = supplyProduct.ProductName,
                                        Count = supplyProduct.ProductCount.GetValueOrDefault() != 0 ? MathCalculateUtil.ToString(supplyProduct.ProductCount.GetValueOrDefault(), "0.##") : "\\",
                                        Weight = supplyProduct.SupplyWeight.GetValueOrDefault() != 0 ? MathCalculateUtil.ToString(supplyProduct.SupplyWeight.GetValueOrDefault(), "0.##") : "\\",
                                        Price = MathCalculateUtil.RoundAsStringWithDecimalExactly(supplyProduct.SupplyPrice.GetValueOrDefault(),2),
                                        Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(supplyProduct.RealMoney.GetValueOrDefault(), 2),
                                    };
                                    i++;
                                    dzOrder.DzSupplyItemList.Add(dzOrderItem);
                                }
                            }
                        }
                        _observedSupplyList.Add(dzOrder);
                    }
                }
                else
                {
                    // On a non-"1" code the error is reported and the list is left unchanged.
                    ByHttpClient.HandleErrorMessage(result, this, false);
                }
            }
            finally
            {
                LoadingWindow.Current.Hide();
                // Cleared in `finally` so a failed request does not leave every later load, print
                // or close blocked. Focus then returns to this window.
                _loading = false;
                Focus();
            }

        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (_loading)
                return;

            // Bindings are detached and the list is cleared before the owner is brought forward
            // and this window closes.
            PageGrid.DataContext = null;
            OrderList.ItemsSource = null;
            HeaderGrid.DataContext = null;
            _observedSupplyList.Clear();

            Owner.Activate();
            Close();
        }

        private void Window_OnLoaded(object sender, RoutedEventArgs e)
        {
            var pageSize = (double)Application.Current.Resources["BasicFontSize"];
            // Rows per screen come from the list height divided by 2.5 times the base font size.
            // For example, 500 px with size 20 gives floor(500 / 50) = 10.
            _bySalePage.PageSize = (int)Math.Floor(OrderList.ActualHeight / (pageSize * 2.5));
            OrderList.ItemsSource = _observedSupplyList;
            ResetTotalInfo();
            // The thread-pool hop with `Dispatcher.Invoke` queues the first load back onto the UI
            // thread, where `RetrieveOrders` must touch controls.
            Task.Run(() =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    RetrieveOrders(null);
                });
            });
            
        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Checks the live keyboard state rather than `e.Key`. Null arguments are fine because
            // `BackButton_Click` does not read them.
            if (Keyboard.IsKeyDown(Key.Escape))
            {
                BackButton_Click(null, null);
            }
        }

        private void ResetTotalInfo()
        {
            try
            {
                // Totals come from the supply passed in, not from the fetched rows. Missing values
                // become 0.
                _bySalePage.PayMoney = _supply.ActualPaidMoney.GetValueOrDefault();
                _bySalePage.PayDiscountMoney = _supply.PayDiscountMoney.GetValueOrDefault();
            }
            catch (Exception ex)
            {
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
            }
        }

        private void ListView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var scrollViewer = e.OriginalSource as ScrollViewer;
            if (scrollViewer == null)
                return;

            var verticalRemain = scrollViewer.ExtentHeight - scrollViewer.VerticalOffset - scrollViewer.ViewportHeight;
            // `VerticalOffset > 0` keeps an unscrolled list from paging on its own. For example,
            // extent 1000, offset 560 and viewport 400 leave 40 px, which is within 48, so the
            // next page loads if `_hasMore` is still set.
            if (scrollViewer.VerticalOffset > 0 && verticalRemain <= 48 && _observedSupplyList.Count > 0 && _hasMore)
            {
                // The cursor is the `CreatedTimestamp` of the last loaded row, taken from the
                // underlying `Supply`.
                RetrieveOrders(_observedSupplyList.Last().Supply.CreatedTimestamp);
            }
        }

        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            if (!PrintUtils.CanPrint(this))
                return;

            var dzSummaryInfo = new DzSummaryInfo() { Count = this._bySalePage.Count };
            // When every row counted by the server is already loaded, printing uses them directly.
            // Otherwise the full set is fetched first. Both paths pass the same summary carrying
            // the server total.
            if (_bySalePage.Count != _observedSupplyList.Count)
            {
                RetrieveForPrint(dzSummaryInfo);
            }
            else
            {
                var supplyList = new List<Supply>();
                foreach (var dzSupply in _observedSupplyList)
                {
                    supplyList.Add(dzSupply.Supply);
                }
                PrintUtils.PrintSupplierJsjh(supplyList, dzSummaryInfo, _supply);
            }
        }

        /// <summary>
        /// A single request with page size 1000 and the stat header, without a cursor, whose data
        /// goes straight to printing. It shares `_loading`, so a print pressed during a page load
        /// does nothing.
        /// </summary>
        private async void RetrieveForPrint(DzSummaryInfo dzSummaryInfo)
        {
            if (_loading)
                return;

            _loading = true;

            LoadingWindow.Current.Show(this);

            var header = new Dictionary<string, string>();
            header.Add("Bellanix-Request-Items", "product");
            header["Bellanix-Query-Stat"] = "1";
            var url = "/tenant/supplies?st=0&et=0&sortType=asc&pageSize=" + 1000 + "&payId=" + _supply.Id;

            try
            {
                var result = await Task.Run(() => ByHttpClient.Get<List<Supply>>(url, header, true));
                LoadingWindow.Current.Hide();
                if (result.Code == "1")
                {
                    // `result.Data` is passed as is, with no check for null or empty.
                    PrintUtils.PrintSupplierJsjh(result.Data, dzSummaryInfo, this._supply);
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result, this, false);
                }
            }
            finally
            {
                LoadingWindow.Current.Hide();
                _loading = false;
                Focus();
            }

        }
    }
}
