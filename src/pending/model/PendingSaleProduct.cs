/*
 * Models one product line of a pending sale, stored in t_pending_sale_product and linked to its
 * header by SaleId. The columns marked IgnoreAdd/IgnoreUpdate are filled by the t_product and
 * t_product_package joins in PendingSaleService.SelectPendingSaleProductsBySaleId. NewUnpackMode
 * and NewProductName are the current product's unpack mode and name from those joins. The derived
 * properties turn the stored fields into display text. IsUnpack, UnpackByPackage and
 * UnpackByWeight decide whether a line shows its UnpackCount, a backslash, or its plain count or
 * weight.
 */
using BririRia.common;
using BririRia.common.annotation;
using BririRia.common.utils;
using Newtonsoft.Json;

namespace BririRia.pending.model {
    [ByTable(Table = "t_pending_sale_product")]
    public class PendingSaleProduct {
        /// <summary>
        /// 押筐标记（0：非押框，1：押框，2：取筐）
        /// </summary>
        [ByTable(Column = "basket_flag")]
        public int? BasketFlag { set; get; }

        /// <summary>
        /// 押筐数量
        /// </summary>
        [ByTable(Column = "basket_count")]
        public int? BasketCount { set; get; }

        /// <summary>
        /// 单押筐价格
        /// </summary>
        [ByTable(Column = "unit_basket_price")]
        public decimal? UnitBasketPrice { set; get; }

        /// <summary>
        /// 押筐金额
        /// </summary>
        [ByTable(Column = "basket_money")]
        public decimal? BasketMoney { set; get; }

        /// <summary>
        /// 其他标记（0：非其他，1：其他）
        /// </summary>
        [ByTable(Column = "extra_flag")]
        public int? ExtraFlag { set; get; }

        /// <summary>
        /// 其他数量
        /// </summary>
        [ByTable(Column = "extra_count")]
        public int? ExtraCount { set; get; }

        /// <summary>
        /// 其他单价
        /// </summary>
        [ByTable(Column = "extra_price")]
        public decimal? ExtraPrice { set; get; }

        /// <summary>
        /// 其他金额
        /// </summary>
        [ByTable(Column = "extra_money")]
        public decimal? ExtraMoney { set; get; }

        /// <summary>
        /// 皮重标记（0：非皮重，1：皮重）
        /// </summary>
        [ByTable(Column = "peel_flag")]
        public int? PeelFlag { set; get; }

        /// <summary>
        /// 皮重数量
        /// </summary>
        [ByTable(Column = "peel_count")]
        public int? PeelCount { set; get; }

        /// <summary>
        /// 单皮重
        /// </summary>
        [ByTable(Column = "unit_peel_weight")]
        public decimal? UnitPeelWeight { set; get; }

        /// <summary>
        /// 皮重重量
        /// </summary>
        [ByTable(Column = "peel_weight")]
        public decimal? PeelWeight { set; get; }

        /// <summary>
        /// PK
        /// </summary>
        [ByTable(PrimaryKey = true, Column = "id")]
        public string Id { set; get; }

        /// <summary>
        /// 排序
        /// </summary>
        [ByTable(Column = "px")]
        public int? Px { set; get; }

        /// <summary>
        /// 水单id
        /// </summary>
        [ByTable(Column = "sale_id")]
        public string SaleId { set; get; }

        /// <summary>
        /// 状态
        /// </summary>
        [ByTable(Column = "state")]
        public byte? State { set; get; }

        /// <summary>
        /// 产品id
        /// </summary>
        [ByTable(Column = "product_id")]
        public string ProductId { set; get; }

        /// <summary>
        /// 产品数量
        /// </summary>
        [ByTable(Column = "product_count")]
        public decimal? ProductCount { set; get; }

        /// <summary>
        /// 重量
        /// </summary>
        [ByTable(Column = "product_weight")]
        public decimal? ProductWeight { set; get; }

        /// <summary>
        /// 单价
        /// </summary>
        [ByTable(Column = "product_price")]
        public decimal? ProductPrice { set; get; }

        /// <summary>
        /// 总金额
        /// </summary>
        [ByTable(Column = "sale_money")]
        public decimal? SaleMoney { set; get; }

        /// <summary>
        /// 销售方式（1：计重，2：计件）
        /// </summary>
        [ByTable(Column = "sale_mode")]
        public int? SaleMode { set; get; }

        /// <summary>
        /// 供应方式（1：计重，2：计件）
        /// </summary>
        [JsonIgnore]
        [ByTable(Column = "supply_mode")]
        public int? SupplyMode { set; get; }

        /// <summary>
        /// 是否拆零（0：正常，1：拆零）
        /// </summary>
        [ByTable(Column = "unpack_flag")]
        public int? UnpackFlag { set; get; }

