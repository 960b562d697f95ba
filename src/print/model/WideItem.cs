namespace BririRia.print.model
{
    /// <summary>
    /// One row of the wide-format printout. All amounts, including arrears, settlement and running
    /// total, are preformatted strings. This class performs no arithmetic on them, so their values
    /// must be worked out before the row is built.
    /// </summary>
    public class WideItem
    {
        /// <summary>
        /// 创建时间
        /// </summary>
        public string CreatedTime { get; set; }

        /// <summary>
        /// 单据类型
        /// </summary>
        public string DocumentType { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public string ProductCount { get; set; }

        /// <summary>
        /// 重量
        /// </summary>
        public string ProductWeight { get; set; }

        /// <summary>
        /// 单价
        /// </summary>
        public string ProductPrice { get; set; }

        /// <summary>
        /// 金额
        /// </summary>
        public string ProductMoney { get; set; }

        /// <summary>
        /// 欠款
        /// </summary>
        public string QkMoney { get; set; }

        /// <summary>
        /// 结算
        /// </summary>
        public string JsMoney { get; set; }

        /// <summary>
        /// 累计
        /// </summary>
        public string Lj { get; set; }
    }
}
