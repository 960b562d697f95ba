/*
 * Runs the till window and acts as the hub that opens the other windows: most buttons open them
 * non-modally, while returns, back-dated sales, locking and switching employee block the till
 * until they close. The public methods that touch the UI go through the Dispatcher, so other
 * threads can push the clock, network state, notices, upgrade offers and a data wipe into the
 * window. Windows registered through AddClosableWindow are closed together in DoLogoutAndClose,
 * which also stops the till, clears Current and IsSaleWindowOn, and closes without the exit
 * prompt. A close by the user goes through a confirmation that shuts the whole application down.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using BririRia.app;
using BririRia.basket.window;
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.cache;
using BririRia.common.interface1;
using BririRia.common.interval;
using BririRia.confirm.window;
using BririRia.employee.service;
using BririRia.inventory.window;
using BririRia.login.window;
using BririRia.pending.window;
using BririRia.print.utils;
using BririRia.sale.service;
using BririRia.settings.window;
using BririRia.supply.window;
using BririRia.system.model;
using BririRia.sz.window;
using BririRia.tenant.model;
using BririRia.upgrade;
using BririRia.vip.model;
using BririRia.vip.window;

namespace BririRia.sale.window
{
    /// <summary>
    /// 销售主窗口: the till, and the hub that opens the other parts. Only one is open at a time,
    /// reached through Current while ClearUtils.IsSaleWindowOn is set.
    /// </summary>
    public partial class SaleWindow
    {
        /// <summary>
        /// Set in the constructor and cleared by DoLogoutAndClose together with
        /// ClearUtils.IsSaleWindowOn.
        /// </summary>
        public static SaleWindow Current { get; private set; }

        /// <summary>
        /// Windows opened from here that must close when the employee logs out.
        /// </summary>
        private readonly List<IClosableWindow> _closableWindows = new List<IClosableWindow>();

        public SaleWindow()
        {
            InitializeComponent();
            // Registered in the constructor, so Current can be used as soon as the window exists,
            // before it is shown or loaded.
            Current = this;
            ClearUtils.IsSaleWindowOn = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // TenantInfo may be null; the ?. then leaves the tenant name empty instead of
            // throwing.
            TenantTextBlock.Text = TenantInfoCache.TenantInfo?.TenantName;
            ResetEmployeeInfo();
            // Seeds the clock and network display from TimeInterval's current values instead of
            // waiting for the next UpdateTime or SetNetWorkStatus call.
            UpdateTime(TimeInterval.GetInstance().CurrentTime());
            SetNetWorkStatus(TimeInterval.GetInstance().NetWorkStatus);
            InitTill();
        }

        /// <summary>
        /// 当前选择的会员, kept on the till's model and from there on the cart
        /// </summary>
        public Vip Vip
        {
            get => _saleWindowModel.Vip;
            set => _saleWindowModel.Vip = value;
        }

        /// <summary>
        /// 其他费用的名称
        /// </summary>
        public string GetExtraName()
        {
            return TenantConfig.GetExtraName();
        }

        public void AddClosableWindow(IClosableWindow window)
        {
            _closableWindows.Add(window);
        }

        public void RemoveClosableWindow(IClosableWindow window)
        {
            _closableWindows.Remove(window);
        }

        public void ResetEmployeeInfo()
        {
            // Invoke waits until the label is updated, so the caller returns only once the new
            // name is shown.
            Dispatcher.Invoke(() => EmployeeTextBlock.Text = "职员:" + TenantInfoCache.EmployeeNameWithCode);
        }

        /// <summary>
        /// Called by the clock every second, off the UI thread.
        /// </summary>
        public void UpdateTime(DateTime time)
        {
            // BeginInvoke queues the update and returns at once, so the calling thread is not held
            // up by the UI; the time is shown in 24-hour form.
            Dispatcher.BeginInvoke(new Action(() => TimeTextBlock.Text = time.ToString("yyyy-MM-dd HH:mm:ss")));
        }

        public void SetNetWorkStatus(bool connected)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The text and its colour change together: green for connected, red for
                // disconnected.
                NetWorkTextBlock.Text = connected ? "网络正常" : "网络断开";
                NetWorkTextBlock.Foreground = connected ? Brushes.Green : Brushes.Red;
            }));
        }

        /// <summary>
        /// New announcements are waiting: the notice button shows until they are read.
        /// </summary>
        public void ShowNotice()
        {
            Dispatcher.BeginInvoke(new Action(() => NoticeButton.Visibility = Visibility.Visible));
        }

        private void NoticeButton_Click(object sender, RoutedEventArgs e)
        {
            // Hidden before the query, so the button stays hidden even when nothing comes back,
            // until ShowNotice shows it again.
            NoticeButton.Visibility = Visibility.Collapsed;
            var announcements = AnnouncementService.QueryAnnouncement();
            if (announcements == null || announcements.Count == 0)
            {
                return;
            }
            // Each announcement becomes its time, title and content, separated from the next by a
            // blank line; two announcements give "time title", "content", a blank line, "time
            // title", "content".
            var text = string.Join("\n\n", announcements.Select(a =>
                a.CreatedTime.ToString("yyyy-MM-dd HH:mm") + " " + a.Title + "\n" + a.Content));
            new MessageWindow("公告", text, false, true, this, MessageType.Info).ShowDialog();
        }

        /// <summary>
        /// A new version is out: above 256 the minimum version forces the upgrade, a newer version
        /// only asks. Either way its download page opens and the program closes, as at login.
        /// </summary>
        public void ShowUpgradeInfo(UpgradeInfo upgradeInfo)
        {
            // A null offer is ignored without any message.
            if (upgradeInfo == null) return;
            // Muv is checked first, so a forced upgrade wins when both values exceed 256; for
            // example Muv 300 forces, Muv 200 with VersionCode 300 only asks, and both at or below
            // 256 do nothing.
            if (upgradeInfo.Muv > Convert.ToInt32("256"))
            {
                // Invoke keeps the caller waiting until the dialog is done; OpenUpgradeAndClose
                // then runs however the message is dismissed.
                Dispatcher.Invoke(delegate
                {
                    new MessageWindow("发现新版本，请升级！", false, false, this, MessageType.Info).ShowDialog(true, true);
                    OpenUpgradeAndClose(upgradeInfo);
                });
            }
            else if (upgradeInfo.VersionCode > Convert.ToInt32("256"))
            {
                Dispatcher.Invoke(delegate
                {
                    var messageWindow = new MessageWindow("发现新版本，是否升级！", true, false, this, MessageType.Info);
                    // The upgrade runs only on confirm; dismissing the question any other way
                    // leaves the program running.
                    messageWindow.ConfirmButtonClick += () => OpenUpgradeAndClose(upgradeInfo);
                    messageWindow.ShowDialog(true, true);
                });
            }
        }

        private void OpenUpgradeAndClose(UpgradeInfo upgradeInfo)
        {
            try
            {
                // An AppPath that LoginWindow.IsWebUrl rejects is replaced by a fixed download
                // page.
                Process.Start(LoginWindow.IsWebUrl(upgradeInfo.AppPath) ? upgradeInfo.AppPath : "https://www.pos-vendor.example");
                ClearUtils.StopAll();
                // Unhooked so the exit confirmation in Window_OnClosing cannot cancel or prompt
                // while the application shuts down.
                Closing -= Window_OnClosing;
                Application.Current.Shutdown();
            }
            catch (Exception exception)
            {
                // If Process.Start throws, nothing has been stopped yet and the program keeps
                // running; the error is only logged.
                App.log.Error(exception.Message);
                App.log.Error(exception.StackTrace);
            }
        }

        private void InventoryButton_Click(object sender, RoutedEventArgs e)
        {
            // Opened non-modally, with a new instance on each click, so the till stays usable and
            // several can be open at once; the other Show buttons below work the same way.
            new InventoryWindow(this).Show();
        }

        private void SzButton_Click(object sender, RoutedEventArgs e)
        {
            new SzWindow(this).Show();
        }

        /// <summary>
        /// 重打: prints the last slip again.
        /// </summary>
        private void RepeatPrintButton_Click(object sender, RoutedEventArgs e)
        {
            if (PrintUtils.CanPrint(this)) PrintUtils.RepeatPrint();
        }

        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            new SettingsWindow(this).Show();
        }

        private void SupplierButton_Click(object sender, RoutedEventArgs e)
        {
            new SupplierListWindow(this, SupplierListWindow.FromModeMenu).Show();
        }

        private void SupplyButton_Click(object sender, RoutedEventArgs e)
        {
            new SupplyWindow(this).Show();
        }

        private void SupplyOrderButton_Click(object sender, RoutedEventArgs e)
        {
            new SupplyOrderWindow(this).Show();
        }

        private void SaleOrderButton_Click(object sender, RoutedEventArgs e)
        {
            new SaleOrderWindow(this).Show();
        }

        private void BasketButton_Click(object sender, RoutedEventArgs e)
        {
            new BasketWindow(this).Show();
        }

        private void PendingOrderButton_Click(object sender, RoutedEventArgs e)
        {
            new PendingSaleOrderWindow(this).Show();
        }

        /// <summary>
        /// Returns and back-dated sales keep their own cart, so the till waits until they close.
        /// </summary>
        private void BackSaleButton_Click(object sender, RoutedEventArgs e)
        {
            new BackSaleWindow(this, _saleWindowModel.SelectedProductTypeId).ShowDialog();
        }

        private void BdSaleButton_Click(object sender, RoutedEventArgs e)
        {
            // Back-dated sales need the Bd permission; when Check fails, nothing opens.
            if (!PermissionEnum.Check(PermissionEnum.Bd, this)) return;

            new BdSaleWindow(this, _saleWindowModel.SelectedProductTypeId).ShowDialog();
        }

        private void VipListButton_Click(object sender, RoutedEventArgs e)
        {
            new VipListWindow(this, VipListWindow.FromModeMenu).Show();
        }

        private void LockButton_Click(object sender, RoutedEventArgs e)
        {
            // Modal, so the till cannot be used until the lock window closes.
            new LockWindow(this).ShowDialog();
        }

        private void EmployeeResetButton_Click(object sender, RoutedEventArgs e)
        {
            // Only employees with EnableFlag 1 are offered, and the current employee's code is
            // passed along with them.
            var employees = EmployeeService.SelectAllEmployee().Where(employee => employee.EnableFlag == 1).ToList();
            new EmployeeResetWindow(this, TenantInfoCache.Employee.EmployeeCode, employees).ShowDialog();
        }

        /// <summary>
        /// The account was cleared on the server: the local data goes and the tenant logs in
        /// again.
        /// </summary>
        public void ClearDataAndRestart()
        {
            Dispatcher.Invoke(() =>
            {
                ClearUtils.StopAll();
                // The machine's mac is kept, as the tenant login does, so the next login sends it.
                var mac = SystemParam.Get("mac");
                SqliteHelper.Instance.DropAllData();
                // The parameter cache is cleared along with the tables, so no cached value from
                // the old account outlives the dropped data.
                ParamCacheUtils.Clear();
                SystemParam.Set("mac", mac);
                // The login window is shown before this one closes, so the application still has a
                // window open when DoLogoutAndClose closes the till.
                var loginWindow = new LoginWindow();
                loginWindow.Show();
                DoLogoutAndClose();
                // The message is owned by the login window because this one is already closed;
                // ShowDialog keeps this Invoke waiting until it is dismissed.
                new MessageWindow("账户已清空  请重新登录！", false, false, loginWindow, MessageType.Info).ShowDialog(true, true);
            });
        }

        /// <summary>
        /// Closes every window opened from here and then this one, without asking.
        /// </summary>
        public void DoLogoutAndClose()
        {
            Dispatcher.Invoke(() =>
            {
                // Iterates a copy, so the loop still works if a window's DoClose removes it from
                // the list through RemoveClosableWindow.
                foreach (var window in _closableWindows.ToList())
                {
                    window.DoClose();
                }
                _closableWindows.Clear();
                StopTill();
                ClearUtils.IsSaleWindowOn = false;
                Current = null;
                // Unhooked so Close goes through without the exit confirmation, which would
                // otherwise cancel it.
                Closing -= Window_OnClosing;
                Close();
            });
        }

        private void Window_OnClosing(object sender, CancelEventArgs e)
        {
            // Every close attempt is cancelled first. Only the confirm button closes the window,
            // and it unhooks this handler so that the second Close is not cancelled again.
            e.Cancel = true;
            var messageWindow = new MessageWindow("您确定要关闭应用吗？", true, true, this, MessageType.Choice);
            messageWindow.ConfirmButtonClick += delegate
            {
                ClearUtils.StopAll();
                Closing -= Window_OnClosing;
                // Close and Shutdown are queued with BeginInvoke, so they run after the confirm
                // handler has returned instead of inside it.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    Close();
                    Application.Current.Shutdown();
                }));
            };
            // If the prompt is dismissed without confirming, the window stays open.
            messageWindow.ShowDialog();
        }
    }
}
