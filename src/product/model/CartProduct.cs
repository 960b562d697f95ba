/*
 * Models one shopping-cart line: a Product plus the quantity, weight and unit price the user
 * enters and the TotalMoney derived from them, with change notifications for bound views. The
 * constructor fixes the line's mode, sale or return and unpacked or not, and copies basket, peel
 * and extra settings from the product. Setting Price, Count or Weight recomputes TotalMoney by the
 * rules in ResetTotalMoney: unpacked and package-sold lines use count × price, and other lines use
 * weight × price. CountAsString turns count and weight into display text with units.
 */
using System;
using BririRia.common.model;
using BririRia.common.utils;
using BririRia.sale.window;
using BririRia.tenant.model;

namespace BririRia.product.model
{
    /// <summary>
    /// Carries a product id with an optional per-package price, per-weight price and sale mode; all
    /// three are nullable, so each can be left unset.
    /// </summary>
    public class PostProduct
    {
        /// <summary>
        /// 商品ID，一定有值
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 按包售价
        /// </summary>
        public decimal? PackagePrice { get; set; }

        /// <summary>
        /// 按斤售价
        /// </summary>
        public decimal? WeightPrice { get; set; }

        /// <summary>
        /// 销售方式
        /// </summary>
        public int? SaleMode { get; set; }
    }

    /// <summary>
    /// 购物车内商品实体
    /// </summary>
    public class CartProduct : NotifyPropertyChangedModel
    {
        public bool IsNegativeConfirmed { get; set; }

        /// <summary>
        /// Row position shown for the line; it starts at 1 and changes only through Index.
        /// </summary>
        private int _index = 1;

        /// <summary>
        /// 构造购物车商品实体
        /// </summary>
        /// <param name="isXsTh">销售或退货</param>
        /// <param name="product">商品</param>
        /// <param name="isUnpack">是否用于拆零</param>
        public CartProduct(bool isXsTh, Product product, bool isUnpack = false)
        {
            // Each feature flag below needs the product's flag to equal exactly 1 and is forced
            // off when isUnpack is true; peel also needs IsSaleByWeight to be true. Price is not
            // set here, so TotalMoney stays 0 until Price is assigned.
            IsXsTh = isXsTh;
            // True picks the first label and false the second, and nothing in the class sets the
            // title again.
            SyTyTitle = isXsTh ? "来筐" : "押筐";
            IsUnpack = isUnpack;
            Product = product;

            // 非拆零商品才允许筐数
            EnableBasket = product.EnableBasket == 1 && !isUnpack;
            // This writes the backing field, so no notification fires. The value stays nullable,
            // unlike the peel weight and extra price, which fall back to 0 when the product has
            // none.
            _unitBasketPrice = product.UnitBasketPrice;

            // 能否去皮
            EnablePeel = product.EnablePeel ==1 && product.IsSaleByWeight == true && !isUnpack;
            UnitPeelWeight = product.UnitPeelWeight ?? 0;

            EnableExtra = product.EnableExtra == 1 && !isUnpack;
            _extraPrice = product.ExtraPrice ?? 0;
        }

        private decimal _price;

        public decimal Price
        {
            get => _price;
            set
            {
                // Because of this guard, assigning the same price again neither reformats
                // PriceAsString nor recomputes TotalMoney. Since _price starts at 0, assigning 0
                // first leaves PriceAsString null.
                if (_price == value)
                {
                    return;
                }

                _price = value;
                PriceAsString = _price.RoundAsStringWithDecimalExactly(2);
                // Recomputes the total for every line type; for example, Count 3 on a package-sold
                // line at price 12.5 gives 37.5.
                ResetTotalMoney();
            }
        }

        /// <summary>
        /// 商品
        /// </summary>
        public Product Product { get; private set; }

        private decimal _count;

