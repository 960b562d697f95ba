using System.Collections.ObjectModel;
using BririRia.common.model;
using BririRia.product.model;
using BririRia.vip.model;

namespace BririRia.sale.model
{
    /// <summary>
    /// 购物车: the lines of the sale or return and their totals. The totals are only refreshed by
    /// Reset, which the window calls after every change of the lines.
    /// </summary>
    public class SaleCartModel : NotifyPropertyChangedModel
    {
        /// <summary>
        /// 购物车内的商品
        /// </summary>
        public readonly ObservableCollection<CartProduct> ObservedCartProducts = new ObservableCollection<CartProduct>();

        private Vip _vip;

        /// <summary>
        /// 当前会员，null 为临时客户
        /// </summary>
        public Vip Vip
        {
            get => _vip;
            set
            {
                _vip = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(VipName));
            }
        }

        public string VipName => _vip == null ? "临时客户" : _vip.VipName;

        /// <summary>
        /// 商品金额
        /// </summary>
        public decimal TotalProductMoney { get; private set; }

        /// <summary>
        /// 押筐金额
        /// </summary>
        public decimal TotalBasketMoney { get; private set; }

        /// <summary>
        /// 附加费金额
        /// </summary>
        public decimal TotalExtraMoney { get; private set; }

        /// <summary>
        /// 合计：商品、押筐和附加费
        /// </summary>
        public decimal TotalMoney { get; private set; }

        /// <summary>
        /// Numbers the lines from 1 and sums them. Basket and extra money count only on lines that
        /// have them switched on; peel is already taken off the line money through its net weight.
        /// </summary>
        public void Reset()
        {
            decimal productMoney = 0, basketMoney = 0, extraMoney = 0;
            var index = 0;
            foreach (var cartProduct in ObservedCartProducts)
            {
                cartProduct.Index = ++index;
                productMoney += cartProduct.TotalMoney;
                if (cartProduct.EnableBasket)
                {
                    basketMoney += cartProduct.BasketMoney;
                }
                if (cartProduct.EnableExtra)
                {
                    extraMoney += cartProduct.ExtraMoney;
                }
            }

            TotalProductMoney = productMoney;
            TotalBasketMoney = basketMoney;
            TotalExtraMoney = extraMoney;
            TotalMoney = productMoney + basketMoney + extraMoney;
            OnPropertyChanged(nameof(TotalProductMoney));
            OnPropertyChanged(nameof(TotalBasketMoney));
            OnPropertyChanged(nameof(TotalExtraMoney));
            OnPropertyChanged(nameof(TotalMoney));
        }

        /// <summary>
        /// 账面库存是否够卖: with negative stock allowed always; otherwise a product supplied by
        /// package may not sell more pieces than its stock less the pieces opened for unpacking
        /// (the limit SaleProductWindow puts on the count). Stock by weight is checked in the
        /// dialog, not here.
        /// </summary>
        public static bool CanSell(CartProduct cartProduct, decimal count, bool allowNegative)
        {
            var product = cartProduct.Product;
            if (allowNegative || product.IsSupplyByPackage != true)
            {
                return true;
            }
            return count <= product.InventoryCount.GetValueOrDefault() - product.CurrentUnpackCount;
        }
    }
}
