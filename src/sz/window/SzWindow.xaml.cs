/*
 * Drives a WPF window for entering expense (ZC) and income (SR) records and browsing them page by
 * page. The constructor wires the data contexts. The Loaded handler sizes the page from the list
 * height, subscribes to MQTT messages and fills the type combo box and the order list.
 * RetrieveSzOrder fetches one page from the server into _observableSzOrderList and the totals in
 * _byPage. DoSz posts a new record and DealSzOrder patches the visible page in place, while
 * RemoveAndReload patches it after a record is taken out. The volatile flags _loading, _isOnSz and
 * _onOpenDetail make a second start of the same async operation return at once while one is
 * running.
 */
using BririRia.app;
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.cache;
using BririRia.common.model;
using BririRia.common.utils;
using BririRia.confirm.window;
using BririRia.customize;
using BririRia.pay.model;
using BririRia.print.model;
using BririRia.print.utils;
using BririRia.sz.model;
using BririRia.sz.service;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace BririRia.sz.window
{
    /// <summary>
    /// SzWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SzWindow
    {
        // ReSharper disable once InconsistentNaming
        private readonly SzModel _szModel;

        /// <summary>
        /// Border styles for the pay-mode buttons: the selected one gets the red brush at thickness
        /// 3, the others the grey brush at thickness 1.
        /// </summary>
        private static readonly SolidColorBrush SelectedBorderBrush = new SolidColorBrush(Color.FromRgb(253, 88, 96));
        private static readonly SolidColorBrush UnSelectedBorderBrush = new SolidColorBrush(Color.FromRgb(192, 192, 192));
        private static readonly Thickness _thickness2 = new Thickness(3);
        private static readonly Thickness _thickness1 = new Thickness(1);


        /// <summary>
        /// The pay-mode button currently highlighted; its Uid becomes PayMode of the posted
        /// payment. It starts as PayModeXj and is set back to it after each successful submit.
        /// </summary>
        private ByButton _selectPayModeButton;

        /// <summary>
        /// Basic font size from the app resources; the active ZC/SR tab is drawn at 1.5 times this
        /// size, the other at this size.
        /// </summary>
        private readonly double _basicWidth;

        /// <summary>
        /// Both collections are bound as ItemsSource in the Loaded handler. The type list is
        /// rebuilt on a tab switch and on a "sztype" MQTT message; the order list holds only the
        /// rows of the current page.
        /// </summary>
        private readonly ObservableCollection<SzType> _observableSzTypeList = new ObservableCollection<SzType>();
        private readonly ObservableCollection<SzOrder> _observableSzOrderList = new ObservableCollection<SzOrder>();

        /// <summary>
        /// True while the expense tab is active, false for income; it picks which types load, the
        /// sign of the posted money and the wording of messages.
        /// </summary>
        private bool _isZc = true;

        /// <summary>
        /// Paging state bound to PageGrid: PageIndex is zero-based here and sent to the server as
        /// PageIndex + 1; it also carries Count, PageSize and the income and expense totals.
        /// </summary>
        private readonly SzPageInfo _byPage = new SzPageInfo();

        /// <summary>
        /// Backdated-entry state bound to BdPanel; when IsBd is set the posted record carries Bd =
        /// 1 and BdTime as its created time.
        /// </summary>
        private readonly BdModel _bdModel;

        private readonly HeaderModel _headerModel = new HeaderModel();

        /// <summary>
        /// Date range of the page last requested; paging, DealSzOrder and GetOneAndAddToObserved
        /// reuse it rather than the header fields, which the user may have edited since.
        /// </summary>
        private DateTime _startTime;
        private DateTime _endTime;

        // ReSharper disable once InconsistentNaming
        private volatile bool _loading;

        // ReSharper disable once InconsistentNaming
        private volatile bool _isOnSz;

        // ReSharper disable once InconsistentNaming
        private volatile bool _onOpenDetail;

        /// <summary>
        /// Only wires state and bindings; no data is fetched until the Loaded handler, because the
        /// page size depends on the laid-out list height.
        /// </summary>
        public SzWindow(Window owner)
        {
            InitializeComponent();

            Owner = owner;

            // PayModeXj starts highlighted, the same state DoSz restores after each submit.
            _selectPayModeButton = PayModeXj;
            _selectPayModeButton.BorderBrush = SelectedBorderBrush;
            _selectPayModeButton.BorderThickness = _thickness2;

            _basicWidth = (double)App.Current.Resources["BasicFontSize"];

            _szModel = new SzModel();

            _byPage.Show = Visibility.Hidden;

            SearchPanel.DataContext = _headerModel;
            PageGrid.DataContext = _byPage;

            _bdModel = new BdModel();
            BdPanel.DataContext = _bdModel;
            SzPanel.DataContext = _szModel;
        }

        private void SzWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Windows narrower than 1100 px get the smaller SFontSize8 font and 10 px side
            // padding; wider ones the basic size and 20 px.
            if (ActualWidth < 1100)
            {
                Resources["FontSize"] = App.Current.Resources["SFontSize8"];
                Resources["Padding"] = new Thickness(10, 5, 10, 5);
            }
            else
            {
                Resources["FontSize"] = App.Current.Resources["BasicFontSize"];
                Resources["Padding"] = new Thickness(20, 5, 20, 5);
            }

            var basicFontSize = (double)App.Current.Resources["BasicFontSize"];
            // Rows per page are the list height divided by 2.5 font heights, floored: a 600 px
            // list with a 16 px font gives floor(600 / 40) = 15.
            _byPage.PageSize = (int)Math.Floor(OrderList.ActualHeight / (basicFontSize * 2.5));

            // 绑定
            ByMqttClient.MessageDealer += MqttMsgReceived;

            SzTypeComboBox.ItemsSource = _observableSzTypeList;
            OrderList.ItemsSource = _observableSzOrderList;

            // Task.Run hands straight back to the UI thread through Dispatcher.Invoke, which has
            // to wait until the dispatcher is free, so both loads run on the UI thread after this
            // handler has returned.
            Task.Run(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    // 添加所有项目名称到集合
                    RetrieveSzType();
                    // 根据头部部分查询的数据进行查询
                    RetrieveSzOrder(_headerModel.StartTime, _headerModel.EndTime);
                });
            });

            InitPrint();
        }

        /// <summary>
        /// The check box state is set before the handlers are attached, so restoring the saved
        /// value does not write it back through PrintConfig.Set.
        /// </summary>
        private void InitPrint()
        {
            PrintCheckBox.IsChecked = PrintConfig.IsPrintFunc("print_sz");
            PrintCheckBox.Checked += PrintCheckBox_OnChecked;
            PrintCheckBox.Unchecked += PrintCheckBox_OnUnchecked;
        }

        private void PrintCheckBox_OnChecked(object sender, RoutedEventArgs e)
        {
            PrintConfig.Set("print_sz", "1");
        }

        private void PrintCheckBox_OnUnchecked(object sender, RoutedEventArgs e)
        {
            PrintConfig.Set("print_sz", "0");
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing is refused while a page load is running; otherwise the owner is activated
            // and the data contexts are cleared before the window closes.
            if (_loading) return;
            Owner.Activate();
            PageGrid.DataContext = null;
            SzPanel.DataContext = null;
            Close();
        }

        private void SzButton_OnClick(object sender, RoutedEventArgs e)
        {
            var btn = (ByButton)sender;

            // Clicking the tab that is already active does nothing. Otherwise the amount is
            // cleared, the clicked tab turns red and enlarged, the other black and normal size,
            // the titles change and the type list reloads for the new kind.
            if ((btn == ZcButton && _isZc) || (btn == SrButton && !_isZc)) return;

            _szModel.Money = "";

            if (btn == ZcButton)
            {
                _isZc = true;
                btn.Foreground = btn.MouseOverForeground = btn.MousePressedForeground = SrButton.MouseOverForeground = Brushes.Red;
                SrButton.Foreground = SrButton.MousePressedForeground = Brushes.Black;
                btn.FontSize = _basicWidth * 1.5;
                SrButton.FontSize = _basicWidth;

                _szModel.SzNameTitle = "支出名称:";
                _szModel.SzMoneyTitle = "支出金额:";
            }
            else
            {
                _isZc = false;
                btn.Foreground = btn.MouseOverForeground = btn.MousePressedForeground = ZcButton.MouseOverForeground = Brushes.Red;
                ZcButton.Foreground = ZcButton.MousePressedForeground = Brushes.Black;
                btn.FontSize = _basicWidth * 1.5;
                ZcButton.FontSize = _basicWidth;

                _szModel.SzNameTitle = "收入名称:";
                _szModel.SzMoneyTitle = "收入金额:";
            }

            // The type list follows _isZc, so the flag has to be set before this call.
            RetrieveSzType();
        }

        private void PayMode_Button_Click(object sender, RoutedEventArgs e)
        {
            var btn = (ByButton)sender;

            // Only one pay-mode button is highlighted at a time: the clicked one gets the selected
            // style and the previous one the unselected style.
            if (_selectPayModeButton == btn) return;

            btn.BorderBrush = SelectedBorderBrush;
            btn.BorderThickness = _thickness2;

            _selectPayModeButton.BorderBrush = UnSelectedBorderBrush;
            _selectPayModeButton.BorderThickness = _thickness1;

            _selectPayModeButton = btn;
        }

        private void PreviousPageButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Both paging buttons reuse the last queried range. A PageIndex pushed below zero is
            // clamped back to 0 by RetrieveSzOrder.
            _byPage.PageIndex--;
            RetrieveSzOrder(_startTime, _endTime);
        }

        private void NextPageButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Going past the last page is undone by RetrieveSzOrder, which steps back one page and
            // reloads when a later page comes back empty.
            _byPage.PageIndex++;
            RetrieveSzOrder(_startTime, _endTime);
        }

        private void RetrieveSzType()
        {
            // The list is cleared first, so a null or empty service result leaves the combo box
            // with no items.
            _observableSzTypeList.Clear();

            List<SzType> szTypeList;
            if (_isZc)
            {
                szTypeList = SzService.SelectSzTypesByType("ZC");
            }
            else
            {
                szTypeList = SzService.SelectSzTypesByType("SR");
            }

            if (szTypeList == null || szTypeList.Count <= 0) return;
            foreach (var szType in szTypeList)
            {
                _observableSzTypeList.Add(szType);
            }
        }

        /// <summary>
        /// async void: callers cannot await it, and a call made while another load is running
        /// returns at once, so that request is dropped rather than queued.
        /// </summary>
        private async void RetrieveSzOrder(DateTime startTime, DateTime endTime)
        {
            var updateOnFail = false;

            if (_loading) return;
            try
            {
                _loading = true;

                // Both the remembered range and the header are set, so paging and DealSzOrder work
                // against exactly this range.
                _startTime = _headerModel.StartTime = startTime;
                _endTime = _headerModel.EndTime = endTime;

                _observableSzOrderList.Clear();
                if (_byPage.PageIndex < 0) _byPage.PageIndex = 0;

                LoadingWindow.Current.Show(this);

                // The dates go to the server as timestamps from the day-start and day-end helpers,
                // the same pair DealSzOrder compares a new record against.
                var sts = DateTimeUtils.GetDateStartTimestamp(startTime);
                var ets = DateTimeUtils.GetDateEndTimestamp(endTime);

                // The server page number is one-based, so PageIndex 0 requests pageIndex=1. Only
                // state 1 records of both kinds are requested, in descending order.
                var url = "/tenant/sz-orders" +
                          "?sortType=desc" +
                          "&documentType=ZC,SR" +
                          "&state=1" +
                          "&pageIndex=" + (_byPage.PageIndex + 1) +
                          "&pageSize=" + _byPage.PageSize +
                          "&st=" + sts +
                          "&et=" + ets;

                // The Lcyg-Query-Stat header goes with this request, and the reply's Statistics
                // feed ResetTotalInfo. The blocking HTTP call runs on the thread pool and the
                // method resumes on the UI thread.
                var result = await Task.Run(() => ByHttpClient.Get<List<SzOrder>>(url, new Dictionary<string, string>(1)
                {
                    {
                        "Lcyg-Query-Stat", "1"
                    }
                }));

                LoadingWindow.Current.Hide();

                if (result.Code != "1")
                {
                    ByHttpClient.HandleErrorMessage(result, this, false);
                }
                else
                {
                    // 设置此次查询的收支合计
                    ResetTotalInfo(result.Statistics);

                    // An empty page past the first means the index overshot, for example after
                    // Next on the last page. It steps back one page and sets updateOnFail so that
                    // finally reloads once _loading is cleared.
                    if (result.Data == null || result.Data.Count == 0)
                    {
                        if (_byPage.PageIndex > 0)
                        {
                            _byPage.PageIndex--;
                            updateOnFail = true;
                            return;
                        }

                        // On page 0 an empty result is a genuinely empty range, so only the count
                        // is stored; the list was already cleared above.
                        _byPage.Count = result.Total;
                        return;
                    }

                    _byPage.Count = result.Total;

                    // Row numbers continue across pages: with PageSize 15, page index 2 numbers
                    // its rows from 31.
                    var index = (_byPage.PageIndex * _byPage.PageSize) + 1;

                    _observableSzOrderList.Clear();
                    foreach (var szOrder in result.Data)
                    {
                        szOrder.Index = index;
                        _observableSzOrderList.Add(szOrder);
                        index++;
                    }
                }
            }
            finally
            {
                // _loading is cleared before the retry; while it is still set the retry would
                // return at its own guard.
                _loading = false;

                if (updateOnFail)
                {
                    RetrieveSzOrder(startTime, endTime);
                }

                Focus();
            }
        }

        private void SubmitButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The permission check comes first. Then the type, a non-blank amount and an amount
            // above zero are checked, and each failure shows a message and focuses the field
            // concerned.
            if (!PermissionEnum.Check(PermissionEnum.Sz, this)) return;

            if (string.IsNullOrWhiteSpace(SzTypeComboBox.Text))
            {
                new MessageWindow("请选择" + (_isZc ? "支出" : "收入") + "项目名称！", false, false, this, MessageType.Info).ShowDialog(false, true);
                SzTypeComboBox.Focus();
                return;
            }

            if (string.IsNullOrWhiteSpace(_szModel.Money))
            {
                new MessageWindow("请填写" + (_isZc ? "支出" : "收入") + "金额！", false, false, this, MessageType.Info).ShowDialog(false, true);
                SzJe.Focus();
                return;
            }

            var money = Convert.ToDecimal(_szModel.Money);
            if (money <= 0)
            {
                new MessageWindow("金额不能为0！", false, false, this, MessageType.Info).ShowDialog(false, true);
                SzJe.Focus();
                return;
            }

            DoSz();
        }

        /// <summary>
        /// Builds the post from the current inputs; the _isOnSz guard drops repeated submits while
        /// a post is running.
        /// </summary>
        private async void DoSz()
        {
            var bd = false;

            if (_isOnSz) return;
            try
            {
                _isOnSz = true;

                var postSz = new PostSz
                {
                    DocumentType = _isZc ? DocumentTypeEnum.ZC.Code : DocumentTypeEnum.SR.Code,
                    SzTypeId = (string)SzTypeComboBox.SelectedValue
                };

                postSz.Description = StringUtils.GetNullIfNullOrWhiteSpaceAndTrim(_szModel.Description);

                // A backdated entry sends Bd = 1 with the chosen time, and DealSzOrder is told
                // about it so it does not insert the record at the top of the list.
                if (_bdModel.IsBd)
                {
                    postSz.Bd = 1;
                    postSz.CreatedTime = _bdModel.BdTime;
                    bd = true;
                }

                var postPay = new PostPay
                {
                    Money = Convert.ToDecimal(_szModel.Money)
                };

                // Expenses are posted as negative amounts: entering 25 on the ZC tab sends Money =
                // -25, and the totals later add the absolute value.
                if (_isZc) postPay.Money = -postPay.Money;

                postPay.PayMode = _selectPayModeButton.Uid;
                postSz.PayList = new List<PostPay> { postPay };

                LoadingWindow.Current.Show(this);

                var result = await Task.Run(() => ByHttpClient.Post<SzOrder>("/tenant/sz-orders", postSz));

                LoadingWindow.Current.Hide();

                // A null reply ends silently; a non-success code or missing data goes to the
                // shared error handler, and the inputs are kept.
                if (result == null) return;

                var sz = result.Data;

                if (result.Code != "1" || sz == null)
                {
                    ByHttpClient.HandleErrorMessage(result, this, false);
                    return;
                }

                // 打印小票
                try
                {
                    // Fields the reply may lack are filled from the request and the cached
                    // employee so the receipt and the list row have them. A printing error is only
                    // logged and does not stop the list update.
                    sz.PayModes = postPay.PayMode;
                    sz.PayMoney = postPay.Money;
                    sz.DocumentType = postSz.DocumentType;
                    sz.Description = postSz.Description;
                    sz.SzTypeName = SzTypeComboBox.Text;
                    sz.EmployeeMobilePhone = TenantInfoCache.Employee.MobilePhone;
                    sz.EmployeeCode = TenantInfoCache.Employee.EmployeeCode;
                    sz.EmployeeName = TenantInfoCache.Employee.EmployeeName;
                    sz.State = 1;
                    if (PrintCheckBox.IsChecked == true)
                    {
                        PrintUtils.PrintSz(sz, true);
                    }
                }
                catch (Exception ex)
                {
                    App.log.Error("SzWindow -> DoSz");
                    App.log.Error(ex.Message);
                    App.log.Error(ex.StackTrace);
                }

                // The new record is merged into the visible page before the form is cleared.
                DealSzOrder(sz, bd);

                // 重置输入框
                _szModel.Description = "";
                _szModel.Money = "";
                SzTypeComboBox.Text = "";
                SzTypeComboBox.Tag = "";
                // 重置选中
                if (_selectPayModeButton != PayModeXj)
                {
                    // PayModeXj is highlighted again, the same state the constructor sets up.
                    _selectPayModeButton.BorderBrush = UnSelectedBorderBrush;
                    _selectPayModeButton.BorderThickness = _thickness1;
                    _selectPayModeButton = PayModeXj;
                    _selectPayModeButton.BorderBrush = SelectedBorderBrush;
                    _selectPayModeButton.BorderThickness = _thickness2;
                }

                // Unless continuous backdating is on, backdating is switched off after each submit
                // and its time reset to the current time.
                if (!_bdModel.IsBdContinuous)
                {
                    _bdModel.BdTime = _bdModel.CurrentTime;
                    _bdModel.IsBd = false;
                    _bdModel.IsBdContinuous = false;
                }

                // 消息提示
                new MessageWindow(_isZc ? "支出成功！" : "收入成功！", false, false, this, MessageType.Success).ShowDialog(false, true);
            }
            finally
            {
                _isOnSz = false;
            }
        }

        /// <summary>
        /// 打开支出订单详情
        /// </summary>
        private void DetailButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Each row's detail button carries its SzOrder in Tag.
            var szOrder = (SzOrder)((ByButton)sender).Tag;

            if (szOrder == null) return;

            DoLoadSzOrder(szOrder);
        }

        /// <summary>
        /// Reloads one record from the server before showing it. _onOpenDetail stays set until the
        /// detail dialog closes, so a second click meanwhile is ignored.
        /// </summary>
        private async void DoLoadSzOrder(SzOrder szOrder)
        {
            if (_onOpenDetail) return;
            try
            {
                _onOpenDetail = true;

                if (szOrder == null || string.IsNullOrWhiteSpace(szOrder.Id))
                {
                    new MessageWindow("数据异常！", false, false, this, MessageType.Info).ShowDialog(false, true);
                    return;
                }

                LoadingWindow.Current.Show(this);

                var result = await Task.Run(() => ByHttpClient.Get<SzOrder>("/tenant/sz-orders/" + szOrder.Id));

                LoadingWindow.Current.Hide();

                if (result.Code == "1")
                {
                    var resultOrder = result.Data;
                    if (resultOrder != null)
                    {
                        // A record the server reports as rejected is not opened; RemoveAndReload
                        // takes it out of the page and out of the totals.
                        if (resultOrder.State == OrderStateEnum.Rejected.Code)
                        {
                            new MessageWindow("该单据已作废！", false, false, this, MessageType.Info).ShowDialog(false, true);
                            RemoveAndReload(szOrder);
                            return;
                        }

                        // The fresh server data is copied into the list's own instance through a
                        // queued dispatcher call, while the dialog is given the server copy.
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            BeanUtils.CopyProperties(result.Data, szOrder);
                        }));

                        new SzOrderWindow(resultOrder, this).ShowDialog();
                    }
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result, this, false);
                }
            }
            finally
            {
                // The loading window is hidden here as well, so an early return or exception does
                // not leave it showing.
                LoadingWindow.Current.Hide();
                _onOpenDetail = false;
            }
        }

        /// <summary>
        /// 填充此次查询需要的统计信息
        /// </summary>
        /// <param name="statistics">统计信息</param>
        private void ResetTotalInfo(Dictionary<string, object> statistics)
        {
            // Missing statistics or keys count as 0. If Convert.ToDecimal rejects a value, the
            // error is logged and both totals keep their previous values, because they are
            // assigned only after both conversions.
            try
            {
                decimal totalSrMoney = 0;
                decimal totalZcMoney = 0;
                if (statistics != null)
                {
                    totalSrMoney = statistics.ContainsKey("incomeMoney") ? Convert.ToDecimal(statistics["incomeMoney"]) : 0;
                    totalZcMoney = statistics.ContainsKey("expenseMoney") ? Convert.ToDecimal(statistics["expenseMoney"]) : 0;
                }
                _byPage.TotalSrMoney = totalSrMoney;
                _byPage.TotalZcMoney = totalZcMoney;
            }
            catch (Exception ex)
            {
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
            }
        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Escape acts like the back button, which also means it does nothing while a load is
            // running.
            if (Keyboard.IsKeyDown(Key.Escape))
            {
                BackButton_Click(null, null);
            }
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e) { }

        /// <summary>
        /// CanExecute is left at its default of false and the event is marked handled, so it does
        /// not route any further.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
        }

        private void Help_OnClick(object sender, RoutedEventArgs e)
        {
            new SzHelpWindow(this).Show();
        }

        private void ContinuousButton_OnClick(object sender, RoutedEventArgs e)
        {
            _bdModel.IsBdContinuous = !_bdModel.IsBdContinuous;
        }

        /// <summary>
        /// The reload touches the bound collection, so it runs through Dispatcher.Invoke. Only the
        /// "sztype" key with a non-null payload triggers it.
        /// </summary>
        private void MqttMsgReceived(string key, object o)
        {
            if (string.IsNullOrWhiteSpace(key) || o == null) return;

            Dispatcher.Invoke(() =>
            {
                if (key == "sztype")
                {
                    RetrieveSzType();
                }
            });
        }

        private void Search_Click(object sender, RoutedEventArgs e)
        {
            // A new search always starts at the first page with the header's dates.
            ResetPageIndex(0);
            RetrieveSzOrder(_headerModel.StartTime, _headerModel.EndTime);
        }

        /// <summary>
        /// Merges a just-posted record into the current page without a full reload where possible.
        /// </summary>
        private void DealSzOrder(SzOrder sz, bool isBd)
        {
            if (sz == null) return;

            // 如果此次查询的开始时间大于支出、收入的创建时间
            // 或者此次查询的结束时间小于支出、收入的创建时间
            // 则证明该支出、收入单据不在此次查询的时间范围
            if (DateTimeUtils.GetDateStartTimestamp(_startTime) > DateTimeUtils.ConvertDateTimeToInt(sz.CreatedTime.GetValueOrDefault()) ||
                DateTimeUtils.GetDateEndTimestamp(_endTime) < DateTimeUtils.ConvertDateTimeToInt(sz.CreatedTime.GetValueOrDefault()))
            {
                return;
            }

            // 补单的话就不添加到结果集（因为每次添加都是最上面）
            if (isBd) return;

            // Only page 0 shows the newest records, since the list is sorted descending. On a
            // later page the header is reset, the index set to 0 and the first page reloaded
            // instead.
            if (_byPage.PageIndex > 0)
            {
                _headerModel.Reset();
                ResetPageIndex(0);
                RetrieveSzOrder(_headerModel.StartTime, _headerModel.EndTime);
                return;
            }

            // Example: on page 0 with PageSize 15 and Count 15, adding makes Count 16, so the last
            // row is dropped to keep 15 rows.
            _byPage.Count++;
            _observableSzOrderList.Insert(0, sz);

            if ("SR" == sz.DocumentType)
            {
                // Totals add the absolute amount, because expenses were posted negative, and are
                // rounded to 2 decimals.
                _byPage.TotalSrMoney = MathCalculateUtil.Round(_byPage.TotalSrMoney + Math.Abs(sz.PayMoney.GetValueOrDefault()), 2);
            }
            else
            {
                _byPage.TotalZcMoney = MathCalculateUtil.Round(_byPage.TotalZcMoney + Math.Abs(sz.PayMoney.GetValueOrDefault()), 2);
            }

            if (_byPage.Count > _byPage.PageSize)
            {
                _observableSzOrderList.Remove(_observableSzOrderList.Last());
            }

            // Rows are renumbered from 1, which matches page 0, the only page this path reaches.
            var index = 1;
            foreach (var szOrder in _observableSzOrderList)
            {
                szOrder.Index = index;
                index++;
            }
        }

        private void ResetPageIndex(long pageIndex)
        {
            _byPage.PageIndex = pageIndex;
        }

        /// <summary>
        /// Refills the page with one record after a removal. It uses the same query with pageSize 1
        /// plus pt, which RemoveAndReload sets to the last shown row's CreatedTimestamp. A row is
        /// appended only if exactly one comes back.
        /// </summary>
        private async void GetOneAndAddToObserved(long pt)
        {
            if (_loading) return;
            try
            {
                _loading = true;

                var url = "/tenant/sz-orders" +
                          "?sortType=desc" +
                          "&documentType=ZC,SR" +
                          "&state=1" +
                          "&pageIndex=" + 1 +
                          "&pageSize=" + 1 +
                          "&st=" + DateTimeUtils.GetDateStartTimestamp(_startTime) +
                          "&et=" + DateTimeUtils.GetDateEndTimestamp(_endTime) +
                          "&pt=" + pt;

                var result = await Task.Run(() => ByHttpClient.Get<List<SzOrder>>(url));

                if (result.Code != "1")
                {
                    ByHttpClient.HandleErrorMessage(result, this, false);
                    return;
                }

                var data = result.Data;

                if (data != null && data.Count == 1)
                {
                    SzOrder last = null;
                    if (_observableSzOrderList.Count > 0)
                    {
                        last = _observableSzOrderList.Last();
                    }
                    // The appended row's number follows the last row's number; with an empty list
                    // it is numbered 0.
                    data[0].Index = last == null ? 0 : last.Index + 1;
                    _observableSzOrderList.Add(data[0]);
                }
            }
            finally
            {
                _loading = false;
            }
        }

        /// <summary>
        /// Removes a record by Id from the current page, subtracts its amount from the matching
        /// total, renumbers the rows and decides how to refill the page.
        /// </summary>
        public void RemoveAndReload(SzOrder sz)
        {
            if (sz == null) return;

            var view = default(SzOrder);
            foreach (var x in _observableSzOrderList)
            {
                if (x.Id == sz.Id)
                {
                    view = x;
                    _observableSzOrderList.Remove(x);
                    break;
                }
            }

            if (view == null) return;

            // SRFJ and SR count as income and every other type as expense. The amount subtracted
            // is taken from the row found in the list, not from the argument.
            if ("SRFJ" == sz.DocumentType || "SR" == sz.DocumentType)
            {
                _byPage.TotalSrMoney = MathCalculateUtil.Round(_byPage.TotalSrMoney - Math.Abs(view.PayMoney.GetValueOrDefault()), 2);
            }
            else
            {
                _byPage.TotalZcMoney = MathCalculateUtil.Round(_byPage.TotalZcMoney - Math.Abs(view.PayMoney.GetValueOrDefault()), 2);
            }

            // 重新赋值
            var index = _byPage.PageIndex * _byPage.PageSize + 1;
            // The remaining rows are renumbered from the page's first number, so PageIndex 1 with
            // PageSize 15 starts at 16.
            foreach (var szOrder in _observableSzOrderList)
            {
                szOrder.Index = index;
                index++;
            }

            // When every record fits on one page there is nothing to pull in, so only the count
            // drops.
            if (_byPage.Count <= _byPage.PageSize)
            {
                _byPage.Count--;
                return;
            }

            // On the last page nothing follows. Only a page that has become empty is reloaded, and
            // RetrieveSzOrder's empty-page handling then steps back one page.
            if (_byPage.PageIndex == _byPage.TotalPage - 1)
            {
                _byPage.Count--;

                if (_observableSzOrderList.Count == 0 && _byPage.PageIndex >= 0)
                {
                    RetrieveSzOrder(_startTime, _endTime);
                }
                return;
            }

            _byPage.Count--;
            if (_byPage.Count <= 0) return;

            // Otherwise later records exist: the next one is fetched after the current last row,
            // or, if the page is now empty, the view moves back one page.
            if (_observableSzOrderList.Count > 0)
            {
                // 获取一条记录添加到结果集
                GetOneAndAddToObserved(_observableSzOrderList.Last().CreatedTimestamp.GetValueOrDefault());
            }
            else
            {
                if (_byPage.PageIndex <= 0) return;
                PreviousPageButton_OnClick(null, null);
            }
        }

        // ReSharper disable once InconsistentNaming
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the amount box moves focus to the description, and Enter in the description
            // submits. The key is marked handled in every case.
            if (Keyboard.IsKeyDown(Key.Return))
            {
                if (Equals(sender, SzJe))
                {
                    DescriptionTextBox.Focus();
                }
                else if (Equals(sender, DescriptionTextBox))
                {
                    SubmitButton_OnClick(null, null);
                }
                e.Handled = true;
            }
        }
    }
}
