using BririRia.common.model;
using BririRia.common.utils;
using Newtonsoft.Json;

namespace BririRia.sale.model
{
    /// <summary>
    /// 销售单的商品行: the line fields of PendingSaleProduct. Lines that are crates or expenses
    /// are shown among the products with IsProduct false.
    /// </summary>
    public class SaleProduct : NotifyPropertyChangedModel
    {
        public string Id { get; set; }
        public int? Px { get; set; }
        public string SaleId { get; set; }
        public byte? State { get; set; }

        public string ProductId { get; set; }
        public string ProductCode { get; set; }
        public string ProductName { get; set; }
        public string ProductPackageName { get; set; }
        public string ProductSpec { get; set; }

        public decimal? ProductCount { get; set; }
        public decimal? ProductWeight { get; set; }
        public decimal? ProductPrice { get; set; }
        public decimal? SaleMoney { get; set; }
        public decimal? RealMoney { get; set; }
        public int? SaleMode { get; set; }

        public int? BasketFlag { get; set; }
        public int? BasketCount { get; set; }
        public decimal? UnitBasketPrice { get; set; }
        public decimal? BasketMoney { get; set; }

        public int? ExtraFlag { get; set; }
        public int? ExtraCount { get; set; }
        public decimal? ExtraPrice { get; set; }
        public decimal? ExtraMoney { get; set; }

        public int? PeelFlag { get; set; }
        public int? PeelCount { get; set; }
        public decimal? UnitPeelWeight { get; set; }
        public decimal? PeelWeight { get; set; }

        public int? UnpackFlag { get; set; }
        public decimal? UnpackCount { get; set; }
        public int? UnpackMode { get; set; }

        public bool IsUnpack => UnpackFlag == 1;

        /// <summary>
        /// SaleMoney from the price and the quantity the line is sold by: the unpack quantity,
        /// the weight (SaleMode 1) or the count, rounded to 2 places.
        /// </summary>
        public void CalculateSaleMoney()
        {
            var quantity = IsUnpack ? UnpackCount : SaleMode == 1 ? ProductWeight : ProductCount;
            SaleMoney = MathCalculateUtil.Round(ProductPrice.GetValueOrDefault() * quantity.GetValueOrDefault(), 2);
        }

        /// <summary>
        /// False for the crate and expense pseudo-lines.
        /// </summary>
        [JsonIgnore]
        public bool IsProduct { get; set; } = true;

        /// <summary>
        /// 退押 pseudo-line
        /// </summary>
        [JsonIgnore]
        public bool IsTy { get; set; }

        /// <summary>
        /// 收支 pseudo-line
        /// </summary>
        [JsonIgnore]
        public bool IsSz { get; set; }
    }
}
