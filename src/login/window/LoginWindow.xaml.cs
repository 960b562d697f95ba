/*
 * Runs the shop's sign-in in two stages: first a tenant (shop account) login by SMS captcha,
 * username and password, or a scanned QR code, then an employee login that syncs data and opens
 * the sale window. Window_Loaded picks the starting stage from whether tenant info is already
 * cached. Mode flags on the shared LoginModel gate every async step, so switching forms also ends
 * the QR polling loop. A tenant login wipes local data, stores the device identity and syncs; an
 * employee login posts its credentials, falls back to a local password check on timeout, syncs,
 * then calls GotoHomePage. The window also sizes itself, publishes app-wide font and margin
 * resources, and handles upgrade demands and MQTT refreshes of the employee list.
 */
using System;
using System.IO;
using System.Threading;
using BririRia.app;
using BririRia.common;
using BririRia.common.cache;
using BririRia.common.interval;
using BririRia.common.utils;
using BririRia.confirm.window;
using BririRia.employee.model;
using BririRia.employee.service;
using BririRia.login.model;
using BririRia.result;
using BririRia.sale.window;
using BririRia.shift.service;
using BririRia.sync.service;
using BririRia.system.model;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using BririRia.pending.service;
using BririRia.print.model;
using BririRia.tenant.model;
using BririRia.upgrade;

namespace BririRia.login.window
{
    /// <summary>
    /// LoginWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LoginWindow
    {
        /// <summary>
        /// 缓存当前窗体
        /// </summary>
        public static LoginWindow Current;

        /// <summary>
        /// 是否只允许管理员登录(员工登录时使用)
        /// </summary>
        private bool _isOnlyAdminCanLogin;

        /// <summary>
        /// Mac地址
        /// </summary>
        private string _mac;

        /// <summary>
        /// 标识员工已登录
        /// </summary>
        private volatile bool _login;

        /// <summary>
        /// 观察员工信息
        /// </summary>
        private readonly ObservableCollection<Employee> _observedEmployee = new ObservableCollection<Employee>();

        /// <summary>
        /// 登录模型
        /// </summary>
        private readonly LoginModel _loginModel = new LoginModel();

        /// <summary>
        /// MessageWindow
        /// </summary>
        private MessageWindow _messageWindow;

        /// <summary>
        /// 标识正在获取验证码
        /// </summary>
        private volatile bool _retrievingCaptcha;

        /// <summary>
        /// CaptchaId
        /// </summary>
        private string _captchaId;

        /// <summary>
        /// 获取验证码计时器
        /// </summary>
        private DispatcherTimer _timer;

        /// <summary>
        /// 构造
        /// </summary>
        public LoginWindow()
        {
            InitializeComponent();
            //-------尺寸与背景-------
            double sysWidth = SystemParameters.PrimaryScreenWidth;
            double sysHeight = SystemParameters.PrimaryScreenHeight;
            // The width is 64% of the screen and the height keeps a 3:2 ratio; on 1920×1080 that
            // gives Width 1228.8 and Height 819.2, which is under the 972 cap.
            Width = sysWidth * 0.64; //尺寸是全屏64%
            Height = Width * 2 / 3;
            // On short screens the height is capped at 90% and the width is recomputed to keep
            // 3:2; on 1280×600, Height 546.1 exceeds 540, so Height becomes 540 and Width 810.
            if (Height > sysHeight * 0.9)
            {
                Height = sysHeight * 0.9;
                Width = Height * 3 / 2;
            }
            // Centres the window on the primary screen; in the 1920×1080 case Left is 345.6 and
            // Top is 130.4.
            Left = (sysWidth - Width) / 2;
            Top = (sysHeight - Height) / 2;
            var bi = new BitmapImage();
            bi.BeginInit();
            bi.UriSource = new Uri("pack://application:,,,/Resources/background/1920/login.jpg"); //默认使用高清背景
            // Decoding at the window's own size keeps the bitmap small instead of holding the full
            // source image; the casts truncate, so 1228.8 becomes 1228.
            bi.DecodePixelWidth = (int)Width;
            bi.DecodePixelHeight = (int)Height;
            bi.EndInit();
            // Freezing makes the bitmap read-only, so WPF can share it through the brush without
            // tracking changes.
            bi.Freeze();
            Background = new ImageBrush(bi);
            // The static Current lets code outside the window reach this instance. GotoHomePage
            // sets it back to null and clears IsLoginWindowOn, which is set on the next line.
            Current = this;
            ClearUtils.IsLoginWindowOn = true;
        }

        /// <summary>
        /// Loaded
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // ShowLoading and the many Hide calls all dereference LoadingWindow.Current, so one is
            // constructed here when Current is null.
            if (LoadingWindow.Current == null)
            {
                new LoadingWindow();
            }

            TimeInterval.GetInstance().Start();
            MainPanel.DataContext = _loginModel;
            // This subscription lets MQTT pushes refresh the employee list while the window is
            // open; GotoHomePage removes it before closing.
            ByMqttClient.MessageDealer += MqttMsgReceived;
            EmployeeComboBox.ItemsSource = _observedEmployee;

            // With tenant info cached, the tenant stage is skipped: the employee list is filled,
            // the last shift is saved, MQTT connects with the tenant id, and QR login is offered.
            // Without it, the captcha tenant form is shown instead.
            if (TenantInfoCache.TenantInfo != null)
            {
                _loginModel.IsQrLogin = true;
                ResetEmployeeSource();
                ShiftService.SaveLastShift();
                // The connect runs on a worker thread so a slow broker does not hold up window
                // loading.
                Task.Run(() =>
                {
                    ByMqttClient.Connect(Convert.ToString(TenantInfoCache.TenantInfo.TenantId));
                });
                // For the hard-coded trial username the employee form is prefilled with a fixed
                // password and its inputs are locked, so only the login button is needed;
                // QrCodeLogin_Click also returns early for this name.
                if (string.Equals(TenantInfoCache.TenantInfo.Username, "czb123456")) //试用商户直接员工登录
                {
                    _loginModel.IsEmployeeLogin = true;
                    PasswordTextBox.Password = "123456";
                    PasswordTextBox.IsEnabled = false;
                    EmployeeComboBox.IsEnabled = false;
                    LoginButton.Focus();
                }
                else QrCodeLogin_Click(null, null);
            }
            else
            {
                _loginModel.IsCaptchaLogin = true;
                MobilePhoneTextBox.Focus();
            }

            // Besides sizing fonts, this publishes the app-wide background brush and the layout
            // resources that later windows look up.
            CalculateFontSize();
        }

        /// <summary>
        /// 加载二维码
        /// </summary>
        private async void LoadQrCode()
        {
            // Every entry rechecks IsQrLogin, so switching to another form stops both the retry
            // loop below and the ticket polling in DoLoginCheck.
            if (!_loginModel.IsQrLogin) return;

            // The device string is "P@" plus the stored mac, the same form the captcha, username
            // and employee logins send.
            _mac = ParamCacheUtils.Get("mac", "t_system_param");
            var queryParam = "&tenantType=2&device=P@" + _mac + "&username=" + TenantInfoCache.TenantInfo.Username;
            // The request runs on the thread pool. The await resumes on the UI thread, so the
            // image control can be set directly afterwards.
            Result<ClientLoginInfo> result = await Task.Run(delegate
            {
                return ByHttpClient.GetWithoutToken<ClientLoginInfo>(ByHttpClient.MakeClientLoginUrl("/tenant/login/qrcode?size=400" + queryParam));
            });

            // Checked again after the await because the user may have switched forms while the
            // request ran. A null result ends the loop without a retry.
            if (_loginModel.IsQrLogin && result != null)
            {
                if (result.Code == "1")
                {
                    // A success that lacks a ticket or an image drops back to the password form
                    // rather than polling.
                    if (result.Data == null || string.IsNullOrWhiteSpace(result.Data.Ticket) || string.IsNullOrWhiteSpace(result.Data.ImageBase64))
                    {
                        new MessageWindow("请使用密码登录！", false, false, this, MessageType.Info).ShowDialog(true, true);
                        PasswordLogin_Click(null, null);
                        return;
                    }
                    var imageBase64 = result.Data.ImageBase64; 
                    // Drops any data-URI header up to the first comma, so
                    // "data:image/png;base64,AAAA" becomes "AAAA". With no comma, IndexOf returns
                    // -1 and the whole string is kept.
                    var base64Trim = imageBase64.Substring(imageBase64.IndexOf(",") + 1); 
                    var imageBytes = Convert.FromBase64String(base64Trim); 
                    var bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit(); 
                    // The stream is not disposed: without BitmapCacheOption.OnLoad the image may
                    // still read from it after EndInit.
                    bitmapImage.StreamSource = new MemoryStream(imageBytes); 
                    bitmapImage.EndInit();
                    LoginQrCodeImage.Source = bitmapImage; 
                    // Polling starts with this ticket. DoLoginCheck and WaitAndRedoLoginCheck call
                    // each other every 2.5 s until the code is scanned or the form changes.
                    DoLoginCheck(result.Data.Ticket);
                }
                else
                {
                    // An upgrade reply opens the download page and closes the app. Any other
                    // failure waits 2.5 s and fetches a new code.
                    if (DealUpgrade(new Result<object>
                    {
                        Code = result.Code,
                        Message = result.Message,
                        Others = result.Others
                    })) return;

                    // The wait runs on a pool thread, so the UI thread stays free for the 2.5 s.
                    await Task.Run(delegate { Thread.Sleep(2500); });
                    // The recursive call is not awaited; because the method is async void it
                    // returns at its first await, so repeated retries do not deepen the stack.
                    LoadQrCode();
                }
            }
        }

