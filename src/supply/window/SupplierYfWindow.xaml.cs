/*
 * Records an advance payment to a supplier. The confirm click checks the amount, and DoYf posts a
 * GSYF supply with one pay line in the chosen mode. It can then print a slip from the returned
 * supply, refresh the owner and close. DoYf and BackButton_Click share the _onSaving flag, so a
 * post in flight blocks both a second post and closing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.cache;
using BririRia.common.utils;
using BririRia.confirm.window;
using BririRia.pay.model;
using BririRia.print.model;
using BririRia.print.utils;
using BririRia.supply.model;

namespace BririRia.supply.window
{
    /// <summary>
    /// 供商预付: money paid to the supplier ahead of the goods, posted as a GSYF supply whose one
    /// pay line carries the amount.
    /// </summary>
    public partial class SupplierYfWindow
    {
        private readonly Supplier _supplier;

        /// <summary>
        /// Set for the length of a post; volatile, so both checks see the latest write.
        /// </summary>
        private volatile bool _onSaving;

        public SupplierYfWindow(Window owner, Supplier supplier)
        {
            InitializeComponent();
            Owner = owner;
            _supplier = supplier;
            Width = (double)Application.Current.Resources["BasicFontSize"] * 28;
            SupplierTextBlock.Text = "供商: " + supplier.SupplierName;
            // Shows the payable debt as it stands when the window opens; this window does not
            // update it.
            SupplierAbTextBlock.Text = "应付欠款: " + supplier.Yfqk;
            PayModeComboBox.ItemsSource = new List<PayModeEnum> { PayModeEnum.XJ, PayModeEnum.WZF, PayModeEnum.ZFB, PayModeEnum.YLK };
        }

        private void SupplierYfWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Uses the same print preference key as the settlement window, so toggling it in
            // either window changes both.
            PrintCheckBox.IsChecked = PrintConfig.IsPrintFunc("print_supplier_js");
            PrintCheckBox.Checked += (o, args) => PrintConfig.Set("print_supplier_js", "1");
            PrintCheckBox.Unchecked += (o, args) => PrintConfig.Set("print_supplier_js", "0");
            MoneyTextBox.Focus();
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            // The text is passed through InputCheck.MakeDoubleValue first; a blank result or one
            // equal to zero is refused before any post.
            var money = InputCheck.MakeDoubleValue(MoneyTextBox.Text);
            if (string.IsNullOrWhiteSpace(money) || Convert.ToDecimal(money) == 0)
            {
                new MessageWindow("预付金额不能为0！", false, false, this, MessageType.Info).ShowDialog();
                MoneyTextBox.Focus();
                return;
            }
            // The selected combo item is cast to PayModeEnum, and its code is what the pay line
            // carries.
            DoYf(((PayModeEnum)PayModeComboBox.SelectedItem).Code, Convert.ToDecimal(money),
                DescriptionTextBox.Text.GetNullIfNullOrWhiteSpaceAndTrim(), PrintCheckBox.IsChecked.GetValueOrDefault());
        }

        private async void DoYf(string payMode, decimal money, string desc, bool isPrint)
        {
            // Stays false on an error result or an exception, so finally then leaves the window
            // open.
            var success = false;
            if (_onSaving)
            {
                return;
            }
            try
            {
                _onSaving = true;
                // No rounding-off or back-date is sent here; the list holds exactly the one pay
                // line.
                var postSupply = new PostSupply
                {
                    DocumentType = DocumentTypeEnum.GSYF.Code,
                    SupplierId = _supplier.Id,
                    Description = desc,
                    PayList = new List<PostPay> { new PostPay { PayMode = payMode, Money = money } }
                };
                LoadingWindow.Current.Show(this);
                // The post runs on a worker thread; after the await, the code is back on the UI
                // thread for the dialogs.
                var result = await Task.Run(() => ByHttpClient.Post<Supply>("/tenant/supplies", postSupply));
                LoadingWindow.Current.Hide();
                // "1" is the only success code; anything else is shown through HandleErrorMessage
                // and the window stays open.
                if (result.Code != "1")
                {
                    ByHttpClient.HandleErrorMessage(result, this);
                    return;
                }
                var supply = result.Data;
                if (supply != null && isPrint)
                {
                    supply.DocumentType = DocumentTypeEnum.GSYF.Code;
                    supply.Description = desc;
                    supply.ActualPaidMoney = money;
                    supply.PayModes = payMode;
                    supply.SupplierId = _supplier.Id;
                    supply.SupplierCode = _supplier.SupplierCode;
                    supply.SupplierName = _supplier.SupplierName;
                    supply.SupplierMobilePhone = _supplier.MobilePhone;
                    supply.EmployeeName = TenantInfoCache.Employee.EmployeeName;
                    supply.EmployeeCode = TenantInfoCache.Employee.EmployeeCode;
                    // Defaults to 0 when the result carries no accountBalance entry.
                    var accountBalance = 0m;
                    if (result.Others != null && result.Others.ContainsKey("accountBalance"))
                    {
                        accountBalance = Convert.ToDecimal(result.Others["accountBalance"]);
                    }
                    // The advance prints through the same supplier settlement slip routine.
                    PrintUtils.PrintSupplierJs(supply, accountBalance, true);
                }
                new MessageWindow("预付成功！", false, false, this, MessageType.Success).ShowDialog();
                success = true;
            }
            finally
            {
                // Repeated here, so an exception from the post still hides the loading window.
                LoadingWindow.Current.Hide();
                // Cleared before BackButton_Click, which does nothing while the flag is set.
                _onSaving = false;
                if (success)
                {
                    // The detail window reloads the supplier, so it shows the new balance.
                    (Owner as SupplierDetailWindow)?.ResetSupplierInfoFromBe();
                    BackButton_Click(null, null);
                }
            }
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (_onSaving)
            {
                return;
            }
            Owner.Activate();
            Close();
        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Asks the current keyboard state, not the event's key.
            if (Keyboard.IsKeyDown(Key.Escape))
            {
                BackButton_Click(null, null);
            }
        }
    }
}
