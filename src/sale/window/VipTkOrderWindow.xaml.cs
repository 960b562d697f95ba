/*
 * Fills a printable refund receipt for a member's sale from the tenant cache and the sale, and
 * shows it modally over a shade window. ShowDialog places the shade between the owner and this
 * window, and DoClose closes both and returns focus to the original owner. Printing uses the
 * member's balance looked up at that moment; voiding is always refused.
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
using BririRia.sale.model;
using BririRia.vip.service;

namespace BririRia.sale.window
{
    /// <summary>
    /// A member's refund receipt (HYTK), shown like the top-up receipt in CzOrderWindow.
    /// </summary>
    public partial class VipTkOrderWindow : Window
    {
        private readonly Sale _sale;
        private ShadeWindow _shadeWindow;

        public VipTkOrderWindow(Sale sale, Window owner)
        {
            InitializeComponent();
            Owner = owner;
            var fontSize = (double) Application.Current.Resources["BasicFontSize"];
            // For example, a font size of 14 gives 700 by 287.
            Width = fontSize * 50;
            Height = fontSize * 20.5;
            _sale = sale;
            Tenant.Text = TenantInfoCache.TenantInfo.TenantName + "(退款单)";
            TelPhone.Text = "电话:" + TenantInfoCache.TenantInfo.TelPhone;
            Address.Text = "地址:" + TenantInfoCache.TenantInfo.Address;
            Vip.Text = "客户:" + sale.VipName;
            MobilePhone.Text = "手机:" + sale.VipMobilePhone;
            // A missing recorded time prints as DateTime's minimum value.
            CreatedTime.Text = "录入:" + sale.RecordedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss");
            Employee.Text = "职员:" + sale.EmployeeName;
            Order.Text = "单号:" + sale.SaleCode;
            Now.Text = "打印:" + TimeInterval.GetInstance().CurrentTime().ToString("yyyy-MM-dd HH:mm:ss");
            // A refund is stored as money paid out; it is shown, like its printout, without the
            // sign.
            var refundMoney = Math.Abs(sale.ReceivedMoney.GetValueOrDefault()).RoundAsStringWithDecimalExactly(2);
            // Both money lines use the same rounded string, so the figure and its written form
            // agree; for example, -35.5 becomes 35.50, and null becomes 0.00.
            Money.Text = "￥" + refundMoney;
            Money2.Text = Dx.MoneyToUpper(refundMoney);
            PayMode.Text = sale.ZFFS;
            Description.Text = "备注:" + sale.Description;
        }

        private void ButtonClose_OnClick(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void DoZf(object sender, RoutedEventArgs e)
        {
            // Refused whatever the sale holds; the sale is left unchanged.
            new MessageWindow("退款单不允许作废！", false, false, this, MessageType.Info).ShowDialog(false, true, 0d);
        }

        private void DoPrint(object sender, RoutedEventArgs e)
        {
            if (!PrintUtils.CanPrint(this)) return;
            // The balance is fetched by VipId at print time, not taken from the sale.
            PrintUtils.PrintVipJs(_sale, VipService.SelectAccountBalance(_sale.VipId), false);
        }

        /// <summary>
        /// 弹框显示
        /// </summary>
        public new void ShowDialog()
        {
            // DoClose relies on Owner being the shade, so the window must be opened here.
            _shadeWindow = new ShadeWindow {Owner = Owner};
            _shadeWindow.Show();
            Owner = _shadeWindow;
            base.ShowDialog();
        }

        private void DoClose()
        {
            // Owner is the shade here, so Owner.Owner is the window that opened the receipt.
            Owner.Owner?.Activate();
            Close();
            Owner.Close();
        }
    }
}
