/*
 * Member entity mapped to t_vip through ByTable column attributes. Bound properties raise
 * OnPropertyChanged. AccountBalance is signed. The read-only text properties Ysqk, Czye,
 * AccountBalanceAbs and AbName are derived from it and marked IgnoreCopy. The AccountBalance
 * setter raises their names so bound views refresh together. CopyFrom merges a few fields from
 * another instance, skipping nulls.
 */
using System;
using System.Collections.Generic;
using BririRia.common.annotation;
using BririRia.common.model;
using BririRia.common.utils;

namespace BririRia.vip.model
{
    /// <summary>
    /// 会员
    /// </summary>
    [ByTable(Table = "t_vip")]
    public class Vip : EnableEntityBaseModel
    {
        /// <summary>
        /// 创建时间
        /// </summary>
        [ByTable(Column = "created_time")]
        public DateTime? CreatedTime { get; set; }

        /// <summary>
        /// String primary key. VipService looks members up and deletes them by this column.
        /// </summary>
        [ByTable(Column = "id", PrimaryKey = true)]
        public string Id { get; set; }

        /// <summary>
        /// VipService.SelectAll sorts members by this column in ascending order.
        /// </summary>
        [ByTable(Column = "px")]
        public int? Px { get; set; }

        /// <summary>
        /// 会员卡，会员类型
        /// </summary>
        [ByTable(Column = "vip_code")]
        public string VipCode { get; set; }

        private string _vipName;
        /// <summary>
        /// 会员名称
        /// </summary>
        [ByTable(Column = "vip_name")]
        public string VipName
        {
            get { return _vipName; }
            set
            {
                _vipName = value;
                // Notifies the name change.
                OnPropertyChanged("VipName");
            }
        }

        /// <summary>
        /// 拼音缩写
        /// </summary>
        [ByTable(Column = "pinyin")]
        public string Pinyin { get; set; }

        private string _mobilePhone;
        /// <summary>
        /// 手机号码
        /// </summary>
        [ByTable(Column = "mobile_phone")]
        public string MobilePhone
        {
            get { return _mobilePhone; }
            set
            {
                _mobilePhone = value;
                // Notifies the phone change.
                OnPropertyChanged("MobilePhone");
            }
        }

        private decimal? _accountBalance;
        /// <summary>
        /// 账户余额
        /// </summary>
        [ByTable(Column = "account_balance")]
        public decimal? AccountBalance
        {
            get { return _accountBalance; }
            set
            {
                // Negative values show as debt through Ysqk, and positive values as stored balance
                // through Czye.
                _accountBalance = value;
                
                // The four derived properties have no setters, so they are raised here too. A new
                // property derived from the balance must also be raised here, or it goes stale.
                OnPropertyChanged("AccountBalance");
                OnPropertyChanged("Czye");
                OnPropertyChanged("Ysqk");
                OnPropertyChanged("AccountBalanceAbs");
                OnPropertyChanged("AbName");
            }
        }

        private string _tag;
        /// <summary>
        /// 标签
        /// </summary>
        [ByTable(Column = "tag")]
        public string Tag
        {
            get { return _tag; }
            set
            {
                _tag = value;
                // Notifies the tag change.
                OnPropertyChanged("Tag");
            }
        }

        /// <summary>
        /// 微信号
        /// </summary>
        [ByTable(Column = "wechat")]
        public string Wechat { get; set; }

        /// <summary>
        /// QQ
        /// </summary>
        [ByTable(Column = "qq")]
        public string Qq { get; set; }

        private string _address;
        /// <summary>
        /// 地址
        /// </summary>
        [ByTable(Column = "address")]
        public string Address
        {
            get { return _address; }
            set
            {
                _address = value;
                // Notifies the address change.
                OnPropertyChanged("Address");
            }
        }

        /// <summary>
        /// 邮件
        /// </summary>
        [ByTable(Column = "email")]
        public string Email { get; set; }

        private string _telephone;
        /// <summary>
        /// 座机号码
        /// </summary>
        [ByTable(Column = "telephone")]
        public string Telephone
        {
            get { return _telephone; }
            set
            {
                _telephone = value;
                // Notifies the telephone change.
                OnPropertyChanged("Telephone");
            }
        }

        private byte? _allowCredit;

        /// <summary>
        /// 是否允许记账
        /// </summary>
        [ByTable(Column = "allow_credit")]
        public byte? AllowCredit
        {
            get { return _allowCredit; }
            set
            {
                _allowCredit = value;
                // Raises only the derived text, not AllowCredit itself, so a control bound
                // directly to AllowCredit is not told of changes.
                OnPropertyChanged("AllowCreditAsString");
            }
        }

        /// <summary>
        /// 最大赊账金额（额度，0表示无额度）
        /// </summary>
        private decimal? _maxCredit;
        [ByTable(Column = "max_credit")]
        public decimal? MaxCredit
        {
            get { return _maxCredit; }
            set
            {
                _maxCredit = value;
                // Notifies the credit limit change.
                OnPropertyChanged("MaxCredit");
            }
        }

        /// <summary>
        /// 最后记账时间
        /// </summary>
        [ByTable(Column = "last_credit_time")]
        public DateTime? LastCreditTime { get; set; }

