/*
 * Shows a supplier prepayment slip for one supply order in a modal window that sits over a shade
 * window, with labels filled from the tenant cache and the order. Printing looks up the supplier's
 * current balance and sends it with the order to the settlement print routine. Voiding is refused
 * here with an information message and never reaches the server.
 */
using System.Windows;
using System.Windows.Input;
using BririRia.common;
using BririRia.common.cache;
using BririRia.common.utils;
using BririRia.confirm;
using BririRia.confirm.window;
using BririRia.main.window;
using BririRia.print.utils;
using BririRia.supply.service;

namespace BririRia.supply.window
{
    /// <summary>
    /// SupplierYfOrderWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SupplierYfOrderWindow
    {
        /// <summary>
        /// 订单
        /// </summary>
        private readonly model.Supply _supplyOrder;

        /// <summary>
        /// 经营流水统计
        /// </summary>
        private readonly SupplierRechargeOrderListWindow _supplierRechargeOrderListWindow;

        /// <summary>
        /// Created in ShowDialog and made this window's Owner, so DoClose closes it through Owner.
        /// </summary>
        private ShadeWindow _shadeWindow;

        /// <summary>
        /// 实例化一个《供应商预付单》窗体
        /// </summary>
        /// <param name="supplyOrder"></param>
        /// <param name="owner"></param>
        public SupplierYfOrderWindow(model.Supply supplyOrder, Window owner)
        {
            InitializeComponent();
            // No separate copy of the original owner is kept, because ShowDialog replaces Owner
            // with the shade window.
            Owner = owner;
            _supplierRechargeOrderListWindow = owner as SupplierRechargeOrderListWindow;
            var defaultFontSize = (double) Application.Current.Resources["BasicFontSize"];
            // Size scales with the base font size, for example 14 gives 700 by 287.
            Width = defaultFontSize*50;
            Height = defaultFontSize*20.5;
            _supplyOrder = supplyOrder;

            Tenant.Text = TenantInfoCache.TenantInfo.TenantName + @"(预付单)";
            TelPhone.Text = @"电话:" + TenantInfoCache.TenantInfo.TelPhone;
            Address.Text = @"地址:" + TenantInfoCache.TenantInfo.Address;
            Supplier.Text = @"供商:" + supplyOrder.SupplierName;
            MobilePhone.Text = @"手机:" + supplyOrder.SupplierMobilePhone;
            CreatedTime.Text = @"录入:" + supplyOrder.RecordedTimeAsString;
            Employee.Text = @"职员:" + supplyOrder.EmployeeName;
            Order.Text = @"单号:" + supplyOrder.SupplyCode;
            Now.Text = @"打印:" + TimeInterval.GetInstance().CurrentTime().ToString("yyyy-MM-dd HH:mm:ss");
            Money.Text = @"￥" + supplyOrder.ActualPaidMoneyAsString;
            // The uppercase amount is built from the same formatted string as the numeric amount
            // above it.
            Money2.Text = Dx.MoneyToUpper(supplyOrder.ActualPaidMoneyAsString);
            PayMode.Text = supplyOrder.ZFFS;
            // The note is shown as entered, without a settlement-date prefix.
            Description.Text = @"备注:" + supplyOrder.Description;
        }

        private void ButtonClose_OnClick(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// 作废
        /// </summary>
        private void DoZf(object sender, RoutedEventArgs e)
        {
            // A prepayment can never be voided from this window, so no permission check or request
            // happens.
            new MessageWindow("预付单不允许作废！", false, false, this, MessageType.Info).ShowDialog(false, true);
        }

        private void DoPrint(object sender, RoutedEventArgs e)
        {
            // Printing stops if the print check fails.
            if (!PrintUtils.CanPrint(this))
            {
                return;
            }
            //供商结余
            var accountBalanceDecimal = SupplierService.SelectAccountBalance(_supplyOrder.SupplierId);
            //打印供商预付单
            PrintUtils.PrintSupplierJs(_supplyOrder, accountBalanceDecimal, false);
        }

        /// <summary>
        /// ShowDialog
        /// </summary>
        public void ShowDialog()
        {
            // The shade window is owned by the original owner and then becomes this window's
            // owner, which DoClose depends on.
            _shadeWindow = new ShadeWindow
            {
                Owner = Owner
            };
            _shadeWindow.Show();

            Owner = _shadeWindow;
            base.ShowDialog();
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        private void DoClose()
        {
            // Owner is the shade here, so its owner is the original window, which gets focus back
            // before both close.
            if (Owner.Owner != null)
            {
                Owner.Owner.Activate();
            }

            Close();
            // This closes the shade window as well.
            Owner.Close();
        }

        private void SupplierYfOrderWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
