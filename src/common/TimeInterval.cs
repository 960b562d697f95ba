/*
 * Keeps one process-wide clock and network state, shared through a single instance. A one-second
 * timer advances a local copy of the time and pushes it to the sale and login windows. A second
 * timer polls the server's /sysTime, resets the clock from the answer and sets NetWorkStatus,
 * whose setter shortens polling to 12 seconds while the server is unreachable and restores one
 * minute once it answers. That timer also starts notice checks and the upgrade lookup. Start
 * builds and starts whichever timers are missing, and Close disposes both so that a later Start
 * rebuilds them.
 */
using System;
using System.Threading.Tasks;
using System.Timers;
using BririRia.app;
using BririRia.common.interval;
using BririRia.common.utils;
using BririRia.login.window;
using BririRia.result;
using BririRia.sale.model;
using BririRia.sale.service;
using BririRia.sale.window;
using BririRia.system.model;
using BririRia.upgrade;

namespace BririRia.common
{
    public class TimeInterval
    {
        private static readonly TimeInterval This = new TimeInterval();
        /// <summary>
        /// Set once an upgrade lookup returns data; while it is non-null, the lookup is not
        /// repeated.
        /// </summary>
        public UpgradeInfo UpgradeInfo1 { get; private set; }
        /// <summary>
        /// Pending upgrade prompt, cleared once the sale window shows it. A prompt raised while
        /// that window is closed is shown by the one-second tick when the window opens.
        /// </summary>
        public bool ShowUpgrade { get; private set; }
        /// <summary>
        /// Null until the first tick or server answer; until then CurrentTime falls back to
        /// DateTime.Now.
        /// </summary>
        private DateTime? _currentTime;
        private Timer _currentTimeTimer;
        private Timer _networkTimer;

        private TimeInterval()
        {
        }

        public static TimeInterval GetInstance()
        {
            return This;
        }

        /// <summary>
        /// Does nothing without a sale window; otherwise shows the notice there when
        /// AnnouncementService reports something new.
        /// </summary>
        public void RetrieveNotice()
        {
            if (SaleWindow.Current == null)
            {
                return;
            }

            if (AnnouncementService.HasNew())
            {
                SaleWindow.Current.ShowNotice();
            }
        }

        /// <summary>
        /// Stamp of the last notice check; 0 means no check yet, so the first network tick always
        /// checks.
        /// </summary>
        private long _lastRetrieveNoticeTimestamp = 0;

