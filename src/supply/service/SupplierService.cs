/*
 * Static data-access helpers for the supplier table, each building a parameterized SQL statement
 * and running it through the shared SqliteHelper instance. A blank or whitespace id never reaches
 * the database: lookups return null, the balance returns 0 and the delete returns 0.
 */
using System;
using System.Collections.Generic;
using BririRia.common;
using BririRia.supply.model;
using System.Linq;
using System.Data.SQLite;

namespace BririRia.supply.service
{
    public static class SupplierService
    {
        /// <summary>
        /// 查询所有供应商
        /// </summary>
        public static List<Supplier> SelectAll()
        {
            // Rows come back sorted by px ascending, so callers get that display order.
            string sql = "select * from t_supplier order by px asc";
            return SqliteHelper.Instance.Query<Supplier>(sql);
        }

        /// <summary>
        /// 根据id查询供应商基本信息
        /// </summary>
        public static Supplier SelectById(string supplierId)
        {
            if (string.IsNullOrWhiteSpace(supplierId))
            {
                return null;
            }
            string sql = "select * from t_supplier where id = @supplierId";
            SQLiteParameter[] parameters =
            {
                new SQLiteParameter("@supplierId", supplierId)
            };
            // Only the first row is used, and a null or empty result gives null.
            List<Supplier> list = SqliteHelper.Instance.Query<Supplier>(sql, parameters);
            if (list != null && list.Count > 0)
            {
                return list[0];
            }
            return null;
        }

        /// <summary>
        /// 查询供应商往来账款
        /// </summary>
        public static decimal SelectAccountBalance(string supplierId)
        {
            if (string.IsNullOrWhiteSpace(supplierId))
            {
                return new decimal(0);
            }
            string sql = "select account_balance from t_supplier where id = @supplierId";
            SQLiteParameter[] parameters =
            {
                new SQLiteParameter("@supplierId", supplierId)
            };
            // The scalar is null when no row matches the id, which maps to a zero balance below.
            object account_balance = SqliteHelper.Instance.ExecuteScalar(sql, parameters);
            if (account_balance != null)
            {
                return Convert.ToDecimal(account_balance);
            }
            return new decimal(0);
        }

        /// <summary>
        /// 根据id删除供应商基本信息
        /// </summary>
        public static int DeleteById(String id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                // Zero here matches the count for an id with no row, so callers cannot tell the
                // two apart.
                return 0;
            }
            string deleteSql = "DELETE FROM t_supplier WHERE id = @id";
            SQLiteParameter[] deleteParameters = { new SQLiteParameter("@id", id) };
            // Returns the number of rows the DELETE removed, 0 if none matched.
            return SqliteHelper.Instance.ExecuteNonQuery(deleteSql, deleteParameters);
        }
    }
}
