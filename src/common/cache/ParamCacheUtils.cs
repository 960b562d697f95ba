/*
 * Reads and writes key/value settings held in three SQLite tables, with a process-wide in-memory
 * map in front of each table. Get serves a cached non-blank value and otherwise queries the table
 * and caches the result. Set writes the cache and then the table, and Clear empties all three maps
 * without touching the database. The table argument must be one of the three constants, because
 * GetCacheMap returns null for any other name.
 */
using System.Collections.Concurrent;
using System.Data.SQLite;
using BririRia.app;

namespace BririRia.common.cache
{
    public static class ParamCacheUtils
    {
        public const string SystemParamTable = "t_system_param";
        public const string TenantConfigTable = "t_tenant_config";
        public const string PrintConfigTable = "t_print_config";

        /// <summary>
        /// A missing or blank value does not count as cached, so each later Get for that key
        /// queries the table again.
        /// </summary>
        public static string Get(string key, string table)
        {
            ConcurrentDictionary<string, string> cacheMap = GetCacheMap(table);
            if (cacheMap.ContainsKey(key) && !string.IsNullOrWhiteSpace(cacheMap[key]))
            {
                return cacheMap[key];
            }
            string value = (string)SqliteHelper.Instance.ExecuteScalar(
                "select value from " + table + " where key = @key",
                new SQLiteParameter[] { new SQLiteParameter("@key", key) });
            cacheMap[key] = value;
            return value;
        }

        public static void Set(string key, string value, string table)
        {
            string sql;
            // Get decides between update and insert: a missing row reads as null and leads to an
            // insert.
            if (Get(key, table) != null)
            {
                sql = "Update {0} set value = @value where key = @key";
            }
            else
            {
                sql = "Insert into {0} (key, value) values(@key, @value)";
            }
            ConcurrentDictionary<string, string> cacheMap = GetCacheMap(table);
            cacheMap[key] = value;
            SqliteHelper.Instance.ExecuteNonQuery(string.Format(sql, table),
                new SQLiteParameter[] { new SQLiteParameter("@key", key), new SQLiteParameter("@value", value) });
        }

        public static void Clear()
        {
            SystemParamMap.Clear();
            TenantConfigMap.Clear();
            PrintConfigMap.Clear();
        }

        private static readonly ConcurrentDictionary<string, string> SystemParamMap = new ConcurrentDictionary<string, string>();
        private static readonly ConcurrentDictionary<string, string> TenantConfigMap = new ConcurrentDictionary<string, string>();
        private static readonly ConcurrentDictionary<string, string> PrintConfigMap = new ConcurrentDictionary<string, string>();
        private static ConcurrentDictionary<string, string> GetCacheMap(string table)
        {
            switch (table)
            {
                case SystemParamTable:
                    return SystemParamMap;
                case PrintConfigTable:
                    return PrintConfigMap;
                case TenantConfigTable:
                    return TenantConfigMap;
            }
            return null;
        }
    }
}
