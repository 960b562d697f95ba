/*
 * Runs parameterised SQLite statements against the pending sale header and product tables. State 1
 * is the only state that the queries and the count keep and that cleanup spares. Deletes that take
 * a header with them remove its product rows as well, matched by state or by sale_id. Reads return
 * models whose extra columns come from joins with the employee, product and package tables.
 */
using BririRia.common;
using BririRia.pending.model;
using BririRia.sale.window;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;

namespace BririRia.pending.service {
    public static class PendingSaleService {
        /// <summary>
        /// 清理不需要挂单数据
        /// </summary>
        public static void DeleteUnnecessaryPendingSale() {
            // Under SQL comparison rules, NULL != 1 is not true, so rows whose state is NULL
            // survive this cleanup in both tables.
            string sql = "delete from t_pending_sale where state != 1";
            string delSaleProductSql = "delete from t_pending_sale_product where state != 1";
            SqliteHelper.Instance.ExecuteNonQuery(sql);
            SqliteHelper.Instance.ExecuteNonQuery(delSaleProductSql);
        }

        /// <summary>
        /// A blank id does nothing. The header is removed by id and its lines by sale_id, as two
        /// separate statements.
        /// </summary>
        public static void DeleteById(string id) {
            if (string.IsNullOrWhiteSpace(id)) {
                return;
            }
            SqliteHelper.Instance.ExecuteNonQuery("DELETE FROM t_pending_sale WHERE id = @id", new SQLiteParameter("@id", id));
            SqliteHelper.Instance.ExecuteNonQuery("DELETE FROM t_pending_sale_product WHERE sale_id = @id", new SQLiteParameter("@id", id));
        }

        /// <summary>
        /// start is a row offset and pageSize a row count, per SQLite's "limit offset, count" form,
        /// with newest sales first. start 13 with pageSize 13 returns rows 14 to 26. The left join
        /// keeps sales whose creator has no employee row, leaving the employee fields null.
        /// </summary>
        public static List<PendingSale> SelectPendingSales(long start = 0, long pageSize = 13) {
            return SqliteHelper.Instance.Query<PendingSale>("select s.*, e.employee_code, e.employee_name from t_pending_sale s left join t_employee e on s.created_user = e.id where s.state = 1 order by s.created_timestamp desc limit @start, @PageSize", new SQLiteParameter("@start", start), new SQLiteParameter("@PageSize", pageSize));
        }

        /// <summary>
        /// A blank id returns null rather than an empty list. The aliases in the query feed
        /// NewUnpackMode, NewProductName and the inventory and spec fields, and lines come back in
        /// px order.
        /// </summary>
        public static List<PendingSaleProduct> SelectPendingSaleProductsBySaleId(string id) {
            if (string.IsNullOrWhiteSpace(id)) {
                return null;
            }
            string sql = "select d.*, p.unpack_mode as new_unpack_mode, p.unpack_inventory as product_unpack_inventory, p.inventory_count as product_inventory_count,  p.inventory_weight as product_inventory_weight, p.product_name as new_product_name, p.product_spec, p.unpack_spec, pp.product_package_name from t_pending_sale_product d left join t_product p on d.product_id = p.id left join t_product_package pp on p.product_package_id = pp.id where d.sale_id = @saleId order by d.px asc";
            return SqliteHelper.Instance.Query<PendingSaleProduct>(sql, new SQLiteParameter("@saleId", id));
        }

        public static long SelectOutstandingPendingSalesCount() {
            string sql = "select count(1) from t_pending_sale  where state = 1";
            // The count is returned boxed as a 64-bit integer, and the cast unboxes it.
            return (long)SqliteHelper.Instance.ExecuteScalar(sql);
        }

        public static void DeletePendingSaleProductByIds(List<string> ids) {
            if (ids == null || ids.Count == 0) {
                return;
            }
            // Each id gets its own parameter name. Two ids produce ",@p0,@p1", and Substring(1)
            // drops the leading comma to give "In (@p0,@p1)".
            string sql = "";
            SQLiteParameter[] pars = new SQLiteParameter[ids.Count];
            int tmpI = 0;
            foreach (string it in ids) {
                sql += ",@p" + tmpI;
                pars[tmpI] = new SQLiteParameter("@p" + tmpI, it);
                tmpI++;
            }
            SqliteHelper.Instance.ExecuteNonQuery("delete from t_pending_sale_product where id In (" + sql.Substring(1) + ")", pars);
        }

        /// <summary>
        /// Renames the product on every pending line that references it, whatever the line's state.
        /// </summary>
        public static void UpdateProductNameByProductId(string productId, string productName) {
            if (string.IsNullOrWhiteSpace(productId) || string.IsNullOrWhiteSpace(productName)) {
                return;
            }
            string sql = "update t_pending_sale_product set product_name = @productName where product_id = @productId";
            SqliteHelper.Instance.ExecuteNonQuery(sql, new SQLiteParameter("@productName", productName), new SQLiteParameter("@productId", productId));
        }

        public static void UpdateVipByVipId(string vipId, string vipName, string vipMobilePhone) {
            if (string.IsNullOrWhiteSpace(vipId) || (string.IsNullOrWhiteSpace(vipName) && string.IsNullOrWhiteSpace(vipMobilePhone))) {
                return;
            }
            string sql = "update t_pending_sale set";
            if (!string.IsNullOrWhiteSpace(vipName)) {
                sql += " vip_name = @vipName";
            }
            if (!string.IsNullOrWhiteSpace(vipMobilePhone)) {
                if (!string.IsNullOrWhiteSpace(vipName)) {
                    sql += ",";
                }
                sql += " vip_mobile_phone = @vipMobilePhone";
            }
            sql += " where vip_id = @vipId";
            SqliteHelper.Instance.ExecuteNonQuery(sql, new SQLiteParameter("@vipName", vipName), new SQLiteParameter("@vipMobilePhone", vipMobilePhone), new SQLiteParameter("@vipId", vipId));
        }
    }
}
