/*
 * Tenant account record mapped to t_tenant_info through ByTable column attributes. Device,
 * Password, Referrer, Rt, the three *Url properties and DefaultSkLink carry no column attribute.
 * Each *Url setter keeps the full value and also sets the matching *CodeLink column to the text
 * after its last slash. DefaultSkLink then chooses one of those three links according to
 * WmLinkCode.
 */
using System;
using BririRia.common.annotation;

namespace BririRia.tenant.model
{
    /// <summary>
    /// 租户
    /// </summary>
    [ByTable(Table = "t_tenant_info")]
    public class TenantInfo
    {
        /// <summary>
        /// 租户编号，和登录账号对应
        /// </summary>
        [ByTable(Column = "tenant_id", PrimaryKey = true)]
        public long TenantId { get; set; }

        /// <summary>
        /// 租户账号名
        /// </summary>
        [ByTable(Column = "username")]
        public string Username { get; set; }

        /// <summary>
        /// 租户公司名称
        /// </summary>
        [ByTable(Column = "tenant_name")]
        public string TenantName { get; set; }

        /// <summary>
        /// 手机号码
        /// </summary>
        [ByTable(Column = "mobile_phone")]
        public string MobilePhone { get; set; }

        /// <summary>
        /// 座机号码
        /// </summary>
        [ByTable(Column = "tel_phone")]
        public string TelPhone { get; set; }

        /// <summary>
        /// 所在省、自治区、直辖市名称，t_sys_district中的数据
        /// </summary>
        [ByTable(Column = "first_address")]
        public string FirstAddress { get; set; }

        /// <summary>
        /// 所在市、州、县、区名称，t_sys_district中的数据
        /// </summary>
        [ByTable(Column = "second_address")]
        public string SecondAddress { get; set; }

        /// <summary>
        /// 所在街道镇名称，t_sys_district中的数据
        /// </summary>
        [ByTable(Column = "third_address")]
        public string ThirdAddress { get; set; }

        /// <summary>
        /// 所在街道村名称，t_sys_district中的数据
        /// </summary>
        [ByTable(Column = "fourth_address")]
        public string FourthAddress { get; set; }

        /// <summary>
        /// 详细地址
        /// </summary>
        [ByTable(Column = "address")]
        public string Address { get; set; }

        /// <summary>
        /// 企业QQ
        /// </summary>
        [ByTable(Column = "qq")]
        public string Qq { get; set; }

        /// <summary>
        /// 电子邮箱
        /// </summary>
        [ByTable(Column = "email")]
        public string Email { get; set; }

        /**
         * 行业
         */
        [ByTable(Column = "industry")]
        public string Industry { get; set; }

        /**
         * 个人支付宝链接
         */
        [ByTable(Column = "personal_alipay_code_link")]
        public string PersonalAlipayCodeLink { get; set; }

        /// <summary>
        /// 个人微信二维码
        /// </summary>
        [ByTable(Column = "personal_wechat_code_link")]
        public string PersonalWechatCodeLink { get; set; }

        /// <summary>
        /// 个人银联码
        /// </summary>
        [ByTable(Column = "personal_ylk_code_link")]
        public string PersonalYlkCodeLink { get; set; }

        /**
         * 微信标识
         */
        [ByTable(Column = "open_id")]
        public string OpenId { get; set; }

        /**
         * 微信二维码
         */
        [ByTable(Column = "wxacode_url")]
        public string WxacodeUrl { get; set; }

        /**
         * 外卖跳转链接
         * 0-未开启
         * 1-支付宝
         * 2-微信
         * 3-银联码
         */
        [ByTable(Column = "wm_link_code")]
        public int? WmLinkCode { get; set; }


        /// <summary>
        /// Backing store for the full Alipay URL. Only the trimmed part is written to the mapped
        /// PersonalAlipayCodeLink column.
        /// </summary>
        private string _personalAlipayCodeLinkUrl;
        public string PersonalAlipayCodeLinkUrl
        {
            get { return _personalAlipayCodeLinkUrl; }
            set
            {
                // The full value is stored even when it is blank. In that case the mapped link
                // keeps its earlier value.
                _personalAlipayCodeLinkUrl = value;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    // Keeps the text after the last slash: "a/b/c.png" becomes "c.png". With no
                    // slash, LastIndexOf gives -1, the start index becomes 0, and the whole string
                    // is kept. This runs one way only: setting PersonalAlipayCodeLink never
                    // updates the Url property.
                    PersonalAlipayCodeLink = value.Substring(value.LastIndexOf("/") + 1);
                }
            }
        }

        /// <summary>
        /// Same pattern as the Alipay URL, feeding PersonalWechatCodeLink.
        /// </summary>
        private string _personalWechatCodeLinkUrl;
        public string PersonalWechatCodeLinkUrl
        {
            get { return _personalWechatCodeLinkUrl; }
            set
            {
                _personalWechatCodeLinkUrl = value;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    // Trims to the last path segment, as in PersonalAlipayCodeLinkUrl.
                    PersonalWechatCodeLink = value.Substring(value.LastIndexOf("/") + 1);
                }
            }
        }

        /// <summary>
        /// Same pattern again, feeding PersonalYlkCodeLink.
        /// </summary>
        private string _personalYlkCodeLinkUrl;
        public string PersonalYlkCodeLinkUrl
        {
            get { return _personalYlkCodeLinkUrl; }
            set
            {
                _personalYlkCodeLinkUrl = value;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    // Trims to the last path segment, as in PersonalAlipayCodeLinkUrl.
                    PersonalYlkCodeLink = value.Substring(value.LastIndexOf("/") + 1);
                }
            }
        }


        /**
     * 登录设备
     */
        public string Device { get; set; }

        /// <summary>
        /// 租户账号密码
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// 广告代理商码
        /// </summary>
        public string Referrer { get; set; }

        /// <summary>
        /// 0： 个人版；1：商务版
        /// </summary>
        public byte? Rt { get; set; }

        /// <summary>
        /// 收款码跳转链接
        /// </summary>
        public string DefaultSkLink
        {
            get { 
                // When WmLinkCode is null, the comparison is false, so null never selects this
                // branch. A value of 1 returns the Alipay link.
                if (WmLinkCode == 1 && WmLinkCode.HasValue)
                {
                    return PersonalAlipayCodeLink;
                }
                else if (WmLinkCode == 2 && WmLinkCode.HasValue)
                {
                    // A value of 2 returns the WeChat link.
                    return PersonalWechatCodeLink;
                }
                // Every other case ends here: null, 0, 3 or any other number returns
                // PersonalYlkCodeLink, including the 0 that the column comment lists.
                return PersonalYlkCodeLink;
            }
        }
    }
}
