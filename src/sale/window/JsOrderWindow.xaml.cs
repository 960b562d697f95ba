/*
 * Shows a sale's settlement receipt and lets the user print it or void the sale. The constructor
 * fills every text field once, from the tenant cache and the given sale. The print button looks up
 * the customer's account balance and hands it to the print helper with the sale. Voiding needs two
 * permission checks and a confirmation, then sends a delete request off the UI thread. If the void
 * succeeds, or the server reports the sale already rejected, the owner list is refreshed and the
 * window closes. ShowDialog puts a shade window between this window and its owner, and DoClose
 * closes both.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using BririRia.app;
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.cache;
using BririRia.common.utils;
using BririRia.confirm.window;
using BririRia.customize;
using BririRia.main.window;
using BririRia.result;
using BririRia.sale.model;
using BririRia.vip.service;
using BririRia.vip.window;
using BririRia.print.utils;


namespace BririRia.sale.window
{
    /// <summary>
    ///     JsOrderWindow.xaml 的交互逻辑
    /// </summary>
    public partial class JsOrderWindow : Window
    {
        /// <summary>
        /// The sale on display. Its Id is sent when voiding, and its State is overwritten when the
        /// server reports a different state.
        /// </summary>
        private readonly Sale _saleVo;
        /// <summary>
        /// The window passed in, kept because ShowDialog replaces Owner with the shade window.
        /// After a void, its type decides which list is reloaded.
        /// </summary>
        private readonly Window _owner;
        /// <summary>
        /// True while a void request is in flight, so a second void call returns at once.
        /// </summary>
        private volatile bool _isOnJsOrder;
        private ShadeWindow _shadeWindow;

        public JsOrderWindow(Sale saleVo,Window owner)
        {
            InitializeComponent();
            Owner = _owner = owner;
            // The cast throws unless BasicFontSize is a double resource. Sizes scale with it: 14
            // gives 700 by 280.
            var resource = (double) Application.Current.Resources["BasicFontSize"];
            Width = resource* 50;
            Height = resource*20;


            _saleVo = saleVo;
            Tenant.Text = TenantInfoCache.TenantInfo.TenantName + "(结算单)";
            TelPhone.Text = "电话:" + TenantInfoCache.TenantInfo.TelPhone;
            Address.Text = "地址:" + TenantInfoCache.TenantInfo.Address;

            Vip.Text ="客户:"+ saleVo.VipName;
        
            MobilePhone.Text = "手机:" + saleVo.VipMobilePhone;
            // A null RecordedTime shows as 0001-01-01 00:00:00.
            CreatedTime.Text ="录入:" + saleVo.RecordedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss");
                
            Employee.Text = "职员:" + saleVo.EmployeeName;
            Order.Text = "单号:" + saleVo.SaleCode;
                
            Now.Text = "打印:" + TimeInterval.GetInstance().CurrentTime().ToString("yyyy-MM-dd HH:mm:ss");
       
            Jsje.Text = "￥" + saleVo.ActualPaidMoneyAsString;
            // The same paid amount string is shown with a currency sign and as upper-case money
            // words.
            DxJsje.Text = Dx.MoneyToUpper(saleVo.ActualPaidMoneyAsString);

            
            // A null discount becomes 0, rounded to a two-decimal string before both displays.
            var discountMoney = MathCalculateUtil.RoundAsStringWithDecimalExactly(saleVo.PayDiscountMoney.GetValueOrDefault(),2);
            Yhje.Text = "￥" + discountMoney;
            DxYhje.Text = Dx.MoneyToUpper(discountMoney);

            PayMode.Text = saleVo.ZFFS;

            // The month-day of CreatedTime is prefixed, as "(结:MM-dd)", only when it differs from
            // RecordedTime.
            Description.Text = "备注:" +
                               (saleVo.RecordedTime.GetValueOrDefault() != saleVo.CreatedTime.GetValueOrDefault()
                                   ? "(结:" + saleVo.CreatedTime.GetValueOrDefault().ToString("MM-dd") + ")"
                                   : "") + saleVo.Description;

            // Replaces the height set earlier: 14 gives 287.
            this.Height = resource*20.5;
        }

        private void ButtonClose_OnClick(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        #region ==============  打  印  =============

        private void DoPrint(object sender, RoutedEventArgs e)
        {
            if (_saleVo == null) return;
            // Printing is skipped when the print helper reports printing unavailable.
            if (!PrintUtils.CanPrint(this)) return;
                 
            //查询会员余额
            var accountBalance = VipService.SelectAccountBalance(_saleVo.VipId);
            //打印
            PrintUtils.PrintVipJs(_saleVo, accountBalance, false);
        }
        #endregion

        private void DoZf(object sender, RoutedEventArgs e)
        {
            if (!PermissionEnum.Check(PermissionEnum.VipJs, this, true))
                return;
            if (!PermissionEnum.Check(PermissionEnum.Zf, this, true))
                return;
            
            var confirmWindow = new ConfirmWithDescriptionWindow("确定作废该单据吗？", this);
            // The description typed in the confirmation goes to the string overload, which does
            // the request.
            confirmWindow.SubmitButtonClick += desc => DoZf(desc);
            confirmWindow.ShowDialog();
        }

        private async void DoZf(string desc)
        {
            bool done = false;
            if (_isOnJsOrder)
            {
                return;
            }
            try
            {
                _isOnJsOrder = true;

                // Only the Id is sent, plus the description when it isn't blank.
                var postSupply = new PostSale
                {
                    Id = _saleVo.Id,
                };
                if (!string.IsNullOrWhiteSpace(desc))
                {
                    postSupply.Description = desc;
                }

                LoadingWindow.Current.Show(this);
                // The request runs on a worker thread, and the code resumes on the UI thread after
                // the await.
                var result = await Task.Run(() =>
                    ByHttpClient.Delete<Sale>("/tenant/sales", postSupply, null, true));
                LoadingWindow.Current.Hide();

                // Code "1" is the only code treated as success.
                if (result.Code == "1" )
                {
                    done = true;
                    new MessageWindow("作废成功！", false, false, this, MessageType.Success).ShowDialog(false, true, 0);
                }
                else
                {
                    // On sync.000001, the server's current state is read. Rejected counts as done,
                    // so the window still reloads its owner and closes. Any other state is copied
                    // onto the sale. A state that can't be converted is only logged.
                    if (result.Code == "sync.000001" && result.Others != null)
                    {
                        //只能做一次，不用写个方法
                        if (result.Others.ContainsKey("state"))
                        {
                            var o = result.Others["state"];
                            try
                            {
                                var state = Convert.ToByte(Convert.ToString(o));
                                if (OrderStateEnum.Rejected.Code == state)
                                {
                                    done = true;
                                }
                                else
                                {
                                    _saleVo.State = state;
                                }
                            }
                            catch (Exception e)
                            {
                                App.log.Error(e.Message);
                                App.log.Error(e.StackTrace);
                            }
                        }
                    }

                    // Runs for every failure, including a rejected sync state.
                    ByHttpClient.HandleErrorMessage(result, this, false);
                }
            }
            finally
            {
                // Hidden again here so the loading window is gone even if the request throws.
                LoadingWindow.Current.Hide();

                if (done)
                {
                    // Only these three owner types get refreshed; other owners are left as they
                    // are.
                    if (_owner is VipRechargeOrderListWindow window)
                    {
                        window.RemoveAndReload(_saleVo);
                    }
                    else if (_owner is VipDzWindowOld)
                    {
                        ((VipDzWindowOld)_owner).Reload();
                    }
                    else if (_owner is VipOrderWindow)
                    {
                        ((VipOrderWindow)_owner).Reload();
                    }

                    DoClose();
                }

                _isOnJsOrder = false;
            }
        }

        /// <summary>
        /// The shade window takes the original owner, and this window becomes a child of the shade.
        /// </summary>
        public void ShowDialog()
        {
            _shadeWindow = new ShadeWindow {Owner = Owner};
            _shadeWindow.Show();
            Owner = _shadeWindow;

            base.ShowDialog();
        }

        /// <summary>
        /// Expects ShowDialog of this class to have run, so Owner is the shade. The original owner
        /// is activated before this window and the shade close.
        /// </summary>
        private void DoClose()
        {
            if (Owner.Owner != null)
                Owner.Owner.Activate();
            Close();
            Owner.Close();
        }

        private void JsOrderWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
