/*
 * Static data access for product types, packages and products on the shared SqliteHelper instance,
 * with every value passed as a SQLite parameter rather than spliced into the SQL text. Product
 * queries left-join the package table, so each row also carries product_package_name, which stays
 * null for products without a matching package. Single-row lookups return null when the id is
 * blank or nothing matches. Deletes return the affected row count, or 0 without running a query
 * when the id is blank.
 */
using BririRia.common;
using BririRia.inventory.model;
using BririRia.product.model;
using System.Collections.Generic;
using System.Data.SQLite;

namespace BririRia.product.service
{
    /// <summary>
    /// 商品基础数据服务类
    /// </summary>
    public class ProductService
    {
        /// <summary>
        /// 查询所有的商品类型
        /// </summary>
        public static List<ProductType> SelectAllProductTypes()
        {
            // Ascending px order, in which SQLite sorts NULL px values before all numbers.
            return SqliteHelper.Instance.Query<ProductType>("select * from t_product_type order by px asc",
                new SQLiteParameter[0]);
        }

        /// <summary>
        /// 查询所有的包装类型
        /// </summary>
        public static List<ProductPackage> SelectAllProductPackages()
        {
            return SqliteHelper.Instance.Query<ProductPackage>("select * from t_product_package",
                new SQLiteParameter[0]);
        }

        /// <summary>
        /// 根据ID集合查询商品
        /// </summary>
        /// <param name="ids">id集合</param>
        public static List<Product> SelectByIds(List<string> ids)
        {
            // The IN list is left open here and filled below with one placeholder per id.
            string sql = "SELECT p.*,  pp.product_package_name " +
                "FROM t_product p " +
                "LEFT JOIN t_product_package pp ON p.product_package_id = pp.id " +
                "WHERE p.id IN (";
            // Null or empty input returns null rather than an empty list, and this check runs
            // before any parameter is built.
            if (ids == null || ids.Count == 0)
            {
                return null;
            }

            int index = 0;
            SQLiteParameter[] parameters = new SQLiteParameter[ids.Count];

            foreach (var id in ids)
            {
                // Placeholders are numbered from 0, so ids ["a", "b"] give "IN (@p0,@p1)" with @p0
                // bound to "a" and @p1 to "b"; a repeated id just adds another placeholder for the
                // same value.
                string paramName = "@p" + index;
                sql += paramName + ",";
                parameters[index] = new SQLiteParameter(paramName, id);
                ++index;
            }

            // Drops the trailing comma; the list is non-empty here, so there is always one to
            // drop.
            sql = sql.Substring(0, sql.Length - 1);

            sql += ")";

            return SqliteHelper.Instance.Query<Product>(sql, parameters);
        }

        /// <summary>
        /// 根据ID查询
        /// </summary>
        public static ProductPackage SelectProductPackageById(string productPackageId)
        {
            if (string.IsNullOrWhiteSpace(productPackageId))
            {
                return null;
            }

            List<ProductPackage> productPackages = SqliteHelper.Instance.Query<ProductPackage>(
                "select * from t_product_package where id = @ppId",
                new SQLiteParameter[]
                {
                    new SQLiteParameter("@ppId", productPackageId)
                });
            // Only the first match is used, and a null or empty result becomes null.
            if (productPackages != null && productPackages.Count > 0)
            {
                return productPackages[0];
            }

            return null;
        }

        /// <summary>
        /// 查询所有的商品
        /// </summary>
        public static List<Product> SelectAllProducts()
        {
            return SqliteHelper.Instance.Query<Product>(
                "select p.*, pp.product_package_name " +
                "from t_product p " +
                "left join t_product_package pp on p.product_package_id = pp.id " +
                "order by p.px asc", new SQLiteParameter[0]);
        }

        /// <summary>
        /// 查询所有的商品
        /// </summary>
        public static List<InventoryProduct> SelectAllInventoryProducts()
        {
            // Same query as SelectAllProducts, mapped onto InventoryProduct.
            return SqliteHelper.Instance.Query<InventoryProduct>(
                "select p.*, pp.product_package_name " +
                "from t_product p " +
                "left join t_product_package pp on p.product_package_id = pp.id " +
                "order by p.px asc", new SQLiteParameter[0]);
        }

        /// <summary>
        /// 删除商品分类
        /// </summary>
        public static int DeleteProductTypeById(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                return 0;
            }

            // Returns the number of rows removed, so 0 also means no row had this id.
            return SqliteHelper.Instance.ExecuteNonQuery("DELETE FROM t_product_type WHERE id = @id",
                new SQLiteParameter[] { new SQLiteParameter("@id", id) });
        }

        /// <summary>
        /// 删除包装类型
        /// </summary>
        public static int DeleteProductPackageById(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                return 0;
            }

            return SqliteHelper.Instance.ExecuteNonQuery("DELETE FROM t_product_package WHERE id = @id",
                new SQLiteParameter[] { new SQLiteParameter("@id", id) });
        }

        /// <summary>
        /// 删除商品
        /// </summary>
        public static int DeleteById(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                return 0;
            }

            return SqliteHelper.Instance.ExecuteNonQuery("DELETE FROM t_product WHERE id = @id",
                new SQLiteParameter[] { new SQLiteParameter("@id", id) });
        }
    }
}
