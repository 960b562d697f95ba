using System;
using System.Collections.Generic;
using BririRia.common.utils;
using BririRia.pay.model;

namespace BririRia.common.byenum {

    /// <summary>
    /// 支付方式
    /// </summary>
    public class PayModeEnum {

        /// <summary>
        /// Must stay above the fields below, which add themselves to it while they are initialised.
        /// </summary>
        private static readonly List<PayModeEnum> All = new List<PayModeEnum>();

        private PayModeEnum(string code, string name) {
            Code = code;
            Name = name;
            All.Add(this);
        }

        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; }

        public static readonly PayModeEnum XJ = new PayModeEnum("XJ", "现金");
        public static readonly PayModeEnum YE = new PayModeEnum("YE", "充值卡");
        public static readonly PayModeEnum SZ = new PayModeEnum("SZ", "赊账");
        public static readonly PayModeEnum YH = new PayModeEnum("YH", "抹零");
        public static readonly PayModeEnum WZF = new PayModeEnum("WZF", "微支付");
        public static readonly PayModeEnum ZFB = new PayModeEnum("ZFB", "支付宝");
        public static readonly PayModeEnum YLK = new PayModeEnum("YLK", "银联卡");

        /// <summary>
        /// 根据编码查找，未知编码返回 null
        /// </summary>
        public static PayModeEnum FromCode(string code) {
            return All.Find(e => e.Code == code);
        }

        /// <summary>
        /// 支付方式 of an order, as Basket.ZFFS: the payments in the list with their amounts, a YH
        /// payment left out of a pair; else the names of the comma-separated codes, YH left out
        /// unless it stands alone.
        /// </summary>
        public static string ToZffs(List<Pay> payList, string payModes) {
            // Only the first two payments are read.
            if (payList != null && payList.Count > 0) {
                if (payList.Count == 1) {
                    return FromCode(payList[0].PayMode).Name;
                }
                PayModeEnum payMode1 = FromCode(payList[0].PayMode);
                PayModeEnum payMode2 = FromCode(payList[1].PayMode);
                if (payMode1.Code == "YH") {
                    return payMode2.Name;
                }
                if (payMode2.Code == "YH") {
                    return payMode1.Name;
                }
                // Signs are dropped by Math.Abs, so a refund pair reads like a sale. A payment
                // with no Money shows as 0.
                return payMode1.Name + MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(payList[0].Money.GetValueOrDefault()), 2)
                    + "+" + payMode2.Name + MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(payList[1].Money.GetValueOrDefault()), 2);
            }
            if (String.IsNullOrWhiteSpace(payModes)) {
                return "";
            }
            // With no comma the whole text is one code. So a lone "YH" still gives 抹零.
            if (payModes.IndexOf(',') <= 0) {
                return FromCode(payModes).Name;
            }
            var names = new List<string>();
            foreach (var code in payModes.Split(',')) {
                // "XJ,YH" gives 现金. "XJ,WZF" gives 现金+微支付.
                if (code != "YH") {
                    names.Add(FromCode(code).Name);
                }
            }
            return string.Join("+", names);
        }
    }
}
