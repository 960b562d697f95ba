/*
 * Lists a supplier's supply documents in a scrolling list, lets the user tick some or all of them,
 * and then settles or prints the ticked ones. RetrieveOrders builds the query and fetches up to
 * 1000 rows per request on a worker thread. It wraps each row in a DzSupply that carries a running
 * balance and item lines; the first page also refreshes the totals and may adopt the server's time
 * range. Scrolling near the bottom asks for the next page, keyed by the last row's
 * CreatedTimestamp. The tick handlers keep _bySalePage's selected figures in step, and
 * PayButton_Click checks those figures before SelectJsWindow hands the payment to Pay.
 */
using log4net.Repository.Hierarchy;
using BririRia.app;
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.cache;
using BririRia.common.model;
using BririRia.common.utils;
using BririRia.confirm.window;
using BririRia.customize;
using BririRia.pay.model;
using BririRia.print.utils;
using BririRia.supply.model;
using BririRia.tenant.model;
using BririRia.vip.model;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BririRia.result;

namespace BririRia.supply.window
{
    /// <summary>
    /// SupplierSzWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SupplierSzWindow
    {
        /// <summary>
        /// Range bounds in milliseconds, as ConvertToDateTimeFromMillisecond reads them. Both stay
        /// null until Search_Click sets them or the first unfiltered load takes them from the
        /// server.
        /// </summary>
        private long? _st;
        private long? _et;
        /// <summary>
        /// Bound to OrderList in Window_OnLoaded. Every page is appended here, so its last item is
        /// the anchor for both the next page key and the running balance.
        /// </summary>
        private readonly ObservableCollection<DzSupply> _observedJsSupplyList = new ObservableCollection<DzSupply>();
        private readonly SalePageInfo _bySalePage = new SalePageInfo();
        private readonly HeaderModel _headerModel = new HeaderModel();
        private readonly Supplier _supplier;
        private readonly string _weightUnit;

        /// <summary>
        /// These hold the whole result's totals from the stat response, in raw and formatted form.
        /// CalculateSelected and SelectAll_OnClick restore the footer from them when no row is
        /// ticked.
        /// </summary>
        private int recordCount;
        private string supplyCountAsString;
        private string supplyWeightAsString;
        private decimal supplyCount;
        private decimal supplyWeight;
        private decimal qkMoney;

        /// <summary>
        /// The balance label starts from the passed supplier. ResetTotalInfo overwrites it later if
        /// the first page returns a newer accountBalance.
        /// </summary>
        public SupplierSzWindow(Window owner, Supplier supplier)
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


        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing is refused while a load is running, so the awaited request cannot come back
            // to a cleared list and a closed window.
            if (_loading)
            {
                return;
            }

            // Bindings are detached before the collection is cleared, so the cleared list is not
            // pushed through the grids.
            PageGrid.DataContext = null;
            OrderList.ItemsSource = null;
            HeaderGrid.DataContext = null;
            _observedJsSupplyList.Clear();
            Owner.Activate();
            Close();
        }

        private volatile bool _loading;

        private volatile bool _hasMore = true;

        private volatile ScrollViewer _orderListScrollViewer;

