namespace BririRia.login.model
{
    /// <summary>
    /// OpenId, DeviceCode, Permission and LoginTime share their names with ClientLoginInfo
    /// properties.
    /// </summary>
    public class TenantLoginRes
    {
        /// <summary>
        /// 唯一标识
        /// </summary>
        public string OpenId { get; set; }
        /// <summary>
        /// 设备code
        /// </summary>
        public string DeviceCode { get; set; }
        /// <summary>
        /// 权限
        /// </summary>
        public string Permission { get; set; }
        /// <summary>
        /// 登录时间
        /// </summary>
        public string LoginTime { get; set; }

    }
}
