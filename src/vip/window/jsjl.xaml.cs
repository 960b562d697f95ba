/*
 * Holds the state of a member settlement form for data binding, and raises a property-change
 * notification when most values are set. AccountBalance drives the money fields: setting it
 * formats the balance to two decimals and resets PayMoney to that full amount. Setting Yh caps it
 * at the balance and recomputes PayMoney as the balance minus Yh, while PayMoney on its own is
 * capped at the balance minus the current Yh. Set AccountBalance before Yh or PayMoney, because
 * both cap against it. InitStartTime sets StartTime, the earliest date, from a system parameter
 * and an optional date.
 */
using BririRia.common;
using BririRia.common.utils;
using System;

namespace BririRia.vip.window
{
    /// <summary>
    /// 结算记录ViewModel
    /// </summary>
    internal sealed class VipJsModel : common.model.NotifyPropertyChangedModel
    {
        public VipJsModel()
        {
            // The backing field is assigned directly, so no BdTime notification fires during
            // construction.
            _bdTime = CurrentTime;
            // With null, StartTime is today minus the configured day count, or minus 100 days when
            // the parameter is missing or invalid.
            InitStartTime(null);
        }

        /// <summary>
        /// 挂账日期选择控件是否可用
        /// </summary>
        public bool IsBdDatePickerEnabled
        {
            get
            {
                return common.byenum.PermissionEnum.Check(common.byenum.PermissionEnum.Bd, null, false);
            }
        }

        /// <summary>
        /// 挂账日期选择控件是否可见
        /// </summary>
        public bool IsBdDatePickerVisible
        {
            // This plain auto-property raises no notification, so a change made after binding does
            // not reach the view.
            get;set;
        }


        /// <summary>
        /// Narrows the look-back window to the given date when that date is closer. Example: the
        /// parameter is "30" and the date is 10 days before today, so cha is 10, which is below 30,
        /// and StartTime becomes that date. A future date gives a negative cha, which puts
        /// StartTime after today.
        /// </summary>
        public void InitStartTime(DateTime? dateTime)
        {
            int jsRejectTime = 100;
            var sysJsRejectTime = system.model.SystemParam.Get("js_reject_time");
            if(!string.IsNullOrWhiteSpace(sysJsRejectTime))
            {
                try
                {
                    // Text that is not numeric or is outside the Int16 range throws here, and the
                    // catch falls back to 100.
                    jsRejectTime = Convert.ToInt16(sysJsRejectTime);
                }
                catch
                {
                    jsRejectTime = 100;
                }
            }

            if (dateTime != null)
            {
                var dt1 = CurrentTime;
                // Formatting and reparsing drops the time of day, so Days counts whole calendar
                // days.
                var dt2 = DateTime.Parse(((DateTime)dateTime).ToString("yyyy-MM-dd"));
                var cha = dt1.Subtract(dt2).Days;//计算结果以Day为单位
                if (cha < jsRejectTime) jsRejectTime = cha;
            }
            StartTime = CurrentTime.AddDays(-jsRejectTime);
        }

        /// <summary>
        /// 获取当前时间
        /// </summary>
        public System.DateTime CurrentTime
        {
            get
            {
                // The result is always midnight of the current day from TimeInterval, which lets
                // date comparisons ignore the time of day.
                return DateTime.Parse(TimeInterval.GetInstance().CurrentTime().ToString("yyyy-MM-dd"));
            }
        }

        /// <summary>
        /// 开始时间,如果算上加载消费次数时间限制的话,数值就是 当前时间-挂账还款期限
        /// </summary>
        public DateTime StartTime { get; set; }

        private System.DateTime _bdTime;
        /// <summary>
        /// 挂账日期
        /// </summary>
        public System.DateTime BdTime
        {
            get
            {
                return _bdTime;
            }
            set
            {
                _bdTime = value;
                this.OnPropertyChanged("BdTime");
            }
        }

        private bool _bd;
        /// <summary>
        /// 是否结算该订单
        /// </summary>
        public bool Bd
        {
            get
            {
                return _bd;
            }
            set
            {
                _bd = value;
                this.OnPropertyChanged("Bd");
            }
        }

        private decimal _accountBalance;
        /// <summary>
        /// 账户余额
        /// </summary>
        public decimal AccountBalance
        {
            get
            {
                return _accountBalance;
            }
            set
            {
                //账户余额
                if (_accountBalance == value) { return; }
                _accountBalance = value;

                //字符串形式的账户余额
                AccountBalanceAsString = MathCalculateUtil.RoundAsStringWithDecimalExactly(_accountBalance, 2);
                //默认付款金额为账户余额
                PayMoney = AccountBalanceAsString;
            }
        }

