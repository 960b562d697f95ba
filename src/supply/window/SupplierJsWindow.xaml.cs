/*
 * Takes a payment against a supplier's debt from the operator and posts it to the server as a GSJS
 * supply. On success it can print a slip, then refreshes the owning detail window and closes. The
 * click handler parses the amount and the rounding-off and refuses a zero total. DoJs builds the
 * post, awaits the HTTP call off the UI thread and fills the returned supply with local data
 * before printing. DoJs and BackButton_Click share the _onSaving flag, so a post in flight blocks
 * both a second post and closing the window.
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
    /// 供商结算: pays the debt to the supplier (a GSJS supply), with an optional rounding-off
    /// (YH) and, with the Bd permission, a back-dated settlement day.
    /// </summary>
    public partial class SupplierJsWindow
    {
        private readonly Supplier _supplier;
        /// <summary>
        /// Bound as the panel's DataContext on load; holds the typed amount, the rounding-off, the
        /// pay mode and the back-date choice that the confirm click reads.
        /// </summary>
        private readonly SupplierJsModel _supplierJsModel = new SupplierJsModel();

        /// <summary>
        /// Set for the whole of a post; volatile, so the checks at the start of DoJs and
        /// BackButton_Click see the latest write.
        /// </summary>
        private volatile bool _onSaving;

        public SupplierJsWindow(Window owner, Supplier supplier)
        {
            InitializeComponent();
            Owner = owner;
            _supplier = supplier;
            // The width is 28 times the app-wide font size resource, so the layout scales with the
            // font.
            Width = (double)Application.Current.Resources["BasicFontSize"] * 28;
            SupplierTextBlock.Text = "供商: " + supplier.SupplierName;
            PayModeComboBox.ItemsSource = new List<PayModeEnum> { PayModeEnum.XJ, PayModeEnum.WZF, PayModeEnum.ZFB, PayModeEnum.YLK };
            // The settlement day cannot go back past the supplier's last balance clear.
            _supplierJsModel.InitStartTime(supplier.LastBalanceClearTime);
            _supplierJsModel.IsBdDatePickerVisible = _supplierJsModel.IsBdDatePickerEnabled;
            // A supplier with no balance shows 0.
            _supplierJsModel.AccountBalance = supplier.AccountBalance.GetValueOrDefault();
        }

        private void SupplierJsWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            MainPanel.DataContext = _supplierJsModel;
            // The handlers are attached after the saved state is loaded into IsChecked, so loading
            // does not write it back; later toggles save "1" or "0".
            PrintCheckBox.IsChecked = PrintConfig.IsPrintFunc("print_supplier_js");
            PrintCheckBox.Checked += (o, args) => PrintConfig.Set("print_supplier_js", "1");
            PrintCheckBox.Unchecked += (o, args) => PrintConfig.Set("print_supplier_js", "0");
            PayMoneyTextBox.Focus();
            PayMoneyTextBox.SelectAll();
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            // A blank field counts as 0: 50 paid with a blank rounding-off gives money 50 and yh
            // 0.
            var money = string.IsNullOrWhiteSpace(_supplierJsModel.PayMoney) ? 0 : Convert.ToDecimal(_supplierJsModel.PayMoney);
            var yh = string.IsNullOrWhiteSpace(_supplierJsModel.Yh) ? 0 : Convert.ToDecimal(_supplierJsModel.Yh);
            // Only the sum is checked, so money 0 with yh 5 still posts, as a YH line of 5 and a
            // pay line of 0.
            if (money + yh == 0)
            {
                new MessageWindow("结算金额不能为0！", false, false, this, MessageType.Info).ShowDialog();
                PayMoneyTextBox.Focus();
                return;
            }
            DoJs(_supplierJsModel.PayMode.Code, money, yh, DescriptionTextBox.Text.GetNullIfNullOrWhiteSpaceAndTrim(),
                PrintCheckBox.IsChecked.GetValueOrDefault());
        }

        /// <summary>
        /// A rounding-off goes first as its own YH pay line, as in SupplierSzWindow.
        /// </summary>
        private async void DoJs(string payMode, decimal money, decimal yh, string desc, bool isPrint)
        {
            // Read in finally: it stays false on an error result or an exception, so the window
            // then stays open for another try.
            var success = false;
            if (_onSaving)
            {
                return;
            }
            try
            {
                _onSaving = true;
                var postSupply = new PostSupply
                {
                    DocumentType = DocumentTypeEnum.GSJS.Code,
                    SupplierId = _supplier.Id,
                    Description = desc,
                    PayList = new List<PostPay>(2)
                };
                // With no rounding-off, no YH line is sent and the list holds the single pay line.
                if (yh != 0)
                {
                    postSupply.PayList.Add(new PostPay { PayMode = PayModeEnum.YH.Code, Money = yh });
                }
                postSupply.PayList.Add(new PostPay { PayMode = payMode, Money = money });
                // A back-dated settlement sends Bd as 1 and uses the picked day as its creation
                // time.
                if (_supplierJsModel.Bd)
                {
                    postSupply.Bd = 1;
                    postSupply.CreatedTime = _supplierJsModel.BdTime;
                }
                LoadingWindow.Current.Show(this);
                // The post runs on a worker thread so the loading window keeps animating; after
                // the await, execution is back on the UI thread for the dialogs.
                var result = await Task.Run(() => ByHttpClient.Post<Supply>("/tenant/supplies", postSupply));
                LoadingWindow.Current.Hide();
                if (result.Code != "1")
                {
                    ByHttpClient.HandleErrorMessage(result, this);
                    return;
                }
                var supply = result.Data;
                if (supply != null && isPrint)
                {
                    // The returned supply is filled from the local input, the supplier and the
                    // logged-in employee, so the slip has these fields.
                    supply.DocumentType = DocumentTypeEnum.GSJS.Code;
                    supply.Description = desc;
                    supply.ActualPaidMoney = money;
                    supply.PayDiscountMoney = yh;
                    supply.PayModes = payMode;
                    supply.SupplierId = _supplier.Id;
                    supply.SupplierCode = _supplier.SupplierCode;
                    supply.SupplierName = _supplier.SupplierName;
                    supply.SupplierMobilePhone = _supplier.MobilePhone;
                    supply.EmployeeName = TenantInfoCache.Employee.EmployeeName;
                    supply.EmployeeCode = TenantInfoCache.Employee.EmployeeCode;
                    // The balance after settlement comes from the result's extra data; if the key
                    // is missing, 0 is printed.
                    var accountBalance = 0m;
                    if (result.Others != null && result.Others.ContainsKey("accountBalance"))
                    {
                        accountBalance = Convert.ToDecimal(result.Others["accountBalance"]);
                    }
                    PrintUtils.PrintSupplierJs(supply, accountBalance, true);
                }
                new MessageWindow("结算成功！", false, false, this, MessageType.Success).ShowDialog();
                success = true;
            }
            finally
            {
                // Hidden again here, so an exception from the post does not leave the loading
                // window up.
                LoadingWindow.Current.Hide();
                // Cleared before BackButton_Click, which returns without closing while the flag is
                // set.
                _onSaving = false;
                if (success)
                {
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
            // The model is detached from the panel before closing, and the owner is activated so
            // focus goes back to it.
            MainPanel.DataContext = null;
            Owner.Activate();
            Close();
        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            // This asks the keyboard's current state rather than the event's key, so Escape counts
            // if it is down when any key event arrives.
            if (Keyboard.IsKeyDown(Key.Escape))
            {
                BackButton_Click(null, null);
            }
        }
    }
}
