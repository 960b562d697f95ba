/*
 * A product row mapped to the t_product table through ByTable attributes that also serves as a
 * bindable view model. Setters of displayed fields call OnPropertyChanged, also for derived
 * display strings that have no setter of their own, such as current inventory, sale price and
 * package/spec text. SupplyMode 1 or 2 picks weight or piece inventory, and SaleMode 1 or 2 picks
 * weight price or package price. Unpack fields track separately sold portions, and setting
 * UnpackInventory resets RemainUnpackInventory. CopyFrom merges the non-null fields of another
 * instance, and Like filters products by a search key.
 */
using System;
using System.Collections.Generic;
using BririRia.common.model;
using BririRia.common.utils;
using System.Linq;
using BririRia.common.annotation;
using BririRia.tenant.model;
using log4net;

namespace BririRia.product.model {
    [ByTable(Table = "t_product")]
    public class Product:EnableEntityBaseModel {
        [ByTable(Column = "id",PrimaryKey = true)]
        public String Id { get; set; }
        [ByTable(Column = "px")]
        public Int32? Px { get; set; }
        [ByTable(Column = "product_code")]
        public String ProductCode { get; set; }
        private String _productName;
        [ByTable(Column = "product_name")]
        public String ProductName {
            get { return _productName; }
            set {
                // The equality guard keeps assignments of an unchanged name from raising a
                // notification; the same pattern is used by the other guarded setters below.
                if (_productName == value) { return; }
                _productName = value;
                OnPropertyChanged("ProductName");
            }
        }
        [ByTable(Column = "supply_mode")]
        public Int32? SupplyMode { get; set; }
        private Int32? _saleMode;
        [ByTable(Column = "sale_mode")]
        public Int32? SaleMode {
            get { return _saleMode; }
            set {
                _saleMode = value;
                // SaleModeAsString, SalePriceAsString and IsSaleModeSelected depend on this value
                // but have no setter, so their bindings refresh only through this call.
                ResetSaleModeAndSalePrice();
            }
        }
        private Decimal? _packagePrice;
        [ByTable(Column = "package_price")]
        public Decimal? PackagePrice {
            get { return _packagePrice; }
            set {
                _packagePrice = value;
                ResetSaleModeAndSalePrice();
            }
        }
        private Decimal? _weightPrice;
        [ByTable(Column = "weight_price")]
        public Decimal? WeightPrice {
            get { return _weightPrice; }
            set {
                _weightPrice = value;
                ResetSaleModeAndSalePrice();
            }
        }
        [ByTable(Column = "unpack_price")]
        public Decimal? UnpackPrice { get; set; }

        [ByTable(Column = "enable_extra")]
        public Int32? EnableExtra { get; set; }

        [ByTable(Column = "extra_price")]
        public Decimal? ExtraPrice { get; set; }

        [ByTable(Column = "product_type_id")]
        public String ProductTypeId { get; set; }
        [ByTable(Column = "product_package_id")]
        public String ProductPackageId { get; set; }
        [ByTable(Column = "pinyin")]
        public String Pinyin { get; set; }
        [ByTable(Column = "max_inventory_count")]
        public Int32? MaxInventoryCount { get; set; }
        [ByTable(Column = "min_inventory_count")]
        public Int32? MinInventoryCount { get; set; }
        [ByTable(Column = "last_supply_price")]
        public Decimal? LastSupplyPrice { get; set; }
        private String _produceAddress;
        [ByTable(Column = "produce_address")]
        public String ProduceAddress {
            get { return _produceAddress; }
            set {
                _produceAddress = value;
                OnPropertyChanged("ProduceAddress");
            }
        }
        private string _productSpec;

        [ByTable(Column = "product_spec")]
        public string ProductSpec {
            get { return _productSpec; }
            set {
                _productSpec = value;
                // This setter raises a change only for the combined ProductPackageAndSpec text
                // that shows this value.
                OnPropertyChanged("ProductPackageAndSpec");
            }
        }

