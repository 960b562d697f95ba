/*
 * Shows one customer's statement of orders: it fetches pages of sales from the server, turns each
 * Sale into a DzSale row with numbered sub-lines, and appends them to the bound list. The first
 * page of a fresh load also carries totals, which ResetTotalInfo writes into the bound summary
 * model, and the account balance, which refreshes the balance text. Scrolling near the bottom
 * requests the next page, using the last loaded sale's id as the cursor. The print button prints
 * the loaded rows, or fetches the full range when only part of it is loaded. The detail buttons
 * reopen one document in its own window. The _loading flag lets only one list or print request run
 * at a time, and _onOpenDetail does the same for detail fetches. The date range in _st/_et is
 * shared by every request.
 */
using BririRia.app;
using BririRia.basket.model;
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.interface1;
using BririRia.common.model;
using BririRia.common.utils;
using BririRia.confirm.window;
using BririRia.result;
using BririRia.sale.model;
using BririRia.sale.window;
using BririRia.vip.model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Printing;
using BririRia.tenant.model;
using BririRia.print.utils;
using BririRia.basket.window;

namespace BririRia.vip.window
{
    /// <summary>
    /// VipDzWindowOld.xaml 的交互逻辑
    /// </summary>
    public partial class VipDzWindowOld : Window, IClosableWindow
    {
        /// <summary>
        /// Set false when a page comes back with fewer than 20 rows or none at all. While it is
        /// false, ListView_ScrollChanged stops asking for more pages. A fresh load sets it back to
        /// true.
        /// </summary>
        private volatile bool _hasMore = true; // 是否还有订单
        /// <summary>
        /// Shared guard for RetrieveOrders, RetrieveForPrint and BackButton_Click. It is set before
        /// a request and cleared in the finally blocks, so a request that throws still lets the
        /// next load or the close go through.
        /// </summary>
        private volatile bool _loading = false; // 标识正在从服务器获取数据
        /// <summary>
        /// One flag for all three detail loaders, so while any document detail is being fetched,
        /// clicks on other rows of any type are ignored.
        /// </summary>
        private volatile bool _onOpenDetail; // 正在打开订单详情
        /// <summary>
        /// Rows bound to OrderList. Each DzSale keeps its source Sale, which is later used as the
        /// paging cursor, the print data and the detail request. A fresh load or closing the window
        /// clears it.
        /// </summary>
        private readonly ObservableCollection<DzSale> _observedJsSaleList = new ObservableCollection<DzSale>();
        /// <summary>
        /// Bound to PageGrid. It holds the computed page size and the summary totals from
        /// ResetTotalInfo. Its Count is compared with the number of loaded rows to decide how
        /// printing gets its data.
        /// </summary>
        private readonly SalePageInfo _bySalePage = new SalePageInfo();
        /// <summary>
        /// Date range shown and edited in the header. Search_Click reads it back into _st/_et, and
        /// RetrieveOrders writes it whenever a range is known.
        /// </summary>
        private readonly HeaderModel _headerModel = new HeaderModel();
        /// <summary>
        /// Start of the range as a millisecond timestamp. It stays null until the first fresh load
        /// adopts the server's range or a search sets it. Once set, it is appended to every list
        /// request.
        /// </summary>
        private long? _st;
        /// <summary>
        /// End of the range as a millisecond timestamp, set together with _st and sent as "et" on
        /// every request once set.
        /// </summary>
        private long? _et;
        private readonly Vip _vip;
        private readonly string _weightUnit;
        /// <summary>
        /// Found on the first fresh load and kept, so later fresh loads can scroll it back to the
        /// top without searching the visual tree again.
        /// </summary>
        private volatile ScrollViewer _orderListScrollViewer; // OrderList里面的ScrollViewer

        public VipDzWindowOld(Window owner, Vip vip)
        {
            InitializeComponent();
            Owner = owner;

            // The same Vip instance is later updated in place by ResetTotalInfo when the server
            // returns a newer balance.
            _vip = vip;

            _bySalePage.Show = Visibility.Hidden;
            PageGrid.DataContext = _bySalePage;
            // 状态栏信息
            HeaderGrid.DataContext = _headerModel;

            // Read once for the lifetime of the window.
            _weightUnit = TenantConfig.GetProductWeightUnit();


            // The balance is passed negated with two as the decimal count. An AccountBalance of
            // -150.5 is passed as 150.5, and a null balance is passed as 0.
            VipNameTextBlock.Text = "客户: " + vip.VipName;
            // 注意服务器端对客户账户金额进行反转
            VipAbTextBlock.Text = MathCalculateUtil.RoundAsStringWithDecimalExactly(-(vip.AccountBalance ?? 0), 2);
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing is refused while a list or print request runs, so a pending continuation
            // cannot add rows to a collection that has just been cleared and detached.
            if (_loading)
            {
                return;
            }
            // 清除数据
            PageGrid.DataContext = null;
            // The bindings are detached before the collection is cleared, so the list does not
            // re-render for the clear.
            OrderList.ItemsSource = null;
            HeaderGrid.DataContext = null;
            _observedJsSaleList.Clear();

            // The owner is activated before Close so that focus goes back to it rather than to
            // some other window.
            Owner.Activate();
            Close();
        }

