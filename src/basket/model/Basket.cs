/*
 * Holds one basket's header data, member and employee details, totals, line items and payments,
 * and derives display text from them. ZFFS and ZFFSWithoutMoney summarise how the basket was paid.
 * They read PayList first and fall back to the comma-separated codes in PayModes, turning each
 * code into a name through PayModeEnum.FromCode. Both keep their first non-blank result in a
 * private field and return it on later reads. OrderTitle and DocumentTypeAsString read CreatedTime
 * and DocumentType from OrderBaseModel.
 */
using BririRia.common.byenum;
using BririRia.common.utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BririRia.pay.model;
using BririRia.common.model;

namespace BririRia.basket.model
{
    public class Basket : OrderBaseModel
    {
        /// <summary>
        /// Caches for ZFFS and ZFFSWithoutMoney; once set, later changes to PayList or PayModes no
        /// longer change what those properties return.
        /// </summary>
        private string _zffs;
        private string _zffsWithoutMoney;
        public String Id { get; set; }
        public String SaleId { get; set; }

        public String VipId { get; set; }
        public String VipName { get; set; }
        public String VipCode { get; set; }
        public String VipMobilePhone { get; set; }

        public string EmployeeName { get; set; }
        public string EmployeeCode { get; set; }

        public String PayModes { get; set; }
        public String BasketCode { get; set; }
        public int? TotalCount { get; set; }
        public decimal? TotalMoney { get; set; }
        public decimal? ReceivedMoney { get; set; }
        public decimal? ReturnedMoney { get; set; }

        public int? State { get; set; }

        public List<BasketItem> BasketItemList { get; set; }
        public List<Pay> PayList { get; set; }

        public int? ProductBasketCount { get; set; }
        public decimal? ProductBasketMoney { get; set; }
        public int? BackBasketCount { get; set; }
        public decimal? BackBasketMoney { get; set; }

        public string OrderTitle
        {
            get
            {
                // A null CreatedTime becomes DateTime's default, so the title then starts with
                // "01-01 00:00:00"; three spaces separate it from BasketCode.
                return CreatedTime.GetValueOrDefault().ToString("MM-dd HH:mm:ss") + "   " + BasketCode;
            }
        }

        public string DocumentTypeAsString
        {
            get
            {
                // Two code pairs map to fixed labels; any other DocumentType, null included, gives
                // an empty string.
                if (DocumentType == "SY" || DocumentType == "XSSY")
                {
                    return "收押金";
                }
                else if (DocumentType == "TY" || DocumentType == "XTTY")
                {
                    return "退押金";
                }
                return "";
            }
        }

        public ObservableCollection<BasketItem> ObservedBasketItemList { get; set; }
        public string ZFFS
        {
            get
            {
                // Only a non-blank cached value short-circuits; the empty-string fallback at the
                // end is never stored, so an unresolved summary is rebuilt on every read.
                if (!String.IsNullOrWhiteSpace(_zffs))
                {
                    return this._zffs;
                }
                if (PayList != null && PayList.Count > 0)
                {
                    if (PayList.Count == 1)
                    {
                        return this._zffs = PayModeEnum.FromCode(PayList[0].PayMode).Name;
                    }
                    // With two or more payments only the first two are read, and any further
                    // entries are left out of the summary.
                    PayModeEnum payMode1 = PayModeEnum.FromCode(PayList[0].PayMode);
                    PayModeEnum payMode2 = PayModeEnum.FromCode(PayList[1].PayMode);
                    // When either of the two modes has code "YH", only the other mode's name is
                    // returned, with no amount.
                    if (payMode1.Code == "YH")
                    {
                        return this._zffs = payMode2.Name;
                    }
                    if (payMode2.Code == "YH")
                    {
                        return this._zffs = payMode1.Name;
                    }

                    // Math.Abs drops the sign and a null Money counts as 0; for mode A paying -30
                    // and mode B paying 20 the text is A's name, 30 formatted by MathCalculateUtil
                    // with 2 decimals, "+", B's name, then 20 formatted the same way.
                    return this._zffs = payMode1.Name + MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(PayList[0].Money.GetValueOrDefault()), 2)
                        + "+" + payMode2.Name + MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(PayList[1].Money.GetValueOrDefault()), 2);
                }
                // Reached only when PayList is null or empty.
                if (!String.IsNullOrWhiteSpace(PayModes))
                {
                    String modes = PayModes;
                    // A comma at index 0 does not count as a list, so such a string goes whole to
                    // FromCode in the else branch.
                    if (modes.IndexOf(',') > 0)
                    {
                        String[] modeArray = modes.Split(',');
                        string modes2 = "";
                        foreach (String ms in modeArray)
                        {
                            // Entries equal to "YH" are skipped and each kept name gets a trailing
                            // "+"; for "A,YH,B" the loop builds "NameA+NameB+" before the last "+"
                            // is cut.
                            if (ms != "YH")
                            {
                                modes2 += PayModeEnum.FromCode(ms).Name + "+";
                            }
                        }
                        // If every entry was "YH", nothing was built and execution falls through
                        // to return "".
                        if (modes2.Length > 0)
                        {
                            return this._zffs = modes2.Substring(0, modes2.Length - 1);
                        }
                    }
                    else
                    {
                        return this._zffs = PayModeEnum.FromCode(modes).Name;
                    }
                }
                return "";
            }
        }

        /// <summary>
        /// Same selection and caching as ZFFS, kept in its own field, but the two-payment case
        /// joins only the mode names, e.g. "NameA+NameB".
        /// </summary>
        public string ZFFSWithoutMoney
        {
            get
            {
                if (!String.IsNullOrWhiteSpace(_zffsWithoutMoney))
                {
                    return this._zffsWithoutMoney;
                }
                if (PayList != null && PayList.Count > 0)
                {
                    if (PayList.Count == 1)
                    {
                        return this._zffsWithoutMoney = PayModeEnum.FromCode(PayList[0].PayMode).Name;
                    }
                    PayModeEnum payMode1 = PayModeEnum.FromCode(PayList[0].PayMode);
                    PayModeEnum payMode2 = PayModeEnum.FromCode(PayList[1].PayMode);
                    if (payMode1.Code == "YH")
                    {
                        return this._zffsWithoutMoney = payMode2.Name;
                    }
                    if (payMode2.Code == "YH")
                    {
                        return this._zffsWithoutMoney = payMode1.Name;
                    }

                    return this._zffsWithoutMoney = payMode1.Name + "+" + payMode2.Name;
                }
                if (!String.IsNullOrWhiteSpace(PayModes))
                {
                    String modes = PayModes;
                    if (modes.IndexOf(',') > 0)
                    {
                        String[] modeArray = modes.Split(',');
                        string modes2 = "";
                        foreach (String ms in modeArray)
                        {
                            if (ms != "YH")
                            {
                                modes2 += PayModeEnum.FromCode(ms).Name + "+";
                            }
                        }
                        if (modes2.Length > 0)
                        {
                            return this._zffsWithoutMoney = modes2.Substring(0, modes2.Length - 1);
                        }
                    }
                    else
                    {
                        return this._zffsWithoutMoney = PayModeEnum.FromCode(modes).Name;
                    }
                }
                return "";
            }
        }
    }
}
