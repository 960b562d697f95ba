/*
 * Shows a supplier settlement slip for one supply order in a modal window and lets the user print
 * it or void it. The constructor fills every label from the tenant cache and the order. Voiding
 * takes several steps: two permission checks, a confirmation window that collects a description,
 * then a background HTTP DELETE. When that succeeds, or when the server reports the order as
 * already rejected, the owning window is refreshed and both this window and its shade are closed.
 * A volatile flag stops a second void request from starting while one is still running. DoClose
 * relies on the hiding ShowDialog having made a shade window the Owner.
 */
using System;
using System.Windows;
using System.Windows.Input;
using BririRia.common;
using BririRia.common.byenum;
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
    /// SupplierJsOrderWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SupplierJsOrderWindow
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
        /// 父窗体
        /// </summary>
        private readonly Window _owner;

        /// <summary>
        ///同时只允许提交一次
        /// </summary>
        private volatile bool _isOnSupplierJsOrder;

        /// <summary>
        /// Created in ShowDialog and set as this window's Owner, so it is closed through Owner in
        /// DoClose.
        /// </summary>
        private ShadeWindow _shadeWindow;

        /// <summary>
        /// 实例化一个《供应商结算单》窗体
        /// </summary>
        /// <param name="supply">订单</param>
        /// <param name="owner">父级窗口</param>
        public SupplierJsOrderWindow(model.Supply supply, Window owner)
        {
            InitializeComponent();
            // The original owner is kept in _owner because ShowDialog later replaces Owner with
            // the shade window. DoZf uses _owner to decide which list to reload.
            Owner = _owner = owner;
            // This is null for any other owner type, and DoZf then falls back to checking _owner
            // against the other window types.
            _supplierRechargeOrderListWindow = owner as SupplierRechargeOrderListWindow;
            var defaultFontSize = (double) Application.Current.Resources["BasicFontSize"];
            // Size scales with the base font size, for example 14 gives 700 by 287.
            Width = defaultFontSize*50;
            Height = defaultFontSize*20.5;
            _supplyOrder = supply;

            Tenant.Text = TenantInfoCache.TenantInfo.TenantName + @"(结算单)";
            TelPhone.Text = @"电话:" + TenantInfoCache.TenantInfo.TelPhone;
            Address.Text = @"地址:" + TenantInfoCache.TenantInfo.Address;
            Supplier.Text = @"供商:" + _supplyOrder.SupplierName;
            MobilePhone.Text = @"手机:" + _supplyOrder.SupplierMobilePhone;
            CreatedTime.Text = @"录入:" + _supplyOrder.RecordedTimeAsString;
            Employee.Text = @"职员:" + _supplyOrder.EmployeeName;
            Order.Text = @"单号:" + _supplyOrder.SupplyCode;
            Now.Text = @"打印:" + TimeInterval.GetInstance().CurrentTime().ToString("yyyy-MM-dd HH:mm:ss");
            Jsje.Text = @"￥" + _supplyOrder.ActualPaidMoneyAsString;
            DxJsje.Text = Dx.MoneyToUpper(_supplyOrder.ActualPaidMoneyAsString);
            // A null discount counts as 0 and is rounded to exactly two decimals. The same string
            // feeds both the numeric and the uppercase text, so the two always match.
            var s = MathCalculateUtil.RoundAsStringWithDecimalExactly(_supplyOrder.PayDiscountMoney ?? 0, 2);
            Yhje.Text = @"￥" + s;
            DxYhje.Text = Dx.MoneyToUpper(s);
            PayMode.Text = _supplyOrder.ZFFS;
            // If the recorded and created times differ, the note starts with "(结:" plus the
            // created time as MM-dd. Missing times compare as default DateTime values, so two
            // missing values add no prefix.
            Description.Text = @"备注:" +
                               (_supplyOrder.RecordedTime.GetValueOrDefault() != _supplyOrder.CreatedTime.GetValueOrDefault()
                                   ? ("(结:" +
                                      _supplyOrder.CreatedTime.GetValueOrDefault().ToString("MM-dd") + ")")
                                   : "") + _supplyOrder.Description;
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
            // Both the settlement permission and the void permission must pass before the
            // confirmation is shown.
            if (!PermissionEnum.Check(PermissionEnum.SupplierJs, this, true))
            {
                return;
            }
            if (!PermissionEnum.Check(PermissionEnum.Zf, this, true))
            {
                return;
            }
            var confim = new ConfirmWithDescriptionWindow("确定作废该单据吗？", this);
            // The confirmation window calls the string overload of DoZf with the description the
            // user entered.
            confim.SubmitButtonClick += DoZf;
            confim.ShowDialog();
        }

        /// <summary>
        /// 作废
        /// </summary>
        private async void DoZf(string desc)
        {
            // flag decides in the finally block whether the owner is refreshed and this window is
            // closed.
            var flag = false;
            // A void already in progress makes this call return at once, before the try block, so
            // the running call keeps the flag.
            if (_isOnSupplierJsOrder)
            {
                return;
            }
            try
            {
                _isOnSupplierJsOrder = true;
                // Only the order Id is sent, plus a trimmed description when one was entered.
                // Blank text is left out.
                var postSupply = new model.PostSupply {Id = _supplyOrder.Id};
                if (!string.IsNullOrWhiteSpace(desc))
                {
                    postSupply.Description = desc.Trim();
                }
                LoadingWindow.Current.Show(this);
                // The request runs on a thread-pool thread so the UI stays responsive, and the
                // code after await resumes on the UI context.
                var result = await System.Threading.Tasks.Task.Run(() => ByHttpClient.Delete<model.Supply>("/tenant/supplies", postSupply));
                // Hidden here so it does not cover the result message. The finally block hides it
                // again in case the request throws.
                LoadingWindow.Current.Hide();
                if (result.Code == "1")
                {
                    flag = true;
                    new MessageWindow("作废成功！", false, false, this, MessageType.Success).ShowDialog(false, true);
                }
                else
                {
                    // A sync error carrying a state means the order changed on the server. A
                    // Rejected state counts as voided, so the window closes and the owner reloads.
                    // Any other state is copied into the local order. In both cases the error
                    // message is still shown.
                    if (result.Code == "sync.000001" &&
                        result.Others != null && result.Others.ContainsKey("state"))
                    {
                        //更新订单状态 
                        var obj = result.Others["state"];
                        try
                        {
                            // The state is converted through a string to a byte. A non-numeric or
                            // out-of-range value throws and is only logged, leaving flag and State
                            // unchanged.
                            var toByte = Convert.ToByte(Convert.ToString(obj));
                            if (OrderStateEnum.Rejected.Code == toByte)
                            {
                                flag = true;
                            }
                            else
                            {
                                _supplyOrder.State = toByte;
                            }
                        }
                        catch (Exception e)
                        {
                            BririRia.app.App.log.Error(e.Message);
                            BririRia.app.App.log.Error(e.StackTrace);
                        }
                    }
                    ByHttpClient.HandleErrorMessage(result, this);
                }
            }
            finally
            {
                // This runs even if the request throws, so the loading indicator is never left
                // showing.
                LoadingWindow.Current.Hide();
                if (flag)
                {
                    // The recharge list removes the order and reloads. Otherwise a
                    // SupplierOrderWindow or SupplierDzWindowOld owner reloads, and any other
                    // owner gets no refresh.
                    if (_supplierRechargeOrderListWindow != null)
                    {
                        _supplierRechargeOrderListWindow.RemoveAndReload(_supplyOrder);
                    }
                    else if (_owner is SupplierOrderWindow)
                    {
                        ((SupplierOrderWindow)_owner).Reload();
                    }
                    else
                    {
                        var wpfSupplierDzWindow = _owner as SupplierDzWindowOld;
                        if (wpfSupplierDzWindow != null)
                        {
                            wpfSupplierDzWindow.Reload();
                        }
                    }

                    DoClose();
                }
                // The flag is reset on every path, including failures, so a later void attempt can
                // run.
                _isOnSupplierJsOrder = false;
            }
        }

        private void DoPrint(object sender, RoutedEventArgs e)
        {
            if (_supplyOrder == null)
            {
                return;
            }
            if (!PrintUtils.CanPrint(this))
            {
                return;
            }
            // The current supplier balance is fetched synchronously at print time and printed with
            // the order.
            var accountBalanceDecimal = SupplierService.SelectAccountBalance(_supplyOrder.SupplierId);
            PrintUtils.PrintSupplierJs(_supplyOrder, accountBalanceDecimal, false);
        }

        /// <summary>
        /// ShowDialog
        /// </summary>
        public void ShowDialog()
        {
            // The shade window is owned by the original owner and then becomes this window's
            // owner. This gives the Owner.Owner chain that DoClose walks.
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
            // Owner is the shade here, and its owner is the original window. Activating it first
            // returns focus to that window before both dialogs close.
            if (Owner.Owner != null)
            {
                Owner.Owner.Activate();
            }
            Close();
            // This also closes the shade window opened in ShowDialog.
            Owner.Close();
        }

        private void SupplierJsOrderWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
