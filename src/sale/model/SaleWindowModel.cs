/*
 * Holds the sale window's state. Lookup dictionaries keyed by id cover product types, packages,
 * products and products per type. Observable collections hold what the screen shows, alongside the
 * sale configuration and the cart. SaleConfig and CartModel are created with the window model and
 * never replaced, so other code can keep references to them. Assigning Vip also assigns it to the
 * cart, keeping both pointing at the same member.
 */
#region

using System.Collections.Generic;
using System.Collections.ObjectModel;
using BririRia.basket.model;
using BririRia.product.model;
using BririRia.tenant.model;
using BririRia.vip.model;

#endregion

namespace BririRia.sale.model
{
    public class SaleWindowModel
    {
        public string SelectedProductTypeId { get; set; }

        public string SearchText { get; set; }

        /// <summary>
        /// Backing field for Vip. The property setter forwards every assignment, including null, to
        /// CartModel.
        /// </summary>
        private Vip _vip;
        /// <summary>
        /// 当前选择的vip
        /// </summary>
        public Vip Vip
        {
            get
            {
                return _vip;
            }

            set
            {
                _vip = value;
                // CartModel is a field initialiser, so it already exists when any caller sets Vip.
                CartModel.Vip = _vip;
            }
        }

        /// <summary>
        /// 商品类型集合
        /// </summary>
        public readonly Dictionary<string, ProductType> ProductTypeByIdMap = new Dictionary<string, ProductType>();
  
        /// <summary>
        /// 商品条码集合
        /// </summary>
        public readonly Dictionary<string, ProductPackage> ProductPackageByIdMap = new Dictionary<string, ProductPackage>();

        /// <summary>
        /// 商品集合，商品条码关联商品数据结构
        /// </summary>
        public readonly Dictionary<string, Product> ProductByIdMap = new Dictionary<string, Product>();

        /// <summary>
        /// 该商品类型下的所有的商品集合
        /// </summary>
        public readonly Dictionary<string, List<Product>> ProductsByTypeIdMap = new Dictionary<string, List<Product>>();

        /// <summary>
        /// 在屏幕展示的商品---当前展示的全部范围
        /// </summary>
        public readonly ObservableCollection<Product> ObservedProducts = new ObservableCollection<Product>();

        /// <summary>
        /// 在屏幕上商品类型集合
        /// </summary>
        public readonly ObservableCollection<ProductType> ObservedProductTypes = new ObservableCollection<ProductType>();

        /// <summary>
        /// 在屏幕显示的会员的债务项
        /// </summary>
        public readonly ObservableCollection<VipSzItem> ObservedVipSzItems = new ObservableCollection<VipSzItem>();

        /// <summary>
        /// 在屏幕显示的挑银项
        /// </summary>
        public readonly ObservableCollection<BasketModel> ObservedTyItems = new ObservableCollection<BasketModel>();

        /// <summary>
        /// 销售配置
        /// </summary>
        public readonly SaleConfig SaleConfig = new SaleConfig();

        /// <summary>
        /// 销售购物车
        /// </summary>
        public readonly SaleCartModel CartModel = new SaleCartModel();

        /// <summary>
        /// 清除集合
        /// </summary>
        public void ClearCollection()
        {
            // Clears every dictionary and screen collection, including the cart lines. SaleConfig
            // and Vip are left as they are.
            this.ProductTypeByIdMap.Clear();
            this.ProductPackageByIdMap.Clear();
            this.ProductByIdMap.Clear();
            this.ProductsByTypeIdMap.Clear();

            this.ObservedProducts.Clear();
            this.ObservedProductTypes.Clear();
            // Clearing the cart lines also lets the next TryToResetTenantConfig call reload the
            // configuration.
            this.CartModel.ObservedCartProducts.Clear();
            ObservedVipSzItems.Clear();
            ObservedTyItems.Clear();
        }

        /// <summary>
        /// 购物车为空时重新读取租户的销售配置
        /// </summary>
        public void TryToResetTenantConfig()
        {
            // Settings are reloaded only while the cart is empty. While any line is present, the
            // current SaleConfig values stay unchanged.
            if(this.CartModel.ObservedCartProducts.Count == 0)
            {
                this.SaleConfig.AllowNegative = TenantConfig.AllowNegative();
                this.SaleConfig.AllowFreePrice = TenantConfig.AllowSaleFreePrice();
                this.SaleConfig.NegativePrompt = TenantConfig.AllowNegativePrompt();

                this.SaleConfig.ExtraName = TenantConfig.GetExtraName();
                // Only the exact text "1" enables these three options; any other value leaves them
                // false.
                this.SaleConfig.AllowExtra = TenantConfig.Get("ALLOW_EXTRA") == "1";
                this.SaleConfig.AllowPeel = TenantConfig.Get("ALLOW_PEEL") == "1";
                this.SaleConfig.AllowBasket = TenantConfig.Get("ALLOW_BASKET") == "1";
            }
        }
    }
}
