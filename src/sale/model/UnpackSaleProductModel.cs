/*
 * Backs the quantity dialog for a cart line sold from a split unit. UnpackMode 22 (piece split)
 * and 21 (weight split) choose the placeholders, titles and tip; any other mode leaves those null.
 * The constructor loads count and price from the line, falling back to the product's UnpackPrice
 * when the line price is zero, then computes the total. Editing the price or count text parses it,
 * clamps it to a fixed cap and recomputes the total as price times count.
 */
using BririRia.common;
using BririRia.common.model;
using BririRia.common.utils;
using BririRia.product.model;
using BririRia.tenant.model;
using System;


namespace BririRia.sale.model
{
    public class UnpackSaleProductModel : NotifyPropertyChangedModel
    {
        private string _productPriceAsString;
        private string _productCountAsString;
        private string _totalMoneyAsString;

        /// <summary>
        /// 拆件操作提示
        /// </summary>
        public string UnpackTip { get; set; }

        /// <summary>
        /// 拆件操作库存提示
        /// </summary>
        public string InventoryTip { get; set; }

        public string ProductCountPlaceHolder { get; set; }

        public string ProductPricePlaceHolder { get; set; }

        /// <summary>
        /// Reads cartProduct.Product throughout, so both the line and its product must be non-null.
        /// </summary>
        public UnpackSaleProductModel(CartProduct cartProduct)
        {
            CartProduct = cartProduct;

            ProductTitle = "商品:" + cartProduct.Product.ProductName;

            if (cartProduct.IsXsTh)
            {
                ModalTitle = "退货";
            }
            else
            {
                ModalTitle = "销售";
            }

            // Shows InventoryCount with UnpackInventory in brackets, as given by the product.
            InventoryTip = "库存:" + cartProduct.Product.InventoryCount + "(" + cartProduct.Product.UnpackInventory + ")";
            
            // Piece split: the tip tells how many small pieces one large unit holds, using
            // UnpackSpec.
            if (cartProduct.Product.UnpackMode == 22)//拆件
            {
                ProductCountPlaceHolder = "填写小件件数";
                ProductPricePlaceHolder = "填写小件价格";
                UnpackTitle = "小件:";

                if (cartProduct.IsXsTh)
                {
                    SaleModeTitle = "拆分件数退货";
                }
                else
                {
                    SaleModeTitle = "拆分件数销售";
                }
                UnpackTip = "每大件含:" + cartProduct.Product.UnpackSpec + "小件";
            }
            else if (cartProduct.Product.UnpackMode == 21)//拆装
            {
                // Weight split: the tip appends the tenant's weight unit to UnpackSpec.
                ProductCountPlaceHolder = "填写重量";
                ProductPricePlaceHolder = "填写重量价格";
                UnpackTitle = "称重:";

                if (cartProduct.IsXsTh)
                {
                    SaleModeTitle = "拆分称重退货";
                }
                else
                {
                    SaleModeTitle = "拆分称重销售";
                }
                UnpackTip = "每大件含:" + cartProduct.Product.UnpackSpec + TenantConfig.GetProductWeightUnit();
            }
           

            // Written to the backing field, so no total is computed until the price is also
            // loaded.
            ProductCount = cartProduct.Count;

            if (cartProduct.Count == 0)
            {
                _productCountAsString = "";
            }
            else
            {
                _productCountAsString = MathCalculateUtil.ToString(cartProduct.Count, "0.##");
            }

            ProductPrice = cartProduct.Price;

            // A zero line price falls back to the product's UnpackPrice. If that is also zero, the
            // price text stays empty and the price 0.
            if (cartProduct.Price == 0)
            {
                if (cartProduct.Product.UnpackPrice.GetValueOrDefault() == 0)
                {
                    _productPriceAsString = "";
                }
                else
                {
                    // The fallback price sets ProductPrice as well, so the initial total uses it.
                    ProductPrice = cartProduct.Product.UnpackPrice.GetValueOrDefault();
                    _productPriceAsString = MathCalculateUtil.ToString(cartProduct.Product.UnpackPrice.GetValueOrDefault(), "0.##");
                }
            }
            else
            {
                _productPriceAsString = MathCalculateUtil.ToString(cartProduct.Price, "0.##");
            }

            ResetTotalMoney();
        }
        public CartProduct CartProduct { get; private set; }
        public string ModalTitle { get; private set; }

        /// <summary>
        /// 销售模式
        /// </summary>
        public string SaleModeTitle { get; private set; }

        public string ProductTitle { get; set; }

        public string UnpackTitle { get; set; }

        public decimal ProductCount { get; set; }

        public decimal ProductPrice { get; set; }

        public string ProductPriceAsString
        {
            get
            {
                return this._productPriceAsString;
            }
            set
            {
                if (_productPriceAsString == value)
                {
                    return;
                }

                value = InputCheck.MakeDoubleValue(value);

                var thisPrice = 0M;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    thisPrice = Convert.ToDecimal(value);
                    // Unlike SaleProductModel, the price is always capped at a fixed 9999.99, not
                    // at a list price.
                    if (thisPrice > 9999.99M)
                    {
                        thisPrice = 9999.99M;
                        value = Convert.ToString(9999.99M);
                    }
                }

                ProductPrice = thisPrice;
                this._productPriceAsString = value;
                OnPropertyChanged("ProductPriceAsString");

                ResetTotalMoney();
            }
        }

        public string ProductCountAsString
        {
            get
            {
                return this._productCountAsString;
            }
            set
            {
                if (_productCountAsString == value)
                {
                    return;
                }

                value = InputCheck.MakeDoubleValue(value);

                var thisCount = 0M;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    thisCount = Convert.ToDecimal(value);
                    // Counts above 99999.9 are clamped; the same cap applies whether the count is
                    // pieces or weight.
                    if (thisCount > 99999.9M)
                    {
                        thisCount = 99999.9M;
                        value = MathCalculateUtil.ToString(thisCount, "0.##");
                    }
                }

                this._productCountAsString = value;

                this.ProductCount = thisCount;

                OnPropertyChanged("ProductCountAsString");

                // The count always feeds the total here, whatever the split mode.
                ResetTotalMoney();
            }
        }

        public string TotalMoneyAsString
        {
            get
            {
                return this._totalMoneyAsString;
            }
            set
            {
                if (_totalMoneyAsString == value)
                {
                    return;
                }

                this._totalMoneyAsString = value;

                OnPropertyChanged("TotalMoneyAsString");
            }
        }

        /// <summary>
        /// 重新计算总的金额
        /// </summary>
        private void ResetTotalMoney()
        {
            // Price times count, rounded to two places; 3.5 × 4 gives 14. An empty field counts as
            // 0, giving a zero total.
            TotalMoneyAsString = MathCalculateUtil.RoundAsStringWithDecimalExactly(this.ProductPrice * this.ProductCount, 2);
        }
    }
}
