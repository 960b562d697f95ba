namespace BririRia.vip.model
{
    /// <summary>
    /// 同步会员POST
    /// </summary>
    public class PostVip
    {
        /// <summary>
        /// Request body used to sync a member to the server. Nullable fields may be left unset.
        /// </summary>
        public string Id { get; set; }

        public string VipCode { get; set; }

        public string VipName { get; set; }

        public string MobilePhone { get; set; }

        public string Telephone { get; set; }

        public string Tag { get; set; }

        public string Address { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Nullable, so a sync can leave the credit limit unset.
        /// </summary>
        public decimal? MaxCredit { get; set; }

        public bool? AllowCredit { get; set; }

        //0-表示已删除，不可用
        //1- 未删除，可用
        public bool? EnableFlag { get; set; }
    }
}