        /// <summary>
        /// 销售数量
        /// 如果商品最终是按数量售卖，则整个系统里认可的是购物车的数量
        /// </summary>
        public decimal Count
        {
            get => _count;
            set
            {
                if (_count == value)
                {
                    return;
                }

                _count = value;
                OnPropertyChanged(nameof(Count));

                // Unpacked lines total count × price directly, matching the first branch of
                // ResetTotalMoney, and return before the package check.
                if (IsUnpack)
                {
                    TotalMoney = (_count * _price).Round(2);
                    if (Product.UnpackMode == 22 && Product.UnpackMode != null)
                    {
                        OnPropertyChanged(nameof(CountAsString));
                    }
                    else
                    {
                        OnPropertyChanged(nameof(CountAsString));
                    }

                    return;
                }


                // Refreshed for every non-unpacked line because the display text combines count
                // and weight.
                OnPropertyChanged(nameof(CountAsString));

                // On weight-sold lines a count change leaves the total alone, because their
                // TotalMoney follows Weight.
                if (Product.IsSaleByPackage == true)
                {
                    ResetTotalMoney();
                }
            }
        }

        private decimal _weight;
        /// <summary>
        /// 重量
        /// </summary>
        public decimal Weight
        {
            get => _weight;
            set
            {
                if (_weight == value)
                {
                    return;
                }

                _weight = value;
                OnPropertyChanged(nameof(Weight));
                // Raised because CountAsString shows the weight too; for example, Count 2 and
                // Weight 10.5 display as "2/10.5".
                OnPropertyChanged(nameof(CountAsString));

                // If a product is flagged as sold both by weight and by package, this still
                // reaches ResetTotalMoney, where the package branch wins and the total stays count
                // × price.
                if (Product.IsSaleByWeight == true)
                {
                    ResetTotalMoney();
                }
            }
        }

        public string CountAsString
        {
            get
            {
                // Unpacked lines use only Count: UnpackMode 22 appends 件, 21 appends the tenant
                // weight unit, and any other mode falls through to the backslash placeholder.
                if (IsUnpack)
                {
                    if (Product.UnpackMode == 22 && Product.UnpackMode != null)
                    {
                        return MathCalculateUtil.ToString(Count, "0.##") + "件";
                    }
                    else if (Product.UnpackMode == 21 && Product.UnpackMode != null)
                    {
                        return MathCalculateUtil.ToString(Count, "0.##") + TenantConfig.GetProductWeightUnit();
                    }
                }
                else
                {
                    // Other lines try count and weight together first, then count alone, then
                    // weight alone. The "0.##" pattern drops trailing zeros, so 2.50 shows as 2.5,
                    // and when both values are 0 the placeholder is returned.
                    if (Count != 0 && Weight != 0)
                    {
                        return MathCalculateUtil.ToString(Count, "0.##") + "/" + MathCalculateUtil.ToString(Weight, "0.##");
                    }
                    if (Count != 0)
                    {
                        return MathCalculateUtil.ToString(Count, "0.##") + "件";
                    }
                    if (Weight != 0)
                    {
                        return MathCalculateUtil.ToString(Weight, "0.##") + TenantConfig.GetProductWeightUnit();
                    }
                }

                return "\\";
            }
        }

        private string _priceAsString;
        public string PriceAsString
        {
            get => _priceAsString;
            set
            {
                if (_priceAsString == value)
                {
                    return;
                }

                _priceAsString = value;
                OnPropertyChanged(nameof(PriceAsString));
            }
        }
        /// <summary>
        /// Branch order sets precedence: unpacked first, then package sale, and otherwise weight ×
        /// price; for example, Weight 2.5 at price 4 gives 10.
        /// </summary>
        public void ResetTotalMoney()
        {
            if (IsUnpack)
            {
                TotalMoney = (_count * _price).Round(2);
            }
            else if (Product.IsSaleByPackage == true)
            {
                TotalMoney = (_count * _price).Round(2);
            }
            else
            {
                TotalMoney = (_weight * _price).Round(2);
            }
        }

