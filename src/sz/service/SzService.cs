/*
 * Reads and deletes SzType rows in the local t_sz_type table through SqliteHelper, passing values
 * as SQLite parameters. Both lookups return only enabled rows.
 */
using BririRia.common;
using BririRia.sale.model;
using BririRia.supply.model;
using BririRia.sz.model;
using System.Collections.Generic;
using System.Data.SQLite;


namespace BririRia.sz.service
{
    public static class SzService
    {
        /**
         * 根据类型查找
         */
        public static List<SzType> SelectSzTypesByType(string type)
        {
            // Only the three listed document types are served. Any other value, null included,
            // returns null rather than an empty list, so callers must check for null.
            if (type != "ZC" && type != "SR" && type != "HYXSZC")
                return null;
            return SqliteHelper.Instance.Query<SzType>("select * from t_sz_type where enable_flag = 1 and document_type= @type",
                new SQLiteParameter("@type", type));
        }

        // 获取默认的会员售卡信息
        public static List<VipSzItem> SelectVipSzItems()
        {
            // Returns enabled HYXSZC rows marked default_flag = 1, with columns renamed to name
            // and money for the VipSzItem result.
            return SqliteHelper.Instance.Query<VipSzItem>("select id, sz_type_name as name, default_money as money from t_sz_type where enable_flag = 1 and default_flag = 1 and document_type= @type",
                 new SQLiteParameter("@type", "HYXSZC"));
        }

        /**
         * 根据ID删除
         */
        public static int DeleteSzTypeById(string id)
        {
            // A null or blank id returns 0 without touching the database; otherwise the value from
            // ExecuteNonQuery is returned.
            if (string.IsNullOrWhiteSpace(id)) return 0;
            return SqliteHelper.Instance.ExecuteNonQuery("DELETE FROM t_sz_type WHERE id = @id",
                new SQLiteParameter("@id", id));
        }
    }
}