        private DateTime? _lastBoughtTime;
        /// <summary>
        /// 最后消费时间
        /// </summary>
        [ByTable(Column = "last_bought_time")]
        public DateTime? LastBoughtTime
        {
            get { return _lastBoughtTime; }
            set
            {
                _lastBoughtTime = value;
                // Notifies the last purchase time change.
                OnPropertyChanged("LastBoughtTime");
            }
        }

        /// <summary>
        /// 最后余额变动时间
        /// </summary>
        [ByTable(Column = "last_balance_time")]
        public DateTime? LastBalanceTime { get; set; }

        /// <summary>
        /// 最后欠款清除时间
        /// </summary>
        [ByTable(Column = "last_balance_clear_time")]
        public DateTime? LastBalanceClearTime { get; set; }

        private decimal? _totalBoughtMoney;
        /// <summary>
        /// 累计消费金额
        /// </summary>
        [ByTable(Column = "total_bought_money")]
        public decimal? TotalBoughtMoney
        {
            get { return _totalBoughtMoney; }
            set
            {
                _totalBoughtMoney = value;
                // Notifies the total spent change.
                OnPropertyChanged("TotalBoughtMoney");
            }
        }

        private string _description;

        /// <summary>
        /// 备注
        /// </summary>
        [ByTable(Column = "description")]
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                // Notifies the description change.
                OnPropertyChanged("Description");
            }
        }

        private byte? _didBalanceClear;

        /// <summary>
        /// 是否进行余额清零
        /// </summary>
        [ByTable(Column = "did_balance_clear")]
        public byte? DidBalanceClear
        {
            get { return _didBalanceClear; }
            // Raises no notification.
            set { _didBalanceClear = value; }
        }

        /// <summary>
        /// 显示AB类规则
        /// </summary>
        [IgnoreCopy]
        public string AbName
        {
            // Fixed label. It does not depend on the balance even though the balance setter raises
            // it.
            get { return "应收欠款:"; }
        }

        /// <summary>
        /// 应收欠款
        /// </summary>
        [IgnoreCopy]
        public string Ysqk
        {
            get
            {
                // Negates the balance, so -50 shows as 50 owed and 20 shows as -20. Null is
                // treated as 0.
                return MathCalculateUtil.RoundAsStringWithDecimalExactly(-AccountBalance.GetValueOrDefault());
            }
        }

        /// <summary>
        /// 储值余额
        /// </summary>
        [IgnoreCopy]
        public string Czye
        {
            get
            {
                // Zero or negative shows "0.00", so debt never appears as stored value. A null
                // balance skips this branch and formats 0.
                if (AccountBalance <= 0 && AccountBalance.HasValue)
                {
                    return "0.00";
                }
                return MathCalculateUtil.RoundAsStringWithDecimalExactly(AccountBalance.GetValueOrDefault());
            }
        }

        /// <summary>
        /// 账户余额
        /// </summary>
        [IgnoreCopy]
        public string AccountBalanceAbs
        {
            get
            {
                // Drops the sign, so -30 and 30 both show 30.
                return MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(AccountBalance.GetValueOrDefault()));
            }
        }

        [IgnoreCopy]
        public decimal? TimeAccountBalance { get; set; }

        /// <summary>
        /// 是否允许记账
        /// </summary>
        [IgnoreCopy]
        public string AllowCreditAsString 
        { 
            get {
                // Null and any value other than 1 read as 否.
                if (AllowCredit != 1)
                {
                    return "否";
                }
                return "是"; 
            }
        }

        [IgnoreCopy]
        public long? Index { get; set; }

        /// <summary>
        /// Not marked IgnoreCopy and raises no notification.
        /// </summary>
        private bool? _showOptColumn;

        /// <summary>
        /// 是否显示操作列
        /// </summary>
        public bool? ShowOptColumn
        {
            get { return _showOptColumn; }
            set { _showOptColumn = value; }
        }

        /// <summary>
        /// Updates only VipName, AccountBalance, AllowCredit, MaxCredit and LastBalanceClearTime. A
        /// null source does nothing. A null field in the source leaves the current value in place,
        /// so a value can never be cleared this way. Copying goes through the setters, so the name,
        /// balance, derived text, credit and limit notifications fire. Other fields, such as
        /// MobilePhone, Tag and Address, are never copied.
        /// </summary>
        public void CopyFrom(Vip vip)
        {
            if (vip == null)
            {
                return;
            }

            if (vip.VipName != null)
            {
                this.VipName = vip.VipName;
            }

            if (vip.AccountBalance.HasValue)
            {
                this.AccountBalance = vip.AccountBalance;
            }

            // For a byte?, comparing with null is the same as checking HasValue.
            if (vip.AllowCredit != null)
            {
                this.AllowCredit = vip.AllowCredit;
            }

            if (vip.MaxCredit.HasValue)
            {
                this.MaxCredit = vip.MaxCredit;
            }

            if (vip.LastBalanceClearTime.HasValue)
            {
                this.LastBalanceClearTime = vip.LastBalanceClearTime;
            }
        }
    }
}