        /// <summary>
        /// 操作登录检查
        /// </summary>
        /// <param name="ticket">票据</param>
        private async void DoLoginCheck(string ticket)
        {
            // The result stays null only when QR mode is off; the second check then skips all
            // handling.
            Result<ClientLoginInfo> result = null;
            if (_loginModel.IsQrLogin)
            {
                result = await Task.Run(delegate
                {
                    return ByHttpClient.GetWithoutToken<ClientLoginInfo>(ByHttpClient.MakeClientLoginUrl("/tenant/qrcode/login/check?ticket=" + ticket));
                });
            }

            // Rechecked after the await: if the user left QR mode while the check ran, this ticket
            // is dropped and polling stops.
            if (_loginModel.IsQrLogin)
            {
                if (result.Code == "1")
                {
                    //-------1:扫码后使用员工账户登录pos   2:未扫码   3:扫描后使用商户账户登录pos   9:商户账户在线登录pos-------
                    var clientLoginInfo = result.Data;
                    if (clientLoginInfo?.LoginState == null)
                    {
                        new MessageWindow("请使用密码登录！", false, false, this, MessageType.Info).ShowDialog(true, true);
                        PasswordLogin_Click(null, null);
                    }
                    else if (clientLoginInfo.LoginState == 9)
                    {
                        // State 9 shows the account-cleared message, stops background work through
                        // ClearUtils.StopAll and resets to the captcha tenant form.
                        new MessageWindow("账户已清空  请重新登录！", false, false, this, MessageType.Info).ShowDialog(false, true);
                        ClearUtils.StopAll();
                        GotoTenantLogin();
                    }
                    else if (clientLoginInfo.LoginState == 1)
                    {
                        // State 1 needs an employee id, a token and a login time; if any is blank,
                        // the password form is used instead.
                        if (string.IsNullOrWhiteSpace(clientLoginInfo.EmployeeId) || string.IsNullOrWhiteSpace(clientLoginInfo.Token) || string.IsNullOrWhiteSpace(clientLoginInfo.LoginTime))
                        {
                            new MessageWindow("请使用密码登录！", false, false, this, MessageType.Info).ShowDialog(true, true);
                            PasswordLogin_Click(null, null);
                            return;
                        }

                        //------------直接进入首页------------
                        DoEmployeeLoginFromClient(clientLoginInfo);
                    }
                    else if (clientLoginInfo.LoginState == 2)
                    {
                        // State 2 fetches a fresh QR code and ticket through LoadQrCode rather
                        // than polling the old ticket again.
                        LoadQrCode();
                    }
                    else if (clientLoginInfo.LoginState == 3)
                    {
                        // State 3 keeps polling the same ticket after the usual wait.
                        WaitAndRedoLoginCheck(ticket);
                    }
                    else
                    {
                        new MessageWindow("请使用密码登录！", false, false, this, MessageType.Info).ShowDialog(true, true);
                        PasswordLogin_Click(null, null);
                    }
                }
                else
                {
                    // A failed check first tests for a forced upgrade; otherwise the same ticket
                    // is polled again after 2.5 s.
                    if (DealUpgrade(new Result<object> //检查应用升级
                    {
                        Code = result.Code,
                        Message = result.Message,
                        Others = result.Others
                    })) return;
                    WaitAndRedoLoginCheck(ticket);
                }
            }
        }

        /// <summary>
        /// 二维码扫描验证成功 直接进入首页
        /// </summary>
        private async void DoEmployeeLoginFromClient(ClientLoginInfo clientLoginInfo)
        {
            try
            {
                // The login time from the scan is kept for login_time and for GotoHomePage, which
                // also uses it to prune expired exports.
                var loginTime = clientLoginInfo.LoginTime;
                ShowLoading();
                // The token returned by the scan is handed to the HTTP client before the sync
                // below runs.
                ByHttpClient.ResetToken(clientLoginInfo.Token);

                // The worker returns local codes: 1 for success, 2 when the sync fails or the
                // employee is not found locally, 5 when the account was cleared.
                int result = await Task.Run(delegate
                {
                    // Per its handling here, DoSync returns 0 on failure and 2 when the account
                    // has been cleared; any other value counts as success.
                    byte syncDataResult = SyncService.DoSync(false);
                    if (syncDataResult == 0)
                    {
                        return 2; //同步数据失败  
                    }

                    if (syncDataResult == 2)
                    {
                        ClearUtils.StopAll();
                        return 5; //账户清空
                    }

                    // The lookup runs after the sync, so it reads the freshly synced table. A
                    // missing employee is treated like a failed sync.
                    Employee employeeInfo = EmployeeService.SelectById(clientLoginInfo.EmployeeId);
                    if (employeeInfo == null)
                    {
                        return 2; //同步数据失败  
                    }

                    // The permission string from the scan replaces whatever the local record holds
                    // before the employee is cached and saved.
                    employeeInfo.Permission = clientLoginInfo.Permission;
                    TenantInfoCache.Employee = employeeInfo;
                    SystemParam.Set("employee_id", employeeInfo.Id);
                    SystemParam.Set("employee_code", employeeInfo.EmployeeCode);
                    SystemParam.Set("login_time", loginTime);
                    return 1;
                });

                // The loading overlay is hidden before any message box appears; the finally block
                // hides it again on the exception path.
                LoadingWindow.Current.Hide();
                if (result == 1)
                {
                    // MQTT is reconnected on a worker thread so opening the sale window is not
                    // delayed.
                    Task.Run(delegate { ByMqttClient.Connect(null); });
                    GotoHomePage(loginTime);
                }
                else if (result == 5)
                {
                    // A cleared account empties every input, lifts the admin-only restriction and
                    // returns to the captcha form, the same reset GotoTenantLogin performs.
                    new MessageWindow("账户已清空  请重新登录！", false, false, this, MessageType.Info).ShowDialog(true, true);
                   
                    MobilePhoneTextBox.Text = "";
                    PasswordTextBox.Password = "";
                    UsernameTextBox.Text = "";
                    CaptchaTextBox.Text = "";
                    _isOnlyAdminCanLogin = false;
                    _loginModel.IsCaptchaLogin = true;
                    MobilePhoneTextBox.Focus();
                }
                else if (result == 2)
                {
                    // After a failed sync the QR code is reloaded, so the cashier can scan again.
                    new MessageWindow("登录失败  请稍后重试！", false, false, this, MessageType.Info).ShowDialog(true, true);
                    LoadQrCode();
                }
            }
            finally
            {
                LoadingWindow.Current.Hide(); //loading可能已经显示，关闭之
            }
        }

        /// <summary>
        /// 等待并重做登录检查
        /// </summary>
        /// <param name="ticket">票据</param>
        private async void WaitAndRedoLoginCheck(string ticket)
        {
            // The mode is checked before and after the wait, so leaving QR mode during the 2.5 s
            // stops the polling.
            if (_loginModel.IsQrLogin)
            {
                await Task.Run(delegate { Thread.Sleep(2500); });
            }

            if (_loginModel.IsQrLogin)
            {
                DoLoginCheck(ticket);
            }
        }

        /// <summary>
        /// 登录按钮
        /// </summary>
        private void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The flag blocks re-entry, for example from Enter in the password box. The
                // finally block clears it as soon as the chosen async void method returns, which
                // happens at that method's first await.
                if (_login) return;
                _login = true;