        private void Window_OnLoaded(object sender, RoutedEventArgs e)
        {
            // 计算最多显示多少条数据
            var actualHeight = OrderList.ActualHeight;
            // The list height is divided by a row height of 2.5 times the app's base font size.
            // For example, a height of 500 with a font size of 16 gives rows of 40 and a page size
            // of floor(500 / 40) = 12.
            var temp1 = (double)Application.Current.Resources["BasicFontSize"];
            var temp2 = temp1 * 2.5;
            var pageSize = (int)Math.Floor(actualHeight / temp2);
            // Only stored on the page model. The request URL in RetrieveOrders carries its own
            // fixed pageSize of 20.
            _bySalePage.PageSize = pageSize;

            // 为了避免 ScrollBar 出现问题，这里的设置必须在 DataContext 和 ItemsSource 之后
            OrderList.ItemsSource = _observedJsSaleList;

            // 注意不要显式调用 Loaded 事件处理方法，这样会导致 Focus 失败
            Task.Run(() =>
            {
                // The background task only posts back to the UI thread, so the first load runs
                // after this handler has returned, yet RetrieveOrders still touches the controls
                // from the dispatcher thread.
                Dispatcher.Invoke(() =>
                {
                    RetrieveOrders(null);
                });
            });
        }

        /// <summary>
        /// A null pid starts a fresh load: the list is cleared, scrolled to the top and the totals
        /// are requested. Any other pid is the id of the last loaded sale and asks for the page
        /// after it. Because the method is async void, callers don't wait for it, and a call made
        /// while another load runs is dropped, not queued.
        /// </summary>
        private async void RetrieveOrders(string pid)
        {
            if (_loading)
            {
                return;
            }
            try
            {
                _loading = true;


                // Row numbers continue across pages. If the last loaded row has Index 20, the next
                // page is numbered 21 to 40. A fresh load starts again from 1.
                var index = 0;
                if (pid == null)
                {
                    _observedJsSaleList.Clear();

                    // The ScrollViewer is looked up here, not in the constructor, because it only
                    // exists inside OrderList once the list's template has been applied.
                    if (_orderListScrollViewer == null)
                    {
                        _orderListScrollViewer = ControlHelper.GetScrollViewer(OrderList);
                    }
                    _orderListScrollViewer.ScrollToTop();

                    _hasMore = true;
                }
                else
                {
                    if (_observedJsSaleList.Count > 0)
                    {
                        var sale = _observedJsSaleList.Last();
                        index = sale.Index;
                    }
                }

                // When a range is already known, the header shows it before the request goes out.
                // A null _et shows as the time for timestamp 0.
                if (_st != null)
                {
                    _headerModel.StartTime = DateTimeUtils.ConvertToDateTimeFromMillisecond(_st.Value);
                    _headerModel.EndTime = DateTimeUtils.ConvertToDateTimeFromMillisecond(_et.GetValueOrDefault());
                }

                // The loading window is hidden right after the await and again in finally, so it
                // also closes when the request or the row building throws.
                LoadingWindow.Current.Show(this);

                // Asks the server to include the product, sz and basket sub-lists. The XS/XT and
                // SY/TY branches below read these as ProductList, SzList and BasketItemList.
                var header = new Dictionary<string, string>
                {
                    { "Bellanix-Request-Items", "product,sz,basket"}
                };
                // The page size 20 here must match the Count < 20 test below, which decides
                // whether more pages exist.
                var url = "/tenant/sales/dz?state=1&sortType=asc&pageSize=20"
                    + "&vipId=" + _vip.Id + "&dzType=0";

                if (_st != null)
                {
                    url += "&st=" + _st;
                }
                if (_et != null)
                {
                    url += "&et=" + _et;
                }
                // Only a fresh load asks for statistics, so only the first page's Statistics and
                // Others feed ResetTotalInfo. Later pages send the cursor instead.
                if (pid == null)
                {
                    header["Bellanix-Query-Stat"] = "1";
                }
                else
                {
                    url += "&pid=" + pid;
                }

                // The HTTP call runs on the thread pool. The await resumes on the calling context,
                // which is the UI thread for the calls made inside this window, so the collection
                // updates below run there.
                var result = await Task.Run(() =>
                {
                    return ByHttpClient.Get<List<Sale>>(url, header, true);
                });

                LoadingWindow.Current.Hide();

                // Code "1" is the only value taken as success. Any other code is passed to
                // HandleErrorMessage.
                if (result.Code == "1")
                {
                    if (pid == null)
                    {
                        ResetTotalInfo(result);
                    }

                    var list = result.Data;
                    if (list == null || list.Count == 0)
                    {
                        _hasMore = false;
                    }
                    else
                    {
                        // A full page may mean more rows exist. For example, 20 rows keeps
                        // _hasMore true and 7 rows clears it. When the total is an exact multiple
                        // of 20, one more request is made, it returns no rows, and that clears the
                        // flag.
                        if (list.Count < 20)
                        {
                            _hasMore = false;
                        }
                        else
                        {
                            _hasMore = true;
                        }
                        // Only the first fresh load without a range adopts the server's St/Et, so
                        // later pages and prints query that same range. If a conversion throws,
                        // _st/_et already hold the new values and only the header text is left
                        // unchanged.
                        if (pid == null && _st == null)
                        {
                            if (result.St != null)
                            {
                                try
                                {
                                    _st = result.St;
                                    _et = result.Et;
                                    _headerModel.StartTime = DateTimeUtils.ConvertToDateTimeFromMillisecond(_st.GetValueOrDefault());
                                    _headerModel.EndTime = DateTimeUtils.ConvertToDateTimeFromMillisecond(_et.GetValueOrDefault());
                                }
                                catch (Exception)
                                {

                                }
                            }
                        }

                        foreach (var sale in list)
                        {
                            // Fields shared by all document types are filled first. The branches
                            // below then add the type-specific amounts and sub-lines.
                            var dzSale = new DzSale(sale, _vip);

                            dzSale.DocumentTypeAsString = DocumentTypeEnum.FromCode(sale.DocumentType).Name;
                            dzSale.OrderCode = sale.SaleCode;
                            // A null CreatedTime falls back to the default DateTime, which formats
                            // as "01-01 00:00:00".
                            dzSale.CreatedTime = sale.CreatedTime.GetValueOrDefault().ToString("MM-dd HH:mm:ss");
                            dzSale.QkMoney = sale.QkMoney.GetValueOrDefault();
                            dzSale.QkPaidMoney = sale.QkPaidMoney.GetValueOrDefault();


                            dzSale.DzSaleItemList = new List<DzSaleItem>();
                            dzSale.Index = ++index;
                            // For these types PayMoney is the amount received plus the discount.
                            // For example, 95 received with a 5 discount shows 100, with a
                            // discount line at index 1 and a payment-method line for 95 at index
                            // 2. With no discount, the payment line is index 1.
                            if (sale.DocumentType == "HYJS" || sale.DocumentType == "HYCZ"
                                || sale.DocumentType == "HYTK" || sale.DocumentType == "HYXDJS")
                            {
                                dzSale.PayMoney = MathCalculateUtil.RoundAsStringWithDecimalExactly(sale.ReceivedMoney.GetValueOrDefault() + sale.PayDiscountMoney.GetValueOrDefault(), 2);

                                var spIndex = 1;

                                if (sale.PayDiscountMoney.GetValueOrDefault() != 0)
                                {
                                    dzSale.DzSaleItemList.Add(new DzSaleItem
                                    {
                                        Index = spIndex,
                                        Name = "优惠",
                                        PayMoney = MathCalculateUtil.RoundAsStringWithDecimalExactly(sale.PayDiscountMoney.GetValueOrDefault(), 2)
                                    });
                                    spIndex++;
                                }

                                // HYXDJS rows replace the enum name with a fixed label. The other
                                // types in this branch keep the name from DocumentTypeEnum.
                                if (sale.DocumentType == "HYXDJS")
                                {
                                    dzSale.DocumentTypeAsString = "结算";
                                }

                                dzSale.DzSaleItemList.Add(new DzSaleItem
                                {
                                    Index = spIndex,
                                    Name = sale.ZFFS,
                                    PayMoney = MathCalculateUtil.RoundAsStringWithDecimalExactly(sale.ReceivedMoney.GetValueOrDefault(), 2)
                                });
                            }
                            else if (sale.DocumentType == "SY" || sale.DocumentType == "TY")
                            {
                                // PayMoney is set only when received minus returned is non-zero.
                                // For example, 30 received and 10 returned gives 20. When the
                                // result is zero, PayMoney is left unset.
                                dzSale.Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(sale.RealMoney.GetValueOrDefault(), 2);
                                var payMoney = sale.ReceivedMoney.GetValueOrDefault() - sale.ReturnedMoney.GetValueOrDefault();
                                if (payMoney != 0)
                                {
                                    dzSale.PayMoney = MathCalculateUtil.RoundAsStringWithDecimalExactly(payMoney, 2);
                                }

                                // Each basket item becomes one sub-line. A positive BasketCount
                                // picks the first label, and a zero or negative count picks the
                                // second.
                                if (sale.BasketItemList != null && sale.BasketItemList.Count > 0)
                                {
                                    var spIndex = 1;
                                    foreach (var basketItem in sale.BasketItemList)
                                    {
                                        var dzSaleItem = new DzSaleItem
                                        {
                                            Index = spIndex,
                                            Name = (basketItem.BasketCount ?? 0) > 0 ? "押筐" : "来筐",
                                            Count = MathCalculateUtil.ToString(basketItem.BasketCount ?? 0, "0.##"),
                                            Price = MathCalculateUtil.RoundAsStringWithDecimalExactly(basketItem.UnitBasketPrice ?? 0, 2),
                                            Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(basketItem.BasketMoney ?? 0, 2),
                                        };

                                        dzSale.DzSaleItemList.Add(dzSaleItem);

                                        spIndex++;
                                    }
                                }

                            }
                            else if (sale.DocumentType == "HYQK")
                            {
                                // One sub-line shows RealMoney as both the row amount and the line
                                // amount.
                                dzSale.Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(sale.RealMoney.GetValueOrDefault(), 2);
                                dzSale.DzSaleItemList.Add(new DzSaleItem
                                {
                                    Index = 1,
                                    Name = "历史欠款",
                                    Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(sale.RealMoney.GetValueOrDefault(), 2),
                                });
                            }
                            else if (sale.DocumentType == "XS" || sale.DocumentType == "XT")
                            {
                                if (sale.DocumentType == "XT")
                                {
                                    dzSale.DocumentTypeAsString = "退货";
                                }
                                // XS/XT rows use TotalRealMoney, while SY/TY and HYQK rows use
                                // RealMoney.
                                dzSale.Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(sale.TotalRealMoney.GetValueOrDefault(), 2);
                                var payMoney = sale.ReceivedMoney.GetValueOrDefault() - sale.ReturnedMoney.GetValueOrDefault();
                                if (payMoney != 0)
                                {
                                    dzSale.PayMoney = MathCalculateUtil.RoundAsStringWithDecimalExactly(payMoney, 2);
                                }

                                // The count shows TotalCount, with the unpack count in parentheses
                                // when that is non-zero. TotalCount 12 and unpack 3 give "12(3)",
                                // and 0 with 3 gives "0(3)". When both are zero, a backslash
                                // placeholder is shown.
                                if (sale.UnpackTotalCount.GetValueOrDefault() != 0 || sale.TotalCount.GetValueOrDefault() != 0)
                                {
                                    dzSale.Count = MathCalculateUtil.ToString(sale.TotalCount.GetValueOrDefault(), "0.##") ?? "";
                                    if (sale.UnpackTotalCount.GetValueOrDefault() != 0)
                                    {
                                        dzSale.Count += "("
                                                        + MathCalculateUtil.ToString(sale.UnpackTotalCount.GetValueOrDefault(), "0.##")
                                                        + ")";
                                    }
                                }
                                else
                                {
                                    dzSale.Count = "\\";
                                }
                                // Whole and unpack weights are added. For example, 40.25 + 2 gives
                                // "42.25" with the "0.##" format. A total of zero shows the
                                // placeholder.
                                var weight = sale.TotalWeight.GetValueOrDefault() + sale.UnpackTotalWeight.GetValueOrDefault();
                                if (weight != 0)
                                {
                                    dzSale.Weight = MathCalculateUtil.ToString(weight, "0.##");
                                }
                                else
                                {
                                    dzSale.Weight = "\\";
                                }

                                // One counter runs across product lines, loose basket lines and sz
                                // lines, so two products, one loose basket and one sz line are
                                // numbered 1 to 4.
                                var spIndex = 1;
                                if (sale.ProductList != null && sale.ProductList.Count > 0)
                                {
                                    foreach (var saleProduct in sale.ProductList)
                                    {
                                        var dzSaleItem = new DzSaleItem
                                        {
                                            Index = spIndex,
                                            Name = saleProduct.ProductName,
                                            Price = MathCalculateUtil.RoundAsStringWithDecimalExactly(saleProduct.ProductPrice ?? 0, 2),
                                            Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(saleProduct.RealMoney ?? 0, 2)
                                        };
                                        var saleProductItem = dzSaleItem;

                                        spIndex++;

                                        // For unpack products, UnpackCount goes into the Count
                                        // column for mode 22 or the Weight column for mode 21. The
                                        // other column gets the placeholder and the matching Is
                                        // flag is set. Any other mode leaves Count and Weight
                                        // unset.
                                        if (saleProduct.UnpackFlag == 1)
                                        {
                                            if (saleProduct.UnpackMode == 22 && saleProduct.UnpackMode != null)
                                            {
                                                saleProductItem.Count =
                                                    MathCalculateUtil.ToString(saleProduct.UnpackCount ?? 0, "0.##");
                                                saleProductItem.Weight = "\\";
                                                saleProductItem.IsUnpackCount = true;
                                            }
                                            else if (saleProduct.UnpackMode == 21 && saleProduct.UnpackMode != null)
                                            {
                                                saleProductItem.Weight =
                                                    MathCalculateUtil.ToString(saleProduct.UnpackCount ?? 0, "0.##");
                                                saleProductItem.Count = "\\";
                                                saleProductItem.IsUnpackWeight = true;
                                            }
                                        }
                                        else
                                        {
                                            // For other products, weight and count are each shown
                                            // only when non-zero. Otherwise the backslash
                                            // placeholder is shown.
                                            saleProductItem.Weight = (saleProduct.ProductWeight ?? 0) != 0
                                                            ? MathCalculateUtil.ToString(saleProduct.ProductWeight ?? 0, "0.##")
                                                            : "\\";
                                            saleProductItem.Count = (saleProduct.ProductCount ?? 0) != 0
                                                ? MathCalculateUtil.ToString(saleProduct.ProductCount ?? 0, "0.##")
                                                : "\\";
                                        }

                                        dzSale.DzSaleItemList.Add(saleProductItem);

                                        if ((saleProduct.ExtraCount ?? 0) != 0)
                                        {
                                            // Built as "name:count×price=money", where the extra's
                                            // name comes from the sales window.
                                            saleProductItem.ExtraInfo = SaleWindow.Current.GetExtraName() + ":" + saleProduct.ExtraCount + "×" +
                                                                        MathCalculateUtil.RoundAsStringWithDecimalExactly(saleProduct.ExtraPrice ?? 0, 2) + "="
                                                                        + MathCalculateUtil.RoundAsStringWithDecimalExactly(saleProduct.ExtraMoney ?? 0, 2);
                                        }
                                        if ((saleProduct.BasketCount ?? 0) != 0)
                                        {
                                            // The sign of BasketCount picks the label, and the raw
                                            // count is printed with its sign. For example, -2 at 5
                                            // gives the second label with "-2×" followed by the
                                            // price and the money.
                                            saleProductItem.BasketInfo = ((saleProduct.BasketCount ?? 0) > 0 ? "押筐" : "来筐") + ":" + saleProduct.BasketCount + "×" +
                                                                         MathCalculateUtil.RoundAsStringWithDecimalExactly(saleProduct.UnitBasketPrice ?? 0, 2) + "="
                                                                         + MathCalculateUtil.RoundAsStringWithDecimalExactly(saleProduct.BasketMoney ?? 0, 2);
                                        }
                                        if ((saleProduct.PeelCount ?? 0) != 0)
                                        {
                                            // The count and total weight are printed as absolute
                                            // values. For example, PeelCount -3, UnitPeelWeight
                                            // 0.5 and PeelWeight -1.5 give "3×0.5=1.5" after the
                                            // fixed prefix.
                                            saleProductItem.PeelInfo = "去皮:" + Math.Abs(saleProduct.PeelCount ?? 0) + "×"
                                                                        + MathCalculateUtil.ToString(saleProduct.UnitPeelWeight ?? 0, "0.##") + "="
                                                                        + MathCalculateUtil.ToString(Math.Abs(saleProduct.PeelWeight ?? 0), "0.##");
                                        }
                                    }
                                }
                                if (sale.BasketItemList != null && sale.BasketItemList.Count > 0)
                                {
                                    // 把不属于商品的来筐单独列出
                                    foreach (var basketItem in sale.BasketItemList)
                                    {
                                        // These lines always use the fixed second label, whatever
                                        // the sign of the count, unlike the SY/TY branch, which
                                        // picks the label by sign.
                                        if (string.IsNullOrWhiteSpace(basketItem.ProductId))
                                        {
                                            var dzSaleItem = new DzSaleItem
                                            {
                                                Index = spIndex,
                                                Name = "来筐",
                                                Count = MathCalculateUtil.ToString(basketItem.BasketCount ?? 0, "0.##"),
                                                Price = MathCalculateUtil.RoundAsStringWithDecimalExactly(basketItem.UnitBasketPrice ?? 0, 2),
                                                Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(basketItem.BasketMoney ?? 0, 2),
                                            };

                                            dzSale.DzSaleItemList.Add(dzSaleItem);

                                            spIndex++;
                                        }
                                    }
                                }
                                if (sale.SzList != null && sale.SzList.Count > 0)
                                {
                                    foreach (var vipSzItem in sale.SzList)
                                    {
                                        // Sz lines carry only a name and an amount. Their Count,
                                        // Price and Weight stay empty.
                                        var dzSaleItem = new DzSaleItem
                                        {
                                            Index = spIndex,
                                            Name = vipSzItem.SzTypeName,
                                            Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(vipSzItem.SzMoney ?? 0, 2),
                                        };

                                        dzSale.DzSaleItemList.Add(dzSaleItem);
                                        spIndex++;
                                    }
                                }
                            }

                            // Rows of types not matched by any branch are still added, with only
                            // the shared fields filled.
                            _observedJsSaleList.Add(dzSale);
                        }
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

                // Cleared last, after the rows are in place, so a scroll event raised while rows
                // were being added cannot start an overlapping page request.
                _loading = false;
            }
        }

        /// <summary>
        /// 重置汇总信息
        /// </summary>
        /// <param name="result"></param>
        private void ResetTotalInfo(Result<List<Sale>> result)
        {
            // Each statistic defaults to 0 when its key is missing. The model is written only
            // after all the conversions, so if one value fails to convert, nothing on the summary
            // changes and the error is only logged.
            try
            {
                var dic = result.Statistics;
                if (dic != null)
                {
                    // 订单数
                    var count = dic.ContainsKey("recordCount") ? Convert.ToInt32(dic["recordCount"]) : 0;
                    // 称重数
                    var saleCount = dic.ContainsKey("saleCount") ? Convert.ToDecimal(dic["saleCount"]) : 0;
                    // 散件数
                    var unpackSaleCount = dic.ContainsKey("unpackSaleCount") ? Convert.ToDecimal(dic["unpackSaleCount"]) : 0;
                    // 称重(不是散件的称重重量)
                    var saleWeight = dic.ContainsKey("saleWeight") ? Convert.ToDecimal(dic["saleWeight"]) : 0;
                    // 散件(全部是散件的的称重重量)
                    var unpackSaleWeight = dic.ContainsKey("unpackSaleWeight") ? Convert.ToDecimal(dic["unpackSaleWeight"]) : 0;
                    // 商品
                    var realMoney = dic.ContainsKey("realMoney") ? Convert.ToDecimal(dic["realMoney"]) : 0;
                    // 运费
                    var extraMoney = dic.ContainsKey("extraMoney") ? Convert.ToDecimal(dic["extraMoney"]) : 0;
                    // 收押总个数
                    var syCount = dic.ContainsKey("syCount") ? Convert.ToDecimal(dic["syCount"]) : 0;
                    // 收押总金额
                    var syMoney = dic.ContainsKey("syMoney") ? Convert.ToDecimal(dic["syMoney"]) : 0;
                    // 退押总个数
                    var tyCount = dic.ContainsKey("tyCount") ? Convert.ToDecimal(dic["tyCount"]) : 0;
                    // 退押总金额
                    var tyMoney = dic.ContainsKey("tyMoney") ? Convert.ToDecimal(dic["tyMoney"]) : 0;
                    // 总计
                    var qjMoney = dic.ContainsKey("totalRealMoney") ? Convert.ToDecimal(dic["totalRealMoney"]) : 0;
                    // 收支
                    var zcMoney = dic.ContainsKey("szMoney") ? Convert.ToDecimal(dic["szMoney"]) : 0;
                    var qkMoney = dic.ContainsKey("qkMoney") ? Convert.ToDecimal(dic["qkMoney"]) : 0;

                    // Count is the server's total number of records in the range, not the number
                    // of rows loaded so far. PrintButton_Click relies on this difference.
                    _bySalePage.Count = count;

                    if (saleCount == 0 && unpackSaleCount == 0)
                    {
                        _bySalePage.ProductCountAsString = "";
                    }
                    else
                    {
                        // For example, saleCount 10 and unpackSaleCount 4 give "10(4)", and 10
                        // with 0 gives "10".
                        _bySalePage.ProductCountAsString =
                             MathCalculateUtil.ToString(saleCount, "0.##")
                            + (unpackSaleCount != 0
                                ? "(" + MathCalculateUtil.ToString(unpackSaleCount, "0.##") + ")"
                                : "");
                    }

                    // Both weights are added before display. When the unit code is "1", the sum
                    // divided by 2000 is appended, so 3000 becomes "3000/1.5". Code "2" divides by
                    // 1000, so 3000 gives "3000/3". Any other code shows only "3000".
                    var totalWeight = saleWeight + unpackSaleWeight;
                    if (totalWeight == 0)
                    {
                        _bySalePage.ProductWeightAsString = "";
                    }
                    else
                    {
                        _bySalePage.ProductWeightAsString = $"{MathCalculateUtil.ToString(totalWeight, "0.##")}";
                        var productWeightUnitCode = TenantConfig.GetProductWeightUnitCode();
                        if (productWeightUnitCode == "1")
                        {
                            var temp = totalWeight / 2000M;
                            _bySalePage.ProductWeightAsString += $"/{temp.ToString("0.####")}";
                        }
                        else if (productWeightUnitCode == "2")
                        {
                            var temp = totalWeight / 1000M;
                            _bySalePage.ProductWeightAsString += $"/{temp.ToString("0.####")}";
                        }
                    }

                    _bySalePage.ProductMoney = realMoney;
                    _bySalePage.TotalMoney = qjMoney;
                    _bySalePage.ExtraMoney = extraMoney;
                    _bySalePage.ZcMoney = zcMoney;
                    _bySalePage.QkMoney = qkMoney;

                    if (syCount != 0 || syMoney != 0)
                    {
                        // Written as count, then "/", then the money with two decimals. For
                        // example, 5 and 50 are written with 5 before the slash.
                        _bySalePage.SyInfo = syCount + "/" + MathCalculateUtil.RoundAsStringWithDecimalExactly(syMoney, 2);
                    }
                    else
                    {
                        _bySalePage.SyInfo = "";
                    }
                    if (tyCount != 0 || tyMoney != 0)
                    {
                        // The money is forced negative whatever sign the server sends, so 30 and
                        // -30 are both passed as -30.
                        _bySalePage.TyInfo = tyCount + "/" + MathCalculateUtil.RoundAsStringWithDecimalExactly(-Math.Abs(tyMoney), 2);
                    }
                    else
                    {
                        _bySalePage.TyInfo = "";
                    }


                    // The summary toggle is shown only when one of these secondary amounts is
                    // non-zero. Product count, weight, product money and the overall total do not
                    // count towards it.
                    _bySalePage.ShowSummary = extraMoney != 0
                                                           || syCount != 0 || syMoney != 0 || tyCount != 0 || tyMoney != 0
                                                           || zcMoney != 0
                                                           || qkMoney != 0;
                }
                // 账户余额
                if (result.Others != null
                    && result.Others.ContainsKey("accountBalance"))
                {
                    // 账户余额，显示时取反
                    var ab = Convert.ToDecimal(result.Others["accountBalance"]);
                    // The refreshed balances replace the ones the window opened with. The text is
                    // negated exactly as in the constructor.
                    var tab = Convert.ToDecimal(result.Others["timeAccountBalance"]);

                    _vip.AccountBalance = ab;
                    _vip.TimeAccountBalance = tab;

                    VipAbTextBlock.Text = MathCalculateUtil.RoundAsStringWithDecimalExactly(-(_vip.AccountBalance ?? 0), 2);
                }
            }
            catch (Exception e)
            {
                // After a failure, the summary and the balance keep whatever values they had
                // before this load.
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
            }
        }

        private void MouseLeftButton_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            var recentOrder = (DzSale)OrderList.SelectedItem;
        }


        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Escape goes through the same path as the back button, including its refusal while a
            // load runs.
            if (Keyboard.IsKeyDown(Key.Escape))
            {
                BackButton_Click(null, null);
            }
        }


