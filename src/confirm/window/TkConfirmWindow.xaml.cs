using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.utils;
using BririRia.main.window;
using BririRia.print.model;

namespace BririRia.confirm.window
{
    /// <summary>
    /// 退款确认: the amount (at most the prepaid money shown), the pay mode, a note and the print
    /// choice, handed to ConfirmButtonClick. Used for members (isVip) and suppliers.
    /// </summary>
    public partial class TkConfirmWindow : Window
    {
        /// <summary>
        /// payMoney is the cleaned input text, not a parsed number.
        /// </summary>
        public delegate void ConfirmButtonClickEvent(string payMode, string payMoney, string desc, bool isPrint);

        public ConfirmButtonClickEvent ConfirmButtonClick;

        private readonly decimal _maxMoney;
        private readonly string _printFunc;
        private ShadeWindow _shadeWindow;

        /// <summary>
        /// money is the refundable amount, as text; the confirmed amount may not exceed it.
        /// </summary>
        public TkConfirmWindow(Window owner, string money, bool isVip, string id)
        {
            InitializeComponent();
            Owner = owner;
            // The dialog width follows the BasicFontSize resource. That resource must hold a
            // double for the cast to succeed.
            Width = (double)Application.Current.Resources["BasicFontSize"] * 28;
            // Blank money makes the limit 0, so every amount is then refused.
            _maxMoney = string.IsNullOrWhiteSpace(money) ? 0 : Convert.ToDecimal(money);
            _printFunc = isVip ? "print_vip_js" : "print_supplier_js";
            TitleTextBlock.Text = isVip ? "会员退款" : "供商退款";
            MaxMoneyTextBlock.Text = "可退金额：" + money;
            MoneyTextBox.Text = money;
            PayModeComboBox.ItemsSource = new List<PayModeEnum> { PayModeEnum.XJ, PayModeEnum.WZF, PayModeEnum.ZFB, PayModeEnum.YLK };
        }

        private void TkConfirmWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The handlers are attached after the saved choice is loaded, so restoring it does not
            // write it back.
            PrintCheckBox.IsChecked = PrintConfig.IsPrintFunc(_printFunc);
            PrintCheckBox.Checked += (o, args) => PrintConfig.Set(_printFunc, "1");
            PrintCheckBox.Unchecked += (o, args) => PrintConfig.Set(_printFunc, "0");
            MoneyTextBox.Focus();
            // Selected, so typing replaces the suggested full amount.
            MoneyTextBox.SelectAll();
        }

        private void HeaderGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void LeftButton_Click(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        /// <summary>
        /// The amount must be above 0 and not above the refundable amount; the dialog stays open
        /// otherwise.
        /// </summary>
        private void RightButton_Click(object sender, RoutedEventArgs e)
        {
            var payMoney = InputCheck.MakeDoubleValue(MoneyTextBox.Text);
            var value = string.IsNullOrWhiteSpace(payMoney) ? 0 : Convert.ToDecimal(payMoney);
            string message = null;
            if (value <= 0)
            {
                message = "退款金额不能为0！";
            }
            else if (value > _maxMoney)
            {
                message = "退款金额不能大于" + MathCalculateUtil.RoundAsStringWithDecimalExactly(_maxMoney, 2) + "！";
            }
            if (message != null)
            {
                new MessageWindow(message, false, false, this, MessageType.Info).ShowDialog();
                MoneyTextBox.Focus();
                MoneyTextBox.SelectAll();
                return;
            }
            // Closed before the callback runs, so whatever the caller does next happens with this
            // dialog and its shade gone.
            DoClose();
            ConfirmButtonClick?.Invoke(((PayModeEnum)PayModeComboBox.SelectedItem).Code, payMoney,
                DescriptionTextBox.Text, PrintCheckBox.IsChecked.GetValueOrDefault());
        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Return))
            {
                // Enter goes through the same amount checks as the button.
                RightButton_Click(null, null);
            }
            else if (Keyboard.IsKeyDown(Key.Escape))
            {
                DoClose();
            }
        }

        /// <summary>
        /// Shown over a shade that becomes Owner, which DoClose relies on.
        /// </summary>
        public new void ShowDialog()
        {
            // The shade takes the caller's window as its Owner. DoClose reaches the caller through
            // it.
            _shadeWindow = new ShadeWindow { Owner = Owner };
            _shadeWindow.Show();
            Owner = _shadeWindow;
            base.ShowDialog();
        }

        private void DoClose()
        {
            // Correct only after this class's ShowDialog: the caller is activated and the shade
            // closed. Shown another way, Owner is the caller, and Owner.Close would close that
            // window.
            Owner.Owner?.Activate();
            Close();
            Owner.Close();
        }
    }
}