        /// <summary>
        /// 拆零数量
        /// </summary>
        [ByTable(Column = "unpack_count")]
        public decimal? UnpackCount { set; get; }

        /// <summary>
        /// 拆零方式
        /// </summary>
        [ByTable(Column = "unpack_mode")]
        public int? UnpackMode { set; get; }

        /// <summary>
        /// 真实拆零方式
        /// </summary>
        [ByTable(Column = "new_unpack_mode", IgnoreAdd = true, IgnoreUpdate = true)]
        public int? NewUnpackMode { set; get; }
        /// <summary>
        /// 商品名
        /// </summary>
        [JsonIgnore]
        [ByTable(Column = "new_product_name", IgnoreAdd = true, IgnoreUpdate = true)]
        public string NewProductName { set; get; }

        /// <summary>
        /// 商品名
        /// </summary>
        [ByTable(Column = "product_name")]
        public string ProductName { set; get; }

        /// <summary>
        /// 产品编码
        /// </summary>
        [ByTable(Column = "product_code")]
        public string ProductCode { set; get; }

        /// <summary>
        /// 拆零规格
        /// </summary>
        [ByTable(Column = "unpack_spec", IgnoreAdd = true, IgnoreUpdate = true)]
        [JsonIgnore]
        public decimal? ProductUnpackSpec { get; set; }

        /// <summary>
        /// 包装名称
        /// </summary>
        [ByTable(Column = "product_package_name", IgnoreAdd = true, IgnoreUpdate = true)]
        [JsonIgnore]
        public string ProductPackageName { get; set; }

        /// <summary>
        /// 包装
        /// </summary>
        [JsonIgnore]
        [ByTable(Column = "product_spec", IgnoreAdd = true, IgnoreUpdate = true)]
        public string ProductSpec { set; get; }

        /// <summary>
        /// 库存件数
        /// </summary>
        [ByTable(Column = "product_inventory_count", IgnoreAdd = true, IgnoreUpdate = true)]
        [JsonIgnore]
        public decimal? ProductInventoryCount { set; get; }

        /// <summary>
        /// 产品拆零库存
        /// </summary>
        [JsonIgnore]
        [ByTable(Column = "product_unpack_inventory", IgnoreAdd = true, IgnoreUpdate = true)]
        public decimal? ProductUnpackInventory { get; set; }

        /// <summary>
        /// 库存重量
        /// </summary>
        [JsonIgnore]
        [ByTable(Column = "product_inventory_weight", IgnoreAdd = true, IgnoreUpdate = true)]
        public decimal? ProductInventoryWeight { set; get; }

        /// <summary>
        /// Returns ProductPrice unchanged; no discount is computed in this class.
        /// </summary>
        [IgnoreCopy]
        public decimal? PriceAfterDiscount {
            get {
                return this.ProductPrice;
            }
        }

        /// <summary>
        /// 产品是否已被删除
        /// </summary>
        [IgnoreCopy()]
        public bool IsProductDelete {
            // NewProductName is null when the t_product left join finds no row for ProductId, so
            // the line then reports its product as deleted. A blank product name in t_product
            // gives the same result.
            get {
                return string.IsNullOrWhiteSpace(this.NewProductName);
            }
        }

        [IgnoreCopy]
        public string SalePriceAsString {
            get {
                // A null price is formatted as 0.
                return MathCalculateUtil.RoundAsStringWithDecimalExactly(this.ProductPrice ?? 0, 2);
            }
        }

        [IgnoreCopy]
        public string PriceAfterDiscountAsString {
            get {
                // This reads the same source as SalePriceAsString because PriceAfterDiscount
                // equals ProductPrice, so the two strings always match.
                return MathCalculateUtil.RoundAsStringWithDecimalExactly(this.ProductPrice ?? 0, 2);
            }
        }

        /// <summary>
        /// An unpacked line whose mode is by package shows UnpackCount in the count column. Any
        /// other unpacked line shows a backslash, and a normal line shows a backslash when its
        /// count is null or zero. For example, UnpackFlag 1, NewUnpackMode 22 and UnpackCount 4
        /// give "4".
        /// </summary>
        public string ProductCountAsString {
            get {
                if (this.UnpackByPackage) {
                    return MathCalculateUtil.ToString(this.UnpackCount ?? 0, "0.##");
                } else if (this.IsUnpack) {
                    return "\\";
                }
                if ((this.ProductCount ?? 0) == 0) {
                    return "\\";
                }
                return MathCalculateUtil.ToString(this.ProductCount ?? 0, "0.##");
            }
        }

