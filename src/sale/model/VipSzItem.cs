/*
 * Represents one editable money entry on a member's account. It is mapped to a table by ByTable
 * attributes: SzTypeId as the id key, SzTypeName as a name read but skipped on add and update, and
 * SzMoney as money. The money is kept both as a nullable decimal and as text. Each setter updates
 * the other form directly without raising its notification.
 */
#region

using System;
using BririRia.common;
using BririRia.common.annotation;
using BririRia.common.model;
using BririRia.common.utils;

#endregion

namespace BririRia.sale.model
{
    public class VipSzItem : NotifyPropertyChangedModel
    {
        private string _szMoneyAsString;
        private decimal? _szMoney;

        /// <summary>
        /// Primary key column for the mapping. SzTypeCode below carries no mapping attribute.
        /// </summary>
        [ByTable(Column = "id", PrimaryKey = true)]
        public string SzTypeId { get; set; }

        public string SzTypeCode { get; set; }

        /// <summary>
        /// Excluded from inserts and updates, so it is only read.
        /// </summary>
        [ByTable(Column = "name", IgnoreAdd = true, IgnoreUpdate = true)]
        public string SzTypeName { get; set; }

        [ByTable(Column = "money")]
        public decimal? SzMoney
        {
            get
            {
                return _szMoney;
            }

            set
            {
                _szMoney = value;
                // Only a non-zero amount refreshes the text. Null or zero leaves the previous text
                // in place, and no notification is raised.
                if (_szMoney.GetValueOrDefault() != 0)
                {
                    _szMoneyAsString = MathCalculateUtil.RoundAsStringWithDecimalExactly(value.GetValueOrDefault(), 2);
                }

            }
        }

        public string SzMoneyAsString
        {
            get
            {
                return _szMoneyAsString;
            }

            set
            {
                if (_szMoneyAsString == value)
                {
                    return;
                }

                value = InputCheck.MakeDoubleValue(value);

                var thisVipSzItemMoney = 0M;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    thisVipSzItemMoney = Convert.ToDecimal(value);
                    // Amounts above 9999.99 are clamped, and the text is rewritten.
                    if (thisVipSzItemMoney > 9999.99M)
                    {
                        thisVipSzItemMoney = 9999.99M;
                        value = Convert.ToString(9999.99M);
                    }

                }
                // Empty text stores 0 rather than null. The field is written directly, so SzMoney
                // raises no change notification.
                _szMoney = thisVipSzItemMoney;

                _szMoneyAsString = value;

                OnPropertyChanged("SzMoneyAsString");
            }
        }
    }
}
