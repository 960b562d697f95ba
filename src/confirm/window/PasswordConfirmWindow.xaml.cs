/*
 * Shows a modal password prompt and raises ConfirmButtonClick only after the signed-in employee's
 * password is confirmed. RightButton_Click hashes the input with MD5 and checks it against the
 * local employee row for the cached employee_code; if that fails, ValTenantBePassword fetches the
 * current employee from the server, refreshes the local hash and checks again. ShowDialog inserts
 * a shade window between the caller and this dialog, and DoClose closes both through that owner
 * chain. The close button and the left button close the dialog without raising the event.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BririRia.common;
using BririRia.common.cache;
using BririRia.common.utils;
using BririRia.employee.model;
using BririRia.main.window;
using BririRia.result;
using BririRia.system.model;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace BririRia.confirm.window
{
    /// <summary>
    /// PasswordConfirmWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PasswordConfirmWindow : Window
    {
        /// <summary>
        /// Guards against overlapping server checks: Enter or a click during the await returns at
        /// once; the finally block clears it.
        /// </summary>
        private volatile bool _onLoading;
        /// <summary>
        /// Created in ShowDialog and used as this window's Owner while the dialog is open.
        /// </summary>
        private ShadeWindow _shadeWindow;

        public PasswordConfirmWindow(Window owner, string title = null)
        {
            InitializeComponent();
            if (!string.IsNullOrWhiteSpace(title))
            {
                this.TitleLabel.Text = title;
            }
            this.Owner = owner;
            // Dimensions follow the BasicFontSize resource, e.g. 18 gives 360 by 207; the resource
            // must be a double or the cast throws.
            var basicFontSize = (double)System.Windows.Application.Current.Resources["BasicFontSize"];
            this.Width = basicFontSize * 20;
            this.Height = basicFontSize * 11.5;
            this.PasswordTextBox.Focus();
            // This tenant user name gets a fixed prefilled password in a disabled box, so
            // confirming takes one click.
            if (TenantInfoCache.TenantInfo.Username == "demo_account")
            {
                this.PasswordTextBox.Password = "123456";
                this.PasswordTextBox.IsEnabled = false;
            }
        }
        public delegate void ConfirmButtonClickEvent();
        //密码确认成功事件
        public ConfirmButtonClickEvent ConfirmButtonClick;

        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Cancels: closes without raising ConfirmButtonClick.
            this.DoClose();
        }

        /// <summary>
        /// 拖动窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HeaderGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// 当前用户验证密码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RightButton_Click(object sender, RoutedEventArgs e)
        {
            var password = this.PasswordTextBox.Password;
            if (string.IsNullOrWhiteSpace(password))
            {
                var errorWindow = new MessageWindow("请输入密码！", false, false, this, MessageType.Info);
                errorWindow.ConfirmButtonClick += () => { this.PasswordTextBox.Focus(); };
                errorWindow.ShowDialog(false);
                return;
            }
            //Md5加密处理
            var md5Password = Md5Utils.Md5Encrypt(this.PasswordTextBox.Password);
            // Unlike the lock window, the employee code is read through ParamCacheUtils from the
            // t_system_param table.
            var employeeCode = ParamCacheUtils.Get("employee_code", "t_system_param");
            var employees = SqliteHelper.Instance.Query<Employee>("select * from t_employee where employee_code = @employeeCode", new SQLiteParameter("@employeeCode", employeeCode));
            // Only the first row is used, and indexing it needs at least one employee with this
            // code.
            var employee = employees[0];
            // Both values are MD5 strings, so the stored column must hold the hash.
            if (employee.Password == md5Password)
            {
                this.DoClose();
                // Closing comes first, so the handler runs with the dialog and shade already
                // closed and the caller activated.
                if (ConfirmButtonClick != null)
                {
                    ConfirmButtonClick();
                }
                 return;
            }
            // The local hash may differ from the server's, so a mismatch is rechecked online
            // before it is rejected.
            this.ValTenantBePassword(employee.Id, md5Password);
        }

        /// <summary>
        /// 验证门店管理员的密码
        /// </summary>
        /// <param name="employeeId">门店管理员ID</param>
        /// <param name="password">当前用户加密后的密码</param>
        /// <exception cref="CashboxNoLoginException"></exception>
        /// <exception cref="UnAuthenticationException"></exception>
        /// <exception cref="UnauthorizedException"></exception>
        private async void ValTenantBePassword(string employeeId, string password)
        {
            //正在处理一个数据请求中，退出
            if (this._onLoading)
            {
                return;
            }
            //当前正在执行查询......
            this._onLoading = true;

            //加载出符液显示栏
            LoadingWindow.Current.Show(this);
            try
            {
                // The request runs on a worker thread; the await resumes on the UI thread, where
                // the windows and the event handler are used.
                var result = await Task.Run<Result<Employee>>(() => ByHttpClient.Get<Employee>("/tenant/employees/current", null, true));
                LoadingWindow.Current.Hide();
                // A failed code or null data falls through to the wrong-password message.
                if (result.Code == "1" && result.Data != null)
                {
                    var employee = result.Data;
                    if (string.IsNullOrEmpty(employee.Password))
                    {
                        // An empty server password ends the check with no message and no event;
                        // the dialog stays open and finally resets the state.
                        return;
                    }
                    // Employee code 0000 also has its hash copied into the password system
                    // parameter.
                    if (employee.EmployeeCode == "0000")
                    {
                        SystemParam.Set("password", employee.Password);
                    }
                    // Stores the server hash in the local row with this Id, so the next attempt
                    // can match without a request.
                    SqliteHelper.Instance.Update(new Employee { Id = employee.Id, Password = employee.Password });

                    if (employee.Password == password)
                    {
                        this.DoClose();
                        if (this.ConfirmButtonClick != null)
                        {
                            this.ConfirmButtonClick();
                        }
                        return;
                    }
                }
                // Shown when the request failed or the refreshed hash still differs; confirming it
                // clears the box for another attempt.
                var errorWindow = new MessageWindow("密码不正确！", false, false, this, MessageType.Error);
                errorWindow.ConfirmButtonClick += () =>
                {
                    this.PasswordTextBox.Focus();
                    this.PasswordTextBox.Clear();
                };
                errorWindow.ShowDialog(false);
            }
            finally
            {
                // Repeats the Hide so the loading window also goes away when the request throws.
                LoadingWindow.Current.Hide();
                this._onLoading = false;
            }
        }

        /// <summary>
        /// 清空操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LeftButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancels like the close button, with no event raised.
            this.DoClose();
        }

        /// <summary>
        /// 加载窗体
        /// </summary>
        public void ShowDialog()
        {
            // A new shade is created each time; the owner chain becomes caller, then shade, then
            // this dialog.
            _shadeWindow = new ShadeWindow();
            _shadeWindow.Owner = this.Owner;
            _shadeWindow.Show();
            base.Owner = _shadeWindow;
            base.ShowDialog();
        }

        /// <summary>
        /// 窗体关闭
        /// </summary>
        private void DoClose()
        {
            // Requires the dialog to have been opened through ShowDialog, so Owner is the shade
            // and Owner.Owner is the caller that regains focus.
            Window owner = this.Owner.Owner;
            if (owner != null)
            {
                owner.Activate();
            }
            this.Close();
            //关闭遮罩窗体
            this.Owner.Close();
        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Checks the live key state instead of e.Key; RightButton_Click does not use its
            // arguments, so nulls are fine.
            if (Keyboard.IsKeyDown(Key.Enter))
            {
                this.RightButton_Click(null,null);
            }
        }
    }
}