        /// <summary>
        /// Mirrors ProductCountAsString for the weight column. An unpacked line with mode 21 shows
        /// UnpackCount, and a null or zero weight on a normal line shows a backslash.
        /// </summary>
        [IgnoreCopy]
        public string ProductWeightAsString {
            get {
                if (this.UnpackByWeight) {
                    return MathCalculateUtil.ToString(this.UnpackCount ?? 0, "0.##");
                } else if (this.IsUnpack) {
                    return "\\";
                }
                if ((this.ProductWeight ?? 0) == 0) {
                    return "\\";
                }
                return MathCalculateUtil.ToString(this.ProductWeight ?? 0, "0.##");
            }
        }

        /// <summary>
        /// Comparing a nullable int with == yields a plain bool, so this is never null. A null
        /// SaleMode gives false.
        /// </summary>
        [IgnoreCopy]
        public bool? IsSaleByWeight {
            get {
                return this.SaleMode == 1;
            }
        }

        [IgnoreCopy]
        public bool? IsSaleByPackage {
            get {
                return this.SaleMode == 2;
            }
        }

        /// <summary>
        /// SupplyMode is JsonIgnore, so after a JSON round trip it is null and this returns false.
        /// </summary>
        [IgnoreCopy]
        public bool? IsSupplyByPackage {
            get {
                return this.SupplyMode == 2;
            }
        }

        [IgnoreCopy]
        public bool? IsSupplyByWeight {
            get {
                return this.SupplyMode == 1;
            }
        }

        /// <summary>
        /// Only flag value 1 counts; null, 0 or any other value means a normal line.
        /// </summary>
        public bool IsUnpack {
            get {
                return this.UnpackFlag == 1;
            }
        }

        /// <summary>
        /// A NewUnpackMode of 22 wins outright. UnpackMode is consulted only when NewUnpackMode is
        /// null or 0, so a line with NewUnpackMode 21 and UnpackMode 22 returns false here.
        /// </summary>
        public bool UnpackByPackage {
            get {
                if (IsUnpack) {
                    if (NewUnpackMode == 22 && NewUnpackMode != null) {
                        return true;
                    } else if ((NewUnpackMode ?? 0) == 0) {
                        if (UnpackMode == 22 && UnpackMode != null) {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Mirror of UnpackByPackage for mode 21. NewUnpackMode 21 wins, and the stored UnpackMode
        /// is read only when NewUnpackMode is null or 0.
        /// </summary>
        public bool UnpackByWeight {
            get {
                if (IsUnpack) {
                    if (NewUnpackMode == 21 && NewUnpackMode != null) {
                        return true;
                    } else if ((NewUnpackMode ?? 0) == 0) {
                        if (UnpackMode == 21 && UnpackMode != null) {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Builds one summary line from up to three segments in a fixed order: extra, then peel,
        /// then basket. A segment is added only when its count is non-zero. The label for the extra
        /// segment is read from SaleWindow.Current.GetExtraName().
        /// </summary>
        public string BasketAndPeelInfo {
            get {
                // The extra segment assigns v, while the peel and basket segments append to it. A
                // line without extras therefore starts with the peel segment's leading space, and
                // with no segments the result is empty.
                string v = "";
                if ((this.ExtraCount ?? 0) != 0) {
                    v = BririRia.sale.window.SaleWindow.Current.GetExtraName() + ":" + ExtraCount + "×" + MathCalculateUtil.RoundAsStringWithDecimalExactly(this.ExtraPrice ?? 0, 2) + "=" + MathCalculateUtil.RoundAsStringWithDecimalExactly(this.ExtraMoney ?? 0, 2);
                }
                if ((this.PeelCount ?? 0) != 0) {
                    // Gross weight is net ProductWeight plus PeelWeight. For example,
                    // ProductWeight 20, PeelCount 2, UnitPeelWeight 0.5 and PeelWeight 1 give "
                    // 毛重:21 皮重:2×0.5=1".
                    v += " 毛重:" + MathCalculateUtil.ToString((this.PeelWeight ?? 0) + (this.ProductWeight ?? 0), "0.##") + " 皮重:" + this.PeelCount + "×" + MathCalculateUtil.ToString(this.UnitPeelWeight ?? 0, "0.##") + "=" + MathCalculateUtil.ToString(this.PeelWeight ?? 0, "0.##");
                }
                if ((this.BasketCount ?? 0) != 0) {
                    // Money values go through RoundAsStringWithDecimalExactly with 2, while
                    // weights use the "0.##" format.
                    v += "  押筐:" + this.BasketCount + "×" + MathCalculateUtil.RoundAsStringWithDecimalExactly(this.UnitBasketPrice ?? 0, 2) + "=" + MathCalculateUtil.RoundAsStringWithDecimalExactly(this.BasketMoney ?? 0, 2);
                }
                return v;
            }
        }
    }
}
