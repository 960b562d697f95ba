/*
 * A bindable model for a window that keeps a balance, a discount (Yh) and a payment amount
 * (PayMoney) consistent with each other. Setting AccountBalance rounds it to two decimals and
 * pushes that text into AccountBalanceAsString and PayMoney. Setting Yh caps the discount at the
 * balance and resets PayMoney to balance minus discount. Setting PayMoney caps it at balance minus
 * the current discount. The constructor fills BdTime with today's date and derives StartTime.
 */
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.model;
using BririRia.common.utils;
using BririRia.system.model;
using System;

namespace BririRia.supply.window
{
    sealed class SupplierJsModel : NotifyPropertyChangedModel
    {
        public SupplierJsModel()
        {
            this._bdTime = this.CurrentTime;
            InitStartTime(null);
        }

        /// <summary>
        /// Sets StartTime to today minus a lookback in days. The lookback is js_reject_time, or 100
        /// if that value is unusable. A given date shortens the lookback to the days since that
        /// date when that is fewer. For example, a parameter of "30" with a date 10 days ago gives
        /// StartTime = today − 10.
        /// </summary>
        public void InitStartTime(DateTime? dateTime)
        {
            int rejectTime = 100;
            string day = SystemParam.Get("js_reject_time");
            if (!string.IsNullOrWhiteSpace(day))
            {
                try
                {
                    // Convert.ToInt16 throws on non-numeric text or values above 32767, and the
                    // catch turns both cases back into 100.
                    rejectTime = Convert.ToInt16(day);
                }
                catch
                {
                    rejectTime = 100;
                }
            }
            if (dateTime != null)
            {
                // Both sides are cut to midnight, so Days counts whole calendar days whatever the
                // time of day.
                int days = (CurrentTime - DateTime.Parse(((DateTime)dateTime).ToString("yyyy-MM-dd"))).Days;
                if (days < rejectTime)
                {
                    rejectTime = days;
                }
            }
            this.StartTime = CurrentTime.AddDays(-rejectTime);
        }

        public bool IsBdDatePickerEnabled
        {
            get { return PermissionEnum.Check(PermissionEnum.Bd); }
        }

        public bool IsBdDatePickerVisible
        { get; set; }

        public DateTime CurrentTime
        {
            get
            {
                // Formatting and reparsing drops the time part, so every date derived from
                // CurrentTime sits at midnight.
                return DateTime.Parse(TimeInterval.GetInstance().CurrentTime().ToString("yyyy-MM-dd"));
            }
        }

        public DateTime StartTime
        { get; set; }

        private DateTime _bdTime;
        public DateTime BdTime
        {
            get { return this._bdTime; }
            set
            {
                this._bdTime = value;
                this.OnPropertyChanged("BdTime");
            }
        }
        private bool _bd;
        public bool Bd
        {
            get { return this._bd; }
            set
            {
                this._bd = value;
                this.OnPropertyChanged("Bd");
            }
        }

        private decimal _accountBalance = 0;
        public decimal AccountBalance
        {
            get
            {
                return _accountBalance;
            }
            set
            {
                // Setting the same balance again returns early, so a PayMoney the user has edited
                // is not overwritten.
                if (_accountBalance == value) return;

                _accountBalance = value;
                // The rounded text, for example 123.456 → "123.46", goes into
                // AccountBalanceAsString and also through PayMoney's setter, which caps it at
                // balance minus Yh.
                this.PayMoney = this.AccountBalanceAsString = MathCalculateUtil.RoundAsStringWithDecimalExactly(this._accountBalance, 2);
            }
        }

        private string _accountBalanceAsString = "0.00";
        public string AccountBalanceAsString
        {
            get
            {
                return this._accountBalanceAsString;
            }
            set
            {
                this._accountBalanceAsString = value;
                this.OnPropertyChanged("AccountBalanceAsString");
            }
        }

        private string _payMoney = "0.00";
        public string PayMoney
        {
            get
            {
                return this._payMoney;
            }
            set
            {
                if (_payMoney == value) return;

                value = InputCheck.MakeDoubleValue(value);
                decimal valueAsDecimal = 0;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    valueAsDecimal = Convert.ToDecimal(value);

                    // Yh is reparsed from its stored text each time. With a balance of 100, Yh
                    // "20" and input "90", the value stored is "80.00".
                    decimal tmp = this.AccountBalance -
                        (string.IsNullOrWhiteSpace(this.Yh) ? 0 : Convert.ToDecimal(this.Yh));

                    if (valueAsDecimal > tmp)
                    {
                        valueAsDecimal = tmp;
                        value = MathCalculateUtil.RoundAsStringWithDecimalExactly(valueAsDecimal, 2);
                    }
                }

                this._payMoney = value;
                this.OnPropertyChanged("PayMoney");
            }
        }

        private PayModeEnum _payMode = PayModeEnum.XJ;
        public PayModeEnum PayMode
        {
            get { return this._payMode; }
            set
            {
                if (this._payMode == value) return;
                this._payMode = value;
                this.OnPropertyChanged("PayMode");
            }
        }

        /// <summary> 
        /// 优惠金额
        /// </summary>
        private string _yh = "0.00";
        public string Yh
        {
            get
            {
                return this._yh;
            }
            set
            {
                if (_yh == value) return;

                value = InputCheck.MakeDoubleValue(value);
                decimal valueAsDecimal = 0;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    valueAsDecimal = Convert.ToDecimal(value);
                    // A discount above the balance is clamped: a balance of 50 with input "60"
                    // stores "50.00", and PayMoney becomes "0.00". Blank input leaves the discount
                    // at 0, so PayMoney is reset to the full balance.
                    if (valueAsDecimal > AccountBalance)
                    {
                        valueAsDecimal = AccountBalance;
                        value = MathCalculateUtil.RoundAsStringWithDecimalExactly(valueAsDecimal, 2);
                    }
                }

                // _yh is stored before PayMoney is set because PayMoney's cap reads Yh. In the
                // other order the new payment would be checked against the old discount.
                this._yh = value;
                // 优惠事件处理
                this.PayMoney = MathCalculateUtil.RoundAsStringWithDecimalExactly(this.AccountBalance - valueAsDecimal, 2);
                this.OnPropertyChanged("Yh");
            }
        }
    }
}
