/*
 * Shows one SzOrder in a modal window and lets the user void or print it. The constructor fills
 * the labels from the order and the tenant cache, then sizes and places the window from the
 * BasicFontSize resource. Callers must open it through the custom ShowDialog, which puts a
 * ShadeWindow owned by the SzWindow between the two, because DoClose closes that owner too.
 * Voiding goes from the button handler through permission checks and a confirmation dialog to the
 * async DoZf(string), which sends the delete request and, when the order is gone or rejected,
 * removes it from the SzWindow and closes.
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
using BririRia.main.window;
using BririRia.result;
using BririRia.print.utils;
using BririRia.sz.model;

namespace BririRia.sz.window
{
    /// <summary>
    /// SzOrderWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SzOrderWindow
    {
        private readonly SzOrder _szOrder;
        private readonly SzWindow _szWindow;

        /// <summary>
        /// Guards DoZf(string) so a second confirmation cannot start another delete request while
        /// one is still running.
        /// </summary>
        private volatile bool _isOnZf = false;

        /// <summary>
        /// Set only in ShowDialog, where it becomes this window's Owner.
        /// </summary>
        private ShadeWindow _shadeWindow;

        public SzOrderWindow(SzOrder szOrder, SzWindow szWindow)
        {
            InitializeComponent();

            _szWindow = szWindow;

            var fontSize = (double)App.Current.Resources["BasicFontSize"];

            // With a font size of 14, the window is 700 wide and 287 high.
            Width = fontSize * 50;

            _szOrder = szOrder;

            // Chooses between the two label texts for the title and tenant line.
            var isZc = szOrder.DocumentType == DocumentTypeEnum.ZC.Code;

            SzTitle.Text = isZc ? "支出名称" : "收入名称";
            Tenant.Text = TenantInfoCache.TenantInfo.TenantName + (isZc ? "(支出单)" : "(收入单)");
            TelPhone.Text = "电话:" + TenantInfoCache.TenantInfo.TelPhone;
            Address.Text = "地址:" + TenantInfoCache.TenantInfo.Address;
            CreatedTime.Text = "录入:" + szOrder.RecordedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss");
            Employee.Text = "职员:" + _szOrder.EmployeeName;
            Order.Text = "单号:" + szOrder.SzCode;
            Now.Text = "打印:" + TimeInterval.GetInstance().CurrentTime().ToString("yyyy-MM-dd HH:mm:ss");
            SzName.Text = szOrder.SzTypeName;

            Money.Text = "￥" + szOrder.PayMoneyAsString;
            Money2.Text = Dx.MoneyToUpper(szOrder.PayMoneyAsString);

            PayMode.Text = szOrder.ZFFS;

            // The catch-up prefix appears only when the recorded and created times differ. If both
            // are null, both default to DateTime.MinValue and no prefix is added.
            Description.Text = "备注:" +
                               (szOrder.RecordedTime.GetValueOrDefault() != szOrder.CreatedTime.GetValueOrDefault()
                                   ? "(补:" +
                                     szOrder.CreatedTime.GetValueOrDefault().ToString("MM-dd") + ")"
                                   : "") + szOrder.Description;

            Height = fontSize * 20.5d;

            // Centres the window within the left 73% of the primary screen. On a 1920-pixel screen
            // with width 700 this gives (1401.6 - 700) / 2 = 350.8.
            Left = (SystemParameters.PrimaryScreenWidth * 0.73d - Width) / 2d;
            Top = (SystemParameters.PrimaryScreenHeight - Height) / 2d;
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
            // Both permissions must pass before the confirmation dialog opens.
            if (!PermissionEnum.Check(PermissionEnum.Sz, this, true) || !PermissionEnum.Check(PermissionEnum.Zf, this, true)) return;

            var confirmWindow = new ConfirmWithDescriptionWindow("确定作废该单据吗？", this);
            confirmWindow.SubmitButtonClick += desc => DoZf(desc);
            confirmWindow.ShowDialog();
        }

        private async void DoZf(string desc)
        {
            var needClose = false;
            // Checked before the try block, so a rejected duplicate call never reaches the finally
            // block that would clear the running call's flag.
            if (_isOnZf) return;
            try
            {

                _isOnZf = true;

                var postSz = new PostSz() { Id = _szOrder.Id, Description = desc };

                LoadingWindow.Current.Show(this);

                // Task.Run keeps the HTTP call off the UI thread while the loading window is
                // shown.
                var result = await Task.Run(() => ByHttpClient.Delete<SzOrder>("/tenant/sz-orders", postSz));

                // Hidden here so the message dialog is not covered. The finally block hides it
                // again if an exception skips this line.
                LoadingWindow.Current.Hide();

                if ("1" == result.Code)
                {
                    // The return still runs the finally block, which removes the order and closes
                    // the window.
                    needClose = true;
                    new MessageWindow("作废成功！", false, false, this, MessageType.Success).ShowDialog(false);
                    return;
                }

                // A sync result carrying a state either means the order was rejected, which closes
                // the window, or refreshes the local state.
                if ("sync.000001" == result.Code && (result.Others != null && result.Others.ContainsKey("state")))
                {
                    var stateObject = result.Others["state"];
                    try
                    {
                        // The state is converted through a string to a byte. If parsing fails, the
                        // error is logged and the general error handling below still runs.
                        var state = Convert.ToByte(Convert.ToString(stateObject));
                        if (OrderStateEnum.Rejected.Code == state)
                        {
                            needClose = true;
                        }
                        else
                        {
                            _szOrder.State = state;
                        }
                    }
                    catch (Exception e)
                    {
                        App.log.Error(e.Message);
                        App.log.Error(e.StackTrace);
                    }
                }

                // Reached for every result other than "1", including the sync case.
                ByHttpClient.HandleErrorMessage(result, this);
            }
            finally
            {
                LoadingWindow.Current.Hide();
                if (needClose)
                {
                    _szWindow?.RemoveAndReload(_szOrder);
                    DoClose();
                }
                _isOnZf = false;
            }
        }

        public void ShowDialog()
        {
            _shadeWindow = new ShadeWindow {Owner = _szWindow};
            _shadeWindow.Show();

            // DoClose calls Owner.Close(), so Owner must be set here before the window is shown.
            Owner = _shadeWindow;
            base.ShowDialog();
        }

        private void DoClose()
        {
            // The parent window is activated first, so focus returns to it once this window and
            // its shade close.
            _szWindow.Activate();
            Close();
            Owner.Close();
        }

        private void DoPrint(object sender, RoutedEventArgs e)
        {
            if (_szOrder == null)
            {
                return;
            }

            // Printing stops here if PrintUtils reports it cannot print for this window.
            if (!PrintUtils.CanPrint(this)) return;

            PrintUtils.PrintSz(_szOrder, false);
        }

        private void SzOrderWindow_OnLoaded(object sender, RoutedEventArgs e)
        {

        }

    }
}
