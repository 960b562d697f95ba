using System.Collections.Generic;
using System.Collections.ObjectModel;
using BririRia.common.byenum;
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

        /// <summary>
        /// The sale of the cart's lines as the cashier posts it: unpack lines carry the unpack
        /// count; whole lines the count, net weight and their crate, tare and extra fields where
        /// switched on.
        /// </summary>
        public Sale MakeSale()
        {
            var sale = new Sale
            {
                DocumentType = DocumentTypeEnum.XS.Code,
                SaleMoney = TotalProductMoney,
                BasketTotalMoney = TotalBasketMoney,
                ExtraTotalMoney = TotalExtraMoney,
                ProductList = new List<SaleProduct>()
            };

            int peelTotalCount = 0, basketTotalCount = 0, extraTotalCount = 0;
            decimal peelTotalWeight = 0;
            foreach (var cartProduct in ObservedCartProducts)
            {
                var product = cartProduct.Product;
                // Unpack lines carry the unpack count; whole lines the count, net weight and
                // their crate, tare and extra fields where switched on.
                if (cartProduct.IsUnpack)
                {
                    sale.ProductList.Add(new SaleProduct
                    {
                        ProductId = product.Id,
                        ProductCode = product.ProductCode,
                        ProductName = product.ProductName,
                        ProductPackageName = product.ProductPackageName,
                        ProductSpec = product.ProductSpec,
                        ProductPrice = cartProduct.Price,
                        SaleMoney = cartProduct.TotalMoney,
                        UnpackFlag = 1,
                        UnpackMode = product.UnpackMode,
                        UnpackCount = cartProduct.Count
                    });
                    continue;
                }

                var saleProduct = new SaleProduct
                {
                    ProductId = product.Id,
                    ProductCode = product.ProductCode,
                    ProductName = product.ProductName,
                    ProductPackageName = product.ProductPackageName,
                    ProductSpec = product.ProductSpec,
                    ProductCount = cartProduct.Count,
                    ProductWeight = cartProduct.Weight,
                    ProductPrice = cartProduct.Price,
                    SaleMode = product.SaleMode,
                    SaleMoney = cartProduct.TotalMoney,
                    BasketFlag = cartProduct.EnableBasket ? 1 : 0,
                    PeelFlag = cartProduct.EnablePeel ? 1 : 0,
                    ExtraFlag = cartProduct.EnableExtra ? 1 : 0
                };
                if (saleProduct.BasketFlag == 1)
                {
                    saleProduct.BasketCount = cartProduct.BasketCount;
                    saleProduct.UnitBasketPrice = cartProduct.UnitBasketPrice;
                    saleProduct.BasketMoney = cartProduct.BasketMoney;
                    basketTotalCount += cartProduct.BasketCount;
                }
                if (saleProduct.PeelFlag == 1)
                {
                    saleProduct.PeelCount = cartProduct.PeelCount;
                    saleProduct.UnitPeelWeight = cartProduct.UnitPeelWeight;
                    saleProduct.PeelWeight = cartProduct.PeelWeight;
                    peelTotalCount += cartProduct.PeelCount;
                    peelTotalWeight += cartProduct.PeelWeight;
                }
                if (saleProduct.ExtraFlag == 1)
                {
                    saleProduct.ExtraCount = cartProduct.ExtraCount;
                    saleProduct.ExtraPrice = cartProduct.ExtraPrice;
                    saleProduct.ExtraMoney = cartProduct.ExtraMoney;
                    extraTotalCount += cartProduct.ExtraCount;
                }
                sale.ProductList.Add(saleProduct);
            }
            sale.BasketTotalCount = basketTotalCount;
            sale.ExtraTotalCount = extraTotalCount;
            sale.PeelTotalCount = peelTotalCount;
            sale.PeelTotalWeight = peelTotalWeight;
            return sale;
        }
    }
}
