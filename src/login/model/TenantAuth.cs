namespace BririRia.login.model
{
    /// <summary>
    /// One shape carries the credentials for every sign-in mode, so fields of the modes not in use
    /// may stay null.
    /// </summary>
    class TenantAuth
    {
        /// <summary>
        /// 工号
        /// </summary>
        public string EmployeeCode { get; set; }
        /// <summary>
        /// 工号密码
        /// </summary>
        public string EmployeePassword { get; set; }
        /// <summary>
        /// 密码
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// 授权名字
        /// </summary>
        public string Username { get; set; }
        /// <summary>
        /// 平台类型
        /// </summary>
        public string Device { get; set; }
        /// <summary>
        /// 二维码的id
        /// </summary>
        public string CaptchaId { get; set; }
        /// <summary>
        /// 验证码
        /// </summary>
        public string Captcha { get; set; }
        /// <summary>
        /// 手机号
        /// </summary>
        public string MobilePhone { get; set; }

    }
}