        private bool _enableBasket;
        private int _basketCount;
        private decimal? _unitBasketPrice;
        private int _extraCount;
        private decimal _extraPrice;
        private decimal _extraMoney;
        private string _extraName;

        /// <summary>
        /// 总价
        /// 程序计算得来的价格
        /// </summary>
        public decimal TotalMoney
        {
            get => _totalMoney;
            set
            {
                // There is no equality guard, so every assignment notifies even when the total is
                // unchanged.
                _totalMoney = value;
                OnPropertyChanged(nameof(TotalMoney));
            }
        }

        private decimal _totalMoney;

        /// <summary>
        /// 销售还是退货
        /// </summary>
        public bool IsXsTh { get; private set; }

        /// <summary>
        /// 是否为拆零商品
        /// </summary>
        public bool IsUnpack { get; set; }

        /// <summary>
        /// 是否可以去皮
        /// </summary>
        public bool EnablePeel { get; set; }

        /// <summary>
        /// 毛重（用于去皮）
        /// </summary>
        public decimal GrossWeight { get; set; }

        /// <summary>
        /// 去皮个数
        /// </summary>
        public int PeelCount { get; set; }

        /// <summary>
        /// 每袋皮重
        /// </summary>
        public decimal UnitPeelWeight { get; set; }

        /// <summary>
        /// 去皮后减去的皮重
        /// </summary>
        public decimal PeelWeight { get; set; }

        /// <summary>
        /// 是否可以筐、根数
        /// </summary>
        public bool EnableExtra { get; set; }

        /// <summary>
        /// 筐或根的数量
        /// </summary>
        public int ExtraCount
        {
            get => _extraCount;
            set
            {
                // None of the extra or basket setters touch TotalMoney, and nothing in this class
                // derives ExtraMoney or BasketMoney; they hold whatever is assigned.
                _extraCount = value;
                OnPropertyChanged(nameof(ExtraCount));
            }
        }

        /// <summary>
        /// 筐或根的单价
        /// </summary>
        public decimal ExtraPrice
        {
            get => _extraPrice;
            set
            {
                _extraPrice = value;
                OnPropertyChanged(nameof(ExtraPrice));
            }
        }

        /// <summary>
        /// 筐或根的总金额
        /// </summary>
        public decimal ExtraMoney
        {
            get => _extraMoney;
            set
            {
                _extraMoney = value;
                OnPropertyChanged(nameof(ExtraMoney));
            }
        }

        /// <summary>
        /// 筐或根的名称
        /// </summary>
        public string ExtraName
        {
            get
            {
                // The name is fetched lazily from the current SaleWindow on first read and fetched
                // again while it is blank, so the first read needs SaleWindow.Current to be
                // available.
                if (string.IsNullOrWhiteSpace(_extraName))
                {
                    _extraName = SaleWindow.Current.GetExtraName();
                }
                return _extraName;
            }
        }

        /// <summary>
        /// 是否允许筐数
        /// </summary>
        public bool EnableBasket
        {
            get => _enableBasket;
            set
            {
                _enableBasket = value;
                OnPropertyChanged(nameof(EnableBasket));
            }
        }

        /// <summary>
        /// 筐数
        /// </summary>
        public int BasketCount
        {
            get => _basketCount;
            set
            {
                _basketCount = value;
                OnPropertyChanged(nameof(BasketCount));
            }
        }

        /// <summary>
        /// 单个筐价格
        /// </summary>
        public decimal? UnitBasketPrice
        {
            get => _unitBasketPrice;
            set
            {
                _unitBasketPrice = value;
                OnPropertyChanged(nameof(UnitBasketPrice));
            }
        }

        /// <summary>
        /// 筐总价
        /// </summary>
        public decimal BasketMoney { get; set; }

        public string SyTyTitle { get; private set; }

        public int Index
        {
            get => _index;
            set
            {
                _index = value;
                OnPropertyChanged(nameof(Index));
            }
        }
    }
}