        private Decimal? _inventoryCount;
        [ByTable(Column = "inventory_count")]
        public Decimal? InventoryCount {
            get { return _inventoryCount; }
            set {
                // Both display strings below read this count when SupplyMode is 2, so they are
                // notified with it.
                if (_inventoryCount == value) { return; }
                _inventoryCount = value;
                OnPropertyChanged("InventoryCount");
                OnPropertyChanged("CurrentInventoryAsString");
                OnPropertyChanged("CurrentInventoryAsStringWithUnit");
            }
        }
        private Decimal? _inventoryWeight;
        [ByTable(Column = "inventory_weight")]
        public Decimal? InventoryWeight {
            get { return _inventoryWeight; }
            set {
                // The same display strings read this weight when SupplyMode is 1.
                if (_inventoryWeight == value) { return; }
                _inventoryWeight = value;
                OnPropertyChanged("InventoryWeight");
                OnPropertyChanged("CurrentInventoryAsString");
                OnPropertyChanged("CurrentInventoryAsStringWithUnit");
            }
        }
        private string _imageName;
        [ByTable(Column = "image_name")]
        public string ImageName {
            get { return _imageName; }
            set {
                if (_imageName == value) { return; }
                _imageName = value;
                OnPropertyChanged("ImageName");
            }
        }

        private String _imageUrl;
        /// <summary>
        /// Not mapped to a column; it sets ImageName to the part after the last slash, so
        /// "img/p/42.png" gives "42.png". A URL with no slash gives LastIndexOf -1, and +1 makes it
        /// start at 0, keeping the whole string. A null or blank URL leaves ImageName as it was.
        /// </summary>
        public String ImageUrl {
            get { return _imageUrl; }
            set {
                _imageUrl = value;
                if (!String.IsNullOrWhiteSpace(value)) {
                    ImageName = _imageUrl.Substring(_imageUrl.LastIndexOf("/") + 1);
                }
            }
        }

        private string _productPackageName;
        [ByTable(Column = "product_package_name", IgnoreAdd = true, IgnoreUpdate = true)]
        public string ProductPackageName {
            get { return _productPackageName; }
            set {
                _productPackageName = value;
                OnPropertyChanged("ProductPackageName");
                // ProductPackageAndSpec includes this name, so its binding is refreshed too.
                OnPropertyChanged("ProductPackageAndSpec");
            }
        }

        [IgnoreCopy]
        public bool? DidSupply => LastSupplyPrice != null && LastSupplyPrice >= 0;

        public string ProductPackageAndSpec {
            // Joins the package name and spec with a slash when both are non-blank: "Box" and
            // "500g" give "Box/500g", only a spec gives "500g", and both blank give an empty
            // string.
            get {
                string result = "";
                if (!String.IsNullOrWhiteSpace(ProductPackageName)) {
                    result = ProductPackageName;
                }
                if (!String.IsNullOrWhiteSpace(ProductSpec)) {
                    if (result != "") {
                        result += "/";
                    }
                    result += ProductSpec;
                }
                return result;
            }
        }
        [IgnoreCopy]
        public String LastSupplyPriceAsString => LastSupplyPrice == null || LastSupplyPrice < 0 ? "" : MathCalculateUtil.RoundAsStringWithDecimalExactly((decimal)LastSupplyPrice,2);
        /// <summary>
        /// SelectedCount and the two unpack counters below carry no ByTable column and are not read
        /// by CopyFrom, so they hold only in-memory state.
        /// </summary>
        private decimal _selectedCount;
        [IgnoreCopy]
        public decimal SelectedCount {
            get { return _selectedCount; }
            set {
                if (_selectedCount == value) {
                    return;
                }
                _selectedCount = value;
                OnPropertyChanged("SelectedCount");
            }
        }

        private decimal _remainUnpackInventory;
        //已独立件库存-售出的件数
        [IgnoreCopy]
        public decimal RemainUnpackInventory {
            get { return _remainUnpackInventory; }
            set {
                if(_remainUnpackInventory==value){return;}
                _remainUnpackInventory = value;
                OnPropertyChanged("RemainUnpackInventory");
            }
        }
        private decimal _currentUnpackCount;
        //当前要销售的独立件数量
        [IgnoreCopy]
        public decimal CurrentUnpackCount {
            get { return _currentUnpackCount; }
            set {
                if(_currentUnpackCount==value){return;}
                _currentUnpackCount = value;
                OnPropertyChanged("CurrentUnpackCount");
            }
        }

        /// <summary>
        /// Called by the SaleMode, PackagePrice and WeightPrice setters, which are the inputs of
        /// the three derived properties notified here.
        /// </summary>
        private void ResetSaleModeAndSalePrice() {
            OnPropertyChanged("SaleModeAsString");
            OnPropertyChanged("SalePriceAsString");
            OnPropertyChanged("IsSaleModeSelected");
        }

