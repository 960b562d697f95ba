/*
 * A closed set of document types, each pairing a code with a display name and a print name. Every
 * instance adds itself to a shared list as it is built, and FromCode searches that list by exact
 * code. The constructor is private, so the list holds just the static fields declared below.
 */
using System.Collections.Generic;

namespace BririRia.common.byenum {

    /// <summary>
    /// 单据类型. A code ending in FJ is the voided (作废) form of the document.
    /// </summary>
    public class DocumentTypeEnum {

        /// <summary>
        /// Static initializers run in textual order, so this list must stay above the instance
        /// fields; moved below them, it would still be null when the first constructor calls
        /// All.Add and the type would fail to initialise.
        /// </summary>
        private static readonly List<DocumentTypeEnum> All = new List<DocumentTypeEnum>();

        private DocumentTypeEnum(string code, string name, string printName) {
            Code = code;
            Name = name;
            PrintName = printName;
            // Registration is a side effect of each static field initializer, so every instance is
            // in All before FromCode can run.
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

        /// <summary>
        /// 打印名称
        /// </summary>
        public string PrintName { get; }

        public static readonly DocumentTypeEnum XS = new DocumentTypeEnum("XS", "销售", "销售");
        public static readonly DocumentTypeEnum XT = new DocumentTypeEnum("XT", "退货", "退货");
        public static readonly DocumentTypeEnum XSFJ = new DocumentTypeEnum("XSFJ", "销售作废", "销售作废");
        public static readonly DocumentTypeEnum XTFJ = new DocumentTypeEnum("XTFJ", "退货作废", "退货作废");
        public static readonly DocumentTypeEnum JH = new DocumentTypeEnum("JH", "进货", "进货");
        /// <summary>
        /// JT is the only type whose names differ: it shares the name 退货 with XT but prints as
        /// 进货退货, so only the printed form tells the two apart.
        /// </summary>
        public static readonly DocumentTypeEnum JT = new DocumentTypeEnum("JT", "退货", "进货退货");
        public static readonly DocumentTypeEnum JHFJ = new DocumentTypeEnum("JHFJ", "进货作废", "进货作废");
        public static readonly DocumentTypeEnum JTFJ = new DocumentTypeEnum("JTFJ", "进货退货作废", "进货退货作废");
        public static readonly DocumentTypeEnum GD = new DocumentTypeEnum("GD", "挂单", "挂单");
        public static readonly DocumentTypeEnum DD = new DocumentTypeEnum("DD", "订单", "订单");
        public static readonly DocumentTypeEnum PD = new DocumentTypeEnum("PD", "盘点", "盘点");
        public static readonly DocumentTypeEnum ZC = new DocumentTypeEnum("ZC", "支出", "支出");
        public static readonly DocumentTypeEnum ZCFJ = new DocumentTypeEnum("ZCFJ", "支出作废", "支出作废");
        public static readonly DocumentTypeEnum SR = new DocumentTypeEnum("SR", "收入", "收入");
        public static readonly DocumentTypeEnum GSJS = new DocumentTypeEnum("GSJS", "供商结算", "供商结算");
        public static readonly DocumentTypeEnum GSXDJS = new DocumentTypeEnum("GSXDJS", "供商选单结算", "供商选单结算");
        public static readonly DocumentTypeEnum GSYF = new DocumentTypeEnum("GSYF", "供商预付", "供商预付");
        public static readonly DocumentTypeEnum GSTK = new DocumentTypeEnum("GSTK", "供商退款", "供商退款");
        public static readonly DocumentTypeEnum HYJS = new DocumentTypeEnum("HYJS", "会员结算", "会员结算");
        public static readonly DocumentTypeEnum HYXDJS = new DocumentTypeEnum("HYXDJS", "会员选单结算", "会员选单结算");
        public static readonly DocumentTypeEnum HYQK = new DocumentTypeEnum("HYQK", "会员欠款", "会员欠款");
        public static readonly DocumentTypeEnum HYCZ = new DocumentTypeEnum("HYCZ", "会员充值", "会员充值");
        public static readonly DocumentTypeEnum HYTK = new DocumentTypeEnum("HYTK", "会员退款", "会员退款");
        public static readonly DocumentTypeEnum SY = new DocumentTypeEnum("SY", "收押", "收押");
        /// <summary>
        /// TY and XTTY are the codes BasketSummaryControl tests as plain strings to label returned
        /// crates.
        /// </summary>
        public static readonly DocumentTypeEnum TY = new DocumentTypeEnum("TY", "退押", "退押");
        public static readonly DocumentTypeEnum XSSY = new DocumentTypeEnum("XSSY", "销售收押", "销售收押");
        public static readonly DocumentTypeEnum XTTY = new DocumentTypeEnum("XTTY", "退货退押", "退货退押");

        /// <summary>
        /// DD, PD, GSTK, HYTK, SY, XSSY and XTTY have no FJ form in this list.
        /// </summary>
        public static readonly DocumentTypeEnum GDFJ = new DocumentTypeEnum("GDFJ", "挂单作废", "挂单作废");
        public static readonly DocumentTypeEnum SRFJ = new DocumentTypeEnum("SRFJ", "收入作废", "收入作废");
        public static readonly DocumentTypeEnum GSJSFJ = new DocumentTypeEnum("GSJSFJ", "供商结算作废", "供商结算作废");
        public static readonly DocumentTypeEnum GSXDJSFJ = new DocumentTypeEnum("GSXDJSFJ", "供商选单结算作废", "供商选单结算作废");
        public static readonly DocumentTypeEnum GSYFFJ = new DocumentTypeEnum("GSYFFJ", "供商预付作废", "供商预付作废");
        public static readonly DocumentTypeEnum HYJSFJ = new DocumentTypeEnum("HYJSFJ", "会员结算作废", "会员结算作废");
        public static readonly DocumentTypeEnum HYXDJSFJ = new DocumentTypeEnum("HYXDJSFJ", "会员选单结算作废", "会员选单结算作废");
        public static readonly DocumentTypeEnum HYQKFJ = new DocumentTypeEnum("HYQKFJ", "会员欠款作废", "会员欠款作废");
        public static readonly DocumentTypeEnum HYCZFJ = new DocumentTypeEnum("HYCZFJ", "会员充值作废", "会员充值作废");
        public static readonly DocumentTypeEnum TYFJ = new DocumentTypeEnum("TYFJ", "退押作废", "退押作废");

        /// <summary>
        /// 根据编码查找，未知编码返回 null
        /// </summary>
        public static DocumentTypeEnum FromCode(string code) {
            // List.Find returns the first match; codes are unique here, so that match is the only
            // one. The == test is ordinal and case-sensitive: FromCode("TY") gives TY, while "ty"
            // or a null code gives null.
            return All.Find(e => e.Code == code);
        }
    }
}
