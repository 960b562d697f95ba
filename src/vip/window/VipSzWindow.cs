/*
 * Shows a customer's outstanding documents in a WPF window, lets the user tick some or all of
 * them, and then settles or prints that selection. On load, on each search and on Reload,
 * RetrieveOrders fetches the first page sorted ascending together with server statistics, resets
 * the selection, and builds DzSale rows that carry running balances and detail lines. Scrolling
 * near the bottom fetches further pages, using the last row's created timestamp as the cursor. The
 * checkbox handlers update the selected totals in _bySalePage step by step, while select-all
 * copies the server-wide statistics. PayButton_Click validates the selection and opens
 * SelectJsWindow, whose confirm callback Pay posts the settlement and closes the window on
 * success.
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
using BririRia.basket.model;
using BririRia.basket.window;
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.cache;
using BririRia.common.interface1;
using BririRia.common.model;
using BririRia.common.utils;
using BririRia.confirm.window;
using BririRia.customize;
using BririRia.pay.model;
using BririRia.print.utils;
using BririRia.result;
using BririRia.sale.model;
using BririRia.sale.window;
using BririRia.tenant.model;
using BririRia.vip.model;

namespace BririRia.vip.window
{
    public partial class VipSzWindow : Window,IClosableWindow
    {
        /// <summary>
        /// Rows bound to OrderList. Each page's DzSale objects are appended here, and the last row
        /// supplies the running balance and the index that the next page continues from.
        /// </summary>
        private readonly ObservableCollection<DzSale> _observedJsSaleList = new ObservableCollection<DzSale>();

        /// <summary>
        /// Display model bound to PageGrid. It holds the visible totals (Count, TotalMoney, product
        /// count and weight text) and the Selected* accumulators that CalculateSelected adds to and
        /// subtracts from.
        /// </summary>
        private readonly SalePageInfo _bySalePage = new SalePageInfo();
        private readonly HeaderModel _headerModel = new HeaderModel();
        /// <summary>
        /// Becomes false once a page returns no sales or fewer than 1000 of them, which stops
        /// ListView_ScrollChanged from requesting more. A fresh load sets it back to true.
        /// </summary>
        private volatile bool _hasMore = true;
        /// <summary>
        /// Start of the queried period as a millisecond timestamp, paired with _et. Both are set by
        /// Search_Click, or taken from the server's St/Et on the first load when no period is set.
        /// Pay sends them in place of individual ids when select-all is checked.
        /// </summary>
        private long? _st;
        private long? _et;
        private readonly Vip _vip;
        private readonly string _weightUnit;
        /// <summary>
        /// This field and the decimals below hold the server-wide totals read from the first page's
        /// Statistics. Keeping them lets clearing the selection restore them, and select-all copy
        /// them, without another request.
        /// </summary>
        private int recordCount;
        private string saleCountAsString;
        private string saleWeightAsString;
        private decimal saleCount;
        private decimal saleWeight;
        private decimal unpackSaleCount;
        private decimal unpackSaleWeight;
        private decimal qkMoney;

        /// <summary>
        /// Binds the page and header models, shows the customer name and balance, and registers
        /// with SaleWindow.Current so the window can later be closed or reloaded through
        /// IClosableWindow.
        /// </summary>
        public VipSzWindow(Window owner, Vip vip)
        {
            InitializeComponent();
            Owner = owner;
            _vip = vip;
            // The paging area starts hidden.
            _bySalePage.Show = Visibility.Hidden;
            PageGrid.DataContext = _bySalePage;
            HeaderGrid.DataContext = _headerModel;
            _weightUnit = TenantConfig.GetProductWeightUnit();
            VipNameTextBlock.Text = "客户: "+vip.VipName;
            // The balance is shown negated and rounded to two decimals, so a stored AccountBalance
            // of -250 appears as a positive 250 amount owed.
            VipAbTextBlock.Text = MathCalculateUtil.RoundAsStringWithDecimalExactly(-vip.AccountBalance.GetValueOrDefault(),2);
            SaleWindow.Current.AddClosableWindow(this);
        }

        /// <summary>
        /// Closes the window. Esc, DoClose and a successful Pay all route here. While a load is
        /// running the call is ignored, so a close request made during a fetch has no effect.
        /// </summary>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (_loading)
            {
                return;
            }

            // Unregisters from SaleWindow, then drops the bindings and rows before closing, so
            // nothing still points at this window's data afterwards.
            SaleWindow.Current.RemoveClosableWindow(this);
            PageGrid.DataContext = null;
            OrderList.ItemsSource = null;
            HeaderGrid.DataContext = null;
            _observedJsSaleList.Clear();
            // Hands focus back to the owner before this window closes.
            Owner.Activate();
            Close();
        }

        /// <summary>
        /// ActualHeight is only known after layout, which is why the page size is worked out in
        /// Loaded rather than in the constructor.
        /// </summary>
        private void Window_OnLoaded(object sender, RoutedEventArgs e)
        {
            var rowHeight = (double) Application.Current.Resources["BasicFontSize"];
            // Each row is assumed to be 2.5 font heights tall. For example, a list 600 high with a
            // base font size of 16 gives floor(600 / 40) = 15.
            _bySalePage.PageSize =(int)Math.Floor(OrderList.ActualHeight / (rowHeight*2.5));
            OrderList.ItemsSource = _observedJsSaleList;
            // The work hops to a pool thread and straight back onto the UI thread through
            // Dispatcher.Invoke. The first fetch therefore starts after this handler has returned,
            // and still runs on the UI thread, which RetrieveOrders needs because it touches
            // controls.
            Task.Run(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    RetrieveOrders(null);
                });
            });
        }

        /// <summary>
        /// Loads one page of documents. A null pt means a fresh load: the list, scroll position,
        /// paging flag and selection are reset, and statistics are requested. Otherwise pt is the
        /// created timestamp of the last loaded row, and the new rows continue its balance and
        /// numbering. It is async void, so callers cannot await it; overlap is prevented only by
        /// _loading.
        /// </summary>
        private async void RetrieveOrders(long? pt)
        {
            //ascend

            if (_loading)
            {
               return;
            }

            _loading = true;

            // balanceAfter and start begin at zero for a fresh load and carry on from the previous
            // page otherwise.
            decimal balanceAfter = 0;
            var start = 0;
            if (pt == null)
            {
                _observedJsSaleList.Clear();
                // The ScrollViewer inside OrderList is looked up once and cached in
                // _orderListScrollViewer.
                if (_orderListScrollViewer == null)
                {
                    _orderListScrollViewer = ControlHelper.GetScrollViewer(OrderList);
                }
                _orderListScrollViewer.ScrollToTop();
                _hasMore = true;
                // The rows are being replaced, so the selection totals and the select-all box must
                // start again from zero.
                ResetCheckAll();
            }
            else
            {
                // Continuing a page. For example, if the last row has Index 1000 and BalanceAfter
                // -300, the next row gets Index 1001 and its balance starts from -300.
                if (_observedJsSaleList.Count > 0)
                {
                    var pSale = _observedJsSaleList.Last();
                    balanceAfter = pSale.Sale.BalanceAfter.GetValueOrDefault();
                    start = pSale.Index;
                }
            }

            // Shows the current period in the header before the request goes out. The period may
            // still be empty at this point on a first load.
            if (_st.HasValue)
            {
                _headerModel.StartTime = DateTimeUtils.ConvertToDateTimeFromMillisecond(_st.GetValueOrDefault());
                _headerModel.EndTime = DateTimeUtils.ConvertToDateTimeFromMillisecond(_et.GetValueOrDefault());
            }

            LoadingWindow.Current.Show(this);

            var header = new Dictionary<string, string>();
            // Asks the server to include product, sz and basket detail with each sale; the detail
            // lines built below read those lists.
            header.Add("Lcyg-Request-Items", "product,sz,basket");
            // Requests are sorted ascending with a fixed page size of 1000. The 1000 must match
            // the full-page check further down.
            var url = "/tenant/sales/dz?state=1&sortType=asc&pageSize=1000&vipId=" + _vip.Id + "&dzType=1";
            if (_st.HasValue)
            {
                url += "&st=" + _st;
            }
            if (_et.HasValue)
            {
                url += "&et=" + _et;
            }

            if (pt != null)
            {
                url += "&pt=" + pt;
            }
            else
            {
                // Statistics are requested only on the first page. That is why ResetTotalInfo runs
                // only when pt is null.
                header["Lcyg-Query-Stat"] = "1";
            }
            try
            {
                // The HTTP call runs on a pool thread, and the await resumes on the UI thread,
                // where the rows and controls are updated.
                var result = await Task.Run(()=> ByHttpClient.Get<List<Sale>>(url, header));
                LoadingWindow.Current.Hide();

                if (result.Code == "1")
                {
                    if (null == pt)
                    {
                        ResetTotalInfo(result);
                    } 

                    var sales = result.Data;

                    //这里一定要判断null
                    if (sales==null || sales.Count == 0)
                    {
                        // An empty or missing page ends paging. The return still passes through
                        // finally, which clears _loading.
                        _hasMore = false;
                        return;
                    }

                  
                    
                    // A full page of exactly 1000 means more rows may follow. Anything shorter is
                    // taken as the last page.
                    if (sales.Count < 1000)
                    {
                        _hasMore = false;
                    }
                    else
                    {
                        _hasMore = true;
                    }

                    // On a first load with no period, the period the server reports is adopted.
                    // Later pages, the header and a select-all payment then all use the same
                    // range. Conversion errors are swallowed, and the rows still load.
                    if (pt == null && !_st.HasValue)
                    {
                        if (result.St != null)
                        {
                            try
                            {
                                this._st = result.St;
                                this._et = result.Et;
                                _headerModel.StartTime = DateTimeUtils.ConvertToDateTimeFromMillisecond(_st.GetValueOrDefault());
                                _headerModel.EndTime = DateTimeUtils.ConvertToDateTimeFromMillisecond(_et.GetValueOrDefault());
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }

                    foreach (var item in sales)
                    {
                        // Running balance. Each document subtracts its unpaid part. Starting from
                        // 0, a row with QkMoney 100 and QkPaidMoney 30 gives -70, and a next row
                        // with 50 and 0 gives -120.
                        balanceAfter -= item.QkMoney.GetValueOrDefault() - item.QkPaidMoney.GetValueOrDefault();

                        item.BalanceAfter = balanceAfter;
                        // Selected copies the select-all box, so rows fetched while everything is
                        // selected arrive already ticked. Index is ++start, so numbering continues
                        // across pages.
                        var jsSale = new DzSale(item, _vip) {OrderCode = item.SaleCode, CreatedTime = item.CreatedTime.GetValueOrDefault().ToString("MM-dd HH:mm:ss"), QkMoney = item.QkMoney.GetValueOrDefault(),
                            QkPaidMoney = item.QkPaidMoney.GetValueOrDefault(), DzSaleItemList = new List<DzSaleItem>(), Selected = SelectAllCheckBox.IsChecked.GetValueOrDefault(), Index = ++start};

                        // For SY and TY, the amount comes from RealMoney, and each basket item
                        // becomes a line. The label is chosen by whether BasketCount is positive.
                        if (item.DocumentType == "SY" || item.DocumentType == "TY")
                        {
                            jsSale.Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(item.RealMoney.GetValueOrDefault(), 2);
                            if (item.BasketItemList!=null && item.BasketItemList.Count > 0)
                            {
                                var igx = 1;
                                foreach (var basketItem in item.BasketItemList)
                                {
                                    var dzSaleItem = new DzSaleItem
                                    {
                                        Index = igx,
                                        Name = basketItem.BasketCount.GetValueOrDefault() > 0 ? "押筐" : "来筐",
                                        Count =MathCalculateUtil.ToString(basketItem.BasketCount.GetValueOrDefault(),"0.##"),
                                        Price =MathCalculateUtil.RoundAsStringWithDecimalExactly(basketItem.UnitBasketPrice.GetValueOrDefault(),2),
                                        Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(basketItem.BasketMoney.GetValueOrDefault(),2)
                                    };

                                    jsSale.DzSaleItemList.Add(dzSaleItem);
                                    igx++;
                                }
                            }
                        }else if (item.DocumentType == "HYQK")
                        {
                            jsSale.Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(item.RealMoney.GetValueOrDefault(), 2);
                            jsSale.DzSaleItemList.Add(new DzSaleItem
                            {
                                Index = 1,
                                Name = "历史欠款",
                                Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(item.RealMoney.GetValueOrDefault(), 2)
                            });
                        }
                        else if(item.DocumentType=="XS" || item.DocumentType=="XT")
                        {
                            jsSale.Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(item.TotalRealMoney.GetValueOrDefault(), 2);
                            // Count text is TotalCount, with UnpackTotalCount added in brackets
                            // when it is non-zero. For example, 10 and 2 give "10(2)", and 10 and
                            // 0 give "10". When both are zero, a backslash is shown instead.
                            if (item.UnpackTotalCount.GetValueOrDefault() != 0 || item.TotalCount.GetValueOrDefault() != 0)
                            {
                                jsSale.Count =
                                    MathCalculateUtil.ToString(item.TotalCount.GetValueOrDefault(), "0.##");
                                if (item.UnpackTotalCount.GetValueOrDefault() != 0)
                                {
                                    jsSale.Count += "(" +
                                                             MathCalculateUtil.ToString(
                                                                 item.UnpackTotalCount.GetValueOrDefault(), "0.##") +
                                                             ")";
                                }
                            }
                            else
                            {
                                jsSale.Count =
                                    "\\";
                            }

                            // Weight is the packed and unpacked totals added together. For
                            // example, 40 plus 5 shows 45, and a total of 0 shows a backslash.
                            var weight = item.TotalWeight.GetValueOrDefault() +
                                         item.UnpackTotalWeight.GetValueOrDefault();
                            if (weight != 0)
                            {
                                jsSale.Weight = MathCalculateUtil.ToString(weight, "0.##");
                            }
                            else
                            {
                                jsSale.Weight = "\\";
                            }

                            // index is shared by the product, basket and sz loops, so their lines
                            // continue one numbering within the sale.
                            var index = 1;
                            if (item.ProductList!=null && item.ProductList.Count > 0)
                            {
                                foreach (var saleProduct in item.ProductList)
                                {
                                    var dzSaleItem = new DzSaleItem
                                    {
                                        Index = index,
                                        Name = saleProduct.ProductName,
                                        Price = MathCalculateUtil.RoundAsStringWithDecimalExactly(saleProduct.ProductPrice.GetValueOrDefault(),2),
                                        Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(saleProduct.RealMoney.GetValueOrDefault(),2)
                                    };

                                    index++;

                                    // For unpacked products, mode 22 puts UnpackCount in the Count
                                    // column and mode 21 puts it in the Weight column; the other
                                    // column shows a backslash. Any other mode leaves both Count
                                    // and Weight unset.
                                    if (saleProduct.UnpackFlag == 1)
                                    {
                                        if (saleProduct.UnpackMode == 22)
                                        {
                                            dzSaleItem.Count = MathCalculateUtil.ToString(saleProduct.UnpackCount.GetValueOrDefault(),"0.##");
                                            dzSaleItem.Weight = "\\";
                                            dzSaleItem.IsUnpackCount = true;
                                        }
                                        else if (saleProduct.UnpackMode == 21)
                                        {
                                            dzSaleItem.Weight = MathCalculateUtil.ToString(saleProduct.UnpackCount.GetValueOrDefault(), "0.##");
                                            dzSaleItem.Count = "\\";
                                            dzSaleItem.IsUnpackWeight = true;
                                        }
                                    }
                                    else
                                    {

                                        // For ordinary products, weight and count are shown
                                        // separately, and each is replaced by a backslash when it
                                        // is zero.
                                        if (saleProduct.ProductWeight.GetValueOrDefault() != 0)
                                        {
                                            dzSaleItem.Weight = MathCalculateUtil.ToString(saleProduct.ProductWeight.GetValueOrDefault(), "0.##");
                                        }
                                        else
                                        {
                                            dzSaleItem.Weight = "\\";
                                        }

                                        if (saleProduct.ProductCount.GetValueOrDefault() != 0)
                                        {
                                            dzSaleItem.Count = MathCalculateUtil.ToString(saleProduct.ProductCount.GetValueOrDefault(), "0.##");
                                        }
                                        else
                                        {
                                            dzSaleItem.Count = "\\";
                                        }
                                    }

                                    jsSale.DzSaleItemList.Add(dzSaleItem);

                                    // The extra-charge text follows the pattern extra name : count
                                    // × price = money, using the name from
                                    // SaleWindow.GetExtraName.
                                    if (saleProduct.ExtraCount.GetValueOrDefault() != 0)
                                    {
                                        dzSaleItem.ExtraInfo = $"{SaleWindow.Current.GetExtraName()}:{saleProduct.ExtraCount.GetValueOrDefault()}×{MathCalculateUtil.RoundAsStringWithDecimalExactly(saleProduct.ExtraPrice.GetValueOrDefault(),2)}={MathCalculateUtil.RoundAsStringWithDecimalExactly(saleProduct.ExtraMoney.GetValueOrDefault(),2)}";
                                    }

                                    // Product-level baskets appear as a text note on the product
                                    // line. Its label depends on the sign of BasketCount, followed
                                    // by count × unit price = money.
                                    if (saleProduct.BasketCount.GetValueOrDefault() != 0)
                                    {
                                        dzSaleItem.BasketInfo = $"{(saleProduct.BasketCount.GetValueOrDefault() > 0 ? "押筐" : "来筐")}:{saleProduct.BasketCount.GetValueOrDefault()}×{MathCalculateUtil.RoundAsStringWithDecimalExactly(saleProduct.UnitBasketPrice.GetValueOrDefault(),2)}={MathCalculateUtil.RoundAsStringWithDecimalExactly(saleProduct.BasketMoney.GetValueOrDefault(),2)}";
                                    }

                                    // Peel amounts are shown as absolute values. For example, a
                                    // PeelCount of -2, UnitPeelWeight of 0.5 and PeelWeight of -1
                                    // show as 2 × 0.5 = 1.
                                    if (saleProduct.PeelCount.GetValueOrDefault() != 0)
                                    {
                                        dzSaleItem.PeelInfo = $"去皮:{Math.Abs(saleProduct.PeelCount.GetValueOrDefault())}×{MathCalculateUtil.ToString(saleProduct.UnitPeelWeight.GetValueOrDefault(),"0.##")}={MathCalculateUtil.ToString(Math.Abs(saleProduct.PeelWeight.GetValueOrDefault()),"0.##")}";
                                    }
                                }
                            }

                            // Only basket items without a ProductId become separate lines here.
                            // Items that carry a ProductId are skipped.
                            if (item.BasketItemList != null && item.BasketItemList.Count > 0)
                            {
                                foreach (var basketItem in item.BasketItemList)
                                {
                                    if (string.IsNullOrWhiteSpace(basketItem.ProductId))
                                    {
                                        var dzSaleItem = new DzSaleItem
                                        {
                                            Index = index,
                                            Name = "来筐",
                                            Count = MathCalculateUtil.ToString(basketItem.BasketCount.GetValueOrDefault(),
                                                "0.##"),
                                            Price =
                                                MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                                    basketItem.UnitBasketPrice.GetValueOrDefault(), 2),
                                            Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                                basketItem.BasketMoney.GetValueOrDefault(), 2)
                                        };

                                        jsSale.DzSaleItemList.Add(dzSaleItem);
                                        index++;
                                    }
                                }
                            }


                            // Each sz entry becomes a line with its type name and money, and no
                            // count or weight.
                            if (item.SzList != null && item.SzList.Count > 0)
                            {
                                foreach (var vipSzItem in item.SzList)
                                {
                                    var saleItem = new DzSaleItem
                                    {
                                        Index = index,
                                        Name = vipSzItem.SzTypeName,
                                        Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(vipSzItem.SzMoney.GetValueOrDefault(),2)
                                    };

                                    jsSale.DzSaleItemList.Add(saleItem);
                                    index++;
                                }
                            }
                        }

                        // The row is appended only after all of its detail lines are built.
                        _observedJsSaleList.Add(jsSale);
                    }
                }
                else
                {
                    // A non-"1" code is passed to the shared error handler, and the list is left
                    // as it was.
                    ByHttpClient.HandleErrorMessage(result,this,false);
                }
            }
            finally
            {
                // Runs on every exit, including the early return for an empty page and any
                // exception, so the loading overlay and the _loading guard never stay set.
                LoadingWindow.Current.Hide();
                _loading = false;
            }
        }

        /// <summary>
        /// Esc goes through BackButton_Click, so it too is ignored while a load is running.
        /// </summary>
        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Escape))
            {
                BackButton_Click(null, null);
            }
        }

        /// <summary>
        /// Converts the header's chosen dates to day-start and day-end timestamps, reloads from the
        /// first page, and takes focus back.
        /// </summary>
        private void Search_Click(object sender, RoutedEventArgs e)
        {
            _st = DateTimeUtils.GetDateStartTimestamp(_headerModel.StartTime);
            _et = DateTimeUtils.GetDateEndTimestamp(_headerModel.EndTime);
            RetrieveOrders(null);
            Activate();
        }

        /// <summary>
        /// Reads the first page's statistics into both the cached totals and the displayed page
        /// model, then refreshes the customer's balance from Others. Any conversion failure is
        /// logged, and the totals set up to that point remain.
        /// </summary>
        private void ResetTotalInfo(Result<List<Sale>> result)
        {
            try
            {
                if (result.Statistics != null)
                {
                    // Any missing statistics key counts as 0. The chained assignments keep the
                    // server value for later restores and show it at the same time.
                    _bySalePage.TotalMoney = qkMoney = result.Statistics.ContainsKey("qkMoney") ? Convert.ToDecimal(result.Statistics["qkMoney"]) : 0;
                    saleCount = result.Statistics.ContainsKey("saleCount") ? Convert.ToDecimal(result.Statistics["saleCount"]) : 0;
                    saleWeight = result.Statistics.ContainsKey("saleWeight") ? Convert.ToDecimal(result.Statistics["saleWeight"]) : 0;
                    unpackSaleCount = result.Statistics.ContainsKey("unpackSaleCount") ? Convert.ToDecimal(result.Statistics["unpackSaleCount"]) : 0;
                    unpackSaleWeight = result.Statistics.ContainsKey("unpackSaleWeight") ? Convert.ToDecimal(result.Statistics["unpackSaleWeight"]) : 0;
                    _bySalePage.Count = recordCount = result.Statistics.ContainsKey("recordCount") ? Convert.ToInt32(result.Statistics["recordCount"]) : 0;
                    _bySalePage.ProductCountAsString = saleCountAsString = CalcCount(saleCount, unpackSaleCount);
                    _bySalePage.ProductWeightAsString = saleWeightAsString = CalcWeight(saleWeight, unpackSaleWeight);
                }
                // The balance from the server overwrites _vip.AccountBalance. PayButton_Click
                // validates against this value, and the text block is refreshed to match.
                if (result.Others!=null && result.Others.ContainsKey("accountBalance"))
                {
                    var ab = Convert.ToDecimal(result.Others["accountBalance"]);
                    _vip.AccountBalance = ab;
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
        /// Builds count text as packed count, with unpacked count in brackets when non-zero. For
        /// example, 12 and 3 give "12(3)". When both are zero, an empty string is returned.
        /// </summary>
        private string CalcCount(decimal count, decimal unpackCount)
        {
            if (unpackCount == 0 && count == 0)
            {
                return string.Empty;
            }
            var saleCountStr =
                MathCalculateUtil.ToString(count, "0.##");
            if (unpackCount != 0)
            {
                saleCountStr += "(" +
                                MathCalculateUtil.ToString(unpackCount, "0.##")
                                + ")";
            }

            return saleCountStr;
        }

        /// <summary>
        /// Builds weight text from packed plus unpacked weight, with a converted figure appended
        /// for unit codes "1" and "2". For example, 4000 plus 1000 with code "1" gives "5000/2.5",
        /// and with code "2" gives "5000/5". Any other code gives "5000" alone. When both inputs
        /// are zero, an empty string is returned.
        /// </summary>
        private string CalcWeight(decimal weight, decimal unpackWeight)
        {
            if (unpackWeight == 0 && weight == 0)
            {
                return string.Empty;
            }
            var weightTotal = weight + unpackWeight;
            var weightAsString = MathCalculateUtil.ToString(weightTotal, "0.##");
            var unit = TenantConfig.GetProductWeightUnitCode();
            if (unit == "1")
            {
                decimal weightJin = weightTotal / 2000;
                weightAsString += "/" + weightJin.ToString("0.####");
            }
            else if (unit == "2")
            {
                decimal weightKg = weightTotal / 1000;
                weightAsString += "/" + weightKg.ToString("0.####");
            }
            return weightAsString;
        }

        /// <summary>
        /// Toggles every loaded row based on the box's current IsChecked value, then sets the box
        /// explicitly in each branch. When the value is true, the selection is cleared and the page
        /// falls back to the cached server totals. Otherwise everything is selected.
        /// </summary>
        private void SelectAll_OnClick(object sender, RoutedEventArgs e)
        {
            if (SelectAllCheckBox.IsChecked.GetValueOrDefault())
            {
                foreach (var jsSale in _observedJsSaleList)
                {
                    jsSale.Selected = false;
                }
                _bySalePage.SelectedCount = 0;
                _bySalePage.SelectedSaleCount = 0;
                _bySalePage.SelectedSaleWeight = 0;
                _bySalePage.SelectedUnpackSaleCount = 0;
                _bySalePage.SelectedUnpackSaleWeight = 0;
                _bySalePage.SelectedQkMoney = 0;
                _bySalePage.Count = recordCount;
                _bySalePage.ProductCountAsString = saleCountAsString;
                _bySalePage.ProductWeightAsString = saleWeightAsString;
                _bySalePage.TotalMoney = qkMoney;
                RecordCountTextBlock.Text = "单数:";
                SelectAllCheckBox.IsChecked = false;
            }
            else
            {
                foreach (var jsSale in _observedJsSaleList)
                {
                    jsSale.Selected = true;
                }

                // Selecting all copies the server-wide statistics, not sums of the loaded rows.
                // The totals therefore include pages not yet scrolled into view.
                _bySalePage.SelectedCount = recordCount;
                _bySalePage.SelectedSaleCount = saleCount;
                _bySalePage.SelectedSaleWeight = saleWeight;
                _bySalePage.SelectedUnpackSaleCount = unpackSaleCount;
                _bySalePage.SelectedUnpackSaleWeight = unpackSaleWeight;
                _bySalePage.SelectedQkMoney = qkMoney;
                _bySalePage.Count = recordCount;
                _bySalePage.ProductCountAsString = saleCountAsString;
                _bySalePage.ProductWeightAsString = saleWeightAsString;
                _bySalePage.TotalMoney = qkMoney;
                RecordCountTextBlock.Text = "选中单数:";
                SelectAllCheckBox.IsChecked = true;
            }
        }

        /// <summary>
        /// The row's DzSale travels in the checkbox Tag. Handled stops the click from also reaching
        /// the row beneath it.
        /// </summary>
        private void OrderCheckBox_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            var checkBox = (CheckBox) sender;
            var jsSale = (DzSale) checkBox.Tag;
            if (checkBox.IsChecked.GetValueOrDefault())
            {
                jsSale.Selected = true;
            }
            else
            {
                jsSale.Selected = false;
            }

            CalculateSelected(jsSale);
        }

        /// <summary>
        /// Updates the selected totals for one row whose Selected flag has just changed. Because
        /// the totals are adjusted up or down instead of summed again, this must run exactly once
        /// per change, or the figures drift.
        /// </summary>
        private void CalculateSelected(DzSale dzSale)
        {
            if (dzSale.Selected)
            {
                var sale = dzSale.Sale;

                // For XS, SY and HYQK, only the unpaid part counts. For example, QkMoney 100 with
                // QkPaidMoney 40 adds 60. For XT and TY, QkMoney is added in full. Other types
                // change only the count and weight totals.
                if (sale.DocumentType == "XS" || sale.DocumentType == "SY" || sale.DocumentType == "HYQK")
                {
                    _bySalePage.SelectedQkMoney += sale.QkMoney.GetValueOrDefault() - sale.QkPaidMoney.GetValueOrDefault();
                }else if (sale.DocumentType == "XT" || sale.DocumentType == "TY")
                {
                    _bySalePage.SelectedQkMoney += sale.QkMoney.GetValueOrDefault();
                }

                _bySalePage.SelectedSaleCount += sale.TotalCount.GetValueOrDefault();
                _bySalePage.SelectedSaleWeight += sale.TotalWeight.GetValueOrDefault();
                _bySalePage.SelectedUnpackSaleCount += sale.UnpackTotalCount.GetValueOrDefault();
                _bySalePage.SelectedUnpackSaleWeight += sale.UnpackTotalWeight.GetValueOrDefault();
                _bySalePage.SelectedCount++;
            }
            else
            {
                var sale = dzSale.Sale;
                if (sale.DocumentType == "XS" || sale.DocumentType == "SY" || sale.DocumentType == "HYQK")
                {
                    _bySalePage.SelectedQkMoney -= sale.QkMoney.GetValueOrDefault() - sale.QkPaidMoney.GetValueOrDefault();
                }
                else if (sale.DocumentType == "XT" || sale.DocumentType == "TY")
                {
                    _bySalePage.SelectedQkMoney -= sale.QkMoney.GetValueOrDefault();
                }

                _bySalePage.SelectedSaleCount -= sale.TotalCount.GetValueOrDefault();
                _bySalePage.SelectedSaleWeight -= sale.TotalWeight.GetValueOrDefault();
                _bySalePage.SelectedUnpackSaleCount -= sale.UnpackTotalCount.GetValueOrDefault();
                _bySalePage.SelectedUnpackSaleWeight -= sale.UnpackTotalWeight.GetValueOrDefault();
                _bySalePage.SelectedCount--;
            }

            // The select-all box is ticked when the ticked rows equal the server's recordCount,
            // which can only happen once every page has been loaded and ticked.
            if (_bySalePage.SelectedCount == recordCount)
            {
                SelectAllCheckBox.IsChecked = true;
            }
            else
            {
                SelectAllCheckBox.IsChecked = false;
            }

            // While anything is ticked, the footer shows the selection's figures under the
            // selected-count label. When nothing is ticked, it shows the cached server totals
            // again.
            if (_bySalePage.SelectedCount != 0)
            {
                RecordCountTextBlock.Text = "选中单数:";
                _bySalePage.Count = _bySalePage.SelectedCount;
                _bySalePage.ProductCountAsString = CalcCount(_bySalePage.SelectedSaleCount,
                    _bySalePage.SelectedUnpackSaleCount);
                _bySalePage.ProductWeightAsString = CalcWeight(_bySalePage.SelectedSaleWeight,
                    _bySalePage.SelectedUnpackSaleWeight);
                _bySalePage.TotalMoney = _bySalePage.SelectedQkMoney;
            }
            else
            {
                RecordCountTextBlock.Text = "单数:";
                _bySalePage.Count = recordCount;
                _bySalePage.ProductCountAsString = saleCountAsString;
                _bySalePage.ProductWeightAsString = saleWeightAsString;
                _bySalePage.TotalMoney = qkMoney;
            }
        }
        /// <summary>
        /// Guards against overlapping loads. It is set and cleared on the UI thread inside
        /// RetrieveOrders.
        /// </summary>
        private volatile bool _loading;
        /// <summary>
        /// Cached by the first fresh load and reused to scroll back to the top on later fresh
        /// loads.
        /// </summary>
        private volatile ScrollViewer _orderListScrollViewer;

        /// <summary>
        /// Checks the VipJs permission, then that the customer owes money, that something is
        /// ticked, and that the ticked amount is sensible, before opening the settlement dialog.
        /// </summary>
        private void PayButton_Click(object sender, RoutedEventArgs e)
        {
            if (!PermissionEnum.Check(PermissionEnum.VipJs, this, true))
            {
                return;
            }

            if (_vip.AccountBalance >= 0)
            {
                new MessageWindow("当前客户不欠款", false, false, this).ShowDialog();
                return;
            }

            if (_bySalePage.SelectedCount <= 0)
            {
                new MessageWindow("请勾选需要结算的单据", false, false, this).ShowDialog();
                return;
            }

            // The ticked debt must be positive and no larger than the balance owed. For example,
            // with AccountBalance -500, ticking 600 is refused while 450 is accepted.
            if(_bySalePage.SelectedQkMoney <= 0 || _bySalePage.SelectedQkMoney > -_vip.AccountBalance)
            {
                new MessageWindow("勾取【全选】结算或减少勾选单据结算！", false, false, this).ShowDialog();
                return;
            }

            // SelectJsWindow receives the ticked amount and count, and calls Pay with the chosen
            // pay mode, amount, discount, note and print flag when confirmed.
            var confirmWindow = new SelectJsWindow(this, _bySalePage.SelectedQkMoney, _bySalePage.SelectedCount, true)
            {
                ConfirmButtonClick = Pay
            };

            confirmWindow.ShowDialog();
        }



        /// <summary>
        /// Prevents a second settlement post while one is still in flight.
        /// </summary>
        private volatile bool _isOnPay = false;

        /// <summary>
        /// Posts an HYXDJS settlement for this customer, either for the whole period or for the
        /// ticked ids. On success it optionally prints, shows a success message and closes the
        /// window.
        /// </summary>
        private async void Pay(string payMode, decimal money, decimal yh, string desc,bool print)
        {
            if (_isOnPay)
            {
                return;
            }
            _isOnPay = true;
            var postSale = new PostSale
            {
                DocumentType = DocumentTypeEnum.HYXDJS.Code,
                VipId = _vip.Id,
                Description = StringUtils.GetNullIfNullOrWhiteSpaceAndTrim(desc)
            };
            var postPayList = new List<PostPay>(2);
            // A non-zero discount is posted as a separate YH pay entry ahead of the main payment.
            // For example, a discount of 20 and a payment of 480 give two entries.
            if (yh != 0)
            {
                postPayList.Add(new PostPay {PayMode = PayModeEnum.YH.Code, Money = yh});
            }

            postPayList.Add(new PostPay {PayMode = payMode, Money = money});
            postSale.PayList = postPayList;
            // With select-all checked, the period is sent, so the request covers the whole range
            // including unloaded pages. Otherwise only the ids of loaded rows that are ticked are
            // listed.
            if (SelectAllCheckBox.IsChecked.GetValueOrDefault())
            {
                postSale.St = _st;
                postSale.Et = _et;
            }
            else
            {
                postSale.SaleList = new List<PostSale>();
                foreach (var jsSale in _observedJsSaleList)
                {
                    if (jsSale.Selected)
                    {
                        postSale.SaleList.Add(new PostSale {Id = jsSale.Sale.Id});
                    }
                }
            }
            try
            {
                LoadingWindow.Current.Show(this);
                var result = await Task.Run(()=>ByHttpClient.Post<Sale>("/tenant/sales",postSale));
                LoadingWindow.Current.Hide();

                if (result.Code == "1")
                {
                    // Printing has its own try, so a print failure is only logged and does not
                    // hide the success message or stop the window from closing.
                    try
                    {
                        var createdSale = result.Data;
                        if (createdSale != null && print)
                        {
                            // Fills the returned sale with document type, payment, customer and
                            // employee details before handing it to PrintUtils.PrintVipJs.
                            createdSale.DocumentType = "HYXDJS";
                            createdSale.PayModes = payMode;
                            createdSale.ReceivedMoney = money;
                            createdSale.PayDiscountMoney = yh;
                            createdSale.Description = desc;
                            createdSale.VipName = _vip.VipName;
                            createdSale.VipCode = _vip.VipCode;
                            createdSale.VipMobilePhone = _vip.MobilePhone;
                            createdSale.EmployeeCode = TenantInfoCache.Employee.EmployeeCode;
                            createdSale.EmployeeName = TenantInfoCache.Employee.EmployeeName;
                            createdSale.VipId = _vip.Id;
                            decimal jz = 0;
                            // The balance after settlement is taken from Others; when that key is
                            // absent, 0 is printed.
                            if (result.Others != null && result.Others.ContainsKey("accountBalance"))
                            {
                                jz = Convert.ToDecimal(result.Others["accountBalance"]);
                            }

                            PrintUtils.PrintVipJs(createdSale,jz, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        App.log.Error(ex.Message);
                        App.log.Error(ex.StackTrace);
                    }

                    new MessageWindow("结算成功！", false, false, this, MessageType.Success).ShowDialog();

                    BackButton_Click(null, null);
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result,this,false);
                    // After a "sync.000000" error, the list is reloaded so the rows match the
                    // server again.
                    if (result.Code == "sync.000000")
                    {
                        RetrieveOrders(null);
                    }
                }
            }
            finally
            {
                LoadingWindow.Current.Hide();
                _isOnPay = false;
            }
        }

        /// <summary>
        /// Loads the next page when the list is scrolled to within 48 units of its bottom. For
        /// example, with an extent of 1000, a viewport of 400 and an offset of 560, the gap is 40,
        /// so a load starts.
        /// </summary>
        private void ListView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (!(e.OriginalSource is ScrollViewer scrollViewer))
            {
                return;
            }

            var subtract = (scrollViewer.ExtentHeight - scrollViewer.VerticalOffset - scrollViewer.ViewportHeight);

            // Offset 0 is excluded, so a freshly reset list scrolled to the top cannot trigger an
            // extra fetch. The cursor is the CreatedTimestamp of the last row.
            if (scrollViewer.VerticalOffset > 0 && subtract <= 48 &&
                _observedJsSaleList.Count > 0 && _hasMore)
            {
                RetrieveOrders(_observedJsSaleList.Last().Sale.CreatedTimestamp);
            }
        }

        /// <summary>
        /// Zeroes the selection accumulators and unticks select-all. The rows' own Selected flags
        /// are left alone, because it runs just after the list has been cleared.
        /// </summary>
        private void ResetCheckAll()
        {
            SelectAllCheckBox.IsChecked = false;
            _bySalePage.SelectedCount = 0;
            _bySalePage.SelectedSaleCount = 0;
            _bySalePage.SelectedSaleWeight = 0;
            _bySalePage.SelectedUnpackSaleCount = 0;
            _bySalePage.SelectedUnpackSaleWeight = 0;
            _bySalePage.SelectedQkMoney = 0;
        }

        /// <summary>
        /// Opens the matching detail view for the clicked row's document type. Any other type is
        /// ignored.
        /// </summary>
        private void Detail_Click(object sender, RoutedEventArgs routedEventArgs)
        {
            if (!(((Button) sender).Tag is DzSale dz))
            {
                return;
            }

            if (dz.Sale.DocumentType == "XS" || dz.Sale.DocumentType=="XT")
            {
                DoLoadSale(dz.Sale);
            }else if (dz.Sale.DocumentType == "SY" || dz.Sale.DocumentType=="TY")
            {
                DoLoadBasket(dz.Sale);
            }
            else if (dz.Sale.DocumentType == "HYQK")
            {
                DoLoadVipQk(dz.Sale);
            }
        }

        /// <summary>
        /// Shared by the three detail loaders, so only one detail request is open at a time.
        /// </summary>
        private volatile bool _onOpenDetail;

        /// <summary>
        /// Fetches the sale with product, pay, sz and basket detail from its /u path and opens it
        /// without blocking. A voided document, or one returned with a different id, triggers a
        /// full reload once the flag is cleared.
        /// </summary>
        private async void DoLoadSale(Sale sale)
        {
            if (_onOpenDetail)
            {
                return;
            }
            _onOpenDetail = true;
            bool needRefresh = false;
            try
            {
                LoadingWindow.Current.Show(this);
                var result = await Task.Run(()=>ByHttpClient.Get<Sale>("/tenant/sales/" + sale.Id+"/u", new Dictionary<string, string>(1){{"Lcyg-Request-Items", "product,pay,sz,basket"}}));
                LoadingWindow.Current.Hide();

                if (result.Code == "1")
                {
                    var value = result.Data;
                    if (value!=null)
                    {
                        if (value.State == OrderStateEnum.Rejected.Code)
                        {
                            new MessageWindow("该单据已作废！", false, false, this).ShowDialog();
                            needRefresh = true;
                            return;
                        }

                        if (value.Id != sale.Id)
                        {
                            needRefresh = true;
                        }

                        // Show is not modal, so the finally block runs straight after the window
                        // opens, not after it closes.
                        var orderWindow = new SaleOrderWindowMaximized(this, value);

                        orderWindow.Show();
                    }
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result,this,false);
                }
            }
            finally
            {
                LoadingWindow.Current.Hide();
                _onOpenDetail = false;
                // The reload runs after _onOpenDetail is cleared, and it is still subject to its
                // own _loading guard.
                if (needRefresh)
                {
                    RetrieveOrders(null);
                }
            }
        }

        /// <summary>
        /// Same flow as DoLoadSale, but for SY and TY documents, loaded as a Basket from the
        /// baskets /u path. A missing id is reported before any request is sent.
        /// </summary>
        private async void DoLoadBasket(Sale basket)
        {
            if (_onOpenDetail)
            {
                return;
            }
            _onOpenDetail = true;
            bool needRefresh = false;
            try
            {
                if (basket == null || string.IsNullOrWhiteSpace(basket.Id))
                {
                    new MessageWindow("数据异常！", false, false, this).ShowDialog();
                    return;
                }
                LoadingWindow.Current.Show(this);
                var result =  await Task.Run( ()=>ByHttpClient.Get<Basket>("/tenant/baskets/" + basket.Id+"/u", new Dictionary<string, string>(){{"Lcyg-Request-Items","basket,pay"}}));
                LoadingWindow.Current.Hide();

                if (result.Code == "1")
                {
                    var value = result.Data;

                    if (value != null)
                    {
                        if (value.State == OrderStateEnum.Rejected.Code)
                        {
                            new MessageWindow("该单据已作废！", false, false, this).ShowDialog();
                            needRefresh = true;
                            return;
                        }

                        if (value.Id != basket.Id)
                        {
                            needRefresh = true;
                        }

                        var basketOrderWindowMaximized = new BasketOrderWindowMaximized(this, value);

                        basketOrderWindowMaximized.Show();
                    }
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result,this,false);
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
        /// Loads an HYQK document without extra request items and opens it only if the returned
        /// type is still HYQK. The dialog is modal, so any refresh waits until it closes.
        /// </summary>
        private async void DoLoadVipQk(Sale vipPay)
        {
            if (_onOpenDetail)
            {
                return;
            }
            _onOpenDetail = true;
            bool needRefresh = false;
            try
            {
                if (vipPay == null || string.IsNullOrWhiteSpace(vipPay.Id))
                {
                    new MessageWindow("数据异常！", false, false, this).ShowDialog();
                    return;
                }
                LoadingWindow.Current.Show(this);
                var result =  await Task.Run( ()=>ByHttpClient.Get<Sale>("/tenant/sales/" + vipPay.Id));
                LoadingWindow.Current.Hide();

                if (result.Code == "1")
                {
                    var value = result.Data;

                    if (value != null)
                    {
                        if (value.State == OrderStateEnum.Rejected.Code)
                        {
                            new MessageWindow("该单据已作废！", false, false, this).ShowDialog();
                            needRefresh = true;
                            return;
                        }

                        if (DocumentTypeEnum.HYQK.Code == value.DocumentType)
                        {
                            var qkOrderWindow = new QkOrderWindow(value,this);
                            qkOrderWindow.ShowDialog();
                        }
                    }
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result,this,false);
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
        /// Prints a statement of the ticked rows that are loaded. Money is the sum of their
        /// TotalRealMoney. The counts, weights and debt come from the footer, which shows the
        /// selection's figures while anything is ticked.
        /// </summary>
        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            if (!PrintUtils.CanPrint(this))
            {
                return;
            }

            if (_bySalePage.SelectedCount == 0)
            {
                new MessageWindow("请勾选需要打印的账单", false, false, this).ShowDialog();
                return;
            }

            List<Sale> printSales = new List<Sale>();

            decimal money = 0;

            foreach (var jsSale in _observedJsSaleList)
            {
                if (jsSale.Selected)
                {
                    money += jsSale.Sale.TotalRealMoney.GetValueOrDefault();
                    printSales.Add(jsSale.Sale);
                }
            }

            var headInfo = new DzSummaryInfo
            {
                Count = printSales.Count,
                ProductCountAsString = _bySalePage.ProductCountAsString,
                ProductWeightAsString = _bySalePage.ProductWeightAsString,
                TotalMoney = money,
                QkMoney = _bySalePage.TotalMoney
            };


            PrintUtils.PrintSqzd(printSales,_vip,headInfo);
        }

        /// <summary>
        /// IClosableWindow entry point, routed through BackButton_Click, so it is ignored while a
        /// load is in progress.
        /// </summary>
        public void DoClose()
        {
            BackButton_Click(null, null);
        }

        /// <summary>
        /// IClosableWindow entry point that reloads from the first page with the current period.
        /// </summary>
        public void Reload()
        {
            RetrieveOrders(null);
        }
    }
}