                // The flags are checked in order; when none of the three is set, as in QR mode,
                // the click does nothing.
                if (_loginModel.IsCaptchaLogin) DoCaptchaLogin();
                else if (_loginModel.IsUsernameLogin) DoUsernameLogin();
                else if (_loginModel.IsEmployeeLogin) DoEmployeeLogin();
            }
            finally
            {
                _login = false;
            }
        }

        /// <summary>
        /// 验证码登录
        /// </summary>
        private async void DoCaptchaLogin(string password = null)
        {
            // The optional password is passed only by the SetPasswordWindow callback, after the
            // server answers login.100001.
            var mobilePhone = MobilePhoneTextBox.Text;
            if (string.IsNullOrWhiteSpace(mobilePhone))
            {
                new MessageWindow("请输入手机号！", false, false, this, MessageType.Info).ShowDialog(true, true);
                MobilePhoneTextBox.Focus();
                return;
            }
            if (!InputCheck.MobilePhoneCheck(mobilePhone))
            {
                new MessageWindow("请输入正确的手机号！", false, false, this, MessageType.Info).ShowDialog(true, true);
                MobilePhoneTextBox.Focus();
                return;
            }
            if (string.IsNullOrWhiteSpace(CaptchaTextBox.Text))
            {
                new MessageWindow("请输入验证码！", false, false, this, MessageType.Info).ShowDialog(true, true);
                CaptchaTextBox.Focus();
                return;
            }
            // A code shorter than four characters is rejected locally without a request.
            if (CaptchaTextBox.Text.Length < 4)
            {
                new MessageWindow("验证码错误！", false, false, this, MessageType.Info).ShowDialog(true, true);
                CaptchaTextBox.Focus();
                return;
            }
            // _captchaId is set only by a successful captcha request, so logging in before
            // requesting a code stops here.
            if (string.IsNullOrWhiteSpace(_captchaId))
            {
                new MessageWindow("验证码错误！", false, false, this, MessageType.Info).ShowDialog(true, true);
                return;
            }


            Result<TenantLoginRes> result = null;
            try
            {
                ShowLoading();

                // The mac is read before the request because DealTenantLoginRes wipes local data
                // and then writes this value back.
                var mac = SystemParam.Get("mac");
                TenantAuth tenantAuth = new TenantAuth
                {
                    MobilePhone = MobilePhoneTextBox.Text.Trim(), 
                    CaptchaId = _captchaId, 
                    Captcha = CaptchaTextBox.Text.Trim(), 
                    Device = "P@" + mac
                };
                if (!string.IsNullOrWhiteSpace(password))
                {
                    tenantAuth.Password = password;
                }

                // The post and DealTenantLoginRes, including the database wipe and the sync, all
                // run off the UI thread.
                result = await Task.Run(delegate
                {
                    Result<TenantLoginRes> res = ByHttpClient.Post<TenantLoginRes>("/tenant/client/captcha/login", tenantAuth);
                    // No password is passed here, so DealTenantLoginRes saves the admin employee's
                    // password as the tenant password.
                    return DealTenantLoginRes(res, null, mac);
                });
                LoadingWindow.Current.Hide();
            }
            finally
            {
                // DealTenantLogin sits in finally, so it runs even when the request throws; the
                // result is then still null, and it returns at once.
                LoadingWindow.Current.Hide();
                DealTenantLogin(result);
            }
        }

        /// <summary>
        /// 账户登录
        /// </summary>
        private async void DoUsernameLogin()
        {
            // Both fields are required before any request is sent; the first empty one gets focus.
            if (string.IsNullOrWhiteSpace(UsernameTextBox.Text))
            {
                new MessageWindow("请输入账号！", false, false, this, MessageType.Info).ShowDialog(true, true);
                UsernameTextBox.Focus();
                return;
            }
            if (string.IsNullOrWhiteSpace(PasswordTextBox.Password))
            {
                new MessageWindow("请输入密码！", false, false, this, MessageType.Info).ShowDialog(true, true);
                PasswordTextBox.Focus();
                return;
            }
            
            Result<TenantLoginRes> result = null;
            try
            {
                ShowLoading();

                var mac = SystemParam.Get("mac");
                // The password is MD5-hashed before sending, and this same hash is what
                // DealTenantLoginRes saves as "password".
                TenantAuth tenantAuth = new TenantAuth
                {
                    Username = UsernameTextBox.Text,
                    Password = Md5Utils.Md5Encrypt(PasswordTextBox.Password),
                    Device = "P@" + mac
                };

                result = await Task.Run(delegate
                {
                    Result<TenantLoginRes> res = ByHttpClient.Post<TenantLoginRes>("/tenant/client/login", tenantAuth);
                    return DealTenantLoginRes(res, tenantAuth.Password, mac);
                });
                LoadingWindow.Current.Hide();
                // Unlike the captcha path, this call is inside try, so an exception during the
                // request skips it.
                DealTenantLogin(result);
            }
            finally
            {
                LoadingWindow.Current.Hide();
            }
        }

        /// <summary>
        /// 处理租户登录结果
        /// </summary>
        private Result<TenantLoginRes> DealTenantLoginRes(Result<TenantLoginRes> res, string password, string mac)
        {
            // Runs on the worker thread. Only a "1" reply is processed; every other reply is
            // returned unchanged for DealTenantLogin.
            if (res.Code == "1")
            {
                TenantLoginRes loginRes = res.Data;
                // Without an openId or a device code, the reply becomes a failure with code "0"
                // before any local data is touched.
                if (loginRes == null || string.IsNullOrWhiteSpace(loginRes.OpenId) || string.IsNullOrWhiteSpace(loginRes.DeviceCode))
                {
                    res.Code = "0";
                    res.Message = "缺少返回信息\r\n请联系管理员！";
                    return res;
                }

                // Local tables and the parameter cache are wiped first. The mac read earlier and
                // the new identity values are then written back before the sync runs.
                SqliteHelper.Instance.DropAllData();
                ParamCacheUtils.Clear();
                SystemParam.Set("mac", mac);
                SystemParam.Set("tenant_open_id", loginRes.OpenId);
                SystemParam.Set("device_code", loginRes.DeviceCode);
                // A failed sync turns the reply into code "5". DealTenantLogin has no special case
                // for it, so it shows the message and clears the password box.
                byte syncDataResult = SyncService.DoSync(false);
                if (syncDataResult == 0)
                {
                    return new Result<TenantLoginRes> { Code = "5", Message = "同步数据失败  请稍后重试！" };
                }

                // The username is taken from TenantInfoCache after the sync, not from the form.
                SystemParam.Set("username", TenantInfoCache.TenantInfo.Username);
                if (!string.IsNullOrWhiteSpace(password))
                {
                    SystemParam.Set("password", password);
                }
                else
                {
                        //---------时间比较早   兼容老版本续费或更换密码情况下需至客户端登录租户账户的情况-------
                        Employee employee = EmployeeService.SelectEmployeeByCode("0000");
                        // This admin password hash is what DoEmployeeLogin later sends as the
                        // tenant password for non-admin employees when no password was saved.
                        SystemParam.Set("password", employee.Password);
                }
            }

            return res;
        }

        /// <summary>
        /// 处理升级
        /// </summary>
        private bool DealUpgrade(Result<object> result)
        {
            // Only code "upgrade.000000" counts as an upgrade. Returning true tells every caller
            // to stop its own handling.
            if (result != null && result.Code == "upgrade.000000") //有升级
            {
                string msg = result.Message;
                if (string.IsNullOrWhiteSpace(msg))
                {
                    msg = "发现新版本，请升级！";
                }
                new MessageWindow(msg, false, false, this, MessageType.Info).ShowDialog(true, true);
                try
                {
                    // The default page is used unless Others carries an http or https appPath; a
                    // value that is not a string becomes null through as, and IsWebUrl rejects it.
                    string appPath = "https://www.pos-vendor.example";
                    if (result.Others != null && result.Others.ContainsKey("appPath"))
                    {
                        appPath = result.Others["appPath"] as string;
                        if (!IsWebUrl(appPath))
                        {
                            appPath = "https://www.pos-vendor.example";
                        }
                    }

                    // The Closing handler is removed first, so DoClose shuts the app without the
                    // confirm dialog.
                    Process.Start(appPath);
                    Closing -= LoginWindow_OnClosing;
                    DoClose();
                }
                catch (Exception e)
                {
                    // If opening the page fails, the error is logged and the window stays open,
                    // but true is still returned.
                    App.log.Error(e.Message);
                    App.log.Error(e.StackTrace);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// 是否为http/https网址
        /// </summary>
        internal static bool IsWebUrl(string url)
        {
            // Only absolute http or https URIs pass: a bare host name with no scheme is not
            // absolute, and a file: URI fails the scheme test.
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri)
                   && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// 处理租户登录
        /// </summary>
        private void DealTenantLogin(Result<TenantLoginRes> result)
        {
            // A null result means the captcha request threw before a result was assigned.
            if (result == null) return;

            if (result.Code != "1")
            {
                if (DealUpgrade(new Result<object>
                {
                    Code = result.Code,
                    Message = result.Message,
                    Others = result.Others
                })) return;

                // For login.100001 a password dialog collects a password and retries the captcha
                // login with it, reusing the mobile number, captcha id and code still held by the
                // form.
                if (result.Code == "login.100001") //当前用户已被其他设备绑定  你已开通其他账户是否修改账户登录
                {
                    new SetPasswordWindow(this, (p) => { DoCaptchaLogin(p); }).ShowDialog(true);
                    return;
                }

                new MessageWindow(result.Message, false, false, this, MessageType.Info).ShowDialog(true, true);
                // A wrong SMS code (login.100000) returns to the captcha form; every other failure
                // clears the password box.
                if (result.Code == "login.100000") //手机验证码有误
                {
                    _loginModel.IsCaptchaLogin = true;
                    MobilePhoneTextBox.Focus();
                }
                else
                {
                    PasswordTextBox.Password = "";
                    PasswordTextBox.Focus();
                }
            }
            else
            {
                // On success the window moves to the employee stage with the admin code "0000"
                // selected, which overrides the selection made by ResetEmployeeSource.
                ResetEmployeeSource();
                PasswordTextBox.Password = "";
                EmployeeComboBox.SelectedValue = "0000";
                PasswordTextBox.Focus();
                _loginModel.IsEmployeeLogin = true;

                if (string.Equals(TenantInfoCache.TenantInfo.Username, "czb123456")) //试用商户直接员工登录
                {
                    PasswordTextBox.Password = "123456";
                    EmployeeComboBox.IsEnabled = false;
                    PasswordTextBox.IsEnabled = false;
                    LoginButton.Focus();
                }

                // The logout call and the MQTT connect run together on a worker thread after the
                // form has switched.
                Task.Run(delegate //谁登录了就清空下之前的其他登录
                {
                    ByHttpClient.SendWithoutResponse("/tenant/logout", null, "POST");
                    ByMqttClient.Connect(null);
                });
            }
        }

        /// <summary>
        /// 显示loading
        /// </summary>
        private void ShowLoading()
        {
            // The overlay is restored to Normal first, so the bounds copied from this window apply
            // to a restored window that then covers it exactly.
            LoadingWindow.Current.WindowState = WindowState.Normal;
            LoadingWindow.Current.Left = Left;
            LoadingWindow.Current.Top = Top;
            LoadingWindow.Current.Width = Width;
            LoadingWindow.Current.Height = Height;
            LoadingWindow.Current.Show(this);
        }

        /// <summary>
        /// 员工登录
        /// </summary>
        private async void DoEmployeeLogin()
        {
            // Only the password is checked; the combo box always holds a selection after
            // ResetEmployeeSource.
            if (string.IsNullOrWhiteSpace(PasswordTextBox.Password))
            {
                new MessageWindow("请输入密码！", false, false, this, MessageType.Info).ShowDialog(true, true);
                PasswordTextBox.Focus();
                return;
            }

            // login_time is cleared before the request and set again only on success.
            SystemParam.Set("login_time", "");

            //---输入-----
            Employee employee = (Employee)EmployeeComboBox.SelectedItem;
            // SelectedValue holds the employee code, which the "0000" tests below compare against.
            string employeeCode = (string)EmployeeComboBox.SelectedValue;
            string tenantPassword, employeePassword;
            // For the admin, the typed password serves as both the tenant and the employee
            // password. Other employees use the saved tenant password, or the admin record's
            // password when none was saved.
            if (employeeCode == "0000")
            {
                employeePassword = tenantPassword = Md5Utils.Md5Encrypt(PasswordTextBox.Password);
            }
            else
            {
                tenantPassword = SystemParam.Get("password");
                if (string.IsNullOrWhiteSpace(tenantPassword))
                {
                    var adminEm = EmployeeService.SelectEmployeeByCode("0000");
                    tenantPassword = adminEm.Password;
                }
                employeePassword = Md5Utils.Md5Encrypt(PasswordTextBox.Password);
            }

            // The device string uses ParamCacheUtils here, while the tenant logins read the mac
            // through SystemParam.
            var tenantAuth = new TenantAuth
            {
                Username = SystemParam.Get("username"),
                Password = tenantPassword,
                EmployeeCode = employeeCode,
                EmployeePassword = employeePassword,
                Device = "P@" + ParamCacheUtils.Get("mac", "t_system_param")
            };

            try
            {
                ShowLoading();

                //---响应-----
                Result<TenantLoginRes> result = await Task.Run(delegate
                {
                    Result<TenantLoginRes> res = ByHttpClient.Post<TenantLoginRes>("/tenant/client/employee/login", tenantAuth);
                    var syncData = false;
                    if (res.Code == "1")
                    {
                        var data = res.Data;
                        // The server's LoginTime is used when present; otherwise SysTime from the
                        // reply is used.
                        SystemParam.Set("login_time", data != null && !string.IsNullOrWhiteSpace(data.LoginTime) ? data.LoginTime : res.SysTime);
                        SystemParam.Set("password", tenantPassword);
                        // A partial record with the id, the new password hash and the permission
                        // is written to SQLite, which is what makes the offline timeout check
                        // possible later.
                        var em = new Employee
                        {
                            Id = employee.Id, 
                            Password = tenantAuth.EmployeePassword
                        };
                        if (data != null)
                        {
                            // When data is present, an empty permission is stored as ""; when data
                            // is null, Permission keeps its default.
                            if (string.IsNullOrWhiteSpace(data.Permission))
                            {
                                em.Permission = "";
                            }
                            else
                            {
                                em.Permission = data.Permission;
                            }
                        }
                        SqliteHelper.Instance.Update(em);
                        syncData = true;
                    }
                    else if (res.Code == "RequestTimeout") //---------检查网络中断---------
                    {
                        // On a timeout the login proceeds offline only when the typed hash matches
                        // the locally stored password hash.
                        if (employee.Password == tenantAuth.EmployeePassword) //-------本地检查通过----------
                        {
                            syncData = true;
                        }
                    }

                    if (syncData)
                    {
                        //---同步数据--
                        byte syncDataResult = SyncService.DoSync(false);
                        // A sync result of 2 turns the reply into code "5". A failed sync (0) is
                        // not reported, and the login continues.
                        if (syncDataResult == 2)
                        {
                            ClearUtils.StopAll();
                            res.Code = "5";
                        }
                    }

                    return res;
                });

                // Loading is hidden before the upgrade check and the message boxes, which run on
                // the UI thread.
                LoadingWindow.Current.Hide();
                //---处理-----
                if (DealUpgrade(new Result<object>
                {
                    Code = result.Code,
                    Message = result.Message,
                    Others = result.Others
                })) return;

                switch (result.Code)
                {
                    // account_clear.000001 stops background work and resets to the captcha form
                    // before telling the user.
                    case "account_clear.000001":
                        ClearUtils.StopAll();
                        GotoTenantLogin();
                        new MessageWindow("账户已清空  请重新登录！", false, false, this, MessageType.Info).ShowDialog(true, true);
                        return;
                    case "RequestTimeout":
                    {
                        // A timeout with a mismatched hash counts as a wrong password; a match
                        // falls through to the home page.
                        if (employee.Password != tenantAuth.EmployeePassword)
                        {
                            PasswordTextBox.Password = "";
                            new MessageWindow("密码不正确！", false, false, this, MessageType.Info).ShowDialog(true, true);
                            PasswordTextBox.Focus();
                            return;
                        }
                        break;
                    }
                    case "login.000003": //-----"账户异常  请联系店长登录"-----
                        new MessageWindow("账户异常  请联系管理员登录！", false, false, this, MessageType.Info).ShowDialog(true, true);

                        // login.000003 limits the list to the admin. The flag persists, so later
                        // MQTT refreshes keep the list admin-only until GotoTenantLogin or a
                        // cleared account resets it.
                        _isOnlyAdminCanLogin = true;
                        Employee em = null;
                        foreach (Employee e in _observedEmployee)
                        {
                            if (e.EmployeeCode == "0000")
                            {
                                em = e;
                                break;
                            }
                        }
                        _observedEmployee.Clear();
                        _observedEmployee.Add(em);
                        EmployeeComboBox.SelectedValue = "0000";
                        PasswordTextBox.Password = "";
                        PasswordTextBox.Focus();
                        return;
                    // Code "5" is the local code set when the sync reported a cleared account.
                    case "5":
                    {
                        ClearUtils.StopAll();
                        GotoTenantLogin();
                        new MessageWindow("账户已清空  请重新登录！", false, false, this, MessageType.Info).ShowDialog(true, true);
                        return;
                    }
                    default:
                        // Any remaining code other than "1" shows the server's message and clears
                        // the password box.
                        if (result.Code != "1")
                        {
                            PasswordTextBox.Password = "";
                            new MessageWindow(result.Message, false, false, this, MessageType.Info).ShowDialog(true, true);
                            PasswordTextBox.Focus();
                            return;
                        }
                        break;
                }

                //-----登录与同步数据全部成功-----
                SystemParam.Set("employee_id", employee.Id);
                // The employee is reloaded from the database after the update and the sync, so the
                // cached copy carries the new permission.
                SystemParam.Set("employee_code", employeeCode);
                TenantInfoCache.Employee = EmployeeService.SelectById(employee.Id);
                GotoHomePage(result.SysTime);
            }
            finally
            {
                LoadingWindow.Current.Hide(); //loading可能已经显示，关闭之
            }
        }

        /// <summary>
        /// 转到首页
        /// </summary>   
        private void GotoHomePage(string loginTime)
        {
            // The login is the shift's first request; TimeInterval moves it on while the till is open.
            SystemParam.Set(SystemParam.LastRequestTime, loginTime);
            // The sale window opens before this one closes. Removing the MQTT handler and the
            // Closing handler lets Close run without the confirm dialog and stops messages from
            // reaching a closed window.
            new SaleWindow().Show();
            ClearUtils.IsLoginWindowOn = false;
            Current = null;
            ByMqttClient.MessageDealer -= MqttMsgReceived;
            Closing -= LoginWindow_OnClosing;
            Close();

            // The login time is parsed inside the task, so a malformed value faults only that
            // task.
            Task.Run(delegate { ExportUtils.RemoveExpired(DateTime.Parse(loginTime)); });
            // Background start-up work runs on a worker thread after the window is gone.
            Task.Run(delegate
            {
                SyncService.StartInterval();
                ShiftService.UploadShift();
                PrintConfig.Set("last_print_document_type", "");
                PendingSaleService.DeleteUnnecessaryPendingSale();
            });
        }

        /// <summary>
        /// 跳转到租户登录
        /// </summary>
        private void GotoTenantLogin()
        {
            // Empties every input, lifts the admin-only restriction and shows the captcha tenant
            // form.
            MobilePhoneTextBox.Text = "";
            CaptchaTextBox.Text = "";
            UsernameTextBox.Text = "";
            PasswordTextBox.Password = "";
            _isOnlyAdminCanLogin = false;
            _loginModel.IsCaptchaLogin = true;
            MobilePhoneTextBox.Focus();
        }

        /// <summary>
        /// 重置员工数据源
        /// </summary>
        private void ResetEmployeeSource()
        {
            // The collection is rebuilt in place; the combo box is bound to this same instance, so
            // it updates without rebinding.
            _observedEmployee.Clear();
            List<Employee> employees = EmployeeService.SelectAllEmployee();
            // With employee login disabled, or after an abnormal-account reply, only the first
            // "0000" employee is listed. Otherwise every employee with EnableFlag 1 is listed.
            if (!TenantConfig.AllowEmployeeLogin() || _isOnlyAdminCanLogin)
            {
                foreach (Employee employee in employees)
                {
                    if (employee.EmployeeCode == "0000") //----------收银功能已关闭或账户异常--------
                    {
                        _observedEmployee.Add(employee);
                        break;
                    }
                }
            }
            else
            {
                foreach (Employee employee in employees)
                {
                    if (employee.EnableFlag == 1)
                    {
                        _observedEmployee.Add(employee);
                    }
                }
            }

            // Reselects the last employee who logged in; for example, if "0003" is now disabled
            // and missing from the list, SelectedValue stays null.
            string employeeCode = SystemParam.Get("employee_code");
            EmployeeComboBox.SelectedValue = employeeCode;
            // Falls back to the admin, which every branch above keeps in the list when it exists.
            if (EmployeeComboBox.SelectedValue == null) EmployeeComboBox.SelectedValue = "0000"; //账户与员工未同步时无此员工的情况
            PasswordTextBox.Focus();
        }

        /// <summary>
        /// 关闭按钮
        /// </summary>   
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            ShowConfirmShutDownDialog();
        }

        /// <summary>
        /// 密码回车
        /// </summary>
        private void Password_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter submits through the same guarded path as the login button.
            if (e.Key == Key.Return)
            {
                LoginButton_Click(null, null);
            }
        }

        /// <summary>
        /// 店铺已删除
        /// </summary>
        public void ClearAndShowTenantLogin()
        {
            // Invoke marshals to the UI thread and blocks the calling thread until the reset and
            // the message box are done, so this can be called from background threads.
            this.Dispatcher.Invoke(delegate
            {
                ClearUtils.StopAll();
                GotoTenantLogin();
                new MessageWindow("账户已清空  请重新登录！", false, false, this, MessageType.Info).ShowDialog(true, true);
            });
        }

        /// <summary>
        /// Mqtt消息被收到
        /// </summary>
        private void MqttMsgReceived(string key, object o)
        {
            // Invoke blocks the MQTT thread until the UI work finishes. Only the keys "employee"
            // and "tenantconfig", in any case, refresh the list.
            if (string.IsNullOrWhiteSpace(key) || o == null) return; //-----不可删除-----
            this.Dispatcher.Invoke(delegate
            {
                if (key.ToLower() == "employee" || key.ToLower() == "tenantconfig")
                {
                    ResetEmployeeSource();
                }
            });
        }

        /// <summary>
        /// 标题栏鼠标按下
        /// </summary>
        private void HeaderGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// 登录窗体关闭前
        /// </summary>
        private void LoginWindow_OnClosing(object sender, CancelEventArgs e)
        {
            // Every close is cancelled here; each path that should really close removes this
            // handler first. While a message box is open, the request is ignored.
            e.Cancel = true;
            if (_messageWindow != null && _messageWindow.IsVisible)
            {
                return;
            }
            // Failures while showing the confirm box are swallowed so a close attempt cannot crash
            // the window.
            try
            {
                ShowConfirmShutDownDialog();
            }
            catch (Exception)
            {
                //ignore
            }
        }

        /// <summary>
        /// 显示确认关闭dialog
        /// </summary>
        private void ShowConfirmShutDownDialog()
        {
            // The box is kept in _messageWindow so OnClosing can see it is visible and not stack a
            // second one.
            _messageWindow = new MessageWindow("您确定要关闭应用吗？", true, true, this, MessageType.Choice);
            _messageWindow.ConfirmButtonClick += delegate
            {
                Closing -= LoginWindow_OnClosing;
                DoClose();
            };
            _messageWindow.ShowDialog(true, true);
        }

        /// <summary>
        /// 关闭
        /// </summary>
        private void DoClose()
        {
            // BeginInvoke defers the close until the current handler, such as the confirm click,
            // has returned; Shutdown then ends the app even if other windows are open.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Close();
                Application.Current.Shutdown();
            }));
        }

        /// <summary>
        /// 显示
        /// </summary>
        public new void Show()
        {
            // new hides Window.Show, so these inputs are cleared only when the call is made
            // through a LoginWindow reference, for example when returning from the register
            // window.
            UsernameTextBox.Text = "";
            PasswordTextBox.Password = "";
            MobilePhoneTextBox.Text = "";
            CaptchaTextBox.Text = "";
            base.Show();
        }

        /// <summary>
        /// 计算字体大小
        /// </summary>
        private void CalculateFontSize()
        {
            // The background key comes from the system parameters and defaults to "A1".
            var windowBg = SystemParam.Get("window_background");
            if (string.IsNullOrWhiteSpace(windowBg))
            {
                windowBg = "A1";
            }
            // A key with no matching resource throws, and the catch block loads A1 instead.
            try
            {
                var bi = new BitmapImage();
                bi.BeginInit();
                bi.UriSource = new Uri("pack://application:,,,/Resources/background/1920/" + windowBg + ".jpg");
                // The decode size is capped at 1920×1080 to match the images' folder.
                bi.DecodePixelWidth = (int)(SystemParameters.PrimaryScreenWidth > 1920d ? 1920d : SystemParameters.PrimaryScreenWidth);
                bi.DecodePixelHeight = (int)(SystemParameters.PrimaryScreenHeight > 1080d ? 1080d : SystemParameters.PrimaryScreenHeight);
                bi.EndInit();
                bi.Freeze();
                var windowImageBrush = new ImageBrush(bi);
                // Removing before adding keeps the call repeatable, since adding an existing key
                // to a ResourceDictionary throws.
                Application.Current.Resources.Remove("WindowBackgroundImage");
                Application.Current.Resources.Add("WindowBackgroundImage", windowImageBrush); //应用到所有窗体的窗体背景图片
            }
            catch
            {
                var bi = new BitmapImage();
                bi.BeginInit();
                bi.UriSource = new Uri("pack://application:,,,/Resources/background/1920/A1.jpg", UriKind.RelativeOrAbsolute);
                bi.DecodePixelWidth = (int)(SystemParameters.PrimaryScreenWidth > 1920d ? 1920d : SystemParameters.PrimaryScreenWidth);
                bi.DecodePixelHeight = (int)(SystemParameters.PrimaryScreenHeight > 1080d ? 1080d : SystemParameters.PrimaryScreenHeight);
                bi.EndInit();
                bi.Freeze();
                var windowImageBrush = new ImageBrush(bi);
                Application.Current.Resources.Remove("WindowBackgroundImage");
                Application.Current.Resources.Add("WindowBackgroundImage", windowImageBrush); //应用到所有窗体的窗体背景图片
            }

            // The base unit is floor(width / 12 / 3 × 2 / 5), which is floor(width / 90): 21 on a
            // 1920-wide screen and 15 on a 1366-wide one.
            double sysWidth = SystemParameters.PrimaryScreenWidth;
            //-------顶部高------
            double basicFontSize = Math.Floor(sysWidth / 12 / 3 * 2 / 5);
            // The header is 3 units and the login header 5; the footer is the rest of the screen
            // height, 1080 − 63 = 1017 with a unit of 21.
            double headerHeight = basicFontSize * 3;
            double loginHeaderHeight = basicFontSize * 5;
            double footerHeight = SystemParameters.PrimaryScreenHeight - headerHeight;
            Application.Current.Resources.Remove("HeaderHeight");
            Application.Current.Resources.Add("HeaderHeight", headerHeight);
            Application.Current.Resources.Remove("LoginHeaderHeight");
            Application.Current.Resources.Add("LoginHeaderHeight", loginHeaderHeight);
            //-------字体-------
            Application.Current.Resources.Remove("BasicFontSize");
            Application.Current.Resources.Add("BasicFontSize", basicFontSize);
            Application.Current.Resources.Remove("LFontSize15");
            // LFontSizeN is the base plus N, so with a base of 21 LFontSize15 is 36 and
            // LFontSize1P5 is 22.5.
            Application.Current.Resources.Add("LFontSize15", basicFontSize + 15);
            Application.Current.Resources.Remove("LFontSize10");
            Application.Current.Resources.Add("LFontSize10", basicFontSize + 10);
            Application.Current.Resources.Remove("LFontSize6");
            Application.Current.Resources.Add("LFontSize6", basicFontSize + 6);
            Application.Current.Resources.Remove("LFontSize5");
            Application.Current.Resources.Add("LFontSize5", basicFontSize + 5);
            Application.Current.Resources.Remove("LFontSize4");
            Application.Current.Resources.Add("LFontSize4", basicFontSize + 4);
            Application.Current.Resources.Remove("LFontSize3");
            Application.Current.Resources.Add("LFontSize3", basicFontSize + 3);
            Application.Current.Resources.Remove("LFontSize2");
            Application.Current.Resources.Add("LFontSize2", basicFontSize + 2);
            Application.Current.Resources.Remove("LFontSize1P5");
            Application.Current.Resources.Add("LFontSize1P5", basicFontSize + 1.5);
            Application.Current.Resources.Remove("LFontSize1");
            Application.Current.Resources.Add("LFontSize1", basicFontSize + 1);

            Application.Current.Resources.Remove("SFontSize9");
            // SFontSizeN is the base minus (10 − N), so SFontSize9 is 20 and SFontSize3 is 14 with
            // a base of 21.
            Application.Current.Resources.Add("SFontSize9", basicFontSize - 1);
            Application.Current.Resources.Remove("SFontSize8");
            Application.Current.Resources.Add("SFontSize8", basicFontSize - 2);
            Application.Current.Resources.Remove("SFontSize7");
            Application.Current.Resources.Add("SFontSize7", basicFontSize - 3);
            Application.Current.Resources.Remove("SFontSize6");
            Application.Current.Resources.Add("SFontSize6", basicFontSize - 4);
            Application.Current.Resources.Remove("SFontSize5");
            Application.Current.Resources.Add("SFontSize5", basicFontSize - 5);
            Application.Current.Resources.Remove("SFontSize4");
            Application.Current.Resources.Add("SFontSize4", basicFontSize - 6);
            Application.Current.Resources.Remove("SFontSize3");
            Application.Current.Resources.Add("SFontSize3", basicFontSize - 7);
            //--------各内容区域高度----------
            Application.Current.Resources.Remove("WindowContentHeight");
            // The content area takes the full screen width and the height below the header.
            Application.Current.Resources.Add("WindowContentHeight", footerHeight);
            Application.Current.Resources.Remove("WindowContentWidth");
            Application.Current.Resources.Add("WindowContentWidth", sysWidth);

            //--------主菜单栏(menu 公共)----------

            Application.Current.Resources.Remove("MainMenuControlHeight");
            // The menu row is one fifteenth of the footer, 67.8 for a footer of 1017.
            Application.Current.Resources.Add("MainMenuControlHeight", footerHeight / 15); //分类、商品

            Application.Current.Resources.Remove("ProductTypeButtonHeight");
            // Category buttons are three enlarged units minus 10: (21 + 1) × 3 − 10 = 56.
            Application.Current.Resources.Add("ProductTypeButtonHeight", (basicFontSize + 1) * 3 - 10);
            //-----------边距------------
            Application.Current.Resources.Remove("MarginLr0P3TbHalf");
            // Margins are fractions or multiples of the base unit, so with 21 a "0P3" margin is 7
            // and a "Half" margin is 10.5.
            Application.Current.Resources.Add("MarginLr0P3TbHalf", new Thickness(basicFontSize / 3, basicFontSize / 2, basicFontSize / 3, basicFontSize / 2));
            Application.Current.Resources.Remove("ProductImageMargin");
            Application.Current.Resources.Add("ProductImageMargin", new Thickness(basicFontSize / 3, basicFontSize / 2, 0, basicFontSize / 2)); //PS：右边距为零
            Application.Current.Resources.Remove("Margin0P4");
            Application.Current.Resources.Add("Margin0P4", new Thickness(basicFontSize / 4));
            Application.Current.Resources.Remove("Margin0P3");
            Application.Current.Resources.Add("Margin0P3", new Thickness(basicFontSize / 3));
            Application.Current.Resources.Remove("MarginLr0P3");
            Application.Current.Resources.Add("MarginLr0P3", new Thickness(basicFontSize / 3, 0, basicFontSize / 3, 0));
            Application.Current.Resources.Remove("MarginLr1");
            Application.Current.Resources.Add("MarginLr1", new Thickness(basicFontSize, 0, basicFontSize, 0));
            Application.Current.Resources.Remove("MarginLr2");
            Application.Current.Resources.Add("MarginLr2", new Thickness(basicFontSize * 2, 0, basicFontSize * 2, 0));

            Application.Current.Resources.Remove("MarginHalf");
            Application.Current.Resources.Add("MarginHalf", new Thickness(basicFontSize / 2));
            Application.Current.Resources.Remove("Margin1");
            Application.Current.Resources.Add("Margin1", new Thickness(basicFontSize));
            Application.Current.Resources.Remove("Margin2");
            Application.Current.Resources.Add("Margin2", new Thickness(basicFontSize * 2));

            Application.Current.Resources.Remove("MarginTop0P3");
            Application.Current.Resources.Add("MarginTop0P3", new Thickness(0, basicFontSize / 3, 0, 0));
            Application.Current.Resources.Remove("MarginTop1");
            Application.Current.Resources.Add("MarginTop1", new Thickness(0, basicFontSize, 0, 0));
            Application.Current.Resources.Remove("MarginTop2");
            Application.Current.Resources.Add("MarginTop2", new Thickness(0, basicFontSize * 2, 0, 0));
            Application.Current.Resources.Remove("MarginTop3");
            Application.Current.Resources.Add("MarginTop3", new Thickness(0, basicFontSize * 3, 0, 0));
            Application.Current.Resources.Remove("MarginTop5");
            Application.Current.Resources.Add("MarginTop5", new Thickness(0, basicFontSize * 5, 0, 0));

            Application.Current.Resources.Remove("MarginTb1");
            Application.Current.Resources.Add("MarginTb1", new Thickness(0, basicFontSize, 0, basicFontSize));
            Application.Current.Resources.Remove("MarginTb2");
            Application.Current.Resources.Add("MarginTb2", new Thickness(0, basicFontSize * 2, 0, basicFontSize * 2));
            Application.Current.Resources.Remove("MarginTbHalf");
            Application.Current.Resources.Add("MarginTbHalf", new Thickness(0, basicFontSize * 0.5, 0, basicFontSize * 0.5));
            Application.Current.Resources.Remove("MarginTb0P3");
            Application.Current.Resources.Add("MarginTb0P3", new Thickness(0, basicFontSize / 3, 0, basicFontSize / 3));
            Application.Current.Resources.Remove("MarginBottomHalf");
            Application.Current.Resources.Add("MarginBottomHalf", new Thickness(0, 0, 0, basicFontSize / 2));
            Application.Current.Resources.Remove("MarginBottom1");
            Application.Current.Resources.Add("MarginBottom1", new Thickness(0, 0, 0, basicFontSize));
            Application.Current.Resources.Remove("MarginTopHalf");
            Application.Current.Resources.Add("MarginTopHalf", new Thickness(0, basicFontSize * 0.5, 0, 0));

            Application.Current.Resources.Remove("MarginRight1");
            Application.Current.Resources.Add("MarginRight1", new Thickness(0, 0, basicFontSize, 0));
            Application.Current.Resources.Remove("MarginRight2");
            Application.Current.Resources.Add("MarginRight2", new Thickness(0, 0, basicFontSize * 2, 0));
            Application.Current.Resources.Remove("MarginRight10");
            Application.Current.Resources.Add("MarginRight10", new Thickness(0, 0, basicFontSize * 10, 0));
            Application.Current.Resources.Remove("MarginRight0P3");
            Application.Current.Resources.Add("MarginRight0P3", new Thickness(0, 0, basicFontSize / 3, 0));

            Application.Current.Resources.Remove("MarginLeft0P3");
            Application.Current.Resources.Add("MarginLeft0P3", new Thickness(basicFontSize / 3, 0, 0, 0));
            Application.Current.Resources.Remove("MarginLeft1");
            Application.Current.Resources.Add("MarginLeft1", new Thickness(basicFontSize, 0, 0, 0));
            Application.Current.Resources.Remove("MarginLeft1P5");
            Application.Current.Resources.Add("MarginLeft1P5", new Thickness(basicFontSize * 1.5, 0, 0, 0));
            Application.Current.Resources.Remove("MarginLeft2");
            Application.Current.Resources.Add("MarginLeft2", new Thickness(basicFontSize * 2, 0, 0, 0));
            Application.Current.Resources.Remove("MarginLeft3");
            Application.Current.Resources.Add("MarginLeft3", new Thickness(basicFontSize * 3, 0, 0, 0));
            Application.Current.Resources.Remove("MarginLeft5");
            Application.Current.Resources.Add("MarginLeft5", new Thickness(basicFontSize * 5, 0, 0, 0));

            //-----------基础宽度------------
            Application.Current.Resources.Remove("BasicWidthX0P3");
            // The widths scale the base unit by the factor in their names: with 21, BasicWidthX0P3
            // is 7 and BasicWidthX20 is 420.
            Application.Current.Resources.Add("BasicWidthX0P3", basicFontSize / 3);
            Application.Current.Resources.Remove("BasicWidthX0P4");
            Application.Current.Resources.Add("BasicWidthX0P4", basicFontSize / 4);
            Application.Current.Resources.Remove("BasicWidthX0P8");
            Application.Current.Resources.Add("BasicWidthX0P8", basicFontSize * 0.8);
            Application.Current.Resources.Remove("BasicWidthX0P7");
            Application.Current.Resources.Add("BasicWidthX0P7", basicFontSize * 0.7);
            Application.Current.Resources.Remove("BasicWidthHalf");
            Application.Current.Resources.Add("BasicWidthHalf", basicFontSize / 2);
            Application.Current.Resources.Remove("BasicWidth");
            Application.Current.Resources.Add("BasicWidth", basicFontSize);
            Application.Current.Resources.Remove("BasicWidthX1P3");
            Application.Current.Resources.Add("BasicWidthX1P3", basicFontSize * 1.3);
            Application.Current.Resources.Remove("BasicWidthX1P5");
            Application.Current.Resources.Add("BasicWidthX1P5", basicFontSize * 1.5);
            Application.Current.Resources.Remove("BasicWidthX1P7");
            Application.Current.Resources.Add("BasicWidthX1P7", basicFontSize * 1.7);
            Application.Current.Resources.Remove("BasicWidthX2");
            Application.Current.Resources.Add("BasicWidthX2", basicFontSize * 2);
            Application.Current.Resources.Remove("BasicWidthX2P5");
            Application.Current.Resources.Add("BasicWidthX2P5", basicFontSize * 2.5);
            Application.Current.Resources.Remove("ListRowHeight");
            // Rows are 2.381 units high, about 50 with a base of 21.
            Application.Current.Resources.Add("ListRowHeight", basicFontSize * 2.381);
            Application.Current.Resources.Remove("BasicWidthX3");
            Application.Current.Resources.Add("BasicWidthX3", basicFontSize * 3);
            Application.Current.Resources.Remove("BasicWidthX3P5");
            Application.Current.Resources.Add("BasicWidthX3P5", basicFontSize * 3.5);
            Application.Current.Resources.Remove("BasicWidthX4");
            Application.Current.Resources.Add("BasicWidthX4", basicFontSize * 4);
            Application.Current.Resources.Remove("BasicWidthX5");
            Application.Current.Resources.Add("BasicWidthX5", basicFontSize * 5);
            Application.Current.Resources.Remove("BasicWidthX6");
            Application.Current.Resources.Add("BasicWidthX6", basicFontSize * 6);
            Application.Current.Resources.Remove("BasicWidthX6P5");
            Application.Current.Resources.Add("BasicWidthX6P5", basicFontSize * 6.5);
            Application.Current.Resources.Remove("BasicWidthX7");
            Application.Current.Resources.Add("BasicWidthX7", basicFontSize * 7);
            Application.Current.Resources.Remove("BasicWidthX8");
            Application.Current.Resources.Add("BasicWidthX8", basicFontSize * 8);
            Application.Current.Resources.Remove("BasicWidthX9");
            Application.Current.Resources.Add("BasicWidthX9", basicFontSize * 9);
            Application.Current.Resources.Remove("BasicWidthX10");
            Application.Current.Resources.Add("BasicWidthX10", basicFontSize * 10);
            Application.Current.Resources.Remove("BasicWidthX12");
            Application.Current.Resources.Add("BasicWidthX12", basicFontSize * 12);
            Application.Current.Resources.Remove("BasicWidthX14");
            Application.Current.Resources.Add("BasicWidthX14", basicFontSize * 14);
            Application.Current.Resources.Remove("BasicWidthX15");
            Application.Current.Resources.Add("BasicWidthX15", basicFontSize * 15);
            Application.Current.Resources.Remove("BasicWidthX20");
            Application.Current.Resources.Add("BasicWidthX20", basicFontSize * 20);

            //-----------登录窗体------------
            Resources["LoginTitleMargin"] = new Thickness(basicFontSize * 2, basicFontSize * 1.5, basicFontSize * 2, basicFontSize);
            // These four go into the window's own Resources through the indexer, which replaces
            // existing keys, so no Remove is needed; LoginWidth is 462 with a base of 21.
            Resources["ComboBoxPadding"] = new Thickness(27, basicFontSize / 2, 27, basicFontSize / 2);
            Resources["LoginWidth"] = basicFontSize * 22;
            Resources["LoginHeight"] = basicFontSize * 18.5;

            // The triangle's two points sit 3.5 units along each axis.
            Application.Current.Resources.Remove("TriangleToPoint");
            Application.Current.Resources.Add("TriangleToPoint", new Point(basicFontSize * 3.5, 0));
            Application.Current.Resources.Remove("TriangleEndPoint");
            Application.Current.Resources.Add("TriangleEndPoint", new Point(0, basicFontSize * 3.5));
        }

        /// <summary>
        /// 忘记密码
        /// </summary>
        private void ForgetPasswordButton_Click(object sender, RoutedEventArgs e)
        {
            // The portal base URL comes from a url element under the root of config.xml; a missing
            // file or element is logged, and the default is used.
            string url = "";
            try
            {
                XDocument document = XDocument.Load(AppDomain.CurrentDomain.BaseDirectory + "config.xml");
                if (document.Root != null)
                {
                    var urlEl = document.Root.Element("url");
                    if (urlEl != null)
                    {
                        var configUrl = urlEl.Value;
                        if (!string.IsNullOrWhiteSpace(configUrl))
                        {
                            url = configUrl;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
            }
            if (string.IsNullOrWhiteSpace(url)) //---------使用默认地址---------
            {
                url = "https://portal.pos-vendor.example";
            }

            try
            {
                // The portal's URL map must hold an http or https reset_password_url. A missing
                // key throws from the dictionary indexer and lands in the catch, which leads to
                // the fallback below.
                var res = ByHttpClient.GetWithoutToken<Dictionary<string, string>>(url + "/api/platform/urls");
                if (res.Code == "1")
                {
                    var resetPasswordUrl = res.Data["reset_password_url"];
                    if (IsWebUrl(resetPasswordUrl))
                    {
                        Process.Start(resetPasswordUrl);
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
            }
            // Reached after any failure above, so the button always opens a page.
            Process.Start("https://portal.pos-vendor.example"); 
        }

        /// <summary>
        /// 更新时间
        /// </summary>
        public void UpdateTime(DateTime dateTime)
        {
            // Public and called from outside the window; Invoke moves the text update onto the UI
            // thread.
            string dtStr = dateTime.ToString("yyyy-MM-dd HH:mm:ss");
            this.Dispatcher.Invoke(delegate
            {
                if (TimeTextBlock != null && dtStr != TimeTextBlock.Text)
                {
                    TimeTextBlock.Text = "北京时间:" + dtStr;
                }
            });
        }

        /// <summary>
        /// 账号输入框回车动作
        /// </summary>
        private void Username_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Enter moves to the password box instead of submitting; Handled stops the key from
            // going further.
            if (Keyboard.IsKeyDown(Key.Return))
            {
                PasswordTextBox.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// 访问官网
        /// </summary>
        private void GoIndex(object sender, RoutedEventArgs e)
        { 
            Process.Start("www.pos-vendor.example");
        }

        /// <summary>
        /// 密码登录
        /// </summary>
        private void PasswordLogin_Click(object sender, RoutedEventArgs e)
        {
            // This is also the fallback for QR failures: tenant-stage forms switch to username
            // login, and otherwise the employee form is shown.
            if (_loginModel.IsTenantLogin)
            {
                _loginModel.IsUsernameLogin = true;
                UsernameTextBox.Focus();
            }
            else
            {
                _loginModel.IsEmployeeLogin = true;
                PasswordTextBox.Focus();
            }
        }

        /// <summary>
        /// 二维码
        /// </summary>
        private void QrCodeLogin_Click(object sender, RoutedEventArgs e)
        {
            // The trial tenant never uses QR login; this also relies on TenantInfo being set, as
            // it is whenever Window_Loaded reaches this call.
            if (string.Equals(TenantInfoCache.TenantInfo.Username, "czb123456")) //试用商户直接员工登录
            {
                return;
            }

            _loginModel.IsQrLogin = true;
            LoadQrCode();
        }

        /// <summary>
        /// 验证码登陆
        /// </summary>
        private void CaptchaLogin_Click(object sender, RoutedEventArgs e)
        {
            // The switch is ignored while the trial credentials are filled in.
            if (!_loginModel.IsTryAccountNotFilled) return;

            _loginModel.IsCaptchaLogin = true;
            MobilePhoneTextBox.Focus();
        }

        /// <summary>
        /// 快捷参观账户
        /// </summary>
        private void TryCircle_OnClick(object sender, RoutedEventArgs e)
        {
            // Fills the trial credentials into the username form and marks them filled, which
            // blocks the captcha switch and, through the preview handler, every key press.
            _loginModel.IsUsernameLogin = true;
            UsernameTextBox.Text = "czb123456";
            PasswordTextBox.Password = "123456";
            _loginModel.IsTryAccountNotFilled = false;
        }

        /// <summary>
        /// 点击获取验证码
        /// </summary>
        private async void RetrieveCaptcha_OnClick(object sender, RoutedEventArgs e)
        {
            // The volatile flag blocks double requests; here it stays set across the await because
            // the finally block wraps it.
            if (_retrievingCaptcha) return;
            _retrievingCaptcha = true;
            try
            {
                var mp = MobilePhoneTextBox.Text;
                if (string.IsNullOrWhiteSpace(mp))
                {
                    new MessageWindow("请先输入手机号！", false, false, this, MessageType.Info).ShowDialog(true, true);
                    MobilePhoneTextBox.Focus();
                    return;
                }
                if (!InputCheck.MobilePhoneCheck(mp))
                {
                    new MessageWindow("请输入正确的手机号！", false, false, this, MessageType.Info).ShowDialog(true, true);
                    MobilePhoneTextBox.Focus();
                    return;
                }
                ShowLoading();
                // The request runs on the thread pool; on success, the returned string becomes the
                // captcha id that DoCaptchaLogin requires.
                var res = await Task.Run(delegate { return ByHttpClient.Get<string>("/captcha/phone?operateType=login&mobilePhone=" + mp); });
                if (res.Code == "1" && res.Data != null)
                {
                    LoadingWindow.Current.Hide();
                    // The button stays disabled during a 60 s countdown, so a new code cannot be
                    // requested early.
                    RequestCaptchaButton.IsEnabled = false;
                    _captchaId = res.Data;
                    new MessageWindow("验证码发送成功！", false, false, this, MessageType.Success).ShowDialog(true, true);
                    // The tick handler captures i. After 60 ticks the label reads 0, and the 61st
                    // tick restores the button, so the wait is about 61 s.
                    var i = 60;
                    RequestCaptchaButton.Content = "重新发送(" + i + ")";
                    // Any earlier timer is stopped so two countdowns never drive the same button.
                    if (_timer != null)
                    {
                        _timer.Stop();
                        _timer = null;
                    }
                    _timer = new DispatcherTimer
                    {
                        Interval = TimeSpan.FromMilliseconds(1000)
                    };
                    _timer.Tick += delegate
                    {
                        if (i > 0)
                        {
                            i--;
                            RequestCaptchaButton.Content = "重新发送(" + i + ")";
                        }
                        else
                        {
                            RequestCaptchaButton.Content = "获取验证码";
                            RequestCaptchaButton.IsEnabled = true;
                            _timer.Stop();
                        }
                    };
                    _timer.Start();
                }
                else
                {
                    // Errors are shown through ByHttpClient; the finally block hides the loading
                    // overlay on every path.
                    ByHttpClient.HandleErrorMessage(res, this);
                }
            }
            finally
            {
                _retrievingCaptcha = false;
                LoadingWindow.Current.Hide();
            }
        }

        /// <summary>
        /// 禁止弹出窗体
        /// </summary>
        private void LoginWindow_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // PreviewKeyDown runs before the child controls, so marking it handled swallows every
            // key, Enter included, while the trial credentials are filled.
            if (!_loginModel.IsTryAccountNotFilled) //弹开商户注册  禁止回车键再次弹出窗体
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// 员工登录帮助
        /// </summary>
        private void EmployeeLoginHelp_Click(object sender, RoutedEventArgs e)
        {
            // Tells the user how the first employee password is set and where to change it.
            new MessageWindow("首次登录 密码为您的手机号\r\n请登录后至后台修改", false, false, this, MessageType.Info).ShowDialog(true, true);
        }

        /// <summary>
        /// 商户注册: the register window takes this window's place until it goes back.
        /// </summary>
        private void RegisterButton_OnClick(object sender, RoutedEventArgs e)
        {
            new RegisterWindow(this).Show();
            Hide();
        }

        /// <summary>
        /// 许可证按钮
        /// </summary>
        private void LicenseButton_OnClick(object sender, RoutedEventArgs e)
        {
            new LicenseWindow(this).ShowDialog();
        }

        /// <summary>
        /// 手机号输入框回车动作
        /// </summary>
        private void MobilePhone_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Enter moves to the captcha box; Handled keeps the key from going further.
            if (Keyboard.IsKeyDown(Key.Return))
            {
                CaptchaTextBox.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// 取消快捷参观
        /// </summary>
        private void CancelTryCircle_OnClick(object sender, RoutedEventArgs e)
        {
            // Undoes the trial fill: the flag goes back to unfilled, and the captcha form is shown
            // with every input emptied.
            _loginModel.IsTryAccountNotFilled = true;
            _loginModel.IsCaptchaLogin = true;
            MobilePhoneTextBox.Text = "";
            CaptchaTextBox.Text = "";
            UsernameTextBox.Text = "";
            PasswordTextBox.Password = "";
            MobilePhoneTextBox.Focus();
        }

        /// 显示升级信息
        public void ShowUpgradeInfo(UpgradeInfo upgradeInfo)
        {
            // Public, so the upgrade dialogs are moved onto the UI thread with Invoke.
            if (upgradeInfo != null)
            {
                // A Muv above 256 forces the upgrade: the message has no cancel, the download page
                // opens, and the app closes.
                if (upgradeInfo.Muv > Convert.ToInt32("256"))
                {
                    this.Dispatcher.Invoke(delegate
                    {
                        new MessageWindow("发现新版本，请升级！", false, false, this, MessageType.Info).ShowDialog(true, true);
                        try
                        {
                            if (!IsWebUrl(upgradeInfo.AppPath))
                            {
                                Process.Start("https://www.pos-vendor.example");
                            }
                            else
                            {
                                Process.Start(upgradeInfo.AppPath);
                            }

                            Closing -= LoginWindow_OnClosing;
                            DoClose();
                        }
                        catch (Exception e)
                        {
                            App.log.Error(e.Message);
                            App.log.Error(e.StackTrace);
                        }
                    });
                }
                else if (upgradeInfo.VersionCode > Convert.ToInt32("256"))
                {
                    // Otherwise a VersionCode above 256 offers the upgrade; only the confirm
                    // button opens the page and closes the app.
                    this.Dispatcher.Invoke(delegate
                    {
                        MessageWindow messageWindow = new MessageWindow("发现新版本，是否升级！", true, false, this, MessageType.Info);
                        messageWindow.ConfirmButtonClick += () =>
                        {
                            try
                            {
                                if (!IsWebUrl(upgradeInfo.AppPath))
                                {
                                    Process.Start("https://www.pos-vendor.example");
                                }
                                else
                                {
                                    Process.Start(upgradeInfo.AppPath);
                                }

                                Closing -= LoginWindow_OnClosing;
                                DoClose();
                            }
                            catch (Exception e)
                            {
                                App.log.Error(e.Message);
                                App.log.Error(e.StackTrace);
                            }
                        };
                        messageWindow.ShowDialog(true, true);
                    });
                }
            }
        }
    }
}
