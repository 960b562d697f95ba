/*
 * Represents one key/value row of the t_system_param table and offers static helpers that read and
 * write such parameters through ParamCacheUtils, scoped by that table name. The string constants
 * are the keys callers pass to Get and Set. The URL getters resolve a value in order: cache, then
 * a same-named element in config.xml beside the executable, then a built-in default, so they never
 * return null or blank. GetCompanyUrl skips the cache and checks only config.xml before its
 * default. GetConfig re-reads the file on every call and turns any failure into a logged null.
 */
namespace BririRia.system.model
{
    using common.cache;
    using common.annotation;
    using System;
    using System.Xml.Linq;
    using app;

    /// <summary>
    /// The table mapping pairs with the Key property's primary-key mapping below, so the table
    /// holds at most one row per key.
    /// </summary>
    [ByTable(Table = "t_system_param")]
    public class SystemParam
    {
        /// <summary>
        /// Each constant is a parameter key. CompanyUrl, UpgradeUrl and Url are also used as
        /// element names looked up under the root of config.xml.
        /// </summary>
        public const string InnerVersion = "inner_version";
        public const string WindowBackground = "window_background";
        public const string CurrentEmployeeCode = "employee_code";
        public const string CurrentEmployeeId = "employee_id";
        public const string CurrentLoginTime = "login_time";
        public const string LastRequestTime = "last_request_time";
        /// <summary>
        /// 租户密码
        /// </summary>
        public const string TenantPassword = "password";
        /// <summary>
        /// 租户装置编号
        /// </summary>
        public const string DeviceCode = "device_code";
        public const string Mac = "mac";
        public const string Username = "username";
        public const string TenantOpenId = "tenant_open_id";
        /// <summary>
        /// 上次数据同步时间
        /// </summary>
        public const string LastSyncTime = "last_sync_time";
        /// <summary>
        /// 上次公告通知时间
        /// </summary>
        public const string LastNoticeTime = "last_notice_time";
        /// <summary>
        /// 公告地址
        /// </summary>
        public const string NoticeUrl = "announcement_url";
        public const string NoticeCountUrl = "announcement_count_url";
        public const string CompanyName = "company_name";
        public const string AppName = "app_name";
        public const string Version = "version";
        public const string Address = "address";
        public const string Email = "email";
        public const string Telephone = "telephone";
        public const string Url = "url";
        public const string CompanyUrl = "company_url";
        public const string ImageUrl = "image_url";
        public const string FileUrl = "file_url";
        public const string MqttUrl = "mqtt_url";
        public const string MqttUsername = "mqtt_username";
        public const string MqttPassword = "mqtt_password";
        public const string UpgradeUrl = "upgrade_url";
        public const string ClientIpUrl = "client_ip_url";
        /// <summary>
        /// 后台转发URL
        /// </summary>
        public const string BackendForwardUrl = "backend_forward_url";
        public const string FreeTime = "free_time";
        public const string MsgCount = "msg_count";
        /// <summary>
        /// 拒绝时间（上次点击“取消”按钮时间）
        /// </summary>
        public const string RejectTime = "reject_time";
        /// <summary>
        /// 打印时拒绝时间（上次点击“取消”按钮时间）
        /// </summary>
        public const string JsRejectTime = "js_reject_time";
        public const string Qq = "qq";
        public const string Wechat = "wechat";
        /// <summary>
        /// 默认省份
        /// </summary>
        public const string DefaultProvince = "default_province";
        /// <summary>
        /// 车牌首字母
        /// </summary>
        public const string CarNoFirstLetter = "car_no_first_letter";
        /// <summary>
        /// 是否弹出首次安装帮助页
        /// </summary>
        public const string ShowGuide = "show_guide";
        /// <summary>
        /// 默认产品类型
        /// </summary>
        public const string DefaultProductTypeId = "default_product_type_id";

        private string _key;
        private string _value;

        public SystemParam() { }

        public SystemParam(string key, string value)
        {
            this.Key = key;
            this.Value = value;
        }