        private void Search_Click(object sender, RoutedEventArgs e)
        {
            // Converts the edited dates to the start of the first day and the end of the last day
            // as timestamps. The fields are updated even if the load that follows is dropped
            // because another is running.
            _st = DateTimeUtils.GetDateStartTimestamp(_headerModel.StartTime);
            _et = DateTimeUtils.GetDateEndTimestamp(_headerModel.EndTime);
            RetrieveOrders(null);

            // 打开搜索框会导致应用程序失去焦点，而BackButton_Click方法需要回退Owner并触发Activated事件，导致右边滚动条失效
            Activate();
        }

        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            // CanPrint receives this window and decides whether printing can go ahead at all. When
            // it returns false, nothing is printed.
            if (!PrintUtils.CanPrint(this))
            {
                return;
            }

            // The summary is taken from what is on screen, so both print routes print the same
            // totals.
            var dzSummaryInfo = new DzSummaryInfo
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

            // When the server's record count differs from the loaded rows, not every page is in
            // memory. For example, Count 45 with 40 rows loaded fetches the whole range. Otherwise
            // the loaded Sales are printed directly.
            if (_bySalePage.Count != _observedJsSaleList.Count)
            {
                this.RetrieveForPrint(dzSummaryInfo);
                return;
            }
            var list = new List<Sale>();
            foreach (var jsSale in _observedJsSaleList)
            {
                list.Add(jsSale.Sale);
            }

