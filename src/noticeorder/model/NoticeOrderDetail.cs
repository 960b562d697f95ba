/*
 * Maps one t_notice_order_detail row through ByTable attributes. OrderId holds the id of the row's
 * t_notice_order head, and ProductPriceAsString is a display value derived from ProductPrice, not
 * a column.
 */
using BririRia.common.annotation;
using BririRia.common.model;
using BririRia.common.utils;

namespace BririRia.noticeorder.model
{
    /// <summary>
    /// 客户端小程序订单明细
    /// </summary>
    [ByTable(Table = "t_notice_order_detail")]
    public class NoticeOrderDetail : EntityBaseModel
    {
        [ByTable(Column = "id", PrimaryKey = true)]
        public string Id { get; set; }

        [ByTable(Column = "px")]
        public int? Px { get; set; }

        /// <summary>
        /// NoticeOrderService removes detail rows by this value when their order is deleted.
        /// </summary>
        [ByTable(Column = "order_id")]
        public string OrderId { get; set; }

        [ByTable(Column = "product_name")]
        public string ProductName { get; set; }

        [ByTable(Column = "product_count")]
        public decimal? ProductCount { get; set; }

        [ByTable(Column = "product_price")]
        public decimal? ProductPrice { get; set; }

        [ByTable(Column = "product_sale_mode")]
        public byte? ProductSaleMode { get; set; }

        /// <summary>
        /// A missing price shows as blank.
        /// </summary>
        public string ProductPriceAsString => ProductPrice == null ? "" : ProductPrice.Value.RoundAsStringWithDecimalExactly(2);
    }
}
