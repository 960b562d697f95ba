namespace BririRia.login.model
{
    /// <summary>
    /// 端设备登录信息
    /// </summary>
    public class ClientLoginInfo
    {
        /// <summary>
        /// 登录状态过期
        /// </summary>
        public const int Expired = 2;

        /// <summary>
        /// 未登录
        /// </summary>
        public const int NotLogin = 3;

        /// <summary>
        /// 登录正常
        /// </summary>
        public const int LoginOk = 1;

        /// <summary>
        /// 登录被挤下去
        /// </summary>
        public const int AccountClear = 9;

        /// <summary>
        /// 登录用户名
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// 工号
        /// </summary>
        public string EmployeeId { get; set; }

        /// <summary>
        /// 租户版本 baseSys
        /// </summary>
        public string Tp { get; set; }

        /// <summary>
        /// 订票机编码
        /// </summary>
        public string DeviceCode { get; set; }

        /// <summary>
        /// openid
        /// </summary>
        public string OpenId { get; set; }

        /// <summary>
        /// 终端类型OpenApp hik-6501
        /// </summary>
        public string Device { get; set; }

        /// <summary>
        /// token
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// Ticket
        /// </summary>
        public string Ticket { get; set; }

        /// <summary>
        /// 用图片的base64
        /// </summary>
        public string ImageBase64 { get; set; }

        /// <summary>
        /// 登录状态 过期和超时未登录
        /// </summary>
        public int? LoginState { get; set; }

        /// <summary>
        /// 登录时间,表示登录状态
        /// </summary>
        public string LoginTime { get; set; }

        /// <summary>
        /// 权限
        /// </summary>
        public string Permission { get; set; }
    }
}