            PrintUtils.PrintDz(list, _vip, dzSummaryInfo);
        }

        /// <summary>
        /// Shares _loading with RetrieveOrders, so printing is skipped while a page is loading, and
        /// scrolling is held back while the print data is fetched. One request asks for up to 1000
        /// sales of the current range with dzType 2. The Statistics in the response are not read,
        /// and the summary passed in is printed instead.
        /// </summary>
        private async void RetrieveForPrint(DzSummaryInfo dzSummaryInfo)
        {
            if (_loading)
            {
                return;
            }
            try
            {
                _loading = true;
                LoadingWindow.Current.Show(this);
                var header = new Dictionary<string, string>
                {
                    { "Bellanix-Request-Items", "product,sz,basket"}
                };
                var url = "/tenant/sales/dz?state=1&sortType=asc&pageSize=1000"
                    + "&vipId=" + _vip.Id + "&dzType=2";
                url += "&st=" + _st;
                url += "&et=" + _et;
                header["Bellanix-Query-Stat"] = "1";

                var result = await Task.Run(() =>
                {
                    return ByHttpClient.Get<List<Sale>>(url, header, true);
                });

                LoadingWindow.Current.Hide();

                if (result.Code == "1")
                {
                    PrintUtils.PrintDz(result.Data, _vip, dzSummaryInfo);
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
                // Focus is taken back after the loading window and the print step.
                Focus();
            }
        }

        private async void Pay(string payMode, decimal money, decimal yh, string desc, bool print)
        {
        }

        /// <summary>
        /// 汇总信息
        /// </summary>
        private void ToggleSummary_Click(object sender, RoutedEventArgs e)
        {
            SummaryPopup.IsOpen = true;
        }

        /// <summary>
        /// Fires for every scroll change. It checks whether the viewer is within 48 units of the
        /// bottom and, if so, asks for the page after the last loaded row.
        /// </summary>
        private void ListView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var scrollViewer = e.OriginalSource as ScrollViewer;
            if (scrollViewer == null)
            {
                return;
            }

            // 是否到达底部
            var diff = scrollViewer.ExtentHeight - scrollViewer.VerticalOffset // 相当于滚动条的结尾位置
                                                 - scrollViewer.ViewportHeight;   // 滚动条的可见高度
            // An offset of 0 is excluded, so a list at the top or one that fits without scrolling
            // never pages. An empty list or a cleared _hasMore also stops it.
            if (scrollViewer.VerticalOffset <= 0 || diff > 48 || _observedJsSaleList.Count == 0 || !_hasMore)
            {
                return;
            }

            // Extra scroll events that arrive while this page is loading are dropped by the
            // _loading guard in RetrieveOrders.
            var sale = _observedJsSaleList.Last().Sale;
            RetrieveOrders(sale.Id);
        }

