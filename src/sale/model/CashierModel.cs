/*
 * Holds the checkout state that the sale window binds to: the amount due, a single payment amount
 * or a split across two payment modes, the rounding-off amount, and flags that enable or show
 * input controls. TotalMoney and ProductSaleMoney are never assigned inside this class; editing
 * MlMoneyAsString subtracts a capped amount from TotalMoney to give RealMoney and then resets the
 * payment fields to that new amount. In split mode, editing PayMoney1AsString or PayMoney2AsString
 * clamps that entry to RealMoney and writes the remainder into the other field through
 * ResetPayMoney. ResetPayMoney sets backing fields directly, so the other setter's clamping and
 * mirroring never run in response. Most setters raise change notifications by property name for
 * the bindings.
 */
using BririRia.basket.model;
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.model;
using BririRia.common.utils;
using BririRia.sale.control;
using BririRia.sale.service;
using BririRia.sale.window;
using BririRia.vip.model;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace BririRia.sale.model
{
    public class CashierModel : NotifyPropertyChangedModel
    {
        // 微信、支付宝支付码
        private string _cashierCodeLink;

        /// <summary>
        /// Starts as Visible, because Visibility.Visible is the enum's zero value; the
        /// CashierCodeLink setter switches it whenever the link changes.
        /// </summary>
        private Visibility _cashierCodeLinkVisibility;

        // 需要支付的现金
        private decimal _realMoney;

        /// <summary>
        /// Only ever written through the RealMoney setter, which formats the amount to two
        /// decimals.
        /// </summary>
        private string _realMoneyAsString = "";

        /// <summary>
        /// Starts as Visible (the enum's zero value), while the multi-mode panel starts Hidden.
        /// </summary>
        private Visibility _singlePayModeVisibility;

        // 会员
        private readonly Vip _vip;

        // 实际支付：现金值
        public decimal PayMoney
        {
            // Changed only by ResetPayMoney with code 0, which the rounding-off setter calls when
            // the split panel is not visible.
            get; private set;
        }

        // 多种支付方式一
        public decimal PayMoney1
        {
            // Written by the PayMoney1AsString setter or by ResetPayMoney(1, …) when field two is
            // edited or the rounding-off amount changes.
            get; private set;
        }

        // 多种支付方式二
        public decimal PayMoney2
        {
            // Written by the PayMoney2AsString setter or by ResetPayMoney(2, …); it holds the
            // remainder whenever field one is edited.
            get; private set;
        }

        // 付款方式一
        private PayModeEnum _payMode1;

        // 付款方式二
        private PayModeEnum _payMode2;

        private Visibility _multiPayModeVisibility = Visibility.Hidden;

        // 使用多种方式收款
        private bool _multiChecked;

        private PayModeEnum _payMode = PayModeEnum.XJ; // 付款方式

        private string _payMoneyAsString = "";   // 实际支付：金额字符串值

        private string _payMoney1AsString = "";  // 付款方式一的金额

        private string _payMoney2AsString = "";  // 付款方式二的金额

        private bool _payMoneyEnabled = true;    // 实际支付：金额是否可以输入

        private bool _payMoney1Enabled = true;   // 付款方式一的金额是否可以输入

        private bool _payMoney2Enabled = true;   // 付款方式二的金额是否可以输入

        /// <summary>
        /// True only while the PayMoney1AsString setter body runs; the finally block clears it even
        /// if parsing throws.
        /// </summary>
        private bool _payMoney1Updating;  // 刷新状态：防止出现导致死循环

        private bool _payMoney2Updating;  // 刷新状态：防止出现导致死循环

        private string _discountString = "";      // 折扣或减免

        /// <summary>
        /// Defaults to 10, and its setter raises no change notification, so bindings do not refresh
        /// when it changes.
        /// </summary>
        private decimal _discountRatio = 10;       // 折扣或减免

        private bool _allowXj = true;            // 允许现金支付

        private bool _allowSz = true;            // 允许時長兌換

        private bool _multiEnabled = true;       // 允許多種支付方式

        private string _mlString;                // 舍零方式或全零方式

        private string _mlMoneyAsString = "0.00";      // 舍零成交金额显示字符串形式（可编辑）

        private bool _mlEnabled = true;          // 舍零成交金额是否可以编辑

        private bool _mdEnabled = true;          // 抹點金額是否可以編輯

        private ObservableCollection<VipSzItem> _observedVipSzItemList; // 选中的VIP次场列表

        private decimal _totalMoney; // 收银合计金额
        /// <summary>
        /// Caps the rounding-off amount together with TotalMoney, whichever is smaller.
        /// </summary>
        public decimal ProductSaleMoney { get; set; }
        public decimal ZcMoney { get; set; }
        public decimal TyMoney { get; set; }
        public bool ShowSy { get; set; }
        public decimal SyMoney { get; set; }
        public decimal ExtraMoney { get; set; }

        private decimal _mlMoney;    // 舍零成交金额，decimal形式
        private ObservableCollection<BasketModel> _observedTyItemList;
        private string _extraName;  // 额外附加的名称

        /// <summary>
        /// Stores the two collections by reference, so items the caller later adds to or removes
        /// from them show through ObservedVipSzItemList and ObservedTyItemList.
        /// </summary>
        public CashierModel(Vip vip, ObservableCollection<VipSzItem> vipSzItemList, ObservableCollection<BasketModel> tyItemList)
        {
            MlMode = "BML";  //默认抹零模式：BML正常模式，FREE整单任意抹零模式
            _vip = vip;
            _observedVipSzItemList = vipSzItemList;
            _observedTyItemList = tyItemList;
        }

        public Visibility CashierCodeLinkVisibility
        {
            get
            {
                return _cashierCodeLinkVisibility;
            }

            set
            {
                _cashierCodeLinkVisibility = value;
                OnPropertyChanged("CashierCodeLinkVisibility");
            }
        }

        public string CashierCodeLink
        {
            get
            {
                return _cashierCodeLink;
            }

            // Null, empty or whitespace-only links hide the code area and any other text shows it;
            // the visibility notification is raised before the one for the link itself.
            set
            {
                _cashierCodeLink = value;
                if (string.IsNullOrWhiteSpace(_cashierCodeLink))
                {
                    CashierCodeLinkVisibility = Visibility.Hidden;
                }
                else
                {
                    CashierCodeLinkVisibility = Visibility.Visible;
                }

                OnPropertyChanged("CashierCodeLink");
            }
        }

        public decimal RealMoney
        {
            get
            {
                return _realMoney;
            }

            // RealMoney raises no notification of its own; only RealMoneyAsString notifies, and
            // only when the formatted text differs, so setting a value that formats the same as
            // before raises nothing.
            set
            {
                this._realMoney = value;
                RealMoneyAsString = MathCalculateUtil.RoundAsStringWithDecimalExactly(value, 2);
            }
        }

        public string RealMoneyAsString
        {
            get
            {
                return _realMoneyAsString;
            }

            set
            {
                if (_realMoneyAsString == value)
                {
                    return;
                }

                _realMoneyAsString = value;
                OnPropertyChanged("RealMoneyAsString");
            }
        }

        public decimal TotalMoney
        {
            get
            {
                return _totalMoney;
            }

            // Setting the total does not recompute RealMoney or the payment fields; its sign is
            // read later by the split setters and its value caps the rounding-off amount.
            set
            {
                this._totalMoney = value;
                OnPropertyChanged("TotalMoney");
            }
        }

        public bool PayMoneyEnabled
        {
            get
            {
                return _payMoneyEnabled;
            }

            set
            {
                if (_payMoneyEnabled == value)
                {
                    return;
                }

                _payMoneyEnabled = value;
                OnPropertyChanged("PayMoneyEnabled");
            }
        }

        public bool PayMoney1Enabled
        {
            get
            {
                return _payMoney1Enabled;
            }

            set
            {
                if (_payMoney1Enabled == value)
                {
                    return;
                }

                _payMoney1Enabled = value;
                OnPropertyChanged("PayMoney1Enabled");
            }
        }

        public bool PayMoney2Enabled
        {
            get
            {
                return _payMoney2Enabled;
            }

            set
            {
                if (_payMoney2Enabled == value)
                {
                    return;
                }

                _payMoney2Enabled = value;
                OnPropertyChanged("PayMoney2Enabled");
            }
        }

        public Visibility MultiPayModeVisibility
        {
            get
            {
                return _multiPayModeVisibility;
            }

            set
            {
                if (_multiPayModeVisibility == value)
                {
                    return;
                }

                _multiPayModeVisibility = value;
                OnPropertyChanged("MultiPayModeVisibility");
            }
        }

        public Visibility SinglePayModeVisibility
        {
            get
            {
                return _singlePayModeVisibility;
            }

            set
            {
                if (_singlePayModeVisibility == value)
                {
                    return;
                }

                _singlePayModeVisibility = value;
                OnPropertyChanged("SinglePayModeVisibility");
            }
        }

        public string PayMoneyAsString
        {
            get
            {
                return _payMoneyAsString;
            }

            private set
            {
                this._payMoneyAsString = value;
                OnPropertyChanged("PayMoneyAsString");
            }
        }

        /// <summary>
        /// Code 0 updates the single payment, 1 and 2 update the two split fields, and any other
        /// code does nothing. It writes backing fields and raises the notification itself,
        /// bypassing the string setters, so no clamping, sign handling or mirrored remainder update
        /// happens; that is how the two split setters update each other without recursing.
        /// </summary>
        public void ResetPayMoney(int code, decimal money)
        {
            if (code == 0)
            {
                this.PayMoney = money;
                this._payMoneyAsString = MathCalculateUtil.RoundAsStringWithDecimalExactly(money, 2);
                OnPropertyChanged("PayMoneyAsString");
            }
            else if (code == 1)
            {
                this.PayMoney1 = money;
                this._payMoney1AsString = MathCalculateUtil.RoundAsStringWithDecimalExactly(money, 2);
                OnPropertyChanged("PayMoney1AsString");
            }
            else if (code == 2)
            {
                this.PayMoney2 = money;
                this._payMoney2AsString = MathCalculateUtil.RoundAsStringWithDecimalExactly(money, 2);
                OnPropertyChanged("PayMoney2AsString");
            }
        }

        public string PayMoney1AsString
        {
            get
            {
                return _payMoney1AsString;
            }

            set
            {
                try
                {
                    if (_payMoney1AsString == value)
                    {
                        return;
                    }

                    // Drops a write that arrives while this setter is already running, for example
                    // from a binding that reacts to the notification raised below.
                    if (_payMoney1Updating)
                    {
                        return;
                    }

                    _payMoney1Updating = true;
                    decimal tmpRealMoney = 0;

                    // A typed leading minus is discarded, so the sign of the stored amount comes
                    // only from the sign of TotalMoney.
                    if (value.StartsWith("-"))
                    {
                        value = value.Substring(1);
                    }

                    value = InputCheck.MakeDoubleValue(value);
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        // Convert.ToDecimal throws on text it cannot parse; the finally block
                        // still clears the flag, and nothing is stored.
                        tmpRealMoney = Math.Abs(Convert.ToDecimal(value));
                        // The check compares against the absolute amount due but assigns the
                        // signed RealMoney. Example: RealMoney 100 and input "150" give PayMoney1
                        // 100, the text reformatted from 100, and field two 0.
                        if (tmpRealMoney > Math.Abs(RealMoney))
                        {
                            tmpRealMoney = RealMoney;
                            value = MathCalculateUtil.RoundAsStringWithDecimalExactly(tmpRealMoney, 2);
                        }
                        else if (this.TotalMoney < 0)
                        {
                            // Refund case: with TotalMoney -50 and RealMoney -50, typing "20"
                            // stores -20 with text "-20", and field two becomes -50 - (-20) = -30;
                            // an input of "0" gets no minus sign.
                            tmpRealMoney = -tmpRealMoney;
                            if (!string.IsNullOrWhiteSpace(value) && value != "0")
                            {
                                value = "-" + value;
                            }
                        }
                    }
                    // If the cleaned text is blank, the amount stays 0, so the whole RealMoney
                    // moves into field two.
                    this.PayMoney1 = tmpRealMoney;
                    this._payMoney1AsString = value;
                    OnPropertyChanged("PayMoney1AsString");
                    // The remainder goes to field two, e.g. RealMoney 100 and input "30" leave
                    // PayMoney2 at 70.
                    ResetPayMoney(2, RealMoney - tmpRealMoney);
                }
                finally
                {
                    _payMoney1Updating = false;
                }
            }
        }

        /// <summary>
        /// Same flow as PayMoney1AsString with the roles swapped: the entry is clamped and
        /// sign-adjusted the same way, and the remainder is written into field one.
        /// </summary>
        public string PayMoney2AsString
        {
            get
            {
                return _payMoney2AsString;
            }

            set
            {
                try
                {
                    if (_payMoney2AsString == value)
                    {
                        return;
                    }

                    // Drops re-entrant writes made while this setter's own notification is being
                    // handled.
                    if (_payMoney2Updating)
                    {
                        return;
                    }

                    _payMoney2Updating = true;
                    decimal tmpRealMoney = 0;

                    if (value.StartsWith("-"))
                    {
                        value = value.Substring(1);
                    }

                    value = InputCheck.MakeDoubleValue(value);
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        tmpRealMoney = Math.Abs(Convert.ToDecimal(value));
                        if (tmpRealMoney > Math.Abs(RealMoney))
                        {
                            tmpRealMoney = RealMoney;
                            value = MathCalculateUtil.RoundAsStringWithDecimalExactly(tmpRealMoney, 2);
                        }
                        else if (this.TotalMoney < 0)
                        {
                            tmpRealMoney = -tmpRealMoney;
                            if (!string.IsNullOrWhiteSpace(value) && value != "0")
                            {
                                value = "-" + value;
                            }
                        }
                    }
                    this.PayMoney2 = tmpRealMoney;
                    this._payMoney2AsString = value;
                    OnPropertyChanged("PayMoney2AsString");
                    // The remainder goes to field one, e.g. RealMoney 100 and input "25" leave
                    // PayMoney1 at 75.
                    ResetPayMoney(1, RealMoney - tmpRealMoney);
                }
                finally
                {
                    _payMoney2Updating = false;
                }
            }
        }

        public decimal DiscountRatio
        {
            get
            {
                return _discountRatio;
            }

            set
            {
                this._discountRatio = value;
            }
        }

        public string MlMode
        {
            get; set;
        }

        /// <summary>
        /// Sets the amount and its text directly, with no cap, no change to MlMode or MlString, and
        /// no recomputation of RealMoney or the payment fields, unlike the MlMoneyAsString setter.
        /// </summary>
        public decimal MlMoney
        {
            get
            {
                return _mlMoney;
            }

            set
            {
                this._mlMoney = value;
                this._mlMoneyAsString = MathCalculateUtil.RoundAsStringWithDecimalExactly(value, 2);
                OnPropertyChanged("MlMoneyAsString");
            }
        }

        public bool MlEnabled
        {
            get
            {
                return _mlEnabled;
            }

            set
            {
                this._mlEnabled = value;
                OnPropertyChanged("MlEnabled");
            }
        }

        public bool MdEnabled
        {
            get
            {
                return _mdEnabled;
            }

            set
            {
                this._mdEnabled = value;
                OnPropertyChanged("MdEnabled");
            }
        }

        public string MlMoneyAsString
        {
            get
            {
                return _mlMoneyAsString;
            }

            set
            {
                // These two assignments run before the unchanged-value check, so even re-entering
                // the same text clears MlString and switches to FREE mode.
                MlString = "";
                MlMode = "FREE";
                // The cap is the smaller of the product amount and the total. Example: with
                // TotalMoney 98.60 and ProductSaleMoney 80, at most 80 can be rounded off.
                var max = Math.Min(this.ProductSaleMoney, this.TotalMoney);
                // A negative cap (a refund total, for instance) forces the input to "0", so no
                // rounding-off applies.
                if (max < 0)
                {
                    value = "0";
                    max = 0;
                }
                if (_mlMoneyAsString == value)
                {
                    return;
                }

                decimal tmpRealMoney = 0;
                value = InputCheck.MakeDoubleValue(value);
                if (!string.IsNullOrWhiteSpace(value))
                {
                    tmpRealMoney = Convert.ToDecimal(value);
                    // Only an upper bound is enforced here; an entry above the cap is replaced by
                    // the cap and its text is reformatted.
                    if (tmpRealMoney > max)
                    {
                        tmpRealMoney = max;
                        value = MathCalculateUtil.RoundAsStringWithDecimalExactly(tmpRealMoney, 2);
                    }
                }

                this._mlMoney = tmpRealMoney;
                // RealMoney is the total minus the rounding-off amount, rounded to two decimals:
                // 98.60 with input "5" gives 93.60, and with input "90" the cap of 80 applies,
                // giving 18.60.
                this.RealMoney = MathCalculateUtil.Round(TotalMoney - tmpRealMoney, 2);
                this._mlMoneyAsString = value;
                OnPropertyChanged("MlMoneyAsString");
                // Any split the user had typed is discarded: field one receives the whole new
                // RealMoney and field two 0, or the single payment receives it when the split
                // panel is hidden.
                if (this.MultiPayModeVisibility == Visibility.Visible)
                {
                    ResetPayMoney(1, RealMoney);
                    ResetPayMoney(2, 0);
                }
                else
                {
                    ResetPayMoney(0, RealMoney);
                }
            }
        }

        public string DiscountString
        {
            get
            {
                return _discountString;
            }

            set
            {
                if (_discountString == value)
                {
                    return;
                }

                _discountString = value;
                OnPropertyChanged("DiscountString");
            }
        }

        public string MlString
        {
            get
            {
                return _mlString;
            }

            set
            {
                this._mlString = value;
                OnPropertyChanged("MlString");
            }
        }

        /// <summary>
        /// Only stores the flag and notifies; it changes no visibility or amount here.
        /// </summary>
        public bool MultiChecked
        {
            get
            {
                return _multiChecked;
            }

            set
            {
                if (_multiChecked == value)
                {
                    return;
                }

                _multiChecked = value;
                OnPropertyChanged("MultiChecked");
            }
        }

        public bool MultiEnabled
        {
            get
            {
                return _multiEnabled;
            }

            set
            {
                this._multiEnabled = value;
                OnPropertyChanged("MultiEnabled");
            }
        }

        /// <summary>
        /// Starts at PayModeEnum.XJ, and a write of the current value raises no notification.
        /// </summary>
        public PayModeEnum PayMode
        {
            get
            {
                return _payMode;
            }

            set
            {
                if (this._payMode == value)
                {
                    return;
                }
                this._payMode = value;
                OnPropertyChanged("PayMode");
            }
        }

        public PayModeEnum PayMode1
        {
            get
            {
                return _payMode1;
            }

            set
            {
                if (this._payMode1 == value)
                {
                    return;
                }
                this._payMode1 = value;
                OnPropertyChanged("PayMode1");
            }
        }

        public PayModeEnum PayMode2
        {
            get
            {
                return _payMode2;
            }

            set
            {
                if (this._payMode2 == value)
                {
                    return;
                }
                this._payMode2 = value;
                OnPropertyChanged("PayMode2");
            }
        }

        public bool AllowXj
        {
            get
            {
                return _allowXj;
            }

            set
            {
                if (_allowXj == value)
                {
                    return;
                }

                _allowXj = value;
                OnPropertyChanged("AllowXj");
            }
        }

        public bool AllowSz
        {
            get
            {
                return _allowSz;
            }

            set
            {
                if (_allowSz == value)
                {
                    return;
                }

                _allowSz = value;
                OnPropertyChanged("AllowSz");
            }
        }

        public ObservableCollection<VipSzItem> ObservedVipSzItemList
        {
            get
            {
                return this._observedVipSzItemList;
            }

            private set
            {
                _observedVipSzItemList = value;
            }
        }

        public ObservableCollection<BasketModel> ObservedTyItemList
        {
            get
            {
                return this._observedTyItemList;
            }

            private set
            {
                _observedTyItemList = value;
            }
        }

        /// <summary>
        /// Read lazily from SaleWindow.Current the first time, which needs that window to exist at
        /// that moment; a blank result is not kept, so each read asks the window again until it
        /// returns non-blank text.
        /// </summary>
        public string ExtraName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_extraName))
                {
                    _extraName = SaleWindow.Current.GetExtraName();
                }
                return _extraName;
            }
        }
    }
}
