using BririRia.common.annotation;
using BririRia.common.model;

namespace BririRia.product.model
{
    /// <summary>
    /// 商品包装实体
    /// </summary>
    [ByTable(Table = "t_product_package")]
    public class ProductPackage : EntityBaseModel
    {
        /// <summary>
        /// UUID
        /// </summary>
        [ByTable(Column = "id", PrimaryKey = true)]
        public string Id { get; set; }

        /// <summary>
        /// 包装名
        /// </summary>
        [ByTable(Column = "product_package_name")]
        public string ProductPackageName { get; set; }
    }
}
