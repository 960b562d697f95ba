/*
 * Keeps a displayed account balance, a typed payment amount and the balance after that payment in
 * step for a bound view. Setting AccountBalance shows the stored value negated and rounded to two
 * places, then recomputes the post-payment text from the current payment. Setting PayMoney
 * normalizes and caps the entry, then recomputes the same total. The two text properties raise
 * change notifications only when their text differs.
 */
using System;
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.model;
using BririRia.common.utils;

namespace BririRia.vip.window
{
    sealed class VipQkModel : NotifyPropertyChangedModel
    {
        private decimal _accountBalance;

        public decimal AccountBalance
        {
            get { return this._accountBalance; }
            set
            {
                if (_accountBalance == value)
                    return;
                _accountBalance = value;
                // The shown balance is the negated stored value, so 150 displays as "-150.00".
                this.AccountBalanceAsString = MathCalculateUtil.RoundAsStringWithDecimalExactly(-_accountBalance, 2);
                if (string.IsNullOrWhiteSpace(this._payMoney))
                {
                    // With no payment entered, the post-payment text simply mirrors the shown
                    // balance.
                    this.AbAfterCzAsString = this._accountBalanceAsString;
                }
                else
                {
                    // Example: balance 150 with payment "200" gives -150 + 200, shown as "50.00".
                    this.AbAfterCzAsString = MathCalculateUtil.RoundAsStringWithDecimalExactly(-_accountBalance + Convert.ToDecimal(this._payMoney), 2);
                }
            }
        }

        private string _accountBalanceAsString = "0.00";

        public string AccountBalanceAsString
        {
            get { return this._accountBalanceAsString; }
            set
            {
                if (this._accountBalanceAsString == value)
                    return;
                this._accountBalanceAsString = value;
                this.OnPropertyChanged("AccountBalanceAsString");
            }
        }

        private PayModeEnum _payMode = PayModeEnum.XJ;

        private string _payMoney = "0.00";

        private string _abAfterCzAsString = "0.00";

        public string AbAfterCzAsString
        {
            get { return this._abAfterCzAsString; }
            set
            {
                if (this._abAfterCzAsString == value)
                    return;
                this._abAfterCzAsString = value;
                this.OnPropertyChanged("AbAfterCzAsString");
            }
        }

        public string PayMoney
        {
            get { return this._payMoney; }
            set
            {
                if (this._payMoney == value)
                    return;
                // If the normalized entry is blank, tmp stays 0 and the result equals the negated
                // balance.
                decimal tmp = 0;
                value = InputCheck.MakeDoubleValue(value);
                if (!string.IsNullOrWhiteSpace(value))
                {
                    tmp = Convert.ToDecimal(value);
                    
                    // Larger amounts are clamped and the stored text replaced, so "12000000"
                    // becomes "9999999.99".
                    if (tmp > 9999999.99m)
                    {
                        tmp = 9999999.99m;
                        value = Convert.ToString(tmp);
                    }


                }
                this.AbAfterCzAsString = MathCalculateUtil.RoundAsStringWithDecimalExactly(-_accountBalance + tmp, 2);
                this._payMoney = value;
                this.OnPropertyChanged("PayMoney");
            }
        }
    }

}
