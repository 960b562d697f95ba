/*
 * Fills a printable refund receipt for a supplier document from the tenant cache and the supply
 * order, and shows it modally over a shade window. ShowDialog makes the shade the owner, and
 * DoClose closes this window and then the shade, activating the window beneath. Print sends the
 * order together with the supplier's account balance, fetched at that moment. Voiding is refused
 * every time.
 */
using System;
using System.Windows;
using System.Windows.Input;
using BririRia.common;
using BririRia.common.cache;
using BririRia.common.utils;
using BririRia.confirm.window;
using BririRia.main.window;
using BririRia.print.utils;
using BririRia.supply.service;

namespace BririRia.supply.window
{
    /// <summary>
    /// 供应商退款单: the receipt of a GSTK document, shown like the prepayment receipt.
    /// </summary>
    public partial class SupplierTkOrderWindow
    {
        private readonly model.Supply _supplyOrder;

        private ShadeWindow _shadeWindow;

        public SupplierTkOrderWindow(model.Supply supplyOrder, Window owner)
        {
            InitializeComponent();
            Owner = owner;
            var defaultFontSize = (double) Application.Current.Resources["BasicFontSize"];
            // For example, a font size of 14 gives 700 by 287.
            Width = defaultFontSize*50;
            Height = defaultFontSize*20.5;
            _supplyOrder = supplyOrder;

            Tenant.Text = TenantInfoCache.TenantInfo.TenantName + @"(退款单)";
            TelPhone.Text = @"电话:" + TenantInfoCache.TenantInfo.TelPhone;
            Address.Text = @"地址:" + TenantInfoCache.TenantInfo.Address;
            Supplier.Text = @"供商:" + supplyOrder.SupplierName;
            MobilePhone.Text = @"手机:" + supplyOrder.SupplierMobilePhone;
            // RecordedTimeAsString supplies the time already formatted.
            CreatedTime.Text = @"录入:" + supplyOrder.RecordedTimeAsString;
            Employee.Text = @"职员:" + supplyOrder.EmployeeName;
            Order.Text = @"单号:" + supplyOrder.SupplyCode;
            Now.Text = @"打印:" + TimeInterval.GetInstance().CurrentTime().ToString("yyyy-MM-dd HH:mm:ss");
            // A refund is stored with a negative paid amount; the receipt shows its size.
            var money = MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(supplyOrder.ActualPaidMoney.GetValueOrDefault()), 2);
            // Rounded to exactly two places before both lines use it; for example, an
            // ActualPaidMoney of -120 shows as 120.00, and null as 0.00.
            Money.Text = @"￥" + money;
            Money2.Text = Dx.MoneyToUpper(money);
            PayMode.Text = supplyOrder.ZFFS;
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
        /// A refund cannot be voided, like a prepayment.
        /// </summary>
        private void DoZf(object sender, RoutedEventArgs e)
        {
            // Only informs; the supply order is left unchanged.
            new MessageWindow("退款单不允许作废！", false, false, this, MessageType.Info).ShowDialog(false, true);
        }

        private void DoPrint(object sender, RoutedEventArgs e)
        {
            if (!PrintUtils.CanPrint(this))
            {
                return;
            }
            // The balance is looked up by SupplierId at print time, not taken from the order.
            PrintUtils.PrintSupplierJs(_supplyOrder, SupplierService.SelectAccountBalance(_supplyOrder.SupplierId), false);
        }

        /// <summary>
        /// Hides Window.ShowDialog, so this version runs only through a SupplierTkOrderWindow
        /// reference. The shade is shown first, owned by the original owner, and then becomes this
        /// window's owner.
        /// </summary>
        public new void ShowDialog()
        {
            _shadeWindow = new ShadeWindow
            {
                Owner = Owner
            };
            _shadeWindow.Show();

            Owner = _shadeWindow;
            base.ShowDialog();
        }

        private void DoClose()
        {
            // Owner is the shade at this point, so Owner.Owner is the window beneath it, which is
            // activated before both close.
            if (Owner.Owner != null)
            {
                Owner.Owner.Activate();
            }
            Close();
            Owner.Close();
        }

        private void SupplierTkOrderWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Takes keyboard focus once the window has loaded.
            Focus();
        }
    }
}
