using System;

namespace BririRia.pay.model
{
    /// <summary>
    /// One payment entry against an order. Every field except Id is nullable, so a missing amount,
    /// state or time stays null instead of zero. CreatedTime and CreatedTimestamp are separate
    /// properties, and nothing here keeps them in step.
    /// </summary>
    public class Pay
    {
        /// <summary>
        /// 唯一主键
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        public int? Px { get; set; }

        /// <summary>
        /// 订单ID
        /// </summary>
        public string OrderId { get; set; }

        /// <summary>
        /// 单据类型
        /// </summary>
        public string DocumentType { get; set; }

        /// <summary>
        /// 审核状态
        /// </summary>
        public byte? State { get; set; }

        /// <summary>
        /// 支付方式
        /// </summary>
        public string PayMode { get; set; }

        /// <summary>
        /// 支付金额
        /// </summary>
        public decimal? Money { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime? CreatedTime { get; set; }

        /// <summary>
        /// 创建时间戳
        /// </summary>
        public long? CreatedTimestamp { get; set; }

        /// <summary>
        /// 创建人
        /// </summary>
        public string CreatedUser { get; set; }
    }
}
