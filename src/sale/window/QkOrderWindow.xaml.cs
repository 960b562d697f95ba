/*
 * Shows one historical credit sale as a printable receipt: tenant header, customer, times, amount
 * in figures and in words, and a credit pay mode. From it the user can void the sale, print it
 * with the customer's current balance, or close it. Voiding checks two permissions, asks for a
 * reason and sends a DELETE to the server on a background task, then refreshes the original owner
 * window. ShowDialog places a shade window between the owner and this dialog, and DoClose closes
 * both, so opening through ShowDialog must come before DoClose.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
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
using BririRia.main.window;

using BririRia.result;
using BririRia.sale.model;
using BririRia.vip.service;
using BririRia.print.utils;

namespace BririRia.sale.window
{
    /// <summary>
    /// QkOrderWindow.xaml 的交互逻辑
    /// </summary>
    public partial class QkOrderWindow
    {
        private readonly Sale _sale;
        private readonly Window _owner;
        /// <summary>
        /// Created in ShowDialog, where it becomes this window's Owner; DoClose closes it through
        /// Owner.Close().
        /// </summary>
        private  ShadeWindow _shadeWindow;
        /// <summary>
        /// Re-entrancy guard for voiding, so a second submit while a delete is still running
        /// returns at once.
        /// </summary>
        private volatile bool _isOnZf;

        /// <summary>
        /// Window size scales with the BasicFontSize resource: with a font size of 14, the width is
        /// 700 and the height is 287.
        /// </summary>
        public QkOrderWindow(Sale sale, Window owner)
        {
            InitializeComponent();
            // _owner keeps the caller's window because ShowDialog later replaces Owner with the
            // shade window, and the void path needs the original to choose which list to refresh.
            Owner = _owner = owner;

            var font = (double)Application.Current.Resources["BasicFontSize"];
            Width = font * 50;

            _sale = sale;

            Tenant.Text = TenantInfoCache.TenantInfo.TenantName+"(历史欠款单)";
            TelPhone.Text = @"电话:" + TenantInfoCache.TenantInfo.TelPhone;
            Address.Text = @"地址:" + TenantInfoCache.TenantInfo.Address;

            Vip.Text = @"客户:" + sale.VipName;
            MobilePhone.Text = @"手机:" + sale.VipMobilePhone;
            // A null recorded time prints as DateTime.MinValue, 0001-01-01 00:00:00.
            CreatedTime.Text = @"录入:" + sale.RecordedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss");
            Employee.Text = @"职员:" + sale.EmployeeName;
            Order.Text = @"单号:" + sale.SaleCode;
            Now.Text = @"打印:" + TimeInterval.GetInstance().CurrentTime().ToString("yyyy-MM-dd HH:mm:ss");
            // The one rounded string feeds both the figure line and the uppercase words, so the
            // two always agree.
            var moneyString = MathCalculateUtil.RoundAsStringWithDecimalExactly(sale.RealMoney.GetValueOrDefault(),2);
            Money.Text = @"￥" + moneyString;

            Money2.Text = Dx.MoneyToUpper(moneyString);
            PayMode.Text = @"赊账";
            Description.Text = @"备注:" + sale.Description;

            Height = font * 20.5;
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
        /// Both permission checks must pass, in this order, before the confirm dialog appears; its
        /// submit callback passes the entered reason to the string overload.
        /// </summary>
        private void DoZf(object sender, RoutedEventArgs e)
        {
            if (!PermissionEnum.Check(PermissionEnum.VipJs, this, true)) return;
          
            if (!PermissionEnum.Check(PermissionEnum.Zf, this, true)) return;
            var window = new ConfirmWithDescriptionWindow("确定作废该单据吗？", this);

            window.SubmitButtonClick += desc =>
            {
                DoZf(desc);
            };
            window.ShowDialog();
        }

        private async void DoZf(string desc)
        {
            if (_isOnZf)
            {
                return;
            }
            // The flag is set before the first await, so a repeat call on the UI thread sees it
            // and does nothing.
            _isOnZf = true;

            var isSuccess = false;

            try
            {

                // The reason is attached only when it is not blank.
                var postSupply = new PostSale { Id = _sale.Id };
                if (!string.IsNullOrWhiteSpace(desc))
                {
                    postSupply.Description = desc;
                }
                LoadingWindow.Current.Show(this);
                // The delete runs on a worker thread so the loading window stays responsive.
                var result = await Task.Run(() =>
                {
                    return ByHttpClient.Delete<Sale>(@"/tenant/sales", postSupply, null, true);
                });
                LoadingWindow.Current.Hide();
                if (result.Code == @"1")
                {
                    isSuccess = true;
                    new MessageWindow("作废成功！", false, false, this, MessageType.Success).ShowDialog(false,true);
                }
                else
                {
                    // An error code of sync.000001 with a state value means the server has already
                    // changed the sale. A state equal to the rejected code counts as a successful
                    // void. Any other state is copied into the local sale. A conversion failure is
                    // only logged, and the error message is shown in every case.
                    if (result.Code == @"sync.000001" && result.Others!=null && result.Others.ContainsKey(@"state"))
                    {
                        //如果作废是因为该单据已经被服务器作废，那么就更改窗口的内容

                        try
                        {
                            var v = result.Others[@"state"];
                            var state = Convert.ToByte(Convert.ToString(v));
                            if (OrderStateEnum.Rejected.Code == state)
                            {
                                isSuccess = true;

                            }
                            else
                            {
                                _sale.State = state;
                            }
                        }
                        catch (Exception e)
                        {
                            App.log.Error(e.Message);
                            App.log.Error(e.StackTrace);
                        }
                    }
                    ByHttpClient.HandleErrorMessage(result, this,false);
                }
            }

            finally
            {
                // The loading window is hidden again here in case the delete threw before the
                // earlier Hide ran.
                LoadingWindow.Current.Hide();
                // On success, only the owner types listed here are refreshed, then the dialog and
                // its shade close.
                if (isSuccess)
                {
                    if (_owner is VipHistorySzListWindow)
                    {
                        ((VipHistorySzListWindow) _owner).RemoveAndReload(_sale);
                    }
                    else if (_owner is vip.window.VipSzWindow)
                    {
                        ((vip.window.VipSzWindow) _owner).Reload();
                    }
                    else if (_owner is vip.window.VipOrderWindow)
                    {
                        ((vip.window.VipOrderWindow) _owner).Reload();
                    }
                    else if (_owner is vip.window.VipDzWindowOld)
                    {
                        ((vip.window.VipDzWindowOld) _owner).Reload();
                    }
                    DoClose();
                }

                // The flag is reset whether or not the void succeeded, so the user can retry.
                _isOnZf = false;
            }
        }

        private void DoPrint(object sender, RoutedEventArgs e)
        {
            if (_sale == null)
            {
                return;
            }
            if (!PrintUtils.CanPrint(this)) return;

            // The balance is fetched fresh for each print rather than taken from the sale.
            var balance = VipService.SelectAccountBalance(_sale.VipId);

            PrintUtils.PrintVipJs(_sale,balance, false);
        }

        /// <summary>
        /// Declared with new, so the shade window appears only when this method is called through a
        /// QkOrderWindow reference.
        /// </summary>
        public new void ShowDialog()
        {
            _shadeWindow = new ShadeWindow { Owner = Owner };
            _shadeWindow.Show();
            Owner = _shadeWindow;

            base.ShowDialog();
        }

        /// <summary>
        /// After ShowDialog, Owner is the shade window and Owner.Owner is the original window. That
        /// original window is activated first so focus returns to it once both windows close.
        /// </summary>
        private void DoClose()
        {
            if (Owner.Owner != null)
            {
                Owner.Owner.Activate();
            }
            Close();
            Owner.Close();
        }

        private void CzOrderWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
           
        }
    }
}
