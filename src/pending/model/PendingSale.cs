/*
 * Models one pending sale header and its product lines, mapped to the t_pending_sale table, and
 * derives display totals from them. CalculateUnpackCount must run after ProductList is filled,
 * because it writes UnpackTotalCount and UnpackTotalWeight. TotalCountAsString,
 * TotalWeightAsString and TotalWeightWithPeel then read those two totals. EmployeeName and
 * EmployeeCode are filled only by the employee join in PendingSaleService.SelectPendingSales.
 */
using BririRia.common;
using BririRia.common.annotation;
using BririRia.common.model;
using BririRia.common.utils;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BririRia.pending.model {
    [ByTable(Table = "t_pending_sale")]
    public class PendingSale : OrderBaseModel {
        /// <summary>
        /// PK
        /// </summary>
        [ByTable(PrimaryKey = true, Column = "id")]
        public string Id { set; get; }

        /// <summary>
        /// 水单单号(时间戳)
        /// </summary>
        [ByTable(Column = "sale_code")]
        public string SaleCode { set; get; }

        /// <summary>
        /// 会员id
        /// </summary>
        [ByTable(Column = "vip_id")]
        public string VipId { set; get; }

        /// <summary>
        /// 状态(-1:删除;1:挂单中;2:已结算在备货中;3:已吆喝;4:已上称;5:已结算且已出门;6:坏账收回;7:现款直提)
        /// </summary>
        [ByTable(Column = "state")]
        public byte? State { set; get; }

        /// <summary>
        /// 总数量
        /// </summary>
        [ByTable(Column = "product_count")]
        public decimal? ProductCount { set; get; }

        /// <summary>
        /// 总重量
        /// </summary>
        [ByTable(Column = "product_weight")]
        public decimal? ProductWeight { set; get; }

        /// <summary>
        /// 押筐总数量
        /// </summary>
        [ByTable(Column = "basket_total_count")]
        public int? BasketTotalCount { set; get; }

        /// <summary>
        /// 押筐总金额
        /// </summary>
        [ByTable(Column = "basket_total_money")]
        public decimal? BasketTotalMoney { set; get; }

        /// <summary>
        /// 其他总数量
        /// </summary>
        [ByTable(Column = "extra_total_count")]
        public int? ExtraTotalCount { set; get; }

        /// <summary>
        /// 其他总金额
        /// </summary>
        [ByTable(Column = "extra_total_money")]
        public decimal? ExtraTotalMoney { set; get; }

        /// <summary>
        /// 皮重总件数
        /// </summary>
        [ByTable(Column = "peel_total_count")]
        public int? PeelTotalCount { set; get; }

        /// <summary>
        /// 皮重总重量
        /// </summary>
        [ByTable(Column = "peel_total_weight")]
        public decimal? PeelTotalWeight { set; get; }

        /// <summary>
        /// 总金额
        /// </summary>
        [ByTable(Column = "sale_money")]
        public decimal? SaleMoney { set; get; }

        /// <summary>
        /// 会员名
        /// </summary>
        [ByTable(Column = "vip_name")]
        public string VipName { set; get; }

        /// <summary>
        /// PendingSaleService.UpdateVipByVipId rewrites vip_name and vip_mobile_phone for a member,
        /// but it never touches this column.
        /// </summary>
        [ByTable(Column = "vip_code")]
        public string VipCode { set; get; }

        [ByTable(Column = "vip_mobile_phone")]
        public string VipMobilePhone { set; get; }

        /// <summary>
        /// String concatenation turns null parts into empty text. For example, name "Li" with code
        /// "007" gives "Li(007)", and two nulls give "()".
        /// </summary>
        [JsonIgnore]
        public string VipNameWithCode { get { return this.VipName + "(" + this.VipCode + ")"; } }

        [JsonIgnore]
        public string EmployeeNameWithCode { get { return this.EmployeeName + "(" + this.EmployeeCode + ")"; } }

        public string SaleCodeAsString { get { return "单号:" + this.SaleCode; } }

        /// <summary>
        /// This value comes from the t_employee left join on created_user in SelectPendingSales, so
        /// it stays null for rows loaded any other way.
        /// </summary>
        [ByTable(Column = "employee_name", IgnoreAdd = true, IgnoreUpdate = true)]
        public string EmployeeName { get; set; }

        [ByTable(Column = "employee_code", IgnoreAdd = true, IgnoreUpdate = true)]
        public string EmployeeCode { get; set; }

        /// <summary>
        /// 挂起水单的商品列表
        /// </summary>
        public List<PendingSaleProduct> ProductList { get; set; }

        /// <summary>
        /// 拆零总件数
        /// </summary>
        public decimal? UnpackTotalCount { get; set; }

        /// <summary>
        /// 拆零总重量
        /// </summary>
        public decimal? UnpackTotalWeight { get; set; }

        /// <summary>
        /// 计算拆零数量
        /// </summary>
        public void CalculateUnpackCount() {
            // Both totals are reset to zero first, so repeated calls do not accumulate. An empty
            // or null list leaves zeros rather than nulls.
            this.UnpackTotalCount = 0;
            this.UnpackTotalWeight = 0;
            if (this.ProductList == null || this.ProductList.Count == 0) {
                return;
            }
            // Lines whose UnpackFlag is not 1 add nothing to either total.
            foreach (var it in this.ProductList) {
                if (it.IsUnpack) {
                    // NewUnpackMode is checked first. UnpackMode is used only when NewUnpackMode
                    // is neither 22 nor 21, including when it is null. Mode 22 adds UnpackCount to
                    // the count total and mode 21 adds it to the weight total. For example,
                    // NewUnpackMode null, UnpackMode 21 and UnpackCount 2.5 add 2.5 to
                    // UnpackTotalWeight.
                    if (it.NewUnpackMode == 22) {
                        this.UnpackTotalCount += it.UnpackCount ?? 0;
                    } else if (it.NewUnpackMode == 21) {
                        this.UnpackTotalWeight += it.UnpackCount ?? 0;
                    } else if (it.UnpackMode == 22) {
                        this.UnpackTotalCount += it.UnpackCount ?? 0;
                    } else if (it.UnpackMode == 21) {
                        this.UnpackTotalWeight += it.UnpackCount ?? 0;
                    }
                }
            }
        }

        /// <summary>
        /// The unpack count, when non-zero, is shown in brackets after the whole-package count.
        /// ProductCount 3 with UnpackTotalCount 2 gives "3(2)", and when both are zero the result
        /// is empty.
        /// </summary>
        public string TotalCountAsString {
            get {
                if ((this.ProductCount ?? 0) == 0 && (this.UnpackTotalCount ?? 0) == 0) {
                    return string.Empty;
                }
                if ((this.UnpackTotalCount ?? 0) == 0) {
                    return MathCalculateUtil.ToString(this.ProductCount, "0.##");
                }
                return MathCalculateUtil.ToString(this.ProductCount, "0.##") + "(" + MathCalculateUtil.ToString(this.UnpackTotalCount, "0.##") + ")";
            }
        }

        /// <summary>
        /// Unpacked weight is added into the product weight rather than shown apart. ProductWeight
        /// 10.5 plus UnpackTotalWeight 2.25 gives "12.75".
        /// </summary>
        public string TotalWeightAsString {
            get {
                if ((this.ProductWeight ?? 0) == 0 && (this.UnpackTotalWeight ?? 0) == 0) {
                    return string.Empty;
                }
                return MathCalculateUtil.ToString((this.ProductWeight ?? 0) + (this.UnpackTotalWeight ?? 0), "0.##");
            }
        }

        /// <summary>
        /// True when any one of basket count, peel weight or extra money is non-zero; nulls count
        /// as zero.
        /// </summary>
        public bool ShowPeelOrBasketOrExtra {
            get {
                return !((this.BasketTotalCount ?? 0) == 0 && (this.PeelTotalWeight ?? 0) == 0 && (this.ExtraTotalMoney ?? 0) == 0);
            }
        }

        /// <summary>
        /// Same test as ShowPeelOrBasketOrExtra, but without the peel weight.
        /// </summary>
        public bool WithBasketOrExtra {
            get {
                return !((this.BasketTotalCount ?? 0) == 0 && (this.ExtraTotalMoney ?? 0) == 0);
            }
        }

        /// <summary>
        /// Null parts count as zero, so the result is never null. SaleMoney 100, basket 20 and
        /// extra 5 give 125.
        /// </summary>
        public decimal? TotalMoneyWithBasketAndExtra {
            get {
                return (this.SaleMoney ?? 0) + (this.BasketTotalMoney ?? 0) + (this.ExtraTotalMoney ?? 0);
            }
        }

        /// <summary>
        /// Gross weight is product weight plus unpacked weight plus peel weight. For example, 20 +
        /// 0 + 1 gives 21.
        /// </summary>
        public decimal? TotalWeightWithPeel {
            get {
                return (this.ProductWeight ?? 0) + (this.UnpackTotalWeight ?? 0) + (this.PeelTotalWeight ?? 0);
            }
        }
    }
}
