/*
 * View model for a member's top-up window that keeps the account balance, the entered top-up
 * amount and the resulting balance, plus the payment mode and a cashier code link. Setting
 * AccountBalance or PayMoney recomputes AbAfterCzAsString as balance plus amount, rounded to two
 * decimals. PayMoney input is normalised by InputCheck.MakeDoubleValue and capped at 9999999.99.
 * Setting CashierCodeLink shows or hides the link through CashierCodeLinkVisibility.
 */
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.model;
using BririRia.common.utils;
using System;
using System.Windows;

namespace BririRia.vip.window
{
    /// <summary>
    /// 会员站内充值
    /// </summary>
    internal sealed class VipCzModel : NotifyPropertyChangedModel
    {
        private decimal _accountBalance;
        private string _accountBalanceAsString = "0.00";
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
                if (_accountBalance == value) return;

                _accountBalance = value;

                AccountBalanceAsString = MathCalculateUtil.RoundAsStringWithDecimalExactly(_accountBalance, 2);//保留2位小数

                // Recomputing here keeps the after-top-up value right when the balance arrives
                // after an amount was entered; a blank amount makes it equal the balance. Example:
                // balance 10.5 with amount "20" gives "30.50".
                if (string.IsNullOrWhiteSpace(_payMoney))
                {
                    AbAfterCzAsString = _accountBalanceAsString;
                }
                else
                {
                    // _payMoney is only ever stored after the PayMoney setter has normalised it,
                    // so it is expected to parse here.
                    AbAfterCzAsString = MathCalculateUtil.RoundAsStringWithDecimalExactly(_accountBalance + Convert.ToDecimal(_payMoney), 2);
                }

            }
        }
        public string AccountBalanceAsString
        {
            get
            {
                return _accountBalanceAsString;
            }
            set
            {
                _accountBalanceAsString = value;
            }
        }

        private string _abAfterCzAsString = "0.00";
        /// <summary>
        /// 充值后余额
        /// </summary>
        public string AbAfterCzAsString
        {
            get
            {
                return _abAfterCzAsString;
            }
            set
            {
                if (_abAfterCzAsString == value) return;
                _abAfterCzAsString = value;
                OnPropertyChanged("AbAfterCzAsString");
            }
        }

        private string _payMoney = "0.00";
        /// <summary>
        /// 充值金额
        /// </summary>
        public string PayMoney
        {
            get
            {
                return _payMoney;
            }
            set
            {
                // The comparison uses the raw input, before it is normalised.
                if (_payMoney == value) return;//未更改值 则返回

                //充值值不得大于9999999.99元
                decimal payMoney = 0;
                // If the normalised text is blank, payMoney stays 0 and the after-top-up value
                // becomes the balance itself.
                value = InputCheck.MakeDoubleValue(value);
                if (!string.IsNullOrWhiteSpace(value))
                {
                    payMoney = Convert.ToDecimal(value);
                    //充值值不得大于9999999.99元
                    if (payMoney > 9999999.99M)
                    {
                        payMoney = 9999999.99M;
                        value = Convert.ToString(payMoney);
                    }
                }

                // The after-top-up value is computed from the freshly parsed amount before
                // _payMoney is overwritten.
                AbAfterCzAsString = MathCalculateUtil.RoundAsStringWithDecimalExactly(_accountBalance + payMoney, 2);

                _payMoney = value;
                OnPropertyChanged("PayMoney");
            }
        }

        private PayModeEnum _payMode = PayModeEnum.XJ;
        /// <summary>
        /// 充值类型（现金：XJ，聚合支付：JHZF）
        /// </summary>
        public PayModeEnum PayMode
        {
            get
            {
                return _payMode;
            }
            set
            {
                if (_payMode == value) return;
                _payMode = value;
                OnPropertyChanged("PayMode");
            }
        }

        private Visibility _cashierCodeLinkVisibility;
        /// <summary>
        /// 收银码链接是否可见
        /// </summary>
        public Visibility CashierCodeLinkVisibility
        {
            get
            {
                return _cashierCodeLinkVisibility;
            }
            set
            {
                // Unlike the other notifying setters, this one raises the change event even when
                // the value is unchanged.
                _cashierCodeLinkVisibility = value;
                OnPropertyChanged("CashierCodeLinkVisibility");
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
                // A blank or whitespace link hides the link; Hidden keeps its layout space, while
                // Collapsed would not.
                if (string.IsNullOrWhiteSpace(_cashierCodeLink))
                {
                    CashierCodeLinkVisibility = Visibility.Hidden;
                }
                else
                {
                    CashierCodeLinkVisibility = Visibility.Visible;
                }
                // The visibility notification fires before the link's own change notification.
                OnPropertyChanged("CashierCodeLink");
            }
        }
    }
}
