/*
 * Holds one product line of a supply order: count, weight, price and amounts, with SupplyMode
 * deciding whether the line goes by the piece or by weight.
 */
namespace BririRia.supply.model
{
    /// <summary>
    /// 进货单的商品行
    /// </summary>
    public class SupplyProduct
    {
        public string Id { get; set; }
        public string ProductId { get; set; }
        public string ProductName { get; set; }

        public decimal? ProductCount { get; set; }
        public decimal? SupplyWeight { get; set; }
        public decimal? SupplyPrice { get; set; }
        public decimal? SupplyMoney { get; set; }
        public decimal? RealMoney { get; set; }

        /// <summary>
        /// 2 按件，1 称重, as Product.SupplyMode
        /// </summary>
        public int? SupplyMode { get; set; }

        /// <summary>
        /// A null SupplyMode makes both flags false, never null, and so does any value other than 1
        /// or 2.
        /// </summary>
        public bool? IsSupplyByPackage => SupplyMode == 2;

        public bool? IsSupplyByWeight => SupplyMode == 1;
    }
}