        [IgnoreCopy]
        public string SalePriceAsString {
            get {
                // SaleMode 1 prices by weight and 2 by package. A null or zero price gives an
                // empty string, so the later cast cannot throw because null has already been
                // turned away. Any other mode also gives an empty string.
                if (SaleMode == 1) {
                    if (WeightPrice.GetValueOrDefault() == 0) {
                        return "";
                    }
                    return "￥" + MathCalculateUtil.RoundAsStringWithDecimalExactly((decimal)WeightPrice,2);
                }
                if (SaleMode == 2) {
                    if (PackagePrice.GetValueOrDefault() == 0) {
                        return "";
                    }
                    return "￥" + MathCalculateUtil.RoundAsStringWithDecimalExactly((decimal)PackagePrice,2);
                }
                return "";
            }
        }

        [IgnoreCopy]
        public bool IsSaleModeSelected {
            // Both a null and a zero SaleMode count as no sale mode selected.
            get => SaleMode.GetValueOrDefault() != 0;
        }

        [IgnoreCopy]
        public String SaleModeAsString {
            get {
                // Only modes 1 and 2 have a label; any other value shows nothing.
                if (SaleMode == 1) {
                    return "称重价";
                }
                if (SaleMode == 2) {
                    return "按件价";
                }
                return "";
            }
        }

        [IgnoreCopy]
        public String CurrentInventoryAsString {
            get {
                // SupplyMode 2 shows the piece count and 1 the weight, both with the "0.##"
                // format; with no supply mode, the result is an empty string.
                if (IsSupplyByPackage==true) {
                    return MathCalculateUtil.ToString(InventoryCount, "0.##");
                }
                if (IsSupplyByWeight == true) {
                    return MathCalculateUtil.ToString(InventoryWeight, "0.##");
                }
                return "";
            }
        }

        [IgnoreCopy]
        public String CurrentInventoryAsStringWithUnit {
            get {
                // Same choice as CurrentInventoryAsString, with the piece unit appended for
                // package supply and the tenant's weight unit for weight supply.
                if (IsSupplyByPackage == true) {
                    return MathCalculateUtil.ToString(InventoryCount, "0.##") + "件";
                }
                if (IsSupplyByWeight == true) {
                    return MathCalculateUtil.ToString(InventoryWeight, "0.##") + TenantConfig.GetProductWeightUnit();
                }
                return "";
            }
        }

        [IgnoreCopy]
        public bool? IsSupplyByPackage => SupplyMode == 2;
        [IgnoreCopy]
        public bool? IsSupplyByWeight => SupplyMode == 1;
        [IgnoreCopy]
        public bool? IsSaleByPackage => SaleMode == 2;
        [IgnoreCopy]
        public bool? IsSaleByWeight => SaleMode == 1;

        private int? _enableUnpack;
        private int? _unpackMode;
        private decimal? _unpackSpec;
        private decimal? _unpackInventory;

        [ByTable(Column = "enable_unpack")]
        public int? EnableUnpack {
            get { return _enableUnpack; }
            set {
                _enableUnpack = value;
                // Raising a change for BEnableUnpack lets bindings on the derived flag follow this
                // field.
                OnPropertyChanged("BEnableUnpack");
            }
        }
        //是否开启按独立份销售
        public bool BEnableUnpack => EnableUnpack == 1 && EnableUnpack != null;
        [ByTable(Column = "unpack_mode")]
        public int? UnpackMode {
            get { return _unpackMode; }
            set { _unpackMode = value; }
        }
        //一件独立份数
        [ByTable(Column = "unpack_spec")]
        public decimal? UnpackSpec {
            get { return _unpackSpec; }
            set { _unpackSpec = value; }
        }
        //已独立份数样品1件已独立为 5份 这个值就是5  
        [ByTable(Column = "unpack_inventory")]
        public decimal? UnpackInventory {
            get { return _unpackInventory; }
            set {
                _unpackInventory = value;
                // Each assignment resets the remaining count to the new total, with null treated
                // as 0: setting 5 makes RemainUnpackInventory 5 and drops any earlier remainder.
                RemainUnpackInventory = _unpackInventory.GetValueOrDefault();
            }
        }

