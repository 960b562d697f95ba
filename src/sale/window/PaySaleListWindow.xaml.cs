/*
 * Shows the sales linked to one payment, matched by its Id as payId, in a paged list that loads
 * more as the user scrolls, and lets the user print them. On load the window sizes a page, binds
 * the list and summary, then calls RetrieveOrders with no cursor. Scrolling near the bottom calls
 * it again with the last row's CreatedTimestamp as the cursor. RetrieveOrders turns each returned
 * Sale into a DzSale whose detail rows depend on the document type. The volatile _loading flag is
 * shared by RetrieveOrders, RetrieveForPrint and BackButton_Click, so only one request runs at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BririRia.app;
using BririRia.basket.model;
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.model;
using BririRia.common.utils;
using BririRia.confirm.window;
using BririRia.print.utils;
using BririRia.sale.model;
using BririRia.tenant.model;
using BririRia.vip.model;
using DataFormats = System.Windows.DataFormats;
using DragEventArgs = System.Windows.DragEventArgs;
using Task = System.Threading.Tasks.Task;

namespace BririRia.sale.window
{
    public partial class PaySaleListWindow
    {
        /// <summary>
        /// Rows bound to OrderList in Window_OnLoaded. A fresh load (null cursor) clears them and
        /// scrolling appends to them. Each DzSale keeps its source Sale, which printing and the
        /// scroll cursor read.
        /// </summary>
        private readonly ObservableCollection<DzSale> _observedJsSaleList = new ObservableCollection<DzSale>();
        private readonly Sale _sale;
        private readonly string _weightUnit;

        /// <summary>
        /// Data context of PageGrid: holds the page size, the total count reported with the first
        /// page, and the payment totals set by ResetTotalInfo.
        /// </summary>
        private readonly SalePageInfo _bySalePage = new SalePageInfo();
        /// <summary>
        /// Set from the size of the last page received; ListView_ScrollChanged asks for more only
        /// while this is true, and a fresh load resets it.
        /// </summary>
        private volatile bool _hasMore = true;
        /// <summary>
        /// True while a request is in flight; the two fetch methods return at once if it is set,
        /// and the back button is ignored.
        /// </summary>
        private volatile bool _loading;

        /// <summary>
        /// The owner is reactivated on close, so it must be the window to return to. The header
        /// labels come from the sale's document type.
        /// </summary>
        public PaySaleListWindow(Window owner, Sale sale)
        {
            InitializeComponent();
            Owner = owner;
            _sale = sale;
            // The paging panel starts hidden; nothing in this class shows it.
            _bySalePage.Show = Visibility.Hidden;
            PageGrid.DataContext = _bySalePage;
            VipNameTextBlock.Text = "客户: " + sale.VipName;
            if (sale.DocumentType == BririRia.common.byenum.DocumentTypeEnum.HYXDJS.Code)
                JsTextBlock.Text = "选单结算: " + sale.SaleCode;
            else if (sale.DocumentType == BririRia.common.byenum.DocumentTypeEnum.HYTK.Code)
            {
                // For the refund type the money label is reworded and YhPanel is collapsed; the
                // other types keep the XAML defaults.
                JsTextBlock.Text = "退款: " + sale.SaleCode;
                PayMoneyTextBlock.Text = "退款金额:";
                YhPanel.Visibility = Visibility.Collapsed;
            }
            else if (sale.DocumentType == BririRia.common.byenum.DocumentTypeEnum.HYJS.Code)
                JsTextBlock.Text = "结算: " + sale.SaleCode;
            else
                JsTextBlock.Text = "单号: " + sale.SaleCode;
            _weightUnit = TenantConfig.GetProductWeightUnit();
        }

        /// <summary>
        /// Ignored while loading, so the window is not closed while a fetch still has a response to
        /// handle in its finally block. Bindings are cleared before Close, and the owner is
        /// activated so focus returns to it.
        /// </summary>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (_loading) return;
            PageGrid.DataContext = null;
            OrderList.ItemsSource = null;
            HeaderGrid.DataContext = null;
            _observedJsSaleList.Clear();
            Owner.Activate();
            Close();
        }

        private void Window_OnLoaded(object sender, RoutedEventArgs e)
        {
            //计算一页条数
            var fontSize = (double) Application.Current.Resources["BasicFontSize"];
            // Assumes each row is about 2.5 times the base font tall. Example: list height 500 and
            // font size 16 give floor(500 / 40) = 12.
            _bySalePage.PageSize = (int) Math.Floor(OrderList.ActualHeight / (fontSize * 2.5));

            OrderList.ItemsSource = _observedJsSaleList;

            ResetTotalInfo();

            // Dispatcher.Invoke runs RetrieveOrders on the UI thread, which it needs because it
            // touches the list, the scroll viewer and the loading window.
            Task.Run((() => { Dispatcher.Invoke(() => { RetrieveOrders(default(long?)); }); }));
        }

        /// <summary>
        /// A null pt starts a fresh load. Any other value is the CreatedTimestamp of the last
        /// loaded sale, and the server returns the sales after it in ascending order.
        /// </summary>
        private async void RetrieveOrders(long? pt)
        {
            if (_loading) return;
            _loading = true;

            var index = 0;
            if (pt == null)
            {
                _observedJsSaleList.Clear();

                ScrollViewer.ScrollToTop();

                _hasMore = true;
            }
            else
            {
                // Numbering continues from the last row; if it has Index 20, the new rows get 21,
                // 22 and so on.
                if (_observedJsSaleList.Count > 0) index = _observedJsSaleList.Last().Index;
            }

            LoadingWindow.Current.Show(this);

            var header = new Dictionary<string, string>();
            // Asks the server to include the product, sz and basket sublists, which the type
            // branches below read as ProductList, SzList and BasketItemList.
            header.Add("Bellanix-Request-Items", "product,sz,basket");

            // The page size is fixed at 20, matching the "< 20" check that ends paging.
            var url = "/tenant/sales?st=0&et=0&sortType=asc&pageSize=" +
                      20 + "&payId=" + _sale.Id;
            // The count header is sent only for the first page, so Total is read only there (see
            // the pt == null check below).
            if (pt != null) url += "&pt=" + pt;
            else
                header["Bellanix-Query-Count"] = "1";
            // The HTTP call runs on the thread pool. The continuation returns to the UI thread
            // because this method was started from the dispatcher.
            var getResult = await Task.Run(() => ByHttpClient.Get<List<Sale>>(url, header));

            try
            {
                LoadingWindow.Current.Hide();
                // "1" is the only code treated as success; anything else goes to
                // HandleErrorMessage.
                if (getResult.Code == "1")
                {
                    if (pt == null) _bySalePage.Count = getResult.Total;

                    var saleList = getResult.Data;
                    // An empty or missing page ends paging. The early return still runs the
                    // finally block, which clears _loading.
                    if (saleList == null || saleList.Count == 0)
                    {
                        _hasMore = false;
                        return;
                    }
                    else if (saleList.Count < 20) //当前页数少于20条
                        _hasMore = false;
                    else
                        _hasMore = true;

                    foreach (var sale in saleList)
                    {
                        // A missing CreatedTime formats as the default DateTime, "01-01 00:00:00";
                        // missing money values become 0.
                        var dzSale = new DzSale(sale, null)
                        {
                            OrderCode = sale.SaleCode,
                            CreatedTime = sale.CreatedTime.GetValueOrDefault().ToString("MM-dd HH:mm:ss"),
                            QkMoney = sale.QkMoney.GetValueOrDefault(),
                            QkPaidMoney = sale.QkPaidMoney.GetValueOrDefault(),
                            DzSaleItemList = new List<DzSaleItem>()
                        };
                        index++;
                        dzSale.Index = index;

                        // For SY and TY, the money is RealMoney and there is one row per basket
                        // item. A positive BasketCount gets the first label; zero or negative gets
                        // the second.
                        if (sale.DocumentType == "SY" || sale.DocumentType == "TY")
                        {
                            dzSale.Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                sale.RealMoney.GetValueOrDefault(),
                                2);
                            if (sale.BasketItemList != null && sale.BasketItemList.Count > 0)
                            {
                                var i = 1;
                                foreach (var basketItem in sale.BasketItemList)
                                {
                                    var dzSaleItem = new DzSaleItem
                                    {
                                        Index = i,
                                        Name = basketItem.BasketCount.GetValueOrDefault() > 0 ? "押筐" : "来筐",
                                        Count =
                                            MathCalculateUtil.ToString(basketItem.BasketCount.GetValueOrDefault(),
                                                "0.##"),
                                        Price =
                                            MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                                basketItem.UnitBasketPrice.GetValueOrDefault(), 2),
                                        Money =
                                            MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                                basketItem.BasketMoney.GetValueOrDefault(), 2)
                                    };
                                    dzSale.DzSaleItemList.Add(dzSaleItem);
                                    i++;
                                }
                            }
                        }
                        else if (sale.DocumentType == "HYQK")
                        {
                            // For HYQK there is a single detail row that repeats the sale's
                            // RealMoney.
                            dzSale.Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                sale.RealMoney.GetValueOrDefault(),
                                2);
                            dzSale.DzSaleItemList.Add(new DzSaleItem
                            {
                                Index = 1,
                                Name = "历史欠款",
                                Money =
                                    MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                        sale.RealMoney.GetValueOrDefault(), 2)
                            });
                        }
                        else if (sale.DocumentType == "XS" || sale.DocumentType == "XT")
                        {
                            // For XS and XT, the money is TotalRealMoney, and the product, basket
                            // and sz sublists each add rows.
                            dzSale.Money =
                                MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                    sale.TotalRealMoney.GetValueOrDefault(),
                                    2);
                            // Example: TotalCount 5 and UnpackTotalCount 2.5 give "5(2.5)"; with
                            // only the unpack value set the result is "0(2.5)". When both are zero
                            // the backslash placeholder is shown.
                            if (sale.UnpackTotalCount.GetValueOrDefault() != 0 ||
                                sale.TotalCount.GetValueOrDefault() != 0)
                            {
                                dzSale.Count = MathCalculateUtil.ToString(sale.TotalCount.GetValueOrDefault(),
                                                   "0.##") ?? "";
                                if (sale.UnpackTotalCount.GetValueOrDefault() != 0)
                                    dzSale.Count += "(" +
                                                    MathCalculateUtil.ToString(sale.UnpackTotalCount.GetValueOrDefault(),
                                                        "0.##") +
                                                    ")";
                            }
                            else
                                dzSale.Count = @"\";

                            // Packed and unpacked weights are added: 10 + 2.25 shows "12.25", and
                            // a zero total shows the backslash placeholder.
                            var totalWeight = sale.TotalWeight.GetValueOrDefault() +
                                              sale.UnpackTotalWeight.GetValueOrDefault();
                            dzSale.Weight = totalWeight != 0
                                ? MathCalculateUtil.ToString(totalWeight, "0.##")
                                : @"\";
                            // One counter numbers the product, basket and sz rows in turn, so
                            // their indexes run on without restarting.
                            var i = 1;
                            if (sale.ProductList != null && sale.ProductList.Count > 0)
                                foreach (var product in sale.ProductList)
                                {
                                    var dzSaleItem = new DzSaleItem
                                    {
                                        Index = i,
                                        Name = product.ProductName,
                                        Price =
                                            MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                                product.ProductPrice.GetValueOrDefault(), 2),
                                        Money =
                                            MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                                product.RealMoney.GetValueOrDefault(), 2)
                                    };
                                    i++;
                                    // For unpacked products, UnpackCount goes into Count in mode
                                    // 22 and into Weight in mode 21, with the other field set to
                                    // the placeholder. For any other mode, both stay unset.
                                    if (product.UnpackFlag.GetValueOrDefault() == 1)
                                    {
                                        if (product.UnpackMode.GetValueOrDefault() == 22 &&
                                            product.UnpackMode != null)
                                        {
                                            dzSaleItem.Count = MathCalculateUtil.ToString(
                                                product.UnpackCount.GetValueOrDefault(),
                                                "0.##");
                                            dzSaleItem.Weight = @"\";
                                            dzSaleItem.IsUnpackCount = true;
                                        }
                                        else if (product.UnpackMode.GetValueOrDefault() == 21 &&
                                                 product.UnpackMode != null)
                                        {
                                            dzSaleItem.Weight = MathCalculateUtil.ToString(
                                                product.UnpackCount.GetValueOrDefault(),
                                                "0.##");
                                            dzSaleItem.Count = @"\";
                                            dzSaleItem.IsUnpackWeight = true;
                                        }
                                    }
                                    else
                                    {
                                        // For packed products, a zero weight or count is shown as
                                        // the backslash placeholder rather than "0".
                                        dzSaleItem.Weight =
                                            product.ProductWeight.GetValueOrDefault() != 0
                                                ? MathCalculateUtil.ToString(
                                                    product.ProductWeight.GetValueOrDefault(),
                                                    "0.##")
                                                : @"\";
                                        dzSaleItem.Count = product.ProductCount.GetValueOrDefault() != 0
                                            ? MathCalculateUtil.ToString(
                                                product.ProductCount.GetValueOrDefault(), "0.##")
                                            : @"\";
                                    }

                                    dzSale.DzSaleItemList.Add(dzSaleItem);
                                    // The extra label comes from SaleWindow.Current. Example:
                                    // count 3, price 2 and money 6 give "<name>:3×2.00=6.00".
                                    if (product.ExtraCount.GetValueOrDefault() != 0)
                                        dzSaleItem.ExtraInfo = SaleWindow.Current.GetExtraName() + ":" +
                                                               product.ExtraCount.GetValueOrDefault() + "×" +
                                                               MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                                                   product.ExtraPrice.GetValueOrDefault(), 2) + "=" +
                                                               MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                                                   product.ExtraMoney.GetValueOrDefault(), 2);
                                    // The label follows the sign of BasketCount, as for SY and TY
                                    // rows. The raw count, with its sign, appears in the text.
                                    if (product.BasketCount.GetValueOrDefault() != 0)
                                        dzSaleItem.BasketInfo = (product.BasketCount.GetValueOrDefault() > 0
                                                                    ? "押筐"
                                                                    : "来筐") + ":" +
                                                                product.BasketCount.GetValueOrDefault() + "×" +
                                                                MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                                                    product.UnitBasketPrice.GetValueOrDefault(), 2) +
                                                                "=" +
                                                                MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                                                    product.BasketMoney.GetValueOrDefault(), 2);
                                    // Absolute values are used, so PeelCount -2, UnitPeelWeight
                                    // 0.5 and PeelWeight -1 show as 2×0.5=1.
                                    if (product.PeelCount.GetValueOrDefault() != 0)
                                        dzSaleItem.PeelInfo = "去皮:" + Math.Abs(product.PeelCount.GetValueOrDefault()) +
                                                              "×" +
                                                              MathCalculateUtil.ToString(
                                                                  product.UnitPeelWeight.GetValueOrDefault(), "0.##") +
                                                              "=" +
                                                              MathCalculateUtil.ToString(
                                                                  Math.Abs(product.PeelWeight.GetValueOrDefault()),
                                                                  "0.##");
                                }

                            // Only basket items with a blank ProductId become rows here; the
                            // others are skipped. These rows always get the second label, whatever
                            // the sign of the count.
                            if (sale.BasketItemList != null && sale.BasketItemList.Count > 0)
                                foreach (var basketItem in sale.BasketItemList)
                                    if (string.IsNullOrWhiteSpace(basketItem.ProductId))
                                    {
                                        var dzSaleItem = new DzSaleItem();
                                        dzSaleItem.Index = i;
                                        dzSaleItem.Name = "来筐";
                                        dzSaleItem.Count =
                                            MathCalculateUtil.ToString(basketItem.BasketCount.GetValueOrDefault(),
                                                "0.##");
                                        dzSaleItem.Price = MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                            basketItem.UnitBasketPrice.GetValueOrDefault(), 2);
                                        dzSaleItem.Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                            basketItem.BasketMoney.GetValueOrDefault(), 2);
                                        var temp = dzSaleItem;
                                        dzSale.DzSaleItemList.Add(temp);
                                        i++;
                                    }

                            // Each sz entry becomes a row with only a name and a money value; it
                            // has no count, price or weight.
                            if (sale.SzList != null && sale.SzList.Count > 0)
                                foreach (var vipSzItem in sale.SzList)
                                {
                                    var dzSaleItem = new DzSaleItem();
                                    dzSaleItem.Index = i;
                                    dzSaleItem.Name = vipSzItem.SzTypeName;
                                    dzSaleItem.Money =
                                        MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                            vipSzItem.SzMoney.GetValueOrDefault(), 2);
                                    var temp = dzSaleItem;
                                    dzSale.DzSaleItemList.Add(temp);
                                    i++;
                                }
                        }

                        // Document types not matched above still get a row, with code, time and
                        // arrears but no money or detail rows.
                        _observedJsSaleList.Add(dzSale);
                    }
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(getResult, this);
                }
            }
            finally
            {
                // Hides the loading window again, which covers an exception thrown before the hide
                // in the try block. It clears _loading so the next scroll can fetch, and focuses
                // the window so its KeyDown handler gets keys.
                LoadingWindow.Current.Hide();

                _loading = false;

                Focus();
            }
        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Reads the live keyboard state rather than e.Key, and reuses the back logic,
            // including its _loading guard.
            if (Keyboard.IsKeyDown(Key.Escape)) BackButton_Click(null, null);
        }

        /// <summary>
        /// Copies the payment's received and discount amounts into the summary; missing values
        /// become 0, and exceptions are only logged.
        /// </summary>
        private void ResetTotalInfo()
        {
            try
            {
                _bySalePage.PayMoney = _sale.ReceivedMoney.GetValueOrDefault();
                _bySalePage.PayDiscountMoney = _sale.PayDiscountMoney.GetValueOrDefault();
            }
            catch (Exception e)
            {
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
            }
        }

        private void ListView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Only scroll events from a ScrollViewer are handled; others return at once.
            if (!(e.OriginalSource is ScrollViewer scrollViewer)) return;
            // 检查是否已滚动到底部

            var totalMargin = scrollViewer.ExtentHeight - scrollViewer.VerticalOffset - scrollViewer.ViewportHeight;

            // Loads when within 48 units of the bottom. Example: extent 1000, offset 460 and
            // viewport 500 leave a margin of 40, so a fetch starts. The offset > 0 test skips
            // events while at the top. Repeated scroll events are stopped by the _loading check in
            // RetrieveOrders.
            if (scrollViewer.VerticalOffset > 0 && totalMargin <= 48 && _observedJsSaleList.Count > 0 &&
                _hasMore)
                RetrieveOrders(_observedJsSaleList.Last().Sale.CreatedTimestamp);
        }

        /// <summary>
        /// Stops if PrintUtils.CanPrint refuses. Otherwise it prints from the rows already loaded
        /// when they match the total count, or fetches the full list first.
        /// </summary>
        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            if (!PrintUtils.CanPrint(this)) return;
            var dzSummaryInfo = new DzSummaryInfo
            {
                Count = _bySalePage.Count
            };
            // Count holds the server total from the first page. If it differs from the rows loaded
            // so far, every sale is fetched again for printing.
            if (_bySalePage.Count != _observedJsSaleList.Count)
            {
                RetrieveForPrint(dzSummaryInfo);
                return;
            }

            var saleList = new List<Sale>();
            foreach (var dzSale in _observedJsSaleList) saleList.Add(dzSale.Sale);

            PrintUtils.PrintJsxs(saleList, dzSummaryInfo, _sale);
        }

        /// <summary>
        /// Fetches up to 1000 sales in one request with no cursor and prints the server's list
        /// directly. The displayed rows, _hasMore and the summary are left unchanged.
        /// </summary>
        private async void RetrieveForPrint(DzSummaryInfo dzSummaryInfo)
        {
            if (_loading) return;
            _loading = true;

            LoadingWindow.Current.Show(this);

            var header = new Dictionary<string, string>();
            header.Add("Bellanix-Request-Items", "product,sz,basket");
            // Adds the stat header, which RetrieveOrders never sends, on top of the same sublist
            // request.
            header["Bellanix-Query-Stat"] = "1";

            var url = "/tenant/sales?st=0&et=0&sortType=asc&pageSize=" +
                      1000 + "&payId=" + _sale.Id;
            var getResult =
                await Task.Run(() => ByHttpClient.Get<List<Sale>>(url, header));

            try
            {
                LoadingWindow.Current.Hide();
                // On success the returned data goes straight to PrintJsxs, together with the
                // summary and the payment sale.
                if (getResult.Code == "1")
                    PrintUtils.PrintJsxs(getResult.Data, dzSummaryInfo, _sale);
                else
                    ByHttpClient.HandleErrorMessage(getResult, this);
            }
            finally
            {
                // As in RetrieveOrders, this clears the loading flag and restores focus whether
                // the print succeeded or failed.
                LoadingWindow.Current.Hide();

                _loading = false;

                Focus();
            }
        }
    }
}