        /// <summary>
        /// Marked as the primary key, so a second row with the same key is expected to clash rather
        /// than add a second value.
        /// </summary>
        [ByTable(Column = "key", PrimaryKey = true)]
        public string Key
        {
            get => _key;
            set => _key = value;
        }

        [ByTable(Column = "value")]
        public string Value
        {
            get => _value;
            set => _value = value;
        }

        /// <summary>
        /// Overwritten on every GetCompanyUrl call and never read elsewhere, so it holds only the
        /// most recent result, not a cache.
        /// </summary>
        private static string _companyUrl;

        /// <summary>
        /// Every read goes through ParamCacheUtils with this table name, so values from other
        /// parameter tables with the same key are kept apart.
        /// </summary>
        public static string Get(string key)
        {
            return ParamCacheUtils.Get(key, "t_system_param");
        }

        public static void Set(string key, string value)
        {
            ParamCacheUtils.Set(key, value, "t_system_param");
        }

        /// <summary>
        /// 获取公司地址
        /// </summary>
        /// <returns>公司地址</returns>
        public static string GetCompanyUrl()
        {
            // Unlike GetUrl and GetUpgradeUrl, the parameter cache is not consulted here; only
            // config.xml can override the default.
            _companyUrl = GetConfig(CompanyUrl);
            if (string.IsNullOrWhiteSpace(_companyUrl))
            {
                _companyUrl = "https://www.vendor.example";
            }
            return _companyUrl;
        }

        /// <summary>
        /// 获取升级地址
        /// </summary>
        /// <returns>升级地址</returns>
        public static string GetUpgradeUrl()
        {
            // Three-step fallback: the cached parameter wins; if it is null or whitespace,
            // config.xml is tried; if that also yields nothing, the fixed default is returned. For
            // example, an empty cache plus a config.xml without an upgrade_url element gives the
            // default.
            string upgradeUrl = ParamCacheUtils.Get(UpgradeUrl, "t_system_param");
            if (string.IsNullOrWhiteSpace(upgradeUrl))
            {
                upgradeUrl = GetConfig(UpgradeUrl);
            }
            if (string.IsNullOrWhiteSpace(upgradeUrl))
            {
                upgradeUrl = "https://admin.vendor.example/api/platform/upgrade/latest";
            }
            return upgradeUrl;
        }

        /// <summary>
        /// 获取服务器地址
        /// </summary>
        /// <returns>服务器地址</returns>
        public static string GetUrl()
        {
            // Same cache, config.xml, default order as GetUpgradeUrl, keyed by "url".
            string url = ParamCacheUtils.Get(Url, "t_system_param");
            if (string.IsNullOrWhiteSpace(url))
            {
                url = GetConfig(Url);
            }
            if (string.IsNullOrWhiteSpace(url))
            {
                url = "https://app.vendor.example";
            }
            return url;
        }

        /// <summary>
        /// 获取配置信息
        /// </summary>
        /// <param name="key">节点名称</param>
        /// <returns>配置信息值</returns>
        public static string GetConfig(string key)
        {
            try
            {
                // The path is built by plain concatenation, relying on BaseDirectory ending in a
                // separator. The file is loaded again on every call, so edits to it take effect
                // without a restart.
                XDocument xDocument = XDocument.Load(AppDomain.CurrentDomain.BaseDirectory + "config.xml");
                if (xDocument.Root != null)
                {
                    // Only direct children of the root are searched. A key that is not a valid XML
                    // name makes the name conversion throw inside the try, so it ends up logged
                    // and null.
                    XElement xElement = xDocument.Root.Element(key);
                    if (xElement != null)
                    {
                        string value = xElement.Value;
                        // A present but blank element is treated like a missing one and falls
                        // through to null, which lets callers move on to their next fallback.
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            return value;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A missing or malformed config.xml is logged here and does not propagate; the
                // caller just receives null.
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
            }
            return null;
        }
    }
}
