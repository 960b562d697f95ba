/*
 * A dialog that switches the active cashier on a sale screen by logging the chosen employee in
 * against the tenant server, then updating local storage and the sale window. Opening it through
 * ShowDialog places a ShadeWindow between the caller's window and this one, and DoClose relies on
 * that chain to close both and reactivate the caller. The Enter key and the button both go through
 * DoEmployeeLogin, which saves the local "login_time" parameter, clears it for the request, and
 * restores it if the login fails. On success the new shift, employee id and code are stored before
 * SaleWindow is told to refresh.
 */
using BririRia.common;
using BririRia.common.cache;
using BririRia.common.utils;
using BririRia.employee.model;
using BririRia.employee.service;
using BririRia.login.model;
using BririRia.main.window;
using BririRia.result;
using BririRia.sale.window;
using BririRia.shift.model;
using BririRia.shift.service;
using BririRia.system.model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace BririRia.confirm.window
{
    /// <summary>
    /// Interaction logic for EmployeeResetWindow.xaml
    /// </summary> 
    public partial class EmployeeResetWindow
    {
        /// <summary>
        /// Employee code to preselect in Window_Loaded, matched against the combo box's
        /// SelectedValue.
        /// </summary>
        private readonly string _defaultEmployeeCode;
        /// <summary>
        /// Reentry guard so a second Enter or button press cannot start another login while one is
        /// awaiting the server; it is cleared in DoEmployeeLogin's finally block.
        /// </summary>
        private volatile bool _isOnLogin;
        private ShadeWindow _shadeWindow;

        public EmployeeResetWindow(Window owner, string employeeCode, List<Employee> observedEmployee)
        {
            InitializeComponent();
            Owner = owner;
            _defaultEmployeeCode = employeeCode;
            EmployeeComboBox.ItemsSource = observedEmployee;
            // Size scales with the shared BasicWidth resource; for example, a BasicWidth of 40
            // gives an 840 by 560 window.
            double basicSpace = (double)Application.Current.Resources["BasicWidth"];
            Width = basicSpace * 21;
            Height = basicSpace * 14;
        }
        private void EmployeeResetWindow_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If the default code is not among the listed employees, SelectedValue stays null and
            // the first entry is selected instead.
            EmployeeComboBox.SelectedValue = _defaultEmployeeCode;
            if (EmployeeComboBox.SelectedValue == null)
            {
                EmployeeComboBox.SelectedIndex = 0;
            }
        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Escape))
            {
                DoClose();
            }
        }

        /// <summary>
        /// 员工名称切换事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EmployeeNameComboBox_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Clearing the password stops a password typed for one employee from being sent for
            // another.
            PasswordBox1.Password = "";
            PasswordBox1.Focus();
        }

        /// <summary>
        /// 按键事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Password_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ResetEmployeeButton_Click(null, null);
            }
        }

        /// <summary>
        /// 单击按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ResetEmployeeButton_Click(object sender, RoutedEventArgs e)
        {
            DoEmployeeLogin();
        }

        /// <summary>
        /// 登录
        /// </summary>
        private async void DoEmployeeLogin()
        {
            // The flag is checked and set on the UI thread before the first await, so only one
            // login is in flight at a time.
            if (_isOnLogin)
            {
                return;
            }
            _isOnLogin = true;
            try
            {
                if (string.IsNullOrWhiteSpace(PasswordBox1.Password))
                {
                    var messageWindow1 = new MessageWindow("请输入密码！", false, false, this, MessageType.Info);
                    messageWindow1.ShowDialog(false, true);
                    PasswordBox1.Focus();
                    return;
                }

                // The shift is built before the login call but is stored only when the login
                // succeeds.
                var currentShift = ShiftService.MakeShift();

                // The previous login time is kept so it can be restored if the server rejects the
                // login.
                var loginTime = SystemParam.Get("login_time");
                SystemParam.Set("login_time", "");

                var employee = (Employee)EmployeeComboBox.SelectedItem;
                var employeeCode = (string)EmployeeComboBox.SelectedValue;
                string tenantPassword;
                string employeePassword;
                // For code "0000" the typed password's hash is sent as both the tenant and
                // employee password; other employees reuse the stored tenant password.
                if (employeeCode == "0000")
                {
                    tenantPassword = employeePassword = Md5Utils.Md5Encrypt(PasswordBox1.Password);
                }
                else
                {
                    tenantPassword = SystemParam.Get("password");
                    employeePassword = Md5Utils.Md5Encrypt(PasswordBox1.Password);
                }

                // Device is "P@" followed by the cached "mac" value from t_system_param.
                var tenantAuth = new TenantAuth
                {
                    Username = TenantInfoCache.TenantInfo.Username,
                    EmployeeCode = employeeCode,
                    Password = tenantPassword,
                    EmployeePassword = employeePassword,
                    Device = "P@" + ParamCacheUtils.Get("mac", "t_system_param")
                };

                // The loading window is hidden again in the finally block, so it is closed on
                // every return path and on exceptions.
                LoadingWindow.Current.Show(this);
                var result = await Task.Run(() =>
                {
                    // The HTTP call and SQLite writes run on a worker thread so the UI stays
                    // responsive; the captured employee and tenantAuth are read there, not the
                    // controls.
                    var login = ByHttpClient.Post<TenantLoginRes>("/tenant/client/employee/login", tenantAuth);
                    if (login.Code == "1")
                    {
                        // 保存认证信息
                        var td = login.Data;
                        // The server's LoginTime is preferred; if Data is null or its LoginTime is
                        // blank, the response's SysTime is used.
                        SystemParam.Set("login_time", td != null && !string.IsNullOrWhiteSpace(td.LoginTime) ? td.LoginTime : login.SysTime);
                        SystemParam.Set("password", tenantPassword);
                        var emp = new Employee
                        {
                            Id = employee.Id,
                            Password = tenantAuth.EmployeePassword
                        };
                        // Permission is written only when Data is present, and a blank permission
                        // is stored as an empty string.
                        if ((td != null))
                        {
                            if (string.IsNullOrWhiteSpace(td.Permission))
                            {
                                emp.Permission = "";
                            }
                            else
                            {
                                emp.Permission = td.Permission;
                            }
                        }
                        SqliteHelper.Instance.Update(emp);


                    }
                    return login;
                });
                var tenantLoginRes = result;
                LoadingWindow.Current.Hide();
                // Every failure code returns before the shift insert and employee switch below, so
                // local state keeps the previous employee.
                if (tenantLoginRes.Code != "1")
                {
                    // The current employee stays on duty, so the shift keeps its start time.
                    SystemParam.Set("login_time", loginTime);
                    // This code restarts the sale window with cleared data rather than showing a
                    // message.
                    if (tenantLoginRes.Code == "account_clear.000001")
                    {
                        // 账号需要重新配置，重新翻到第一页
                        SaleWindow.Current.ClearDataAndRestart();
                        return;
                    }

                    if (tenantLoginRes.Code == "RequestTimeout")
                    {
                        ByHttpClient.HandleErrorMessage(tenantLoginRes, this, shadowInOwner: false);
                        return;
                    }
                    else if (tenantLoginRes.Code == "login.000003")
                    {
                        var messageWindow1 = new MessageWindow("账户异常  请联系管理员登录！", false, false, this, MessageType.Info);
                        messageWindow1.ShowDialog(false, true);
                        PasswordBox1.Password = "";
                        PasswordBox1.Focus();
                        return;
                    }
                    else
                    {
                        var messageWindow1 = new MessageWindow(tenantLoginRes.Message, false, false, this, MessageType.Info);
                        messageWindow1.ShowDialog(false, true);
                        PasswordBox1.Password = "";
                        PasswordBox1.Focus();
                        return;
                    }
                }

                // Reached only when Code is "1", because every other code returned above.
                if (tenantLoginRes.Code == "1" && currentShift != null)
                {
                    SqliteHelper.Instance.Insert(currentShift);
                    // The upload runs without being awaited, so DoClose does not wait for it.
                    Task.Run(ShiftService.UploadShift);
                }
                // The employee is reloaded from the local database so the cache picks up the
                // password and permission saved during login.
                TenantInfoCache.Employee = EmployeeService.SelectById(employee.Id);
                SystemParam.Set("employee_id", employee.Id);
                SystemParam.Set("employee_code", employeeCode);
                SaleWindow.Current.ResetEmployeeInfo();
                DoClose();
            }
            finally
            {
                LoadingWindow.Current.Hide();
                _isOnLogin = false;
            }
        }
        public void ShowDialog()
        {
            // Clicking the shade outside the dialog closes it the same way Escape does.
            _shadeWindow = new ShadeWindow();
            _shadeWindow.MouseLeftButtonUp += (args, sender) =>
            {
                DoClose();
            };
            _shadeWindow.Owner = Owner;
            _shadeWindow.Show();
            // After this, Owner is the shade window and Owner.Owner is the caller's window, which
            // DoClose depends on.
            Owner = _shadeWindow;
           
            
            Show();
        }

        private void DoClose()
        {
            // The caller's window is activated before closing so focus returns to it rather than
            // to another application.
            var ownerOwn = Owner.Owner;
            if (ownerOwn != null)
            {
                ownerOwn.Activate();
            }
            Close();
            // Owner is the shade window here, so closing it removes the overlay along with this
            // dialog.
            Owner.Close(); 
        }
    }
}