        private void Window_OnLoaded(object sender, RoutedEventArgs e)
        {
            double baseFontSize = ((double)Application.Current.Resources["BasicFontSize"]);
            // Gives the number of rows that fit the list: its height divided by 2.5 font sizes.
            // For example, 500 / (14 × 2.5 = 35) = 14.28, floored to 14. The request itself always
            // asks for 1000 rows.
            _bySalePage.PageSize = (int)Math.Floor(OrderList.ActualHeight / (baseFontSize * 2.5));
            OrderList.ItemsSource = _observedJsSupplyList;

            // The round trip through a worker thread and back to the dispatcher runs the first
            // load after the Loaded handler has returned, on the UI thread it needs for the
            // controls.
            Task.Run(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    RetrieveOrders();
                });
            });
        }



        /// <summary>
        /// With pt null it starts over and also fetches statistics. With pt set it appends the page
        /// after that timestamp and continues the balance and numbering from the last loaded row.
        /// The _loading flag drops any overlapping call rather than queuing it.
        /// </summary>
        private async void RetrieveOrders(long? pt = null)
        {
            if (_loading)
            {
                return;
            }
            _loading = true;
            decimal balanceAfter = 0;
            int index = 0;

            if (!pt.HasValue)
            {
                // On a fresh load the old rows, scroll position, more-pages flag and every tick
                // are reset together. Otherwise the selected totals would still count rows that
                // are gone.
                _observedJsSupplyList.Clear();
                if (_orderListScrollViewer == null)
                {
                    _orderListScrollViewer = ControlHelper.GetScrollViewer(OrderList);
                }
                _orderListScrollViewer.ScrollToTop();
                _hasMore = true;
                ResetCheckAll();
            }
            else
            {
                // Continued pages seed from the last row. If it has BalanceAfter -70 and Index
                // 1000, the next page starts at -70 and numbers its first row 1001.
                if (_observedJsSupplyList.Count > 0)
                {
                    var lastSupplyInfo = _observedJsSupplyList.Last();
                    balanceAfter = lastSupplyInfo.Supply.BalanceAfter.GetValueOrDefault();
                    index = lastSupplyInfo.Index;
                }
            }

            if (_st.HasValue)
            {
                _headerModel.StartTime = DateTimeUtils.ConvertToDateTimeFromMillisecond(_st.GetValueOrDefault());
                _headerModel.EndTime = DateTimeUtils.ConvertToDateTimeFromMillisecond(_et.GetValueOrDefault());
            }

            // The loading window is hidden right after the response and again in finally, so it
            // also closes when the request throws.
            LoadingWindow.Current.Show(this);

            var header = new Dictionary<string, string>();
            // The request-items header asks for product lines, which fill the item rows of each
            // document below.
            header.Add("Bellanix-Request-Items", "product");
            var url = "/tenant/supplies/dz?state=1&sortType=asc&pageSize=1000&supplierId=" + _supplier.Id + "&dzType=1";

            if (_st.HasValue)
            {
                url += "&st=" + _st;
            }
            if (_et.HasValue)
            {
                url += "&et=" + _et;
            }

            if (pt.HasValue)
            {
                url += "&pt=" + pt;
            }
            else
            {
                // Only the first page asks for statistics, matching the ResetTotalInfo call that
                // runs only when pt is null.
                header["Bellanix-Query-Stat"] = "1";
            }

            try
            {
                var result = await Task.Run(() =>
                {
                    return ByHttpClient.Get<List<Supply>>(url, header);
                });

                LoadingWindow.Current.Hide();
                if (result.Code == "1")
                {
                    if (!pt.HasValue)
                    {
                        ResetTotalInfo(result);
                    }
                    var list = result.Data;
                    // An empty or missing page ends paging. The early return still passes through
                    // finally, so _loading is cleared.
                    if (list == null || list.Count == 0)
                    {
                        _hasMore = false;
                        return;
                    }
                    // A full page of 1000 means more may follow. For example, 1000 rows keeps
                    // _hasMore true, while 999 stops further scroll requests.
                    if (list.Count < 1000)
                    {
                        _hasMore = false;
                    }
                    else
                    {
                        _hasMore = true;
                    }

                    // Only an unfiltered first load adopts the server's St/Et. From then on, every
                    // request and a select-all payment use that range.
                    if (!pt.HasValue && !_st.HasValue)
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

                    foreach (Supply supply in list)
                    {
                        // Builds a running balance that starts at 0 on a fresh load and drops by
                        // each row's unpaid amount. For example, rows with QkMoney 100 and paid
                        // 30, then 50 and paid 0, give -70 and then -120.
                        balanceAfter -= supply.QkMoney.GetValueOrDefault() - supply.QkPaidMoney.GetValueOrDefault();
                        supply.BalanceAfter = balanceAfter;
                        // A new row takes the current select-all state, so rows added by scrolling
                        // after select-all come in already ticked.
                        var dzSupply = new DzSupply(supply, _supplier)
                        {
                            OrderCode = supply.SupplyCode,
                            CreatedTime = supply.CreatedTime.GetValueOrDefault().ToString("MM-dd HH:mm:ss"),
                            QkMoney = supply.QkMoney.GetValueOrDefault(),
                            QkPaidMoney = supply.QkPaidMoney.GetValueOrDefault(),
                            DzSupplyItemList = new List<DzSupplyItem>(),
                            Selected = SelectAllCheckBox.IsChecked.GetValueOrDefault(),
                            Index = ++index
                        };

                        // Only JH and JT documents get money, count, weight and item lines. Other
                        // types show just code, time, Qk amounts and balance.
                        if (supply.DocumentType == "JH" || supply.DocumentType == "JT")
                        {
                            dzSupply.Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(supply.RealMoney.GetValueOrDefault(), 2);
                            var count = supply.TotalCount.GetValueOrDefault();
                            if (count != 0)
                            {
                                dzSupply.Count = MathCalculateUtil.ToString(count, "0.##");
                            }
                            else
                            {
                                // A zero count or weight is shown as a backslash instead of 0. The
                                // same rule applies to each item line below.
                                dzSupply.Count = "\\";
                            }

                            var weight = supply.TotalWeight.GetValueOrDefault();
                            if (weight != 0)
                            {
                                dzSupply.Weight = MathCalculateUtil.ToString(weight, "0.##");
                            }
                            else
                            {
                                dzSupply.Weight = "\\";
                            }

                            // Item numbering restarts at 1 for each document.
                            var lIndex = 1;
                            if (supply.ProductList != null && supply.ProductList.Count > 0)
                            {
                                foreach (SupplyProduct product in supply.ProductList)
                                {
                                    DzSupplyItem dzSupplyProduct = new DzSupplyItem()
                                    {
                                        Index = lIndex,
                                        Name = product.ProductName,
                                        Count = product.ProductCount.GetValueOrDefault() != 0 ? MathCalculateUtil.ToString(product.ProductCount.GetValueOrDefault(), "0.##") : "\\",
                                        Weight = product.SupplyWeight.GetValueOrDefault() != 0 ? MathCalculateUtil.ToString(product.SupplyWeight.GetValueOrDefault(), "0.##") : "\\",
                                        Price = MathCalculateUtil.RoundAsStringWithDecimalExactly(product.SupplyPrice.GetValueOrDefault(), 2),
                                        Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(product.RealMoney.GetValueOrDefault(), 2)
                                    };
                                    lIndex++;
                                    dzSupply.DzSupplyItemList.Add(dzSupplyProduct);
                                }
                            }
                        }

                        _observedJsSupplyList.Add(dzSupply);
                    }
                }
                else
                {
                    // A failed code shows the server message and leaves the list and totals as
                    // they were.
                    ByHttpClient.HandleErrorMessage(result, this);
                }
            }
            finally
            {
                LoadingWindow.Current.Hide();
                _loading = false;
            }

        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Checks the live key state, not e.Key, and closes through the same guarded path as
            // the back button.
            if (Keyboard.IsKeyDown(Key.Escape))
            {
                BackButton_Click(null, null);
            }
        }


        private void Search_Click(object sender, RoutedEventArgs e)
        {
            // The header dates are widened to the start of the first day and the end of the last
            // day before a fresh load.
            _st = DateTimeUtils.GetDateStartTimestamp(_headerModel.StartTime);
            _et = DateTimeUtils.GetDateEndTimestamp(_headerModel.EndTime);
            RetrieveOrders();
            Activate();
        }

        /// <summary>
        /// Takes whole-result totals from the statistics dictionary. A missing key gives 0, and a
        /// zero count or weight shows as an empty string. Any failed conversion is logged, and the
        /// rest of the method is skipped.
        /// </summary>
        private void ResetTotalInfo(Result<List<Supply>> result)
        {
            try
            {
                Dictionary<string, object> statistics = result.Statistics;
                if (statistics != null)
                {
                    _bySalePage.TotalMoney = qkMoney =  statistics.ContainsKey("qkMoney") ? Convert.ToDecimal(statistics["qkMoney"]) : 0;
                    supplyCount = statistics.ContainsKey("supplyCount") ? Convert.ToDecimal(statistics["supplyCount"]) : 0;
                    supplyWeight = statistics.ContainsKey("supplyWeight") ? Convert.ToDecimal(statistics["supplyWeight"]) : 0;
                    _bySalePage.Count = recordCount = statistics.ContainsKey("recordCount") ? Convert.ToInt32(statistics["recordCount"]) : 0;
                    _bySalePage.ProductCountAsString = supplyCountAsString = supplyCount != 0 ? MathCalculateUtil.ToString(supplyCount, "0.##") : "";
                    _bySalePage.ProductWeightAsString = supplyWeightAsString = CalcWeight(supplyWeight);
                }
                
                if (result.Others != null)
                {
                    // A returned accountBalance updates the supplier object. PayButton_Click
                    // compares against this value, so it reflects the latest load.
                    if (result.Others.ContainsKey("accountBalance"))
                    {
                        var accountBalance = Convert.ToDecimal(result.Others["accountBalance"]);
                        _supplier.AccountBalance = accountBalance;
                        SupplierAbTextBlock.Text = MathCalculateUtil.RoundAsStringWithDecimalExactly(_supplier.AccountBalance.GetValueOrDefault(), 2);
                    }
                }
            }
            catch (Exception e)
            {
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
            }
        }

        /// <summary>
        /// Shows the weight and, for unit codes "1" and "2", a second figure after a slash. For
        /// example, 3000 gives "3000/1.5" with code "1" and "3000/3" with code "2". Other codes
        /// show just "3000", and 0 gives an empty string.
        /// </summary>
        private string CalcWeight(decimal weight)
        {
            if (weight != 0)
            {
                string wAstring =  MathCalculateUtil.ToString(weight, "0.##");
                string weightUnitCode = TenantConfig.GetProductWeightUnitCode();
                if (weightUnitCode == "1")
                {
                    decimal jin = weight / 2000;
                    wAstring = wAstring + "/" + jin.ToString("0.####");
                }else if (weightUnitCode == "2")
                {
                    decimal jin = weight / 1000;
                    wAstring = wAstring + "/" + jin.ToString("0.####");
                }

                return wAstring;
            }
            return "";
        }
        /// <summary>
        /// Inverts the box's current state. Unticking zeroes every selected figure. Ticking copies
        /// the whole-result totals into them, not sums of the loaded rows, because select-all
        /// settles the entire time range.
        /// </summary>
        private void SelectAll_OnClick(object sender, RoutedEventArgs e)
        {
            if (SelectAllCheckBox.IsChecked.GetValueOrDefault())
            {
                foreach (DzSupply dzSupply in _observedJsSupplyList)
                {
                    dzSupply.Selected = false;
                }
                _bySalePage.SelectedCount = 0;
                _bySalePage.SelectedSaleCount = 0;
                _bySalePage.SelectedSaleWeight = 0;
                _bySalePage.SelectedQkMoney = 0;
                _bySalePage.Count = recordCount;
                _bySalePage.ProductCountAsString = supplyCountAsString;
                _bySalePage.ProductWeightAsString = supplyWeightAsString;
                _bySalePage.TotalMoney = qkMoney;
                RecordCountTextBlock.Text = "单数:";
                SelectAllCheckBox.IsChecked = false;
            }
            else
            {
                foreach (DzSupply dzSupply in _observedJsSupplyList)
                {
                    dzSupply.Selected = true;
                }
                _bySalePage.SelectedCount = recordCount;
                _bySalePage.SelectedSaleCount = supplyCount;
                _bySalePage.SelectedSaleWeight = supplyWeight;
                _bySalePage.SelectedQkMoney = qkMoney;
                _bySalePage.Count = recordCount;
                _bySalePage.ProductCountAsString = supplyCountAsString;
                _bySalePage.ProductWeightAsString = supplyWeightAsString;
                _bySalePage.TotalMoney = qkMoney;
                RecordCountTextBlock.Text = "选中单数:";
                SelectAllCheckBox.IsChecked = true;
            }
        }

        private void OrderCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Marks the click handled, so it does not bubble to handlers on parent elements.
            e.Handled = true;
            CheckBox checkBox = (CheckBox)sender;
            DzSupply dzSupply = (DzSupply)checkBox.Tag;
            if (checkBox.IsChecked.GetValueOrDefault())
            {
                dzSupply.Selected = true;
            }
            else
            {
                dzSupply.Selected = false;
            }

            CalculateSelected(dzSupply);
        }

        /// <summary>
        /// Adjusts the selected figures by one row, up or down. A JH row counts its unpaid part and
        /// a JT row its full QkMoney. For example, JH 100 paid 30 adds 70, and JT 40 adds 40. The
        /// select-all box is ticked only when the selected count equals recordCount.
        /// </summary>
        private void CalculateSelected(DzSupply dzSupply)
        {
            if (dzSupply.Selected)
            {
                var supply = dzSupply.Supply;
                if (supply.DocumentType == "JH")
                {
                    _bySalePage.SelectedQkMoney += (supply.QkMoney.GetValueOrDefault() - supply.QkPaidMoney.GetValueOrDefault());
                } else if (supply.DocumentType == "JT")
                {
                    _bySalePage.SelectedQkMoney += supply.QkMoney.GetValueOrDefault();
                }
                _bySalePage.SelectedSaleCount += supply.TotalCount.GetValueOrDefault();
                _bySalePage.SelectedSaleWeight += supply.TotalWeight.GetValueOrDefault();
                _bySalePage.SelectedCount += 1;
            }
            else
            {
                var supply = dzSupply.Supply;
                if (supply.DocumentType == "JH")
                {
                    _bySalePage.SelectedQkMoney -= (supply.QkMoney.GetValueOrDefault() - supply.QkPaidMoney.GetValueOrDefault());
                } else if (supply.DocumentType == "JT")
                {
                    _bySalePage.SelectedQkMoney -= supply.QkMoney.GetValueOrDefault();
                }
                _bySalePage.SelectedSaleCount -= supply.TotalCount.GetValueOrDefault();
                _bySalePage.SelectedSaleWeight -= supply.TotalWeight.GetValueOrDefault();
                _bySalePage.SelectedCount -= 1;
            }
            if (_bySalePage.SelectedCount == recordCount)
            {
                SelectAllCheckBox.IsChecked = true;
            }
            else
            {
                SelectAllCheckBox.IsChecked = false;
            }

            // With a selection the footer shows the selected figures. With none it falls back to
            // the whole-result totals saved by ResetTotalInfo.
            if (_bySalePage.SelectedCount != 0)
            {
                RecordCountTextBlock.Text = "选中单数:";
                _bySalePage.Count = _bySalePage.SelectedCount;
                _bySalePage.ProductCountAsString =
                    _bySalePage.SelectedSaleCount != 0
                        ? MathCalculateUtil.ToString(_bySalePage.SelectedSaleCount, "0.##")
                        : "";
                _bySalePage.ProductWeightAsString = CalcWeight(_bySalePage.SelectedSaleWeight);
                _bySalePage.TotalMoney = _bySalePage.SelectedQkMoney;
            }
            else
            {
                RecordCountTextBlock.Text = "单数:";
                _bySalePage.Count = recordCount;
                _bySalePage.ProductCountAsString = supplyCountAsString;
                _bySalePage.ProductWeightAsString = supplyWeightAsString;
                _bySalePage.TotalMoney = qkMoney;
            }
        }

        /// <summary>
        /// Checks run in a fixed order: permission, then any balance owed, then at least one tick.
        /// Last, the selected amount must be positive and no larger than the balance; for example,
        /// a selection of 120 against a balance of 100 is refused.
        /// </summary>
        private void PayButton_Click(object sender, RoutedEventArgs e)
        {
            if (!PermissionEnum.Check(PermissionEnum.SupplierJs, this, true))
            {
                return;
            }
            if (_supplier.AccountBalance <= 0)
            {
                new MessageWindow("与该供货商没有欠款", false, false, this, MessageType.Info).ShowDialog(false, true);
                return;
            }

            if (_bySalePage.SelectedCount <= 0)
            {
                new BririRia.confirm.window.MessageWindow("请勾选需要结算的单据", false, false, this, BririRia.confirm.window.MessageType.Info).ShowDialog(false, true);
                return;
            }

            if (_bySalePage.SelectedQkMoney <= 0 || (_bySalePage.SelectedQkMoney > _supplier.AccountBalance))
            {
                new BririRia.confirm.window.MessageWindow("勾取【全选】结算或减少勾选单据结算！", false, false, this, BririRia.confirm.window.MessageType.Info).ShowDialog(false, true);
                return;
            }

            new SelectJsWindow(this, _bySalePage.SelectedQkMoney, _bySalePage.SelectedCount, false)
            {
                ConfirmButtonClick = Pay
            }.ShowDialog();
        }

        /// <summary>
        /// Callback from SelectJsWindow. When yh is nonzero, it goes first as its own YH payment
        /// entry, followed by the chosen mode and amount.
        /// </summary>
        private async void Pay(string payMode, decimal money, decimal yh, string desc, bool print)
        {
            var postSupply = new PostSupply();
            postSupply.DocumentType = DocumentTypeEnum.GSXDJS.Code;
            postSupply.SupplierId = _supplier.Id;
            postSupply.Description = StringUtils.GetNullIfNullOrWhiteSpaceAndTrim(desc);
            List<PostPay> payList = new List<PostPay>(2);
            if (yh != 0)
            {
                payList.Add(new PostPay()
                {
                    PayMode = PayModeEnum.YH.Code,
                    Money = yh
                });
            }

            payList.Add(new PostPay()
            {
                PayMode = payMode,
                Money = money
            });
            postSupply.PayList = payList;

            // Select-all sends the time range, not ids, so the settlement covers rows that have
            // not been scrolled into view. Otherwise only the ticked loaded rows are sent by id.
            if (SelectAllCheckBox.IsChecked.GetValueOrDefault())
            {
                postSupply.St = _st;
                postSupply.Et = _et;
            }
            else
            {
                postSupply.SupplyList = new List<PostSupply>();
                foreach (var dzSupply in _observedJsSupplyList)
                {
                    if (dzSupply.Selected)
                    {
                        postSupply.SupplyList.Add(new PostSupply()
                        {
                            Id = dzSupply.Supply.Id
                        });
                    }
                }
            }


            LoadingWindow.Current.Show(this);
            try
            {
                var result = await Task.Run(() =>
                {
                    return ByHttpClient.Post<Supply>("/tenant/supplies", postSupply);
                });

                LoadingWindow.Current.Hide();
                if (result.Code == "1")
                {
                    try
                    {
                        // The printed slip is filled from local values and the returned balance,
                        // which is 0 when the response has none. A print failure is only logged
                        // and does not undo the settlement.
                        var supply = result.Data;
                        if (supply != null && print)
                        {
                            supply.DocumentType = "GSXDJS";
                            supply.PayModes = payMode;
                            supply.ActualPaidMoney = money;
                            supply.PayDiscountMoney = yh;
                            supply.Description = desc;
                            supply.SupplierName = _supplier.SupplierName;
                            supply.SupplierCode = _supplier.SupplierCode;
                            supply.SupplierMobilePhone = _supplier.MobilePhone;
                            supply.EmployeeCode = TenantInfoCache.Employee.EmployeeCode;
                            supply.EmployeeName = TenantInfoCache.Employee.EmployeeName;
                            supply.SupplierId = _supplier.Id;
                            decimal accountBalance = 0;
                            if (result.Others != null)
                            {
                                if (result.Others.ContainsKey("accountBalance"))
                                {
                                    accountBalance = Convert.ToDecimal(result.Others["accountBalance"]);
                                }
                            }
                            PrintUtils.PrintSupplierJs(supply, accountBalance, true);
                        }
                    }
                    catch (Exception e)
                    {
                        App.log.Error(e.Message);
                        App.log.Error(e.StackTrace);
                    }

                    new BririRia.confirm.window.MessageWindow("结算成功！", false, false, this, BririRia.confirm.window.MessageType.Success).ShowDialog(false, true);
                    // On success the window closes through the back-button path.
                    BackButton_Click(null, null);
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result, this);
                    // This code triggers a fresh reload after the message, so the list and totals
                    // match the server before the user tries again.
                    if (result.Code == "sync.000000")
                    {
                        RetrieveOrders();
                    }
                }
            }
            finally
            {
                LoadingWindow.Current.Hide();
            }

        }

        private void ListView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.OriginalSource is ScrollViewer scrollViewer)
            {
                // Distance left below the visible area. A new page is requested within 48 units of
                // the bottom, but never at offset 0, for an empty list, or when no more pages
                // remain.
                var gap = scrollViewer.ExtentHeight - scrollViewer.VerticalOffset - scrollViewer.ViewportHeight;
                if (scrollViewer.VerticalOffset > 0 && gap <= 48 && _observedJsSupplyList.Count > 0 && _hasMore)
                {
                    // The last row's creation time is the key for the next page. Re-entrant calls
                    // during a load are dropped inside RetrieveOrders.
                    RetrieveOrders(_observedJsSupplyList.Last().Supply.CreatedTimestamp);
                }
            }
        }

        /// <summary>
        /// Clears the tick, the selected count, quantity, weight and money before a fresh load.
        /// </summary>
        private void ResetCheckAll()
        {
            SelectAllCheckBox.IsChecked = false;
            _bySalePage.SelectedCount = 0;
            _bySalePage.SelectedSaleCount = 0;
            _bySalePage.SelectedSaleWeight = 0;
            _bySalePage.SelectedQkMoney = 0;
        }

        private void Detail_Click(object sender, RoutedEventArgs routedEventArgs)
        {
            var button = (Button)sender;
            if (!(button.Tag is DzSupply dzSupply))
            {
                return;
            }
            // Detail opens only for JH and JT documents, the same types that get item lines.
            if (dzSupply.Supply.DocumentType == "JH" || dzSupply.Supply.DocumentType == "JT")
            {
                DoLoadSupply(dzSupply.Supply);
            }
        }

        private volatile bool _onOpenDetail;

        /// <summary>
        /// Fetches the document with products and pays, guarded by _onOpenDetail against double
        /// clicks. A rejected document, or a returned id that differs from the requested one, sets
        /// reFresh, and finally then reloads the list.
        /// </summary>
        private async void DoLoadSupply(Supply supply)
        {
            if (_onOpenDetail)
            {
                return;
            }
            _onOpenDetail = true;
            var reFresh = false;
            LoadingWindow.Current.Show(this);
            try
            {
                var result = await Task.Run(() =>
                {
                    var header = new Dictionary<string, string>(1);
                    header.Add("Bellanix-Request-Items", "product,pay");
                    return ByHttpClient.Get<Supply>("/tenant/supplies/" + supply.Id + "/u", header);
                });

                LoadingWindow.Current.Hide();
                if (result.Code == "1")
                {
                    var data = result.Data;
                    if (data == null)
                    {
                        return;
                    }

                    if (data.State == OrderStateEnum.Rejected.Code)
                    {
                        new MessageWindow("该单据已作废！", false, false, this, MessageType.Info).ShowDialog(false, true);
                        reFresh = true;
                        return;
                    }

                    if (data.Id != supply.Id)
                    {
                        reFresh = true;
                    }
                    // The detail window opens non-modally, so this window stays usable while it is
                    // shown.
                    new SupplyOrderWindowMaximized(this, data).Show();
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
                if (reFresh)
                {
                    RetrieveOrders();
                }
            }
        }

        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            if (!PrintUtils.CanPrint(this))
            {
                return;
            }
            if (_bySalePage.SelectedCount == 0)
            {
                new BririRia.confirm.window.MessageWindow("请勾选需要打印的账单", false, false, this, BririRia.confirm.window.MessageType.Info).ShowDialog(false, true);
                return;
            }

            // Money sums RealMoney over the ticked loaded rows. QkMoney takes the footer total,
            // which is the selected Qk amount whenever at least one row is ticked.
            var selectedList = new List<Supply>();
            var money = 0m;
            foreach (var dzSupply in _observedJsSupplyList)
            {
                if (dzSupply.Selected)
                {
                    money += dzSupply.Supply.RealMoney.GetValueOrDefault();
                    selectedList.Add(dzSupply.Supply);
                }
            }

            var dzSummaryInfo = new DzSummaryInfo()
            {
                Count = selectedList.Count,
                ProductCountAsString = _bySalePage.ProductCountAsString,
                ProductWeightAsString = _bySalePage.ProductWeightAsString,
                TotalMoney = money,
                QkMoney = _bySalePage.TotalMoney
            };
            PrintUtils.PrintSupplierSqzd(selectedList, _supplier, dzSummaryInfo);
        }

        public void DoClose()
        {
            BackButton_Click(null, null);
        }

        /// <summary>
        /// Public entry that starts a fresh load with the current range, resetting ticks and
        /// totals.
        /// </summary>
        public void Reload()
        {
            RetrieveOrders();
        }
    }
}