        [ByTable(Column = "enable_basket")]
        public int? EnableBasket { get; set; }
        [ByTable(Column = "unit_basket_price")]
        public decimal? UnitBasketPrice { get; set; }
        [ByTable(Column = "enable_peel")]
        public int? EnablePeel { get; set; }
        [ByTable(Column = "unit_peel_weight")]
        public decimal? UnitPeelWeight { get; set; }

        /// <summary>
        /// Merges only the non-null fields of newProduct, so a partial update never clears existing
        /// values. Assignments go through the setters, which raise the same notifications, and
        /// copying UnpackInventory also resets RemainUnpackInventory. Id, ProductCode, Pinyin,
        /// SupplyMode, UnpackPrice and ProductPackageName are not copied.
        /// </summary>
        public void CopyFrom(Product newProduct) {
            if (newProduct.ProductName != null) { ProductName = newProduct.ProductName; }
            if (newProduct.ImageName != null) { ImageName = newProduct.ImageName; }
            if (newProduct.ProduceAddress != null) { ProduceAddress = newProduct.ProduceAddress; }
            if (newProduct.InventoryCount != null) { InventoryCount = newProduct.InventoryCount; }
            if (newProduct.InventoryWeight != null) { InventoryWeight = newProduct.InventoryWeight; }
            if (newProduct.ProductTypeId!=null) { ProductTypeId = newProduct.ProductTypeId; }
            if (newProduct.ProductPackageId!=null) { ProductPackageId = newProduct.ProductPackageId; }
            if (newProduct.MaxInventoryCount != null) { MaxInventoryCount = newProduct.MaxInventoryCount; }
            if (newProduct.MinInventoryCount != null) { MinInventoryCount = newProduct.MinInventoryCount; }
            if (newProduct.EnableFlag!=null) { EnableFlag = newProduct.EnableFlag; }
            if (newProduct.PackagePrice != null) { PackagePrice = newProduct.PackagePrice; }
            if (newProduct.WeightPrice != null) { WeightPrice = newProduct.WeightPrice; }
            if (newProduct.ProductSpec != null) { ProductSpec = newProduct.ProductSpec; }
            if (newProduct.SaleMode != null) { SaleMode = newProduct.SaleMode; }
            if (newProduct.LastSupplyPrice != null) { LastSupplyPrice = newProduct.LastSupplyPrice; }
            if (newProduct.Px != null) { Px = newProduct.Px; }
            if (newProduct.EnableUnpack != null) { EnableUnpack = newProduct.EnableUnpack; }
            if (newProduct.UnpackMode != null) { UnpackMode = newProduct.UnpackMode; }
            if (newProduct.UnpackSpec != null) { UnpackSpec = newProduct.UnpackSpec; }
            if (newProduct.UnpackInventory != null) { UnpackInventory = newProduct.UnpackInventory; }
            if (newProduct.EnableBasket != null) { EnableBasket = newProduct.EnableBasket; }
            if (newProduct.UnitBasketPrice != null) { UnitBasketPrice = newProduct.UnitBasketPrice; }
            if (newProduct.EnablePeel != null) { EnablePeel = newProduct.EnablePeel; }
            if (newProduct.UnitPeelWeight != null) { UnitPeelWeight = newProduct.UnitPeelWeight; }
            if (newProduct.EnableExtra != null) { EnableExtra = newProduct.EnableExtra; }
            if (newProduct.ExtraPrice != null) { ExtraPrice = newProduct.ExtraPrice; }
        }

        public bool Like(string key) {
            // A null or blank key matches every product, so an empty search shows the full list.
            if (String.IsNullOrWhiteSpace(key)) { return true; }
            // Case-insensitive substring match on name, code or pinyin; the key "ab" matches the
            // code "XAB01".
            if ((ProductName != null && ProductName.ToLower().Contains(key.ToLower())) ||
                (ProductCode != null && ProductCode.ToLower().Contains(key.ToLower())) ||
                (Pinyin != null && Pinyin.ToLower().Contains(key.ToLower()))) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Always the tenant's weight unit, whatever the supply mode, unlike InventoryItem.Unit,
        /// which picks its unit by supply mode.
        /// </summary>
        public string Unit {
            get {
                return TenantConfig.GetProductWeightUnit();
            }
        }
    }
}
