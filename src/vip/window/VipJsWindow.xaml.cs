/*
 * Settles a member's debt. The constructor gives VipJsModel the debt as a positive amount and the
 * member's last balance clear time, and highlights the PayModeXj button. Window_OnLoaded binds the
 * model and the shared print setting. OkButton_Click, also reached by Enter, reads the payment and
 * the yh amount, refuses a zero payment and calls DoJs. DoJs builds an HYJS PostSale with a YH
 * line when yh is non-zero, adds Bd and BdTime when the model's Bd is set, and posts it to
 * /tenant/sales on a worker thread. It may then print, closes the window and asks an owning
 * VipDetailWindow to reload, while _isOnPay allows one post at a time and blocks closing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using BririRia.app;
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.cache;
using BririRia.common.utils;
using BririRia.confirm.window;
using BririRia.customize;
using BririRia.pay.model;
using BririRia.print.model;
using BririRia.print.utils;
using BririRia.sale.model;
using BririRia.vip.model;

namespace BririRia.vip.window
{
    /// <summary>
    /// 客户结算: pays off the member's debt, all or in part, less a discount, as an HYJS document.
    /// </summary>
    public partial class VipJsWindow : Window
    {
        /// <summary>
        /// Brushes for highlighted and plain pay mode buttons, shared by every instance of the
        /// window.
        /// </summary>
        private static readonly SolidColorBrush SelectedBorderBrush = new SolidColorBrush(Color.FromRgb(253, 88, 96));
        private static readonly SolidColorBrush SelectedBackground = new SolidColorBrush(Color.FromRgb(255, 237, 238));
        private static readonly SolidColorBrush UnSelectedBorderBrush = new SolidColorBrush(Color.FromRgb(192, 192, 192));
        private static readonly SolidColorBrush UnSelectedBackground = new SolidColorBrush(Color.FromRgb(254, 254, 254));

        private readonly Vip _vip;
        private readonly VipJsModel _vipJsModel = new VipJsModel();
        /// <summary>
        /// The currently highlighted button. PayMode_Button_Click moves the highlight and
        /// _vipJsModel.PayMode together; the constructor highlights PayModeXj without setting
        /// PayMode.
        /// </summary>
        private ByButton _selectPayModeButton;
        private volatile bool _isOnPay;

        public VipJsWindow(Window owner, Vip vip)
        {
            InitializeComponent();
            Owner = owner;
            _vip = vip;

            VipNameTextBlock.Text = "客户: " + vip.VipName;
            // The server keeps a debt as a negative balance; the model works on the debt itself,
            // so -120 gives a debt of 120 and a payment of 120.00 to start with.
            _vipJsModel.AccountBalance = -vip.AccountBalance.GetValueOrDefault();
            // The settlement day cannot go back past the member's last balance clear.
            _vipJsModel.InitStartTime(vip.LastBalanceClearTime);
            // The Bd date picker is shown only when the model reports it enabled after
            // InitStartTime.
            _vipJsModel.IsBdDatePickerVisible = _vipJsModel.IsBdDatePickerEnabled;

            _selectPayModeButton = PayModeXj;
            _selectPayModeButton.BorderBrush = SelectedBorderBrush;
            _selectPayModeButton.Background = SelectedBackground;
        }

        private void Window_OnLoaded(object sender, RoutedEventArgs e)
        {
            MainPanel.DataContext = _vipJsModel;
            // This uses the same PrintVipJs key as the top-up window, so one print choice covers
            // both windows.
            PrintCheckBox.IsChecked = PrintConfig.IsPrintFunc(PrintConfig.PrintVipJs);
            PrintCheckBox.Checked += (o, args) => PrintConfig.Set(PrintConfig.PrintVipJs, "1");
            PrintCheckBox.Unchecked += (o, args) => PrintConfig.Set(PrintConfig.PrintVipJs, "0");
            PayMoneyTextBox.Focus();
            PayMoneyTextBox.SelectAll();
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (_isOnPay)
            {
                return;
            }
            // The model is unbound before the window closes.
            MainPanel.DataContext = null;
            Owner.Activate();
            Close();
        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Escape))
            {
                BackButton_Click(null, null);
            }
            else if (Keyboard.IsKeyDown(Key.Return))
            {
                // Enter submits even while a post is running; DoJs's check of _isOnPay drops that
                // second call.
                OkButton_Click(null, null);
            }
        }

        /// <summary>
        /// One pay mode button is highlighted at a time; its Uid is the pay mode code.
        /// </summary>
        private void PayMode_Button_Click(object sender, RoutedEventArgs e)
        {
            var button = (ByButton) sender;
            // Clicking the highlighted button again changes nothing.
            if (_selectPayModeButton == button)
            {
                return;
            }
            button.BorderBrush = SelectedBorderBrush;
            button.Background = SelectedBackground;
            _selectPayModeButton.BorderBrush = UnSelectedBorderBrush;
            _selectPayModeButton.Background = UnSelectedBackground;
            _selectPayModeButton = button;
            // The pay mode is read from the button's Uid, so each button's Uid must be a code that
            // PayModeEnum.FromCode accepts.
            _vipJsModel.PayMode = PayModeEnum.FromCode(button.Uid);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // The model has already capped the payment at the debt less the discount.
            var payMoney = string.IsNullOrWhiteSpace(_vipJsModel.PayMoney) ? 0 : Convert.ToDecimal(_vipJsModel.PayMoney);
            // A blank yh counts as 0.
            var yh = string.IsNullOrWhiteSpace(_vipJsModel.Yh) ? 0 : Convert.ToDecimal(_vipJsModel.Yh);
            // Only the payment is checked: a zero payment is refused even when yh is set, so yh on
            // its own cannot settle a debt.
            if (payMoney == 0)
            {
                new MessageWindow("结算金额不能为0！", false, false, this).ShowDialog(false);
                PayMoneyTextBox.Focus();
                PayMoneyTextBox.SelectAll();
                return;
            }
            DoJs(_vipJsModel.PayMode.Code, payMoney, yh, DescriptionTextBox.Text, PrintCheckBox.IsChecked.GetValueOrDefault());
        }

        private async void DoJs(string payMode, decimal payMoney, decimal yh, string desc, bool isPrint)
        {
            if (_isOnPay)
            {
                return;
            }
            _isOnPay = true;
            try
            {
                // A discount line goes first, and only when there is a discount.
                var postPayList = new List<PostPay>(2);
                // Example: yh 5 with a payment of 95 sends [YH 5, chosen mode 95]; yh 0 with the
                // same payment sends only [chosen mode 95].
                if (yh != 0)
                {
                    postPayList.Add(new PostPay {PayMode = PayModeEnum.YH.Code, Money = yh});
                }
                postPayList.Add(new PostPay {PayMode = payMode, Money = payMoney});
                var postSale = new PostSale
                {
                    DocumentType = DocumentTypeEnum.HYJS.Code,
                    VipId = _vip.Id,
                    Description = StringUtils.GetNullIfNullOrWhiteSpaceAndTrim(desc),
                    PayList = postPayList
                };
                // When the model's Bd is set, the document is flagged with Bd 1 and carries BdTime
                // as its CreatedTime.
                if (_vipJsModel.Bd)
                {
                    postSale.Bd = 1;
                    postSale.CreatedTime = _vipJsModel.BdTime;
                }

                LoadingWindow.Current.Show(this);
                // The post runs on a worker thread; the code after await runs back on the UI
                // thread.
                var result = await Task.Run(() => ByHttpClient.Post<Sale>("/tenant/sales", postSale));
                LoadingWindow.Current.Hide();

                if (result.Code == "1")
                {
                    // Printing has its own try, so a print failure is only logged and the success
                    // message and close still follow.
                    try
                    {
                        var sale = result.Data;
                        if (sale != null && isPrint)
                        {
                            sale.DocumentType = DocumentTypeEnum.HYJS.Code;
                            // For the printout, PayModes lists only the chosen mode, yh goes to
                            // PayDiscountMoney, and both the received and the actually paid money
                            // equal the payment.
                            sale.PayModes = payMode;
                            sale.ReceivedMoney = payMoney;
                            sale.ActualPaidMoney = payMoney;
                            sale.PayDiscountMoney = yh;
                            sale.Description = postSale.Description;
                            sale.VipId = _vip.Id;
                            sale.VipCode = _vip.VipCode;
                            sale.VipName = _vip.VipName;
                            sale.VipMobilePhone = _vip.MobilePhone;
                            sale.EmployeeCode = TenantInfoCache.Employee.EmployeeCode;
                            sale.EmployeeName = TenantInfoCache.Employee.EmployeeName;

                            // The balance after settlement comes back in "accountBalance"; 0 when
                            // the response has none.
                            var vipBalance = 0M;
                            if (result.Others != null && result.Others.ContainsKey("accountBalance"))
                            {
                                vipBalance = Convert.ToDecimal(result.Others["accountBalance"]);
                            }
                            PrintUtils.PrintVipJs(sale, vipBalance, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        App.log.Error(ex.Message);
                        App.log.Error(ex.StackTrace);
                    }

                    new MessageWindow("结算成功！", false, false, this, MessageType.Success).ShowDialog(false);
                    // The detail window shows the new balance from the server.
                    var vipDetailWindow = Owner as VipDetailWindow;
                    // The flag must be cleared first, because BackButton_Click returns without
                    // closing while _isOnPay is true. The owner is read before the window closes.
                    _isOnPay = false;
                    BackButton_Click(null, null);
                    // Runs after Close, and only when the owner is a VipDetailWindow.
                    vipDetailWindow?.ResetVipInfoFromBe();
                }
                else
                {
                    // After a failed post the window stays open with the amounts kept, so they can
                    // be tried again.
                    ByHttpClient.HandleErrorMessage(result, this);
                }
            }
            finally
            {
                // Hidden again for the case where the post throws before the Hide above is
                // reached.
                LoadingWindow.Current.Hide();
                _isOnPay = false;
            }
        }
    }
}
