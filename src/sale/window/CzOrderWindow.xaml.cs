/*
 * Shows a top-up receipt for one sale in a modal window and lets the user print or close it. The
 * text is built from the sale and the cached tenant info. ShowDialog first shows a ShadeWindow
 * over the caller's owner and makes it this window's owner. DoClose relies on that chain: it
 * activates the shade's owner, closes this window, then closes the shade. Voiding is always
 * refused with a message.
 */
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
    /// CzOrderWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CzOrderWindow : Window
    {
        private readonly Sale _sale;
        private readonly Window _owner;
        private ShadeWindow _shadeWindow;

        public CzOrderWindow(Sale sale, Window owner)
        {
            InitializeComponent();
            Owner = _owner = owner;
            var fontSize = (double) Application.Current.Resources["BasicFontSize"];
            // Width and height are multiples of the shared base font size, so the window scales
            // with it.
            Width = fontSize * 50;
            _sale = sale;
            Tenant.Text =TenantInfoCache.TenantInfo.TenantName+"(充值单)";
            TelPhone.Text = "电话:" + TenantInfoCache.TenantInfo.TelPhone;
            Address.Text = "地址:" + TenantInfoCache.TenantInfo.Address;
            Vip.Text = "客户:" + sale.VipName;
            MobilePhone.Text = "手机:" + sale.VipMobilePhone;
            // A missing recorded time prints as DateTime's default value rather than failing.
            CreatedTime.Text = "录入:" + sale.RecordedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss"); ;
            Employee.Text = "职员:" + sale.EmployeeName;
            Order.Text = "单号:" + sale.SaleCode;
            Now.Text = "打印:" + TimeInterval.GetInstance().CurrentTime().ToString("yyyy-MM-dd HH:mm:ss");
            // The received amount is formatted once to two decimals. Both the numeric and the
            // uppercase text come from the same string, so they always match.
            var realTotalAmount = sale.ReceivedMoney.GetValueOrDefault().RoundAsStringWithDecimalExactly(2);
            Money.Text = "￥" + realTotalAmount;
            Money2.Text = Dx.MoneyToUpper(realTotalAmount);
            PayMode.Text = sale.ZFFS;
            Description.Text = "备注:"+sale.Description;
            Height = fontSize*20.5;
        }

        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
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
            new MessageWindow("充值单不允许作废！", false, false, this, MessageType.Info).ShowDialog(false, true, 0d);
        }

        private void DoPrint(object sender, RoutedEventArgs e)
        {
            if (_sale == null) return;
            if (!PrintUtils.CanPrint(this)) return;
            // The balance is read at print time, so the printout shows the current balance rather
            // than the one at the time of the sale.
            var balance = VipService.SelectAccountBalance(_sale.VipId);
            PrintUtils.PrintVipJs(_sale, balance, false);
        }

        /// <summary>
        /// 弹框显示
        /// </summary>
        public void ShowDialog()
        {
            _shadeWindow = new ShadeWindow {Owner = Owner};
            _shadeWindow.Show();
            // The shade must be shown before it can own this window.
            Owner = _shadeWindow;
            base.ShowDialog();
        }

        private void DoClose()
        {
            // After ShowDialog, Owner is the shade, so Owner.Owner is the caller's window, which
            // gets focus back.
            Owner.Owner?.Activate();
            Close();
            Owner.Close();
        }

        private void CzOrderWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
         
        }
    }
}
