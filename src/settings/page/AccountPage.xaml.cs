/*
 * Backs the account tab of the settings window: it shows the user name, public IP, tenant dates
 * and auto-start state, and it runs manual sync and local logout. Sync and logout each do their
 * network and database work on a thread-pool task while the shared loading window is shown. Each
 * uses its own volatile flag, so a second click while one is running does nothing. Logout passes
 * through a permission check, an optional pending-sale warning and a password confirmation before
 * ClearData uploads shifts, stops timed tasks and replaces the sale window with a new login
 * window.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.Runtime;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.interval;
using BririRia.common.utils;
using BririRia.confirm.window;
using BririRia.login.window;
using BririRia.pending.service;
using BririRia.sale.window;
using BririRia.settings.model;
using BririRia.settings.window;
using BririRia.shift.service;
using BririRia.sync.service;
using BririRia.system.model;
using BririRia.tenant.model;


namespace BririRia.settings.page
{
    /// <summary>
    /// AccountPage.xaml 的交互逻辑
    /// </summary>
    public partial class AccountPage : Page
    {
        /// <summary>
        /// Owner of every dialog and loading window opened here; it is closed at the end of a
        /// successful logout.
        /// </summary>
        private readonly SettingsWindow _settingsWindow;
        /// <summary>
        /// Set while DoSync awaits its sync task, so repeated clicks return early; the finally
        /// clears it even if the sync throws.
        /// </summary>
        private volatile bool _onProcess;
        /// <summary>
        /// Re-entry guard for ClearData, set and cleared the same way as _onProcess.
        /// </summary>
        private volatile bool _isOnClear;


        public AccountPage(SettingsWindow settingsWindow)
        {
            InitializeComponent();
            _settingsWindow = settingsWindow;
            // PageLoad is queued to the UI thread from a pool thread, so the constructor returns
            // before the text blocks are filled.
            Task.Run(() => { Dispatcher.Invoke(PageLoad); });
        }

        private void PageLoad()
        {
            UsernameTextBlock.Text = SystemParam.Get("username");

            // The IP lookup runs off the UI thread, and the text block is updated only when it
            // returns something other than SystemInfo.Unknown, so a failed lookup leaves the block
            // as it was.
            Task.Run(() =>
            {
                var ip = SystemInfo.GetClientInternetIpAddress();
                if (ip != SystemInfo.Unknown)
                {
                    Dispatcher.Invoke(() => { IpTextBlock.Text = ip; });
                }
            });

            RegisterDateTextBlock.Text = TenantConfig.Get("CREATE_DATE");
            ExpireDateTextBlock.Text = TenantConfig.Get("EXPIRE_DATE");

            var process = Process.GetCurrentProcess();
            var moduleName = process.MainModule?.ModuleName;
            if (moduleName != null)
            {
                // Strips a trailing .exe so auto-start is looked up by bare module name, e.g.
                // "App.exe" becomes "App"; the check is case-sensitive, so other casings keep
                // their extension. When MainModule is null, the checkbox is left untouched.
                if (moduleName.EndsWith(".exe"))
                {
                    moduleName = moduleName.Substring(0, moduleName.Length - 4);
                }

                AutoStartCheckBox.IsChecked = AutoStartUtils.IsExistKey(moduleName);
            }
        }

        /// <summary>
        /// Applies the checkbox state to auto-start and flips the box back when SetMeStart reports
        /// failure, so the box shows the state that actually took effect.
        /// </summary>
        private void AutoStart_OnChecked(object sender, RoutedEventArgs e)
        {
            if (AutoStartCheckBox.IsChecked == true)
            {
                if (!AutoStartUtils.SetMeStart(true))
                {
                    AutoStartCheckBox.IsChecked = false;
                }
            }
            else
            {
                if (!AutoStartUtils.SetMeStart(false))
                {
                    AutoStartCheckBox.IsChecked = true;
                }
            }
        }

        private void SyncButton_OnClick(object sender, RoutedEventArgs e)
        {
            DoSync();
        }

        /// <summary>
        /// The SyncService.DoSync(false) result decides the outcome: 1 shows a success message, 2
        /// hands off to SaleWindow.ClearDataAndRestart, and any other value shows a failure
        /// message.
        /// </summary>
        private async void DoSync()
        {
            if (_onProcess) return;
            _onProcess = true;
            SyncButton.Content = "同步中...";
            LoadingWindow.Current.Show(_settingsWindow);
            try
            {
                var flag = await Task.Run(() => { return SyncService.DoSync(false); });
                // Hidden before the result dialog opens so it does not sit over it; the finally
                // repeats the hide in case the sync throws.
                LoadingWindow.Current.Hide();
                SyncButton.Content = "同步";
                if (flag == 1)
                {
                    new MessageWindow("同步成功！", false, false, _settingsWindow, MessageType.Success)
                        .ShowDialog(false, true, 0);
                }
                else if (flag == 2)
                {
                    SaleWindow.Current.ClearDataAndRestart();
                }
                else
                {
                    new MessageWindow("同步失败！", false, false, _settingsWindow, MessageType.Error)
                        .ShowDialog(false, true, 0);
                }
            }
            finally
            {
                LoadingWindow.Current.Hide();
                _onProcess = false;
            }
        }

        private void LogoutButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Stops here when the current user lacks the log-off permission.
            if (!PermissionEnum.Check(PermissionEnum.Logoff, _settingsWindow, true)) return;

            // With outstanding pending sales the user must confirm first, and DoLogout then runs
            // only from the confirm button; otherwise nothing further happens.
            if (PendingSaleService.SelectOutstandingPendingSalesCount() > 0)
            {
                var messageWindow =
                    new MessageWindow("有挂单单据未处理  是否注销？", true, false, _settingsWindow, MessageType.Choice);
                messageWindow.ConfirmButtonClick += DoLogout;
                messageWindow.Owner = _settingsWindow;
                messageWindow.ShowDialog(false, true, 0);
                return;
            }

            DoLogout();
        }

        /// <summary>
        /// Logout proceeds only when the password dialog raises ConfirmButtonClick, which starts
        /// ClearData.
        /// </summary>
        private void DoLogout()
        {
            //直接显示确认页面
            var passwordConfirmWindow = new PasswordConfirmWindow(_settingsWindow, "注销本地账户");
            //确认删除事件监听
            passwordConfirmWindow.ConfirmButtonClick += ClearData;
            //弹出提示框
            passwordConfirmWindow.ShowDialog();
        }

        private async void ClearData()
        {
            if (_isOnClear) return;
            _isOnClear = true;
            LoadingWindow.Current.Show(_settingsWindow);
            try
            {
                // Returns false, and the logout is abandoned, when the shift post answers with a
                // code other than "1" or when rows remain in t_shift after UploadShift. Timed
                // tasks are stopped only after both checks pass.
                var flag = await Task.Run(() =>
                {
                    //是否存在完成状态未交接班
                    var shift = ShiftService.MakeShift();
                    if (shift != null)
                    {
                        //上传班次
                        var result = ByHttpClient.Post<List<long?>>("/tenant/shifts", new[] {shift}, null, true);
                        if (result.Code != "1") return false;
                        // The shift is on the server now, so the login window that opens next
                        // must not book it again from login_time (ShiftService.SaveLastShift).
                        SystemParam.Set("login_time", "");
                    }

                    //上传班次数据
                    ShiftService.UploadShift();
                    //检查班次数量
                    if (Convert.ToInt64(SqliteHelper.Instance.ExecuteScalar("select count(1) from t_shift"))
                        > 0) return false;

                    //停止所有定时任务
                    ClearUtils.StopAll();
                    return true;
                });
                LoadingWindow.Current.Hide();
                // On failure the timed tasks have not been stopped and every window stays open, so
                // the user remains logged in and can retry.
                if (!flag)
                {
                    new MessageWindow("数据交接失败  请检查网络！", false, false, _settingsWindow, MessageType.Info)
                        .ShowDialog(false, true, 0);
                    return;
                }

                new MessageWindow("注销成功  请重新登录！", false, false, _settingsWindow, MessageType.Success)
                    .ShowDialog(false, true, 0);
                // The login window is shown before the sale and settings windows close, so a
                // window stays open while the others go away.
                new LoginWindow().Show();
                SaleWindow.Current.DoLogoutAndClose();
                _settingsWindow.Close();
            }
            finally
            {
                LoadingWindow.Current.Hide();
                _isOnClear = false;
            }
        }
    }
}
