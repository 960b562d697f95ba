namespace BririRia.sale.model
{
    /// <summary>
    /// 销售设置, read from the tenant configuration (TenantConfig keys of the same names).
    /// </summary>
    public class SaleConfig
    {
        /// <summary>
        /// 允许负库存销售
        /// </summary>
        public bool AllowNegative { get; set; }

        /// <summary>
        /// 负库存时提示
        /// </summary>
        public bool NegativePrompt { get; set; }

        /// <summary>
        /// 允许自由改价
        /// </summary>
        public bool AllowFreePrice { get; set; }

        /// <summary>
        /// 允许在销售中设置售价
        /// </summary>
        public bool AllowResetPrice { get; set; }

        /// <summary>
        /// 允许扣皮
        /// </summary>
        public bool AllowPeel { get; set; }

        /// <summary>
        /// 允许押筐
        /// </summary>
        public bool AllowBasket { get; set; }

        /// <summary>
        /// 允许其他费用
        /// </summary>
        public bool AllowExtra { get; set; }

        /// <summary>
        /// 其他费用的名称
        /// </summary>
        public string ExtraName { get; set; }
    }
}
