/*
 * Wraps one supply document and its supplier as a row of a statement list. The caller sets the
 * pre-formatted texts for time, date, order code, count, weight and money, plus the credit
 * figures. The row derives the outstanding amount and two state labels from the document type and
 * the credit figures. Of all the members here, only Selected raises a change notification, for a
 * bound check box; every other value is a plain property read once by the view.
 */
using BririRia.common.model;
using BririRia.common.utils;
using System;
using System.Collections.Generic;

namespace BririRia.supply.model
{
    public class DzSupply : NotifyPropertyChangedModel
    {
        private bool _selected;
        private decimal _qkMoney;
        private string _stateAsString;
        public Supply Supply { get; private set; }
        public Supplier Supplier { get; private set; }

        /// <summary>
        /// Supply and Supplier are fixed here; the derived texts below check Supply for null and
        /// return an empty string or false when it is missing.
        /// </summary>
        public DzSupply(Supply supply, Supplier supplier)
        {
            Supply = supply;
            Supplier = supplier;
        }

        public string CreatedTime
        {
            set;
            get;
        }

        public string CreatedDate
        {
            set;
            get;
        }


        public string OrderCode
        {
            get;
            set;
        }

        public string Count
        {
            set;
            get;
        }

        public string Weight
        {
            set;
            get;
        }

        public string Money
        {
            set;
            get;
        }

        public string Lj
        {
            get;
            set;
        }

        public decimal QkMoney
        {
            get { return _qkMoney; }
            set { _qkMoney = value; }
        }

        public decimal QkPaidMoney { get; set; }

        /// <summary>
        /// Uses this row's QkMoney and QkPaidMoney, not the document's: QkMoney 100 and QkPaidMoney
        /// 30.5 give 69.5, passed to the rounding helper with 2 places.
        /// </summary>
        public string QkMoneyAsString
        {
            get
            {
                if (Supply == null)
                    return "";
                return MathCalculateUtil.RoundAsStringWithDecimalExactly(QkMoney - QkPaidMoney, 2);
            }
        }

        public string StateAsString
        {
            get
            {
                // A label already stored in _stateAsString wins; the only label ever stored is
                // "已结清", so once a row reads as settled it keeps that label even if ActualQkMoney
                // changes later.
                if (!string.IsNullOrWhiteSpace(_stateAsString))
                    return _stateAsString;

                if (Supply == null)
                    return "";
                // These four document types always get an empty state label.
                if (Supply.DocumentType == "GSJS" || Supply.DocumentType == "GSXDJS" || Supply.DocumentType == "GSYF" || Supply.DocumentType == "GSTK")
                {
                    return "";
                }
                // A null ActualQkMoney leaves _stateAsString as it was, so the getter returns null
                // until a label has been stored.
                if (Supply.ActualQkMoney != null)
                {
                    // A zero credit stores the settled label; any other amount is built fresh on
                    // each read, e.g. 12.5 gives "赊欠:" followed by 12.5 rounded to 2 places.
                    if (Supply.ActualQkMoney == 0)
                    {
                        _stateAsString = "已结清";
                    }
                    else
                        return "赊欠:" + MathCalculateUtil.RoundAsStringWithDecimalExactly(Supply.ActualQkMoney.GetValueOrDefault(), 2);
                }

                return _stateAsString;
            }
        }

        public string PayOrderStateAsString
        {
            get
            {
                if (Supply == null)
                    return "";
                // For JH the row is settled when QkMoney equals QkPaidMoney on the document, two
                // nulls counting as equal; otherwise the paid amount is shown, a null read as 0.
                if (Supply.DocumentType == "JH")
                {
                    if (Supply.QkMoney == Supply.QkPaidMoney)
                        return "已结清";
                    return "已结" + MathCalculateUtil.RoundAsStringWithDecimalExactly(Supply.QkPaidMoney.GetValueOrDefault(), 2);
                }
                // JT is always shown as settled, and every other type gets an empty label.
                if (Supply.DocumentType == "JT")
                    return "已结清";
                return "";
            }
        }

        public bool HasJs
        {
            get
            {
                if (Supply == null)
                    return false;
                // Reads the row's own QkPaidMoney: any non-zero paid amount, including a negative
                // one, counts as having a settlement.
                return QkPaidMoney != 0;
            }
        }

        public bool Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                OnPropertyChanged("Selected");
            }
        }

        public List<DzSupplyItem> DzSupplyItemList { get; set; }

        public int Index { get; set; }

        public string DocumentTypeAsString { get; set; }
    }
}