        private void Detail_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag carries the row it sits on. When there is no row, the click does
            // nothing.
            var recentOrder2 = ((Button)sender).Tag as DzSale;

            if (recentOrder2 == null)
            {
                return;
            }
            // The document type picks the loader. Types not listed here open nothing.
            if (recentOrder2.Sale.DocumentType == "XS"
                || recentOrder2.Sale.DocumentType == "XT")
            {
                DoLoadSale(recentOrder2.Sale);
            }
            else if (recentOrder2.Sale.DocumentType == "SY"
                || recentOrder2.Sale.DocumentType == "TY")
            {
                DoLoadBasket(recentOrder2.Sale);
            }
            else if (recentOrder2.Sale.DocumentType == "HYJS"
                || recentOrder2.Sale.DocumentType == "HYXDJS"
                || recentOrder2.Sale.DocumentType == "HYCZ"
                || recentOrder2.Sale.DocumentType == "HYTK"
                || recentOrder2.Sale.DocumentType == "HYQK")
            {
                DoLoadJs(recentOrder2.Sale);
            }
        }

        /// <summary>
        /// 点击某一个售单
        /// </summary>
        /// <param name="sale"></param>
        private async void DoLoadSale(Sale sale)
        {
            Func<Result<Sale>> func = null;
            var dataChanged = false;
            // Checked before the try, so a rejected click never reaches the finally block and
            // cannot clear the flag of the fetch in progress.
            if (_onOpenDetail)
            {
                return;
            }
            try
            {
                _onOpenDetail = true;
                LoadingWindow.Current.Show(this);
                if (func == null)
                {
                    func = () =>
                    {
                        var headers = new Dictionary<string, string>
                        {
                            {"Bellanix-Request-Items", "product,pay,sz,basket"}
                        };
                        return ByHttpClient.Get<Sale>("/tenant/sales/" + sale.Id + "/u", headers, true);
                    };
                }

                var result = await Task.Run(func);

                LoadingWindow.Current.Hide();

                if (result.Code == "1")
                {
                    var saleModel = result.Data;
                    if (saleModel == null)
                    {
                        return;
                    }
                    // A rejected sale is not opened. The message is modal, and after it the list
                    // is reloaded from the first page in finally.
                    if (saleModel.State == OrderStateEnum.Rejected.Code)
                    {
                        new MessageWindow("该单据已作废！", false, false, Self, MessageType.Info).ShowDialog(false, true, 0d);
                        dataChanged = true;
                        return;
                    }
                    // If the server returns a different id than was requested, the detail still
                    // opens and the list is then reloaded.
                    if (saleModel.Id != sale.Id)
                    {
                        dataChanged = true;
                    }

                    new SaleOrderWindowMaximized(this, saleModel).Show();
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result, Self);
                }
            }
            finally
            {
                LoadingWindow.Current.Hide();
                _onOpenDetail = false;
                if (dataChanged)
                {
                    // The reload runs after _onOpenDetail is cleared, and it is itself skipped if
                    // a list load is already running.
                    RetrieveOrders(null);
                }
            }

        }

        /// <summary>
        /// 点击某一个空筐单
        /// </summary>
        /// <param name="basket"></param>
        private async void DoLoadBasket(Sale basket)
        {
            Func<Result<Basket>> func = null;
            var dataChanged = false;
            if (_onOpenDetail)
            {
                return;
            }
            try
            {
                _onOpenDetail = true;

                // This check sits inside the try, so the early return still passes through finally
                // and clears _onOpenDetail.
                if (basket == null || string.IsNullOrWhiteSpace(basket.Id))
                {
                    new MessageWindow("数据异常！", false, false, Self, MessageType.Info).ShowDialog(false, true, 0d);
                    return;
                }

                LoadingWindow.Current.Show(this);
                if (func == null)
                {
                    func = () =>
                    {
                        var headers = new Dictionary<string, string>
                        {
                            {"Bellanix-Request-Items", "basket,pay"}
                        };
                        // Requests the basket document with its basket and pay lists. The result
                        // type is Basket, not Sale.
                        return ByHttpClient.Get<Basket>("/tenant/baskets/" + basket.Id + "/u", headers, true);
                    };
                }

                var result = await Task.Run(func);

                LoadingWindow.Current.Hide();

                if (result.Code == "1")
                {
                    var saleModel = result.Data;
                    // A successful response with no data opens nothing and does not trigger a
                    // reload.
                    if (saleModel != null)
                    {
                        if (saleModel.State == OrderStateEnum.Rejected.Code)
                        {
                            new MessageWindow("该单据已作废！", false, false, Self, MessageType.Info).ShowDialog(false, true, 0d);
                            dataChanged = true;
                            return;
                        }

                        if (saleModel.Id != basket.Id)
                        {
                            dataChanged = true;
                        }

                        // Non-modal like the sale detail, so finally runs as soon as the window is
                        // shown.
                        new BasketOrderWindowMaximized(this, saleModel).Show();
                    }
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result, Self);
                }
            }
            finally
            {
                LoadingWindow.Current.Hide();
                _onOpenDetail = false;
                if (dataChanged)
                {
                    RetrieveOrders(null);
                }

            }
        }

        /// <summary>
        /// 点击某一个结算单
        /// </summary>
        /// <param name="pay"></param>
        private async void DoLoadJs(Sale pay)
        {
            Func<Result<Sale>> func = null;
            var dataChanged = false;

            if (_onOpenDetail)
            {
                return;
            }
            try
            {

                _onOpenDetail = true;
                if (pay == null || string.IsNullOrWhiteSpace(pay.Id))
                {
                    new MessageWindow("数据异常！", false, false, Self, MessageType.Info).ShowDialog(false, true, 0d);
                    return;
                }
                LoadingWindow.Current.Show(this);

                if (func == null)
                {
                    // Unlike the other two loaders, no request-items header is sent.
                    func = () => ByHttpClient.Get<Sale>("/tenant/sales/" + pay.Id, null, true);
                }

                var result = await Task.Run(func);
                LoadingWindow.Current.Hide();

                if (result.Code == "1")
                {
                    if (result.Data == null)
                    {
                        return;
                    }
                    if (OrderStateEnum.Rejected.Code == result.Data.State)
                    {
                        new MessageWindow("该单据已作废！", false, false, Self, MessageType.Info).ShowDialog(false, true, 0d);
                        dataChanged = true;
                        return;
                    }
                    // The window is chosen from the type returned by the server, not the type of
                    // the clicked row. A returned type outside these cases opens nothing.
                    if (DocumentTypeEnum.HYJS.Code == result.Data.DocumentType
                        || DocumentTypeEnum.HYXDJS.Code == result.Data.DocumentType)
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
                if (dataChanged)
                {
                    RetrieveOrders(null);
                }

            }
        }

        /// <summary>
        /// Reloads from the first page with the current date range and totals. Like any call to
        /// RetrieveOrders, it is dropped while a load is running.
        /// </summary>
        public void Reload()
        {
            RetrieveOrders(null);
        }

        public void DoClose()
        {
            // Closes through the back-button path, so it has no effect while a list or print
            // request is running.
            BackButton_Click(null, null);
        }
    }
}
