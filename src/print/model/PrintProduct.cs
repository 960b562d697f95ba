namespace BririRia.print.model
{
    /// <summary>
    /// One product line on a printed slip. Every field is a string, so numbers arrive already
    /// formatted. Weight, tare and gross weight sit alongside count, and this class does not
    /// compute or check any relationship between them.
    /// </summary>
    public class PrintProduct
    {
        /// <summary>
        /// 商品名称
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// 商品数量
        /// </summary>
        public string ProductCount { get; set; }

        /// <summary>
        /// 商品重量
        /// </summary>
        public string ProductWeight { get; set; }

        /// <summary>
        /// 单价
        /// </summary>
        public string UnitPrice { get; set; }

        /// <summary>
        /// 商品金额
        /// </summary>
        public string TotalMoney { get; set; }

        /// <summary>
        /// 包装
        /// </summary>
        public string ProductPackageName { get; set; }

        /// <summary>
        /// 商品编码
        /// </summary>
        public string ProductCode { get; set; }

        /// <summary>
        /// 规格
        /// </summary>
        public string ProductSpec { get; set; }

        /// <summary>
        /// 去皮重量
        /// </summary>
        public string PeelWeight { get; set; }

        /// <summary>
        /// 毛重量
        /// </summary>
        public string GrossWeight { get; set; }
    }
}
