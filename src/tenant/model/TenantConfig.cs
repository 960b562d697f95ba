/*
 * Reads and writes tenant settings as key/value rows of t_tenant_config. Every read and write goes
 * through ParamCacheUtils with that table name, either directly or via Get and Set. The public
 * constants name the keys, and the helper methods turn the stored strings into flags or display
 * text. The weight-unit code is looked up in three steps: first the cache, then a direct SQLite
 * query, then a platform HTTP call. Any value found in the second or third step is passed to Set.
 */
using System.Linq;
using BririRia.common;
using BririRia.common.annotation;
using BririRia.common.cache;

namespace BririRia.tenant.model
{
    /**
     * 租户参数配置 
     */
    [ByTable(Table = "t_tenant_config")]
    public class TenantConfig
    {

        /**
         * 导出会员
         */
        public const string ExportVipInfo = "EXPORT_VIP_INFO";

        /**
         * 导出供应商
         */
        public const string ExportSupplierInfo = "EXPORT_SUPPLIER_INFO";

        /// <summary>
        /// 电子秤类型
        /// </summary>
        public const string MlType = "ML_TYPE";

        /// <summary>
        /// 商品重量单位
        /// </summary>
        private const string ProductWeightUnit = "PRODUCT_WEIGHT_UNIT";

        /// <summary>
        /// 允许负库存
        /// </summary>
        public const string AllowNegativeInventory = "ALLOW_NEGATIVE_INVENTORY";

        /// <summary>
        /// 负库存提醒
        /// </summary>
        public const string NegativePrompt = "NEGATIVE_PROMPT";

        /// <summary>
        /// 系统创建时间
        /// </summary>
        public const string CreateDate = "CREATE_DATE";

        /**
         * 到期时间
         */
        public const string ExpireDate = "EXPIRE_DATE";

        /**
         * 允许自由价
         */
        public const string AllowFreePrice = "ALLOW_FREE_PRICE";

        /// <summary>
        /// 允许额外费用
        /// </summary>
        public const string AllowExtra = "ALLOW_EXTRA";

        /// <summary>
        /// 允许去皮
        /// </summary>
        public const string AllowPeel = "ALLOW_PEEL";

        /// <summary>
        /// 允许筐
        /// </summary>
        public const string AllowBasket = "ALLOW_BASKET";

        /// <summary>
        /// 额外费用名称
        /// </summary>
        public const string ExtraName = "EXTRA_NAME";

        /// <summary>
        /// 重量单位-斤
        /// </summary>
        public const string WeightUnitJinCode = "1";
        /// <summary>
        /// 重量单位-Kg
        /// </summary>
        public const string WeightUnitKgCode = "2";


        /**
         * KEY
         */
        [ByTable(Column = "key", PrimaryKey = true)]
        public string Key { get; set; }

        /**
         * 值
         */
        [ByTable(Column = "value")]
        public string Value { get; set; }

        /// <summary>
        /// 开启员工登录
        /// </summary>
        /// <returns></returns>
        public static bool AllowEmployeeLogin()
        {
            // Reads no setting, so every call returns true whatever t_tenant_config holds.
            return true;
        }

        /// <summary>
        /// 获取额外费用名称
        /// </summary>
        public static string GetExtraName()
        {
            // Goes through Get, which reads the cache with the t_tenant_config table name.
            string name = Get(ExtraName);

            // A missing, empty or whitespace-only value falls back to the built-in label below, so
            // callers never get a blank name.
            if (string.IsNullOrWhiteSpace(name))
            {
                name = "附加费";
            }

            return name;
        }

        /// <summary>
        /// 获取重量单位的code
        /// </summary>
        /// <returns></returns>
        public static string GetProductWeightUnitCode()
        {
            // ProductWeightUnit is private, so this method and GetProductWeightUnit are the only
            // readers of that key shown here.
            string code = ParamCacheUtils.Get(ProductWeightUnit, "t_tenant_config");
            // A stored "0" counts as unset, the same as null or blank, and triggers the fallback
            // lookups.
            if (string.IsNullOrWhiteSpace(code) || code == "0")
            {
                // The key is spelled inline in the SQL and must stay equal to the
                // ProductWeightUnit constant.
                string tmp = (string)SqliteHelper.Instance.ExecuteScalar("select value from t_tenant_config where key = 'PRODUCT_WEIGHT_UNIT'");

                // A row holding "0" is treated like a missing row, so the remote platform is asked
                // next.
                if (string.IsNullOrWhiteSpace(tmp) || tmp == "0")
                {
                    // This is the last resort and runs only when both the cache and the local
                    // table give nothing usable.
                    var result = ByHttpClient.Get<string>("/platform/tenant/config/PRODUCT_WEIGHT_UNIT");
                    // Only result code "1" is accepted. On any other code, code keeps the cache
                    // value, which may be null, blank or "0".
                    if (result.Code == "1")
                    {
                        code = result.Data;

                        // Stores the remote answer so that a later call can find it in the cache.
                        Set(ProductWeightUnit, code);
                    }
                }
                else
                {
                    code = tmp;

                    // Stores the table value as well, so the next call stops at the first step.
                    Set(ProductWeightUnit, code);
                }
            }
            // Can return null, blank or "0" when all three steps fail. GetProductWeightUnit turns
            // that into an empty label.
            return code;
        }

        /// <summary>
        /// 获取重量单位
        /// </summary>
        /// <returns></returns>
        public static string GetProductWeightUnit()
        {
            // Maps the code to a label: "1" gives 斤 and "2" gives Kg. Any other code gives an
            // empty string, including null and "0".
            string code = GetProductWeightUnitCode();
            if (code == WeightUnitJinCode)
            {
                return "斤";
            }
            else if (code == WeightUnitKgCode)
            {
                return "Kg";
            }
            return "";
        }

        /// <summary>
        /// 是否允许负库存销售
        /// </summary>
        /// <returns></returns>
        public static bool AllowNegative()
        {
            // Only the exact string "1" enables this. A missing key, blank or "0" all mean
            // negative stock is not allowed.
            return Get(AllowNegativeInventory) == "1";
        }

        /// <summary>
        /// 负库存提醒
        /// </summary>
        /// <returns></returns>
        public static bool AllowNegativePrompt()
        {
            // A blank or missing value and "1" both turn the prompt on, so only an explicit other
            // value, such as "0", turns it off.
            string code = Get(NegativePrompt);

            //默认为提醒
            return string.IsNullOrWhiteSpace(code) || code == "1";
        }

        /// <summary>
        /// 允许零售自由价销售
        /// </summary>
        /// <returns></returns>
        public static bool AllowSaleFreePrice()
        {
            // Same rule as AllowNegative: only "1" enables it.
            return Get(AllowFreePrice) == "1";
        }

        /// <summary>
        /// 获取参数
        /// </summary>
        public static string Get(string key)
        {
            // Shared read path for every key in this class. The table name is always
            // t_tenant_config.
            return ParamCacheUtils.Get(key, "t_tenant_config");
        }

        /// <summary>
        /// 设置参数
        /// </summary>
        public static void Set(string key, string value)
        {
            // Shared write path. It pairs with Get by using the same table name.
            ParamCacheUtils.Set(key, value, "t_tenant_config");
        }
    }
}
