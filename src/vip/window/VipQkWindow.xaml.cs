/*
 * Records a debt a member owed before this program was used: the entered amount is posted to the
 * server as an HYQK sale whose only payment line is credit (SZ) for that amount. The constructor
 * stores the member and seeds the bound model with the member's balance. Loading binds the model,
 * ties the print checkbox to a stored print setting and focuses the amount box. Enter and Escape
 * are routed to the OK and Back handlers. OK rejects a zero amount and starts an async save
 * guarded by _isOnSaving, which on success may print a ticket, closes the window and asks an
 * owning detail window to reload.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using BririRia.app;
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.cache;
using BririRia.common.utils;
using BririRia.confirm.window;
using BririRia.pay.model;
using BririRia.print.model;
using BririRia.print.utils;
using BririRia.sale.model;
using BririRia.vip.model;

namespace BririRia.vip.window
{
    /// <summary>
    /// 历史欠款: books a debt the member ran up before the program was used, as an HYQK document
    /// charged wholly to credit (赊账).
    /// </summary>
    public partial class VipQkWindow : Window
    {
        private readonly Vip _vip;
        private readonly VipQkModel _vipQkModel = new VipQkModel();
        /// <summary>
        /// True while a save request is running. It makes repeated Enter presses return early and
        /// keeps Back/Escape from closing the window until the request ends.
        /// </summary>
        private volatile bool _isOnSaving;

        public VipQkWindow(Window owner, Vip vip)
        {
            InitializeComponent();
            Owner = owner;
            _vip = vip;

            VipNameTextBlock.Text = "客户: " + vip.VipName;
            // A null balance on the member becomes 0 here.
            _vipQkModel.AccountBalance = vip.AccountBalance.GetValueOrDefault();
        }

        private void Window_OnLoaded(object sender, RoutedEventArgs e)
        {
            MainPanel.DataContext = _vipQkModel;
            PrintCheckBox.IsChecked = PrintConfig.IsPrintFunc(PrintConfig.PrintVipJs);
            // The handlers are attached after the stored value is loaded, so that first assignment
            // does not write the setting back; later toggles store "1" or "0".
            PrintCheckBox.Checked += (o, args) => PrintConfig.Set(PrintConfig.PrintVipJs, "1");
            PrintCheckBox.Unchecked += (o, args) => PrintConfig.Set(PrintConfig.PrintVipJs, "0");
            PayMoneyTextBox.Focus();
            PayMoneyTextBox.SelectAll();
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (_isOnSaving)
            {
                return;
            }
            MainPanel.DataContext = null;
            Owner.Activate();
            Close();
        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            // This reads the live key state rather than e.Key. The handlers are called with null
            // arguments, which they do not use.
            if (Keyboard.IsKeyDown(Key.Escape))
            {
                BackButton_Click(null, null);
            }
            else if (Keyboard.IsKeyDown(Key.Return))
            {
                OkButton_Click(null, null);
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // An empty box counts as 0 and is refused below. Only zero is refused, so a negative
            // amount goes through to the server.
            var qkMoney = string.IsNullOrWhiteSpace(_vipQkModel.PayMoney) ? 0 : Convert.ToDecimal(_vipQkModel.PayMoney);
            if (qkMoney == 0)
            {
                new MessageWindow("欠款金额不能为0！", false, false, this).ShowDialog(false);
                PayMoneyTextBox.Focus();
                PayMoneyTextBox.SelectAll();
                return;
            }
            DoQk(qkMoney, DescriptionTextBox.Text, PrintCheckBox.IsChecked.GetValueOrDefault());
        }

        private async void DoQk(decimal qkMoney, string desc, bool isPrint)
        {
            // The check and the set both happen on the UI thread before the first await, so a
            // second press while the request runs returns here.
            if (_isOnSaving)
            {
                return;
            }
            _isOnSaving = true;
            try
            {
                var postSale = new PostSale
                {
                    DocumentType = DocumentTypeEnum.HYQK.Code,
                    VipId = _vip.Id,
                    Description = StringUtils.GetNullIfNullOrWhiteSpaceAndTrim(desc),
                    PayList = new List<PostPay> {new PostPay {PayMode = PayModeEnum.SZ.Code, Money = qkMoney}}
                };

                LoadingWindow.Current.Show(this);
                // The blocking HTTP post runs on a pool thread so the loading window can render;
                // the await resumes on the UI thread.
                var result = await Task.Run(() => ByHttpClient.Post<Sale>("/tenant/sales", postSale));
                LoadingWindow.Current.Hide();

                if (result.Code == "1")
                {
                    try
                    {
                        var sale = result.Data;
                        // Printing happens only when the server returned the sale and the box was
                        // ticked. The ticket fields are filled from the member, the entered amount
                        // and the logged-in employee.
                        if (sale != null && isPrint)
                        {
                            // The debt ticket prints RealMoney.
                            sale.DocumentType = DocumentTypeEnum.HYQK.Code;
                            sale.RealMoney = qkMoney;
                            sale.Description = postSale.Description;
                            sale.VipId = _vip.Id;
                            sale.VipCode = _vip.VipCode;
                            sale.VipName = _vip.VipName;
                            sale.VipMobilePhone = _vip.MobilePhone;
                            sale.EmployeeCode = TenantInfoCache.Employee.EmployeeCode;
                            sale.EmployeeName = TenantInfoCache.Employee.EmployeeName;

                            // The printed balance is whatever the server reports under
                            // "accountBalance" in Others; if that is missing, 0 is printed.
                            var vipBalance = 0M;
                            if (result.Others != null && result.Others.ContainsKey("accountBalance"))
                            {
                                vipBalance = Convert.ToDecimal(result.Others["accountBalance"]);
                            }
                            PrintUtils.PrintVipJs(sale, vipBalance, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A print failure is only logged, so the debt still counts as recorded and
                        // the window still closes.
                        App.log.Error(ex.Message);
                        App.log.Error(ex.StackTrace);
                    }

                    new MessageWindow("录入成功！", false, false, this, MessageType.Success).ShowDialog(false);
                    // The detail window shows the new balance from the server.
                    var vipDetailWindow = Owner as VipDetailWindow;
                    // The flag must be cleared first, because BackButton_Click returns early while
                    // it is set and the window would stay open.
                    _isOnSaving = false;
                    BackButton_Click(null, null);
                    // The owner was captured before Close. A non-detail owner gives null here, and
                    // no reload happens.
                    vipDetailWindow?.ResetVipInfoFromBe();
                }
                else
                {
                    // On failure the window stays open with its input, so the user can retry.
                    ByHttpClient.HandleErrorMessage(result, this);
                }
            }
            finally
            {
                // This hides the loading window again in case the post threw before the Hide after
                // it, and it always releases the save guard.
                LoadingWindow.Current.Hide();
                _isOnSaving = false;
            }
        }
    }
}