        private string _accountBalanceAsString = "0.00";
        /// <summary>
        /// 账户余额字符串
        /// </summary>
        public string AccountBalanceAsString
        {
            get
            {
                return _accountBalanceAsString;
            }
            set
            {
                _accountBalanceAsString = value;
                this.OnPropertyChanged("AccountBalanceAsString");
            }
        }

        private string _payMoney = "0.00";
        /// <summary>
        /// 支付金额（只能输入字符串）
        /// </summary>
        public string PayMoney
        {
            get
            {
                return _payMoney;
            }
            set
            {
                // The guard compares the raw incoming text before it is normalized.
                if (_payMoney == value) { return; }

                decimal payMoney = 0;
                // When the normalized text is blank, it is stored as is and no cap is applied.
                value = InputCheck.MakeDoubleValue(value);
                if (!string.IsNullOrWhiteSpace(value))
                {
                    payMoney = Convert.ToDecimal(value);
                    // Example: the balance is 100 and Yh is "20", so max is 80, and entering "95"
                    // stores "80.00".
                    var max = AccountBalance - (string.IsNullOrWhiteSpace(Yh) ? 0 : Convert.ToDecimal(Yh));
                    if (payMoney > max)
                    {
                        payMoney = max;
                        value = MathCalculateUtil.RoundAsStringWithDecimalExactly(payMoney, 2);
                    }
                }

                //重设自己的值
                _payMoney = value;
                // The notification fires even when the value was capped, so a bound input shows
                // the capped amount.
                this.OnPropertyChanged("PayMoney");
            }
        }

        private common.byenum.PayModeEnum _payMode = common.byenum.PayModeEnum.XJ;
        /// <summary>
        /// 支付方式
        /// </summary>
        public common.byenum.PayModeEnum PayMode
        {
            get
            {
                return _payMode;
            }
            set
            {
                // The equality guard skips the notification when the mode does not change. The
                // field defaults to XJ.
                if (_payMode == value) { return; }
                _payMode = value;
                this.OnPropertyChanged("PayMode");
            }
        }

        private string _yh = "0.00";
        /// <summary>
        /// 优惠
        /// </summary>
        public string Yh
        {
            get
            {
                return _yh;
            }
            set
            {
                if (_yh == value) { return; }

                // yh stays 0 when the text is blank, so PayMoney becomes the full balance. _yh is
                // stored before PayMoney is reassigned because the PayMoney setter caps against
                // the current Yh.
                decimal yh = 0;
                value = InputCheck.MakeDoubleValue(value);
                if (!string.IsNullOrWhiteSpace(value))
                {
                    yh = Convert.ToDecimal(value);
                    // Example: the balance is 50 and "60" is entered, so Yh becomes "50.00" and
                    // PayMoney becomes "0.00".
                    if (yh > AccountBalance) { yh = AccountBalance; value = MathCalculateUtil.RoundAsStringWithDecimalExactly(yh, 2); }
                }

                //重设自己
                _yh = value;
                //重设支付金额
                PayMoney = MathCalculateUtil.RoundAsStringWithDecimalExactly(AccountBalance - yh, 2);
                //输出属性改动
                this.OnPropertyChanged("Yh");
            }
        }

        /// <summary>
        /// Visibility.Visible is the enum's default value, so the link shows until CashierCodeLink
        /// is first assigned.
        /// </summary>
        private System.Windows.Visibility _cashierCodeLinkVisibility;
        /// <summary>
        /// 收银码链接可视性
        /// </summary>
        public System.Windows.Visibility CashierCodeLinkVisibility
        {
            get
            {
                return _cashierCodeLinkVisibility;
            }
            set
            {
                _cashierCodeLinkVisibility = value;
                this.OnPropertyChanged("CashierCodeLinkVisibility");
            }
        }

        private string _cashierCodeLink;
        /// <summary>
        /// 收银码链接
        /// </summary>
        public string CashierCodeLink
        {
            get
            {
                return _cashierCodeLink;
            }
            set
            {
                _cashierCodeLink = value;
                // Hidden keeps the link's layout space, unlike Collapsed.
                if (string.IsNullOrWhiteSpace(_cashierCodeLink))
                {
                    this.CashierCodeLinkVisibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    this.CashierCodeLinkVisibility = System.Windows.Visibility.Visible;
                }
                this.OnPropertyChanged("CashierCodeLink");
            }
        }


    }
}
