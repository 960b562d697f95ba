namespace BririRia.pay.model
{
    /// <summary>
    /// 提交的支付
    /// </summary>
    public class PostPay
    {
        /// <summary>
        /// 支付方式
        /// </summary>
        public string PayMode { get; set; }

        /// <summary>
        /// 支付金额
        /// </summary>
        public decimal? Money { get; set; }
    }
}
