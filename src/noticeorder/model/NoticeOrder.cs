/*
 * Maps one t_notice_order row through ByTable attributes, with id as the key. VipCode, VipName,
 * VipMobilePhone and ProductList have no ByTable attribute, so they are carried on the object but
 * are not columns of the table.
 */
using System.Collections.Generic;
using BririRia.common.annotation;
using BririRia.common.model;

namespace BririRia.noticeorder.model
{
    /// <summary>
    /// 客户端小程序订单
    /// </summary>
    [ByTable(Table = "t_notice_order")]
    public class NoticeOrder : BaseModel
    {
        [ByTable(Column = "id", PrimaryKey = true)]
        public string Id { get; set; }

        [ByTable(Column = "order_code")]
        public string OrderCode { get; set; }

        [ByTable(Column = "vip_id")]
        public string VipId { get; set; }

        [ByTable(Column = "device")]
        public string Device { get; set; }

        [ByTable(Column = "nick_name")]
        public string NickName { get; set; }

        [ByTable(Column = "alias_name")]
        public string AliasName { get; set; }

        /// <summary>
        /// 1 新订单，2 已出货
        /// </summary>
        [ByTable(Column = "state")]
        public int? State { get; set; }

        [ByTable(Column = "product_count")]
        public decimal? ProductCount { get; set; }

        [ByTable(Column = "address")]
        public string Address { get; set; }

        public string VipCode { get; set; }

        public string VipName { get; set; }

        public string VipMobilePhone { get; set; }

        /// <summary>
        /// Starts as an empty list, so lines can be added to a new order at once. Its lines match
        /// the t_notice_order_detail rows whose order_id is this Id, which is how
        /// NoticeOrderService deletes them.
        /// </summary>
        public List<NoticeOrderDetail> ProductList { get; set; } = new List<NoticeOrderDetail>();
    }
}
