/*
 * Supplier record mapped to the t_supplier table. Each stored property is tagged with its column
 * through ByTable, and Id is marked as the primary key. The properties that views show raise a
 * change notification when set, while Wechat, Qq and the plain auto properties do not.
 * AccountBalance drives three display texts (Yfqk, Yfye and AccountBalanceAbs), and its setter
 * raises notifications for all of them, so one change to the balance refreshes each. The
 * properties marked IgnoreCopy carry no column attribute.
 */
using BririRia.common.annotation;
using BririRia.common.model;
using BririRia.common.utils;
using System;
using System.Collections.Generic;

namespace BririRia.supply.model
{
    [ByTable(Table = "t_supplier")]
    public class Supplier : EnableEntityBaseModel
    {
        private string _supplierName;
        private decimal? _accountBalance;
        private decimal? _totalSuppliedMoney;
        private DateTime? _firstCreditTime;
        private string _mobilePhone;
        private string _tag;
        private string _wechat;
        private string _qq;
        private string _address;
        private string _email;
        private string _telephone;
        private DateTime? _lastSuppliedTime;
        private string _description;

        [ByTable(Column = "created_time")]
        public DateTime? CreatedTime
        {
            get;
            set;
        }

        [ByTable(Column = "id", PrimaryKey = true)]
        public string Id
        {
            get;
            set;
        }

        [ByTable(Column = "px")]
        public int? Px
        {
            get;
            set;
        }

        [ByTable(Column = "supplier_code")]
        public string SupplierCode
        {
            get;
            set;
        }

        [ByTable(Column = "supplier_name")]
        public string SupplierName
        {
            get { return _supplierName; }
            set
            {
                _supplierName = value;
                OnPropertyChanged("SupplierName");
            }
            
        }

        [ByTable(Column = "pinyin")]
        public string Pinyin
        {
            get;
            set;
        }

        [ByTable(Column = "account_balance")]
        public decimal? AccountBalance
        {
            get { return _accountBalance; }
            // Any new text derived from AccountBalance must have its name added to these
            // notifications, or a bound view keeps showing the old value.
            set
            {
                _accountBalance = value;
                OnPropertyChanged("AccountBalance");
                OnPropertyChanged("Yfye");
                OnPropertyChanged("Yfqk");
                OnPropertyChanged("AccountBalanceAbs");
            }
        }

        [ByTable(Column = "total_supplied_money")]
        public decimal? TotalSuppliedMoney
        {
            get { return _totalSuppliedMoney; }
            set
            {
                _totalSuppliedMoney = value;
                OnPropertyChanged("TotalSuppliedMoney");
            }
        }

        [ByTable(Column = "rebate")]
        public decimal? Rebate
        {
            get;
            set;
        }

        /// <summary>
        /// Stored as a nullable byte as the column gives it; no text or logic here reads it.
        /// </summary>
        [ByTable(Column = "did_balance_clear")]
        public byte? DidBalanceClear
        {
            get;
            set;
        }

        [ByTable(Column = "mobile_phone")]
        public string MobilePhone
        {
            get { return _mobilePhone; }
            set
            {
                _mobilePhone = value;
                OnPropertyChanged("MobilePhone");
            }
        }

        [ByTable(Column = "tag")]
        public string Tag
        {
            get { return _tag; }
            set
            {
                _tag = value;
                OnPropertyChanged("Tag");
            }
        }

        [ByTable(Column = "wechat")]
        public string Wechat
        {
            // Wechat and Qq only set their fields and raise no change notification, unlike the
            // other contact fields.
            get { return _wechat; }
            set
            {
                _wechat = value;
            }
        }

        [ByTable(Column = "qq")]
        public string Qq
        {
            get { return _qq; }
            set
            {
                _qq = value;
            }
        }

        [ByTable(Column = "address")]
        public string Address
        {
            get { return _address; }
            set
            {
                _address = value;
                OnPropertyChanged("Address");
            }
        }

        [ByTable(Column = "email")]
        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;
                OnPropertyChanged("Email");
            }
        }

        [ByTable(Column = "telephone")]
        public string Telephone
        {
            get { return _telephone; }
            set
            {
                _telephone = value;
                OnPropertyChanged("Telephone");
            }
        }

        [ByTable(Column = "last_supplied_time")]
        public DateTime? LastSuppliedTime
        {
            get { return _lastSuppliedTime; }
            set
            {
                _lastSuppliedTime = value;
                OnPropertyChanged("LastSuppliedTime");
            }
        }

        [ByTable(Column = "last_balance_clear_time")]
        public DateTime? LastBalanceClearTime
        {
            get;
            set;
        }

        [ByTable(Column = "last_balance_time")]
        public DateTime? LastBalanceTime
        {
            get;
            set;
        }

        [ByTable(Column = "description")]
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }

        [BririRia.common.annotation.IgnoreCopy]
        public long? Index
        {
            get;
            set;
        }

        [BririRia.common.annotation.IgnoreCopy]
        public string Yfqk
        {
            get
            {
                // The balance keeps its sign, and null counts as 0: -25.5 is passed as -25.5 to
                // the rounding helper with 2 places.
                return MathCalculateUtil.RoundAsStringWithDecimalExactly(AccountBalance.GetValueOrDefault(), 2);
            }
        }

        [BririRia.common.annotation.IgnoreCopy]
        public string Yfye
        {
            get
            {
                // A zero or positive balance shows "0.00"; a negative one is shown negated, e.g.
                // -25.5 gives 25.5; a null balance fails the first test and falls through to the
                // negation of 0.
                if (AccountBalance >= 0 && AccountBalance != null)
                    return "0.00";
                else
                    return MathCalculateUtil.RoundAsStringWithDecimalExactly(-AccountBalance.GetValueOrDefault(), 2);
            }
        }

        /// <summary>
        /// Like the other IgnoreCopy members, this is set and read by callers and raises no
        /// notification.
        /// </summary>
        [BririRia.common.annotation.IgnoreCopy]
        public decimal? TimeAccountBalance
        {
            get;
            set;
        }

        [BririRia.common.annotation.IgnoreCopy]
        public string AccountBalanceAbs
        {
            get
            {
                // Drops the sign, so -25.5 and 25.5 both give 25.5 rounded to 2 places; null
                // counts as 0.
                return MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(AccountBalance.GetValueOrDefault()), 2);
            }
        }

        [BririRia.common.annotation.IgnoreCopy]
        public bool? ShowOptColumn
        {
            get;
            set;
        }
    }
}
