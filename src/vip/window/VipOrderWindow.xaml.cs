/*
 * Shows one customer's statement in a WPF window. Documents are fetched page by page from the
 * /tenant/sales/dz endpoint using the customer's Id. Each returned Sale is turned into a DzSale
 * with DzSaleItem detail rows and appended to an ObservableCollection bound to OrderList. A fresh
 * load starts from Window_OnLoaded, Search_Click or Reload, or after a detail lookup reports a
 * voided or changed document; ListView_ScrollChanged loads further pages by passing the last
 * loaded sale Id as pid. Server statistics fill the summary model bound to PageGrid, and a
 * returned balance refreshes the balance text. The volatile flags _loading and _onOpenDetail stop
 * overlapping list loads and overlapping detail lookups.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using BririRia.app;
using BririRia.basket.model;
using BririRia.basket.window;
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.interface1;
using BririRia.common.model;
using BririRia.common.utils;
using BririRia.confirm.window;
using BririRia.customize;
using BririRia.print.utils;
using BririRia.result;
using BririRia.sale.model;
using BririRia.sale.window;
using BririRia.tenant.model;
using BririRia.vip.model;

namespace BririRia.vip.window
{
    /// <summary>
    /// VipOrderWindow.xaml 的交互逻辑
    /// </summary>
    public partial class VipOrderWindow : Window, IClosableWindow
    {
        /// <summary>
        /// Customer whose documents are listed. Its Id is put into every list request, and its
        /// AccountBalance is overwritten whenever a response carries an accountBalance value.
        /// </summary>
        private readonly Vip _vip;
        private readonly string _weightUnit;

        /// <summary>
        /// Bound as OrderList.ItemsSource in Window_OnLoaded. A fresh load clears it and later
        /// pages append to it, so it keeps the server's ascending order. Its last item supplies
        /// both the next page's pid (Sale.Id) and the starting row number (Index).
        /// </summary>
        private readonly ObservableCollection<DzSale> _observedJsSaleList = new ObservableCollection<DzSale>();
        /// <summary>
        /// Set false when a page returns fewer than 20 rows or none, and reset to true on every
        /// fresh load. ListView_ScrollChanged asks for another page only while it is true.
        /// </summary>
        private volatile bool _hasMore = true;

        /// <summary>
        /// Millisecond timestamps of the date range. Both stay null until Search_Click stores the
        /// picked dates or the first unfiltered load adopts the server's St and Et. Once set, they
        /// are added to every list request and copied back into the header pickers.
        /// </summary>
        private long? _st;
        private long? _et;

        /// <summary>
        /// Totals and record count bound to PageGrid. ResetTotalInfo fills it from each response,
        /// and PrintButton_Click copies it into a DzSummaryInfo.
        /// </summary>
        private readonly SalePageInfo _bySalePage = new SalePageInfo();

        /// <summary>
        /// Backs the date pickers in HeaderGrid. Search_Click reads StartTime and EndTime from it,
        /// and RetrieveOrders writes the stored range back into it.
        /// </summary>
        private readonly HeaderModel _headerModel = new HeaderModel();

        /// <summary>
        /// True while RetrieveOrders or RetrieveForPrint is awaiting the server. Both return at
        /// once while it is set, and BackButton_Click refuses to close the window during that time.
        /// </summary>
        private volatile bool _loading;
        /// <summary>
        /// ScrollViewer inside OrderList. It is looked up on the first fresh load and reused so
        /// later fresh loads can jump back to the top.
        /// </summary>
        private volatile ScrollViewer _orderListScrollViewer;
        /// <summary>
        /// True while DoLoadSale, DoLoadBasket or DoLoadJs is running. Further detail requests are
        /// ignored until the running one reaches its finally block.
        /// </summary>
        private volatile bool _onOpenDetail;

        /// <summary>
        /// Binds the header and page models and shows the customer's name and balance. No documents
        /// are requested here; the first load is started from Window_OnLoaded.
        /// </summary>
        public VipOrderWindow(Window owner, Vip vip)
        {
            InitializeComponent();
            Owner = owner;
            _vip = vip;

            _bySalePage.Show = Visibility.Hidden;

            PageGrid.DataContext = _bySalePage;
            HeaderGrid.DataContext = _headerModel;

            // Both pickers default to the current moment. These are display values only, because
            // requests use _st and _et, which stay null until a search or the first response sets
            // them.
            _headerModel.EndTime = DateTime.Now;
            _headerModel.StartTime = _headerModel.EndTime;

            _weightUnit = TenantConfig.GetProductWeightUnit();

            VipNameTextBlock.Text = "客户: " + vip.VipName;
            // The balance is shown with its sign flipped and rounded to two decimals, so a stored
            // balance of -150.5 is displayed as a positive amount. A null balance counts as 0.
            VipAbTextBlock.Text = MathCalculateUtil.RoundAsStringWithDecimalExactly(-vip.AccountBalance.GetValueOrDefault(), 2);
            
            // Registered with SaleWindow.Current here; BackButton_Click removes it again before
            // closing.
            BririRia.sale.window.SaleWindow.Current.AddClosableWindow(this);
        }

        /// <summary>
        /// Closes the window, but only when no list load is in flight. Data contexts and
        /// ItemsSource are detached and the collection is cleared before Close. Escape and DoClose
        /// call this with null arguments, which the body never reads.
        /// </summary>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (_loading)
            {
                return;
            }
            SaleWindow.Current.RemoveClosableWindow(this);
            PageGrid.DataContext = null;
            OrderList.ItemsSource = null;
            HeaderGrid.DataContext = null;
            _observedJsSaleList.Clear();
            // The owner is activated before this window closes, so focus goes back to the window
            // that opened it.
            Owner.Activate();
            this.Close();
        }

        private void Window_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Page size is the number of rows of height BasicFontSize × 2.5 that fit in the list.
            // For example, a 600-unit-high list with font size 16 gives floor(600 / 40) = 15. The
            // resource must be a boxed double for the cast to succeed.
            double fontSize = (double) Application.Current.Resources["BasicFontSize"];
            _bySalePage.PageSize = (int) Math.Floor(OrderList.ActualHeight/(fontSize*2.5));

            OrderList.ItemsSource = _observedJsSaleList;

            // Queued through Task.Run and back onto the dispatcher, so RetrieveOrders runs on the
            // UI thread as its own dispatcher call and not inside the Loaded handler.
            Task.Run(() =>
            {
                this.Dispatcher.Invoke(() => { RetrieveOrders(null); });
            });
        }

        /// <summary>
        /// Loads one page of the customer's documents. A null or blank pid starts over: the list is
        /// cleared, scrolled to the top and _hasMore is reset. A non-blank pid asks for the rows
        /// after that sale and continues numbering from the last row. It returns at once if a load
        /// is already running. On success it refreshes the summary, decides whether more pages
        /// exist, and maps each Sale to a DzSale whose detail rows depend on DocumentType. The
        /// finally block always hides the loading window and clears _loading.
        /// </summary>
        private async void RetrieveOrders(string pid)
        {
            Dictionary<string, string> header;
            Result<List<Sale>> result;
            string url;
            if (_loading)
            {
                return;
            }
            try
            {
                _loading = true;

                // Running row number. It stays 0 on a fresh load, so the first row gets Index 1.
                // Otherwise it starts from the last row's Index: after one full page of 20 it is
                // 20, so the next page begins at 21.
                int index = 0;

                if (string.IsNullOrWhiteSpace(pid))
                {
                    _observedJsSaleList.Clear();
                    if (this._orderListScrollViewer == null)
                    {
                        this._orderListScrollViewer = ControlHelper.GetScrollViewer(OrderList);
                    }
                    this._orderListScrollViewer.ScrollToTop();
                    this._hasMore = true;
                }
                else if (_observedJsSaleList.Count > 0)
                {
                    index = _observedJsSaleList.Last().Index;
                }

                // 恢复保留的开始日期和结束日期
                if (_st != null)
                {
                    // When a range is stored, the pickers are reset to it before requesting. Any
                    // picker edits not yet applied by Search are discarded, and the header shows
                    // the range actually requested.
                    _headerModel.StartTime =
                        DateTimeUtils.ConvertToDateTimeFromMillisecond(_st.GetValueOrDefault());
                    _headerModel.EndTime =
                        DateTimeUtils.ConvertToDateTimeFromMillisecond(_et.GetValueOrDefault());
                }

                LoadingWindow.Current.Show(this);
                header = new Dictionary<string, string> {{"Bellanix-Request-Items", "product,sz,basket"}};
                // The query is fixed to pageSize 20, ascending order and this customer's Id. The
                // st, et and pid parameters are added only when present, so the very first load
                // sends no range, and the St and Et the server returns are adopted further down.
                url = "/tenant/sales/dz?state=1&sortType=asc&pageSize=" + 20 + "&vipId=" + _vip.Id + "&dzType=3";
                if (_st != null)
                {
                    url += "&st=" + _st;
                }
                if (_et != null)
                {
                    url += "&et=" + _et;
                }
                if (pid != null)
                {
                    url += "&pid=" + pid;
                }
                else
                {
                    // Only requests without pid ask for statistics. Later pages still pass through
                    // ResetTotalInfo, but totals change only if such a response carries Statistics
                    // anyway.
                    header["Bellanix-Query-Stat"] = "1";
                }
                result = await Task.Run(() => ByHttpClient.Get<List<Sale>>(url, header));
                // Hidden before the result is handled, so error messages and list building run
                // without the loading window. The finally block hides it again on every exit path,
                // including exceptions.
                LoadingWindow.Current.Hide();
                if (result.Code == "1")
                {
                    // Summary and balance are refreshed before the empty check, so a response with
                    // no rows still updates the totals.
                    ResetTotalInfo(result);
                    List<Sale> tList = result.Data;
                    if (tList == null || tList.Count == 0)
                    {
                        // An empty page ends paging. On a fresh load the list stays empty, because
                        // it was cleared earlier.
                        this._hasMore = false;
                        return;
                    }

                    // A short page, for example 7 rows against the fixed size of 20, is treated as
                    // the last one. A page of exactly 20 keeps paging on. If the next page is then
                    // empty, the branch above stops paging.
                    if (tList.Count < 20)
                    {
                        this._hasMore = false;
                    }
                    else
                    {
                        this._hasMore = true;
                    }

                    // Only a first load that has no stored range adopts the server's St and Et, so
                    // later pages, searches without new dates and prints repeat that same range.
                    // _st and _et are assigned before the conversion, so the empty catch keeps
                    // them even when updating the header fails.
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
                                _headerModel.EndTime =
                                    DateTimeUtils.ConvertToDateTimeFromMillisecond(_et.GetValueOrDefault());
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }

                    // Each Sale becomes one DzSale. DocumentTypeAsString comes from
                    // DocumentTypeEnum and is overridden below for HYXDJS and XT. A missing
                    // CreatedTime becomes DateTime.MinValue and is formatted as 01-01.
                    foreach (Sale item in tList)
                    {
                        var saleEntity = new DzSale(item, _vip)
                        {
                            DocumentTypeAsString = DocumentTypeEnum.FromCode(item.DocumentType).Name,
                            OrderCode = item.SaleCode,
                            CreatedDate = item.CreatedTime.GetValueOrDefault().ToString("MM-dd"),
                            CreatedTime = item.CreatedTime.GetValueOrDefault().ToString("MM-dd HH:mm:ss"),
                            QkMoney = item.QkMoney.GetValueOrDefault(),
                            QkPaidMoney = item.QkPaidMoney.GetValueOrDefault(),
                            DzSaleItemList = new List<DzSaleItem>(),
                            Index = ++index
                        };


                        // These codes show a PayMoney instead of Money. PayMoney is ReceivedMoney
                        // plus PayDiscountMoney: 95 received with 5 discount gives 100, rounded to
                        // two decimals. A discount row is added only when the discount is
                        // non-zero.
                        if (item.DocumentType == "HYJS" || item.DocumentType == "HYXDJS" || item.DocumentType == "HYCZ" || item.DocumentType == "HYTK")
                        {
                            saleEntity.PayMoney = MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                item.ReceivedMoney.GetValueOrDefault() + item.PayDiscountMoney.GetValueOrDefault(), 2);
                            
                            var i = 1;
                            if (item.PayDiscountMoney.GetValueOrDefault() != 0)
                            {
                                saleEntity.DzSaleItemList.Add(new DzSaleItem
                                {
                                    Index = i,
                                    Name = "优惠",
                                    PayMoney = MathCalculateUtil.RoundAsStringWithDecimalExactly(item.PayDiscountMoney.GetValueOrDefault(), 2)
                                });
                                ++i;
                            }

                            if (item.DocumentType == "HYXDJS")
                            {
                                saleEntity.DocumentTypeAsString = "结算";
                            }

                            // The received-amount row, named by ZFFS, is always added. Its Index
                            // is 2 when a discount row precedes it and 1 otherwise.
                            saleEntity.DzSaleItemList.Add(new DzSaleItem
                            {
                                Index = i,
                                Name = item.ZFFS,
                                PayMoney = MathCalculateUtil.RoundAsStringWithDecimalExactly(item.ReceivedMoney.GetValueOrDefault(), 2)
                            });
                        }
                        else if (item.DocumentType == "SY" || item.DocumentType == "TY")
                        {
                            // Money is RealMoney. Each basket item becomes a numbered row whose
                            // name depends on the sign of BasketCount: positive gives one name,
                            // zero or negative gives the other. Count, unit price and money come
                            // straight from the item.
                            saleEntity.Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(item.RealMoney.GetValueOrDefault(), 2);
                            if (item.BasketItemList != null && item.BasketItemList.Count > 0)
                            {
                                var i = 1;
                                foreach (BasketItem basketItem in item.BasketItemList)
                                {
                                    var dzSaleItem = new DzSaleItem
                                    {
                                        Index = i,
                                        Name = basketItem.BasketCount.GetValueOrDefault() > 0 ? "押筐" : "来筐",
                                        Count = MathCalculateUtil.ToString(
                                            basketItem.BasketCount.GetValueOrDefault(), "0.##"),
                                        Price = MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                            basketItem.UnitBasketPrice.GetValueOrDefault(), 2),
                                        Money =
                                            MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                                basketItem.BasketMoney.GetValueOrDefault(), 2)
                                    };
                                    saleEntity.DzSaleItemList.Add(dzSaleItem);
                                    i++;
                                }
                            }
                        }
                        else if (item.DocumentType == "HYQK")
                        {
                            // A single row carries RealMoney, both as the document's Money and as
                            // that row's Money.
                            saleEntity.Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(item.RealMoney.GetValueOrDefault(), 2);
                            var dzSaleItem = new DzSaleItem
                            {
                                Index = 1,
                                Name = "历史欠款",
                                Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(item.RealMoney.GetValueOrDefault(), 2)
                            };
                            saleEntity.DzSaleItemList.Add(dzSaleItem);
                        }
                        else if (item.DocumentType == "XS" || item.DocumentType == "XT")
                        {
                            if (item.DocumentType == "XT")
                            {
                                saleEntity.DocumentTypeAsString = "退货";
                            }
                            // Sale and return documents use TotalRealMoney for Money, not
                            // RealMoney as the basket and HYQK branches do.
                            saleEntity.Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(item.TotalRealMoney.GetValueOrDefault(), 2);
                            // Count shows TotalCount, followed by UnpackTotalCount in parentheses
                            // when that is non-zero. When only UnpackTotalCount is set, the text
                            // starts with a TotalCount of 0. A backslash stands in when both
                            // counts are zero.
                            if (item.UnpackTotalCount.GetValueOrDefault() != 0 ||
                                item.TotalCount.GetValueOrDefault() != 0)
                            {
                                saleEntity.Count = MathCalculateUtil.ToString(item.TotalCount.GetValueOrDefault(), "0.##") ??
                                                   "";
                                if (item.UnpackTotalCount.GetValueOrDefault() != 0)
                                {
                                    saleEntity.Count += "(" +
                                        MathCalculateUtil.ToString(item.UnpackTotalCount.GetValueOrDefault(), "0.##") +
                                        ")";
                                }
                            }
                            else
                            {
                                saleEntity.Count = "\\";
                            }
                            // Weight is the sum of packed and unpacked weights, for example 30 +
                            // 2.5 = 32.5. It shows a backslash when the sum is zero.
                            decimal totalWeight = item.TotalWeight.GetValueOrDefault() +
                                                  item.UnpackTotalWeight.GetValueOrDefault();
                            if (totalWeight != 0)
                            {
                                saleEntity.Weight = MathCalculateUtil.ToString(totalWeight, "0.##");
                            }
                            else
                            {
                                saleEntity.Weight = "\\";
                            }
                            // index2 numbers product rows, then loose basket rows, then SzList
                            // rows in one sequence. With 3 products and 1 loose basket, the first
                            // SzList row gets Index 5.
                            var index2 = 1;
                            if (item.ProductList != null && item.ProductList.Count > 0)
                            {
                                foreach (SaleProduct saleProduct in item.ProductList)
                                {
                                    var dzSaleItem = new DzSaleItem
                                    {
                                        Index = index2,
                                        Name = saleProduct.ProductName,
                                        Price = MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                            saleProduct.ProductPrice.GetValueOrDefault(), 2),
                                        Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                            saleProduct.RealMoney.GetValueOrDefault(), 2)
                                    };
                                    index2++;
                                    // For unpacked products (UnpackFlag 1), UnpackCount goes into
                                    // Count for mode 22 or into Weight for mode 21, with a
                                    // backslash in the other column and the matching flag set. Any
                                    // other mode leaves both Count and Weight unset. Other
                                    // products show ProductWeight and ProductCount, with a
                                    // backslash for each that is zero.
                                    if (saleProduct.UnpackFlag == 1)
                                    {
                                        if (saleProduct.UnpackMode == 22 && saleProduct.UnpackMode != null)
                                        {
                                            dzSaleItem.Count =
                                                MathCalculateUtil.ToString(saleProduct.UnpackCount.GetValueOrDefault(),
                                                    "0.##");
                                            dzSaleItem.Weight = "\\";
                                            dzSaleItem.IsUnpackCount = true;
                                        }
                                        else if(saleProduct.UnpackMode == 21 && saleProduct.UnpackMode != null)
                                        {
                                            dzSaleItem.Weight =
                                                MathCalculateUtil.ToString(saleProduct.UnpackCount.GetValueOrDefault(),
                                                    "0.##");
                                            dzSaleItem.Count = "\\";
                                            dzSaleItem.IsUnpackWeight = true;
                                        }
                                    }
                                    else
                                    {
                                        if (saleProduct.ProductWeight.GetValueOrDefault() != 0)
                                        {
                                            dzSaleItem.Weight =
                                                MathCalculateUtil.ToString(saleProduct.ProductWeight.GetValueOrDefault(),
                                                    "0.##");
                                        }
                                        else
                                        {
                                            dzSaleItem.Weight = "\\";
                                        }

                                        if (saleProduct.ProductCount.GetValueOrDefault() != 0)
                                        {
                                            dzSaleItem.Count =
                                                MathCalculateUtil.ToString(saleProduct.ProductCount.GetValueOrDefault(),
                                                    "0.##");
                                        }
                                        else
                                        {
                                            dzSaleItem.Count = "\\";
                                        }
                                    }
                                    // The row is added before its optional info texts are set.
                                    // They are assigned on the same object, so the listed row
                                    // still receives them.
                                    saleEntity.DzSaleItemList.Add(dzSaleItem);

                                    // The extra, basket and peel texts are each built as
                                    // name:count×price=money, and only when their count is
                                    // non-zero. The extra name comes from
                                    // SaleWindow.Current.GetExtraName().
                                    if (saleProduct.ExtraCount.GetValueOrDefault() != 0)
                                    {
                                        dzSaleItem.ExtraInfo = SaleWindow.Current.GetExtraName() + ":" + saleProduct.ExtraCount.GetValueOrDefault() + "×" +
                                                               MathCalculateUtil.RoundAsStringWithDecimalExactly(saleProduct.ExtraPrice.GetValueOrDefault(), 2) + "=" +
                                                               MathCalculateUtil.RoundAsStringWithDecimalExactly(saleProduct.ExtraMoney.GetValueOrDefault(), 2);
                                    }

                                    if (saleProduct.BasketCount.GetValueOrDefault() != 0)
                                    {
                                        dzSaleItem.BasketInfo = (saleProduct.BasketCount.GetValueOrDefault() > 0 ? "押筐" : "来筐") + ":" + saleProduct.BasketCount.GetValueOrDefault() + "×" +
                                                                MathCalculateUtil.RoundAsStringWithDecimalExactly(saleProduct.UnitBasketPrice.GetValueOrDefault(), 2) + "=" +
                                                                MathCalculateUtil.RoundAsStringWithDecimalExactly(saleProduct.BasketMoney.GetValueOrDefault(), 2);
                                    }

                                    if (saleProduct.PeelCount.GetValueOrDefault() != 0)
                                    {
                                        // Peel count and peel weight are shown as absolute values,
                                        // so a PeelCount of -4 appears as 4.
                                        dzSaleItem.PeelInfo = "去皮:" + Math.Abs(saleProduct.PeelCount.GetValueOrDefault()) + "×" + MathCalculateUtil.ToString(saleProduct.UnitPeelWeight.GetValueOrDefault(), "0.##") + "=" +
                                                              MathCalculateUtil.ToString(Math.Abs(saleProduct.PeelWeight.GetValueOrDefault()), "0.##");
                                    }
                                }
                            }

                            // Basket items without a ProductId are appended as separate rows after
                            // the products. Items with a ProductId are not listed here. Unlike the
                            // SY/TY branch, the row name does not depend on the sign of
                            // BasketCount.
                            if (item.BasketItemList != null && item.BasketItemList.Count > 0)
                            {
                                foreach (BasketItem basketItem in item.BasketItemList)
                                {
                                    if (string.IsNullOrWhiteSpace(basketItem.ProductId))
                                    {
                                        var dzSaleItem = new DzSaleItem
                                        {
                                            Index = index2,
                                            Name = "来筐",
                                            Count = MathCalculateUtil.ToString(
                                                basketItem.BasketCount.GetValueOrDefault(), "0.##"),
                                            Price = MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                                basketItem.UnitBasketPrice.GetValueOrDefault(), 2),
                                            Money =
                                                MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                                    basketItem.BasketMoney.GetValueOrDefault(), 2)
                                        };
                                        saleEntity.DzSaleItemList.Add(dzSaleItem);
                                        index2++;
                                    }
                                }
                            }

                            // Each SzList entry adds a row with only its SzTypeName and SzMoney,
                            // continuing the same numbering.
                            if (item.SzList != null && item.SzList.Count > 0)
                            {
                                foreach (VipSzItem szItem in item.SzList)
                                {
                                    var dzSaleItem = new DzSaleItem
                                    {
                                        Index = index2,
                                        Name = szItem.SzTypeName ,
                                        Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                            szItem.SzMoney.GetValueOrDefault(), 2)
                                    };
                                    saleEntity.DzSaleItemList.Add(dzSaleItem);
                                    index2++;
                                }
                            }
                        }

                        // Appended once all its detail rows are built. A document type matched by
                        // none of the branches above is still listed, with only the common fields
                        // set.
                        _observedJsSaleList.Add(saleEntity);
                    }
                }
                else
                {
                    // For any result code other than "1", the error is passed to
                    // ByHttpClient.HandleErrorMessage and the list is left as it was. The
                    // exception is a fresh load, which has already cleared the list.
                    ByHttpClient.HandleErrorMessage(result, this);
                }
            }
            finally
            {
                LoadingWindow.Current.Hide();
                _loading = false;
            }
        }

        /// <summary>
        /// 更新总计数据
        /// </summary>
        /// <param name="result"></param>
        private void ResetTotalInfo(Result<List<Sale>> result)
        {
            // Every statistic is optional, and a missing key reads as 0. If Convert fails on a
            // value, the catch logs it. Fields assigned before the failure stay updated, and the
            // balance update below is skipped.
            try
            {
                Dictionary<string, object> dic = result.Statistics;
                if (dic != null)
                {
                    int count = dic.ContainsKey("recordCount") ? Convert.ToInt32(dic["recordCount"]) : 0;
                    decimal saleCount = dic.ContainsKey("saleCount") ? Convert.ToDecimal(dic["saleCount"]) : 0;
                    decimal unpackSaleCount = dic.ContainsKey("unpackSaleCount")
                        ? Convert.ToDecimal(dic["unpackSaleCount"])
                        : 0;
                    decimal saleWeight = dic.ContainsKey("saleWeight") ? Convert.ToDecimal(dic["saleWeight"]) : 0;
                    decimal unpackSaleWeight = dic.ContainsKey("unpackSaleWeight")
                        ? Convert.ToDecimal(dic["unpackSaleWeight"])
                        : 0;
                    decimal realMoney = dic.ContainsKey("realMoney") ? Convert.ToDecimal(dic["realMoney"]) : 0;
                    decimal extraMoney = dic.ContainsKey("extraMoney") ? Convert.ToDecimal(dic["extraMoney"]) : 0;
                    decimal syCount = dic.ContainsKey("syCount") ? Convert.ToDecimal(dic["syCount"]) : 0;
                    decimal syMoney = dic.ContainsKey("syMoney") ? Convert.ToDecimal(dic["syMoney"]) : 0;
                    decimal tyCount = dic.ContainsKey("tyCount") ? Convert.ToDecimal(dic["tyCount"]) : 0;
                    decimal tyMoney = dic.ContainsKey("tyMoney") ? Convert.ToDecimal(dic["tyMoney"]) : 0;
                    decimal szMoney = dic.ContainsKey("szMoney") ? Convert.ToDecimal(dic["szMoney"]) : 0;
                    decimal qkMoney = dic.ContainsKey("qkMoney") ? Convert.ToDecimal(dic["qkMoney"]) : 0;

                    // Count is the server's record count for the whole range, not just the loaded
                    // page. PrintButton_Click compares it with the number of loaded rows.
                    _bySalePage.Count = count;

                    // Uses the same format as the per-document Count: saleCount followed by
                    // unpackSaleCount in parentheses. It is empty when both are zero.
                    if (saleCount == 0 && unpackSaleCount == 0)
                    {
                        _bySalePage.ProductCountAsString = "";
                    }
                    else
                    {
                        _bySalePage.ProductCountAsString = MathCalculateUtil.ToString(saleCount, "0.##") +
                                                           (unpackSaleCount != 0
                                                               ? "(" + MathCalculateUtil.ToString(unpackSaleCount, "0.##") + ")"
                                                               : "");
                    }

                    // Weight text is the combined weight. For unit codes "1" and "2", it also
                    // shows that weight divided by 2000 or 1000 with up to four decimals, so 5000
                    // with code "1" ends in "/2.5". Other codes show only the combined weight.
                    decimal totalSaleWeight = saleWeight + unpackSaleWeight;
                    if (totalSaleWeight == 0)
                    {
                        _bySalePage.ProductWeightAsString = "";
                    }
                    else
                    {
                        _bySalePage.ProductWeightAsString = MathCalculateUtil.ToString(totalSaleWeight, "0.##");
                        string unitCode = TenantConfig.GetProductWeightUnitCode();
                        if (unitCode == "1")
                        {
                            decimal ktWeight = totalSaleWeight/2000;
                            _bySalePage.ProductWeightAsString += "/" + ktWeight.ToString("0.####");
                        }
                        else if (unitCode == "2")
                        {
                            decimal jinKtWeight = totalSaleWeight/1000;
                            _bySalePage.ProductWeightAsString += "/" + jinKtWeight.ToString("0.####");
                        }
                    }

                    // ProductMoney is realMoney. TotalMoney comes from the separate totalRealMoney
                    // key and is 0 when that key is absent.
                    _bySalePage.ProductMoney = realMoney;
                    _bySalePage.TotalMoney = dic.ContainsKey("totalRealMoney")
                        ? Convert.ToDecimal(dic["totalRealMoney"])
                        : 0;

                    _bySalePage.ExtraMoney = extraMoney;

                    _bySalePage.ZcMoney = szMoney;
                    _bySalePage.QkMoney = qkMoney;

                    // SyInfo and TyInfo are count/money pairs, left empty when both parts are
                    // zero. TyInfo always shows its money as negative: tyMoney 30 and -30 both
                    // give -30, rounded to two decimals.
                    if (syCount != 0 || syMoney != 0)
                    {
                        _bySalePage.SyInfo = syCount + "/" +
                                             MathCalculateUtil.RoundAsStringWithDecimalExactly(syMoney, 2);
                    }
                    else
                    {
                        _bySalePage.SyInfo = "";
                    }

                    if (tyCount != 0 || tyMoney != 0)
                    {
                        _bySalePage.TyInfo = tyCount + "/" +
                                             MathCalculateUtil.RoundAsStringWithDecimalExactly(-Math.Abs(tyMoney), 2);
                    }
                    else
                    {
                        _bySalePage.TyInfo = "";
                    }

                    // The summary is flagged for display only when at least one of the secondary
                    // totals is non-zero. Product count, weight and money are not part of this
                    // test.
                    _bySalePage.ShowSummary = extraMoney != 0 || syCount != 0 || syMoney != 0 || tyCount != 0 ||
                                              tyMoney != 0 || szMoney != 0 || qkMoney != 0;
                }

                // 重置客户账户余额
                if (result.Others != null && result.Others.ContainsKey("accountBalance"))
                {
                    // A returned accountBalance replaces the customer's cached balance. The label
                    // is then redrawn with the same negated, two-decimal format the constructor
                    // uses.
                    var curAb = Convert.ToDecimal(result.Others["accountBalance"]);
                    _vip.AccountBalance = curAb;
                    VipAbTextBlock.Text = MathCalculateUtil.RoundAsStringWithDecimalExactly(-_vip.AccountBalance.GetValueOrDefault(), 2);
                }
            }
            catch (Exception e)
            {
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
            }
        }

        /// <summary>
        /// Escape goes through BackButton_Click, so it has no effect while a list load is running.
        /// </summary>
        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Escape))
            {
                this.BackButton_Click(null, null);
            }
        }

        /// <summary>
        /// Stores the picked dates as start-of-day and end-of-day timestamps, then reloads from the
        /// first page. Because _st is now set, the server's St and Et will not replace the chosen
        /// range.
        /// </summary>
        private void Search_Click(object sender, RoutedEventArgs e)
        {
            // 保留开始日期和结束日期
            _st = DateTimeUtils.GetDateStartTimestamp(_headerModel.StartTime);
            _et = DateTimeUtils.GetDateEndTimestamp(_headerModel.EndTime);

            RetrieveOrders(null);

            // RetrieveOrders returns at its first await, so Activate runs while the request is
            // still pending.
            this.Activate();
        }



        /// <summary>
        /// 打开选中订单的支付详情
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MouseLeftButton_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Requires a selected row, because SelectedItem is cast and dereferenced directly. The
            // payment list opens modally for that row's sale Id.
            var dzSale = (DzSale) OrderList.SelectedItem;
            new SalePayListPopupWindow(this, dzSale.Sale.Id).ShowDialog();
        }

        /// <summary>
        /// Prints the statement using the totals currently on screen. When the loaded rows cover
        /// every record the server counted, the loaded sales are printed directly. Otherwise
        /// RetrieveForPrint fetches the whole range first. Nothing happens when PrintUtils.CanPrint
        /// returns false.
        /// </summary>
        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            if (!PrintUtils.CanPrint(this))
            {
                return;
            }

            // Snapshot of the summary values taken now, so the printout uses the totals shown on
            // screen, not totals from the print request.
            var summaryInfo = new DzSummaryInfo
            {
                Count = _bySalePage.Count,
                ProductCountAsString = _bySalePage.ProductCountAsString,
                ProductWeightAsString = _bySalePage.ProductWeightAsString,
                ProductMoney = _bySalePage.ProductMoney,
                ExtraName = _bySalePage.ExtraName,
                ExtraMoney = _bySalePage.ExtraMoney,
                SyInfo = _bySalePage.SyInfo,
                TyInfo = _bySalePage.TyInfo,
                ZcMoney = _bySalePage.ZcMoney,
                QkMoney = _bySalePage.QkMoney,
                TotalMoney = _bySalePage.TotalMoney
            };

            // 有未加载的订单
            if (_bySalePage.Count != _observedJsSaleList.Count)
            {
                // For example, a Count of 45 with 20 rows loaded triggers the full fetch, and the
                // printing happens in RetrieveForPrint.
                RetrieveForPrint(summaryInfo);
                return;
            }

            // Prints the Sale objects behind the rows, in list order.
            var sales = new List<Sale>();
            foreach (DzSale item in _observedJsSaleList)
            {
                sales.Add(item.Sale);
            }
            PrintUtils.PrintCkzd(sales, this._vip, summaryInfo);
        }

        /// <summary>
        /// Fetches up to 1000 documents of the current range, with statistics requested, and prints
        /// them with the summary captured beforehand. It shares _loading with RetrieveOrders, so it
        /// does nothing while a page is loading. The finally block hides the loading window, clears
        /// the flag and refocuses this window.
        /// </summary>
        private async void RetrieveForPrint(DzSummaryInfo dzSummaryInfo)
        {
            Dictionary<string, string> header;
            Result<List<Sale>> result;
            string url;
            if (_loading)
            {
                return;
            }
            try
            {
                _loading = true;
                LoadingWindow.Current.Show(this);
                header = new Dictionary<string, string> { { "Bellanix-Request-Items", "product,sz,basket" } };
                header["Bellanix-Query-Stat"] = "1";

                url = "/tenant/sales/dz?state=1&sortType=asc&pageSize=" + 1000 + "&vipId=" + _vip.Id + "&dzType=3";
                // Added unconditionally. A null timestamp concatenates as an empty value, giving
                // st= or et= with nothing after it.
                url += "&st=" + _st;
                url += "&et=" + _et;

                result = await Task.Run(() => ByHttpClient.Get<List<Sale>>(url, header));

                LoadingWindow.Current.Hide();
                if (result.Code == "1")
                {
                    // Prints result.Data exactly as returned, without the DzSale mapping used for
                    // the on-screen list.
                    PrintUtils.PrintCkzd(result.Data, this._vip, dzSummaryInfo);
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
                this.Focus();
            }
        }

        /// <summary>
        /// 显示总计弹窗
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ToggleSummary_Click(object sender, RoutedEventArgs e)
        {
            this.SummaryPopup.IsOpen = true;
        }

        /// <summary>
        /// Loads the full sale, including its product, pay, sz and basket items, and opens it in
        /// SaleOrderWindowMaximized. A voided document shows a message and triggers a list reload.
        /// So does a returned Id that differs from the requested one, in which case the window
        /// still opens. needRefresh is acted on in finally, after _onOpenDetail is cleared, so the
        /// reload runs on every exit path that set it.
        /// </summary>
        private async void DoLoadSale(Sale sale)
        {
            bool needRefresh = false;
            Result<Sale> result;
            
            if (_onOpenDetail)
            {
                return;
            }
            try
            {
                _onOpenDetail = true;

                LoadingWindow.Current.Show(this);
                result = await Task.Run(() => ByHttpClient.Get<Sale>("/tenant/sales/" + sale.Id + "/u",
                    new Dictionary<string, string>(1) {{"Bellanix-Request-Items", "product,pay,sz,basket"} }));

                LoadingWindow.Current.Hide();
                if (result.Code == "1")
                {
                    Sale data = result.Data;
                    // A null body ends quietly, with no window and no refresh.
                    if (data == null)
                    {
                        return;
                    }
                    if (data.State == OrderStateEnum.Rejected.Code)
                    {
                        new MessageWindow("该单据已作废！", false, false, this).ShowDialog(false, true, 0);
                        needRefresh = true;
                        return;
                    }

                    if (data.Id != sale.Id)
                    {
                        needRefresh = true;
                    }
                    
                    // Show is non-modal, so the finally block and any refresh run right after the
                    // detail window appears.
                    new SaleOrderWindowMaximized(this, data).Show();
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
                if (needRefresh)
                {
                    RetrieveOrders(null);
                }
            }
        }

        /// <summary>
        /// Follows the same flow as DoLoadSale, but for SY and TY rows: it uses the basket endpoint
        /// and opens BasketOrderWindowMaximized. It first checks that the Sale and its Id are
        /// present.
        /// </summary>
        private async void DoLoadBasket(Sale basket)
        {
            bool needRefresh = false;
            Result<Basket> result;
            if (_onOpenDetail)
            {
                return;
            }
            try
            {
                _onOpenDetail = true;
                // _onOpenDetail is already set here, so this early return still passes through
                // finally and clears the flag.
                if (basket == null || string.IsNullOrWhiteSpace(basket.Id))
                {
                    new MessageWindow("数据异常！", false, false, this).ShowDialog(false, true, 0);
                    return;
                }
                LoadingWindow.Current.Show(this);
                result = await Task.Run(() => ByHttpClient.Get<Basket>("/tenant/baskets/" + basket.Id + "/u",
                    new Dictionary<string, string>() { { "Bellanix-Request-Items", "basket,pay" } }));
                LoadingWindow.Current.Hide();
                if (result.Code == "1")
                {
                    Basket data = result.Data;
                    // A null Data is ignored: nothing opens and no refresh happens.
                    if (data != null)
                    {
                        if (data.State == OrderStateEnum.Rejected.Code)
                        {
                            new MessageWindow("该单据已作废！", false, false, this).ShowDialog(false, true, 0);
                            needRefresh = true;
                            return;
                        }

                        if (data.Id != basket.Id)
                        {
                            needRefresh = true;
                        }
                        
                        new BasketOrderWindowMaximized(this, data).Show();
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
                if (needRefresh)
                {
                    RetrieveOrders(null);
                }
            }
        }

        /// <summary>
        /// Loads the document without extra request items and opens a modal window chosen by
        /// DocumentType. A type matching none of the four branches opens nothing. Because these
        /// windows are modal, _onOpenDetail stays set until the window is closed.
        /// </summary>
        private async void DoLoadJs(Sale pay)
        {
            bool needRefresh = false;
            Result<Sale> result;
            if (_onOpenDetail)
            {
                return;
            }
            try
            {
                _onOpenDetail = true;
                if (pay == null || string.IsNullOrWhiteSpace(pay.Id))
                {
                    new MessageWindow("数据异常！", false, false, this).ShowDialog(false, true, 0);
                    return;
                }
                LoadingWindow.Current.Show(this);
                result = await Task.Run(() => ByHttpClient.Get<Sale>("/tenant/sales/" + pay.Id,
                    null));

                LoadingWindow.Current.Hide();
                if (result.Code == "1")
                {
                    if (result.Data == null)
                    {
                        return;
                    }
                    if (OrderStateEnum.Rejected.Code == result.Data.State)
                    {
                        new MessageWindow("该单据已作废！", false, false, this).ShowDialog(false, true, 0);
                        needRefresh = true;
                        return;
                    }
                    // HYJS and HYXDJS share JsOrderWindow. HYQK, HYCZ and HYTK each have their own
                    // window.
                    if (DocumentTypeEnum.HYJS.Code == result.Data.DocumentType || DocumentTypeEnum.HYXDJS.Code == result.Data.DocumentType)
                    {
                        new JsOrderWindow(result.Data, this).ShowDialog();
                    }
                    else if (DocumentTypeEnum.HYQK.Code == result.Data.DocumentType)
                    {
                        new QkOrderWindow(result.Data, this).ShowDialog();
                    }
                    else if (DocumentTypeEnum.HYCZ.Code == result.Data.DocumentType)
                    {
                        new CzOrderWindow(result.Data, this).ShowDialog();
                    }
                    else if (DocumentTypeEnum.HYTK.Code == result.Data.DocumentType)
                    {
                        new VipTkOrderWindow(result.Data, this).ShowDialog();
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
                if (needRefresh)
                {
                    RetrieveOrders(null);
                }
            }
        }

        private void OpenZfPopup_Click(object sender, RoutedEventArgs e)
        {
            // 查看支付详情
            var jsEntity = (DzSale) ((Button) sender).Tag;
            // The button's Tag must hold the row's DzSale, because the cast is unconditional.
            new SalePayListPopupWindow(this, jsEntity.Sale.Id).ShowDialog();
        }

        /// <summary>
        /// 点击了一条记录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Select_Click(object sender, RoutedEventArgs e)
        {
            // Marked handled, so the routed click does not bubble further to parent handlers.
            e.Handled = true;
            var jsEntity = ((Button) sender).Tag as DzSale;
            if (jsEntity == null)
            {
                return;
            }
            // Rows whose HasJs is false open nothing.
            if (!jsEntity.HasJs)
            {
                return;
            }
            new SalePayListPopupWindow(this, jsEntity.Sale.Id).ShowDialog();
        }

        /// <summary>
        /// Loads the next page when the list is scrolled near its bottom. VerticalOffset &gt; 0
        /// stops a list that is not scrolled at all from paging by itself, and _hasMore stops
        /// requests after the last page. Repeated events during a load are dropped by the _loading
        /// check in RetrieveOrders.
        /// </summary>
        private void ListView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // ScrollChanged bubbles, so only events whose OriginalSource is a ScrollViewer are
            // used.
            if (!(e.OriginalSource is ScrollViewer scrollViewer))
            {
                return;
            }

            // Remaining distance below the viewport, in the ScrollViewer's own units. For example,
            // extent 1000, offset 560 and viewport 400 leave 40, which is within the 48 limit.
            double len = scrollViewer.ExtentHeight - scrollViewer.VerticalOffset - scrollViewer.ViewportHeight;
            if (scrollViewer.VerticalOffset > 0 && len <= 48 && _observedJsSaleList.Count > 0 && this._hasMore)
            {
                RetrieveOrders(_observedJsSaleList.Last().Sale.Id);
            }
        }

        public void DoClose()
        {
            // Closes through BackButton_Click, so a close request made during a list load is
            // ignored.
            BackButton_Click(null, null);
        }

        public void Reload()
        {
            // Restarts from the first page, using whatever range is stored in _st and _et.
            RetrieveOrders(null);
        }

        /// <summary>
        /// Chooses the detail loader by the row's DocumentType. XS and XT go to DoLoadSale, SY and
        /// TY to DoLoadBasket, and the five HY codes to DoLoadJs. Any other type does nothing.
        /// </summary>
        private void Detail_Click(object sender, RoutedEventArgs e)
        {
            var jsEntity = ((Button) sender).Tag as DzSale;
            if (jsEntity == null)
            {
                return;
            }

            if (jsEntity.Sale.DocumentType == "XS" || jsEntity.Sale.DocumentType == "XT")
            {
                DoLoadSale(jsEntity.Sale);
            }
            else if (jsEntity.Sale.DocumentType == "SY" || jsEntity.Sale.DocumentType == "TY")
            {
                DoLoadBasket(jsEntity.Sale);
            }
            else if (jsEntity.Sale.DocumentType == "HYJS" || jsEntity.Sale.DocumentType == "HYXDJS" || jsEntity.Sale.DocumentType == "HYCZ" || jsEntity.Sale.DocumentType == "HYTK" || jsEntity.Sale.DocumentType == "HYQK")
            {
                DoLoadJs(jsEntity.Sale);
            }
        }
    }
}
