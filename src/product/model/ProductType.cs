/*
 * Maps a product type row to an object whose name and selection state notify bound views. CopyFrom
 * merges another instance into this one, taking only the values that are present. It never touches
 * Selected, which carries no column mapping.
 */
using BririRia.common.annotation;
using BririRia.common.model;

namespace BririRia.product.model
{
    /// <summary>
    /// 商品类型实体
    /// </summary>
    [ByTable(Table = "t_product_type")]
    public class ProductType : EntityBaseModel
    {
        /// <summary>
        /// UUID
        /// </summary>
        [ByTable(Column = "id", PrimaryKey = true)]
        public string Id { get; set; }

        /// <summary>
        /// 排序值，从小到大
        /// </summary>
        [ByTable(Column = "px")]
        public int? Px { get; set; }

        private string _productTypeName;

        /// <summary>
        /// 名字
        /// </summary>
        [ByTable(Column = "product_type_name")]
        public string ProductTypeName
        {
            get => _productTypeName;
            set
            {
                if (_productTypeName == value)
                {
                    return;
                }

                _productTypeName = value;
                OnPropertyChanged(nameof(ProductTypeName));
            }
        }

        private bool _selected;
        /// <summary>
        /// 是否选中
        /// </summary>
        [IgnoreCopy]
        public bool Selected
        {
            get => _selected;
            set
            {
                // Unlike the name, Selected notifies on every assignment, even when the value is
                // the same.
                _selected = value;

                OnPropertyChanged(nameof(Selected));
            }
        }

        /// <summary>
        /// A null source is ignored, and a null Id or name or a Px without a value is skipped. For
        /// example, copying {Id "a", Px null, Name "Fruit"} onto an item with Px 3 keeps Px 3. The
        /// name goes through its setter, so a notification fires only if the name differs.
        /// </summary>
        public void CopyFrom(ProductType productType)
        {
            if (productType == null)
            {
                return;
            }

            if (productType.Id != null)
            {
                Id = productType.Id;
            }

            if (productType.Px.HasValue)
            {
                Px = productType.Px;
            }

            if (productType.ProductTypeName != null)
            {
                ProductTypeName = productType.ProductTypeName;
            }
        }
    }
}