        public void Start()
        {
            // Timers are built only when missing, so repeated Start calls don't attach the Elapsed
            // handlers twice.
            if (_currentTimeTimer == null)
            {
                _currentTimeTimer = new Timer()
                {
                    Interval = 1000,
                };
                _currentTimeTimer.Elapsed += (sender, args) =>
                {
                    // The first tick seeds the clock from machine time, and later ticks add one
                    // second each. The network timer overwrites the value with server time.
                    if (_currentTime == null)
                    {
                        _currentTime = DateTime.Now;
                    }
                    else
                    {
                        _currentTime = _currentTime.Value.AddSeconds(1);
                    }

                    if (ClearUtils.IsSaleWindowOn)
                    {
                        SaleWindow.Current.UpdateTime(_currentTime.Value);
                    }

                    if (ClearUtils.IsLoginWindowOn)
                    {
                        LoginWindow.Current.UpdateTime(_currentTime.Value);
                    }

                    // A reconnect is requested every second while NetWorkStatus is true. That is
                    // its starting value and what each successful poll sets.
                    if (NetWorkStatus)
                    {
                        //通知监听
                        ByMqttClient.Reconnect();
                    }

                    if (ShowUpgrade && ClearUtils.IsSaleWindowOn && UpgradeInfo1 != null)
                    {
                        SaleWindow.Current.ShowUpgradeInfo(UpgradeInfo1);
                        ShowUpgrade = false;
                    }
                };
            }

            if (_networkTimer == null)
            {
                // An interval of 1 makes the first poll run almost at once after Start; the
                // handler then lengthens it.
                _networkTimer = new Timer()
                {
                    Interval = 1,
                };
                _networkTimer.Elapsed += (sender, args) =>
                {
                    // Only the initial 1 ms interval is at or below 1001, so this runs on the
                    // first tick only and leaves the 12000 ms offline interval alone.
                    if (_networkTimer.Interval <= 1001)
                    {
                        _networkTimer.Interval = 60000; //1分钟同步一次
                    }

                    // A notice check runs when none has happened yet or the stamp difference
                    // exceeds 300000. It runs on its own task so the poll below isn't held up.
                    long num = DateTimeUtils.ConvertDateTimeToInt(CurrentTime());
                    if (_lastRetrieveNoticeTimestamp == 0 || num - _lastRetrieveNoticeTimestamp > 300000)
                    {
                        //5分钟取一次
                        _lastRetrieveNoticeTimestamp = num;
                        Task.Run(() => { RetrieveNotice(); });
                    }

                    Result<string> result = ByHttpClient.GetWithoutToken<string>("/sysTime", null);
                    if (result.Code == "1")
                    {
                        // A successful poll replaces the ticking clock with the server time, so
                        // drift from the one-second ticks is corrected on every successful poll.
                        _currentTime = DateTime.Parse(result.SysTime);
                        NetWorkStatus = true;
                        // While an employee is at the till the server's time is kept as the last
                        // request time: the shift end if the program stops without a logout.
                        if (ClearUtils.IsSaleWindowOn)
                        {
                            SystemParam.Set(SystemParam.LastRequestTime, result.SysTime);
                        }
                        // The background upgrade lookup runs after every successful poll until one
                        // lookup returns data.
                        if (UpgradeInfo1 == null)
                        {
                            Task.Run(() =>
                            {
                                try
                                {
                                    string upgradeUrl = SystemParam.GetUpgradeUrl();
                                    string url1 = upgradeUrl + "?type=2&appType=P";
                                    // A missing or non-HTTP upgrade URL stops this lookup quietly;
                                    // the next successful poll tries again.
                                    if (!url1.ToLower().StartsWith("http"))
                                    {
                                        return;
                                    }

                                    Result<UpgradeInfo>
                                        result1 = ByHttpClient.GetWithoutToken<UpgradeInfo>(url1, null);
                                    if (result1.Data != null)
                                    {
                                        UpgradeInfo1 = result1.Data;
                                        // Only a VersionCode above 256 raises the prompt. The sale
                                        // window clears the pending flag, but the login window
                                        // leaves it set.
                                        if (UpgradeInfo1.VersionCode > Convert.ToInt32("256"))
                                        {
                                            ShowUpgrade = true;
                                            if (ClearUtils.IsSaleWindowOn)
                                            {
                                                SaleWindow.Current.ShowUpgradeInfo(UpgradeInfo1);
                                                ShowUpgrade = false;
                                            }

                                            if (ClearUtils.IsLoginWindowOn)
                                            {
                                                LoginWindow.Current.ShowUpgradeInfo(UpgradeInfo1);
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    App.log.Error(ex.Message);
                                    App.log.Error(ex.StackTrace);
                                }
                            });
                        }
                    }
                    else
                    {
                        NetWorkStatus = false;
                    }
                };
            }

            if (_currentTimeTimer != null && !_currentTimeTimer.Enabled)
            {
                _currentTimeTimer.Start();
            }

            if (_networkTimer != null && !_networkTimer.Enabled)
            {
                _networkTimer.Start();
            }
        }

        public void Close()
        {
            // Clearing the clock makes the next Start reseed it from machine time, and nulling the
            // timers makes Start rebuild them.
            _currentTime = null;
            if (_currentTimeTimer != null)
            {
                _currentTimeTimer.Close();
                _currentTimeTimer = null;
            }

            if (_networkTimer != null)
            {
                _networkTimer.Close();
                _networkTimer = null;
            }
        }

        public DateTime CurrentTime()
        {
            if (_currentTime != null)
            {
                return _currentTime.Value;
            }

            return DateTime.Now;
        }

        /// <summary>
        /// A null correction is ignored, and the ticking clock keeps its value.
        /// </summary>
        public void CorrectCurrentTime(DateTime? dateTime)
        {
            if (dateTime != null)
            {
                _currentTime = dateTime;
            }
        }

        //网络是否通, 加减速度
        private bool _netWorkStatus = true;

        public bool NetWorkStatus
        {
            get => _netWorkStatus;
            set
            {
                // The interval changes only on a transition: up to down sets 12000 ms and down to
                // up sets 60000 ms. Setting the same value again keeps the interval but still
                // refreshes the sale window's indicator.
                if (_netWorkStatus && !value)
                {
                    //从通变成不通, 加速
                    if (_networkTimer != null)
                    {
                        _networkTimer.Interval = 12000; //12秒尝试一次
                    }
                }
                else if (!_netWorkStatus)
                {
                    //从不通变为通, 恢复减速
                    if (value && _networkTimer != null)
                    {
                        _networkTimer.Interval = 60000; //1分钟同步一次
                    }
                }

                _netWorkStatus = value;
                if (value)
                {
                    if (ClearUtils.IsSaleWindowOn)
                    {
                        SaleWindow.Current.SetNetWorkStatus(true);
                    }
                }
                else
                {
                    if (ClearUtils.IsSaleWindowOn)
                    {
                        SaleWindow.Current.SetNetWorkStatus(false);
                    }
                }
            }
        }
    }
}
