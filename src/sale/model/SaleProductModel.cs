/*
 * Backs the quantity dialog for one cart line, either selling or returning, with text properties
 * the view edits and decimal values derived from them. The constructor copies the line's count,
 * price, gross weight and its peel, basket and extra settings from CartProduct and SaleConfig,
 * then calls ResetPeelInfo, ResetTotalMoney and ResetAverageWeight in that order. Most text
 * setters run input through InputCheck.MakeDoubleValue, clamp it to a cap, store both the text and
 * the decimal, raise change notification and recompute what depends on the value. Editing the
 * count can cascade into the peel, basket and extra counts, and a peel change cascades into peel
 * weight, peel info, total and average weight.
 */
#region

using System;
using BririRia.common;
using BririRia.common.annotation;
using BririRia.common.model;
using BririRia.common.utils;
using BririRia.product.model;
using BririRia.tenant.model;

#endregion

namespace BririRia.sale.model
{
    public class SaleProductModel : NotifyPropertyChangedModel
    {
        /// <summary>
        /// Text mirrors of the numeric values. The constructor fills them directly, and the
        /// matching setters keep text and number in step afterwards.
        /// </summary>
        private string _productPriceAsString;
        private string _productCountAsString;
        private string _productWeightAsString;
        private string _totalMoneyAsString;
        private string _averageWeight;

        /// <summary>
        /// Set by the constructor when the starting weight is zero and the tenant weight unit code
        /// is "1". ProductWeightAsString turns it on again after each edit under that code, and
        /// ProductWeightMulti2 turns it off.
        /// </summary>
        private bool _showMulti2;
        public bool ShowMulti2
        {
            get
            {
                return _showMulti2;
            }
            set
            {
                // Raises notification on every assignment, even when the value is unchanged.
                _showMulti2 = value;
                OnPropertyChanged("ShowMulti2");
            }
        }

        public string ProductCountPlaceHolder { get; set; }

        public SaleProductModel(CartProduct cartProduct, SaleConfig saleConfig)
        {
            CartProduct = cartProduct;

            ProductTitle = "商品:" + cartProduct.Product.ProductName;

            // Caps enforced by the count and weight text setters; typed values above them are
            // replaced by the cap.
            MaxCount = 99999M;
            MaxWeight = 99999.9M;
            
            // When IsXsTh is set, the titles use the 退货 wording; otherwise they use 销售. If the
            // product is neither sold by weight nor by package, SaleModeTitle stays null.
            if (cartProduct.IsXsTh)
            {
                ModalTitle = "退货";
                if (cartProduct.Product.IsSaleByWeight == true)
                {
                    SaleModeTitle = "称重退货";
                }
                else if (cartProduct.Product.IsSaleByPackage == true)
                {
                    SaleModeTitle = "按件退货";
                }
            }
            else
            {
                ModalTitle = "销售";
                if (cartProduct.Product.IsSaleByWeight == true)
                {
                    SaleModeTitle = "称重销售";
                }
                else if (cartProduct.Product.IsSaleByPackage == true)
                {
                    SaleModeTitle = "按件销售";
                }
            }

            // Package supply takes precedence over weight supply. When neither flag is set, the
            // placeholder stays null.
            if(cartProduct.Product.IsSupplyByPackage == true)
            {
                ProductCountPlaceHolder = "填写件数";
            }
            else if(cartProduct.Product.IsSupplyByWeight == true)
            {
                ProductCountPlaceHolder = "选填";
            }

            // currentPrice is the list price for the sale mode, or 0 when the product is sold
            // neither by weight nor by package. MaxPrice starts at that same list price.
            var currentPrice = 0M;
            if (cartProduct.Product.IsSaleByWeight == true)
            {
                MaxPrice = cartProduct.Product.WeightPrice.GetValueOrDefault();
                currentPrice = cartProduct.Product.WeightPrice.GetValueOrDefault();
            }
            else if (cartProduct.Product.IsSaleByPackage == true)
            {
                MaxPrice = cartProduct.Product.PackagePrice.GetValueOrDefault();
                currentPrice = cartProduct.Product.PackagePrice.GetValueOrDefault();
            }
            //允许自由定价
            if(saleConfig.AllowFreePrice)
            {
                MaxPrice = 9999.99M;
                Dpzr = true;
            }
            else
            {
                // Without free pricing, MaxPrice stays at the list price, so ProductPriceAsString
                // cannot raise the price above it. For example, with a list price of 12.5, typing
                // 15 becomes 12.5. A zero list price lifts the cap to 9999.99 and sets Dpzr, just
                // as free pricing does.
                Dpzr = false;
                if (currentPrice == 0)
                {
                    MaxPrice = 9999.99M;
                    Dpzr = true;
                }
            }

            // The count text is written to the backing field rather than through
            // ProductCountAsString. Going through the setter would run the follow-count logic and
            // overwrite the peel, basket and extra counts, which are only loaded further down.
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
            // A zero price shows as empty text rather than "0".
            if (ProductPrice == 0)
            {
                _productPriceAsString = "";
            }
            else
            {
                _productPriceAsString = cartProduct.PriceAsString;
            }

            // CartProduct.Weight plus PeelWeight gives the gross weight. ResetTotalMoney and
            // ResetAverageWeight subtract PeelWeight again to work on net weight. For example,
            // Weight 10 and PeelWeight 0.5 give ProductWeight 10.5, which nets back to 10.
            ProductWeight = cartProduct.Weight + cartProduct.PeelWeight;
            if (ProductWeight == 0)
            {
                _productWeightAsString = "";
                // Only the exact unit code "1" shows the doubling option for an empty weight.
                if (TenantConfig.GetProductWeightUnitCode() == "1")
                {
                    _showMulti2 = true;
                }
            }
            else
            {
                _productWeightAsString = MathCalculateUtil.ToString(ProductWeight, "0.##");
                _showMulti2 = false;
            }
            // If SaleModeTitle is null, the concatenation leaves the title ending in a bare
            // hyphen.
            ProductTitle += "-" + SaleModeTitle;

            //判断拆零销售的开关
            AllowBasket = saleConfig.AllowBasket;
            // Assigned to the field, so no notification is raised during construction. The flag
            // needs the basket option enabled in config, EnableBasket on the line, and a line that
            // is not IsUnpack.
            this._basketFlag = this.AllowBasket && cartProduct.EnableBasket && !cartProduct.IsUnpack;
            this.BasketCount = cartProduct.BasketCount;
            this.UnitBasketPrice = cartProduct.UnitBasketPrice.GetValueOrDefault();
            // A non-zero stored basket count forces AllowBasket and the flag on regardless of
            // config. An existing basket entry therefore stays shown through ShowPeelOrBasket.
            if (cartProduct.BasketCount != 0)
            {
                _basketCountAsString = Convert.ToString(cartProduct.BasketCount);
                AllowBasket = true;
                this._basketFlag = true;
            }

            // A null unit basket price leaves the text null while UnitBasketPrice becomes 0.
            if (cartProduct.UnitBasketPrice != null)
            {
                _unitBasketPriceAsString = MathCalculateUtil.RoundAsStringWithDecimalExactly(cartProduct.UnitBasketPrice.GetValueOrDefault(), 2);
            }
   
            // Copied from the line as is, not recomputed from unit price and count.
            this.BasketMoney = cartProduct.BasketMoney;

            //判断去皮的开关
            AllowPeel = saleConfig.AllowPeel && cartProduct.Product.IsSaleByWeight == true;
            // AllowPeel additionally requires sale by weight. The flag follows the same rule as
            // the basket flag.
            _peelFlag = this.AllowPeel && cartProduct.EnablePeel && !cartProduct.IsUnpack;
            this.UnitPeelWeight = cartProduct.UnitPeelWeight;
            this.PeelCount = cartProduct.PeelCount;
            // As with baskets, a stored peel count forces peel on even when config or EnablePeel
            // would not allow it.
            if (cartProduct.PeelCount != 0)
            {
                _peelCountAsString = Convert.ToString(cartProduct.PeelCount);
                AllowPeel = true;
                this._peelFlag = true;
            }
            // A zero unit peel weight leaves its text null instead of showing "0".
            if (cartProduct.UnitPeelWeight != 0)
            {
                _unitPeelWeightAsString = MathCalculateUtil.ToString(cartProduct.UnitPeelWeight, "0.##");
            }
            // Must equal the PeelWeight added into ProductWeight above, so that gross minus peel
            // gives back the line's own weight.
            this.PeelWeight = cartProduct.PeelWeight;

            // Extra charges are never allowed when IsXsTh is set, unless a stored non-zero
            // ExtraCount below forces them on.
            AllowExtra = saleConfig.AllowExtra && !cartProduct.IsXsTh;
            this._extraFlag = this.AllowExtra && cartProduct.EnableExtra && !cartProduct.IsUnpack;
            this.ExtraPrice = cartProduct.ExtraPrice;
            this.ExtraCount = cartProduct.ExtraCount;
            if (cartProduct.ExtraCount != 0)
            {
                _extraCountAsString = MathCalculateUtil.ToString(cartProduct.ExtraCount, "0.##");
                AllowExtra = true;
                this._extraFlag = true;
            }
            // Written to the field, so ExtraMoney raises no notification while the object is being
            // built.
            this._extraMoney = cartProduct.ExtraMoney;
            if (cartProduct.ExtraPrice != 0)
            {
                _extraPriceAsString = MathCalculateUtil.ToString(cartProduct.ExtraPrice, "0.##");
            }


            //如果有去皮或者拆零，则重新设置皮重的描述信息
            ResetPeelInfo();

            //根据单价和重量数量重新计算总的金额
            ResetTotalMoney();

            //计算均重
            ResetAverageWeight();
        }

        /// <summary>
        /// The cart line this dialog was built from. This class reads it but never writes edited
        /// values back to it.
        /// </summary>
        public CartProduct CartProduct { get; private set; }

        public string ModalTitle { get; private set; }

        /// <summary>
        /// 销售模式
        /// </summary>
        public string SaleModeTitle { get; private set; }

        public string ProductTitle { get; set; }

        public decimal ProductCount { get; set; }

        public decimal ProductWeight { get; set; }

        public decimal ProductPrice { get; set; }

        public string ProductPriceAsString
        {
            get
            {
                return this._productPriceAsString;
            }
            set
            {
                // Equal text returns early, so a binding that writes back the same text neither
                // re-notifies nor recomputes.
                if (_productPriceAsString == value)
                {
                    return;
                }

                value = InputCheck.MakeDoubleValue(value);

                var thisPrice = 0M;
                // Empty or whitespace input gives a price of 0 while the text stays as entered.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    thisPrice = Convert.ToDecimal(value);
                    // Over the cap, both the number and the text are replaced by MaxPrice.
                    if (thisPrice > this.MaxPrice)
                    {
                        thisPrice = this.MaxPrice;
                        value = Convert.ToString(this.MaxPrice);
                    }
                }

                ProductPrice = thisPrice;
                this._productPriceAsString = value;
                OnPropertyChanged("ProductPriceAsString");

                // The total is recomputed after ProductPrice is stored, because ResetTotalMoney
                // reads it.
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
                    // Counts above MaxCount (99999) are clamped, and the text is reformatted with
                    // "0.##".
                    if (thisCount > this.MaxCount)
                    {
                        thisCount = this.MaxCount;
                        value = MathCalculateUtil.ToString(thisCount, "0.##");
                    }
                }

                // Text and count are stored before the follow-up assignments, because those
                // assignments recompute values that read ProductCount.
                this._productCountAsString = value;

                this.ProductCount = thisCount;

                //去皮、拆零、加价的数量跟随件数
                var followCount = "";
                // Followers take the whole part of the count; 3.7 becomes "3". Empty count text
                // gives empty follower text, which sets those counts to 0.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    followCount = Convert.ToString(Convert.ToInt32(Math.Floor(thisCount)));
                }

                // Each follower goes through its own setter, recomputing peel weight, basket money
                // or extra money. The peel follower also refreshes peel info, total and average
                // weight.
                if (this.PeelFlag)
                {
                    PeelCountAsString = followCount;
                }

                if (this.BasketFlag)
                {
                    BasketCountAsString = followCount;
                }

                if (this.ExtraFlag)
                {
                    ExtraCountAsString = followCount;
                }

                OnPropertyChanged("ProductCountAsString");

                //按件销售时根据单价和数量重新计算总的金额
                if (CartProduct.Product.IsSaleByPackage == true)
                {
                    // In weight mode the count does not enter the total directly. It changes the
                    // total only through the peel count cascade above.
                    ResetTotalMoney();
                }

                //计算均重
                ResetAverageWeight();
            }
        }

        /// <summary>
        /// Doubles the current gross weight, peel included; 10.5 becomes 21. It then refreshes the
        /// text and dependent values in the same order as the weight setter.
        /// </summary>
        public void ProductWeightMulti2()
        {
            ProductWeight *= 2;
            _productWeightAsString = MathCalculateUtil.ToString(ProductWeight, "0.##");
            OnPropertyChanged("ProductWeightAsString");

            //如果有去皮或者拆零，则重新设置皮重的描述信息
            ResetPeelInfo();

            //根据单价和重量数量重新计算总的金额
            ResetTotalMoney();

            //计算均重
            ResetAverageWeight();

            // Set last, so the doubling option disappears after a single use until the weight is
            // edited again.
            ShowMulti2 = false;
        }

     
        /// <summary>
        /// 总的重量
        /// </summary>
       public string ProductWeightAsString
        {
            get
            {
                return this._productWeightAsString;
            }
            set
            {
                // Same early return on unchanged text as the other text setters.
                if (_productWeightAsString == value)
                {
                    return;
                }

                value = InputCheck.MakeDoubleValue(value);

                var thisWeight = 0M;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    // Convert.ToDecimal parses the already adjusted text.
                    thisWeight = Convert.ToDecimal(value);

                    //限制重量不能超过最大重量
                    if (thisWeight > this.MaxWeight)
                    {
                        // Weights above MaxWeight (99999.9) are clamped, and the text is
                        // reformatted.
                        thisWeight = this.MaxWeight;
                        value = MathCalculateUtil.ToString(thisWeight,"0.##");
                    }
                }
                ProductWeight = thisWeight;

                this._productWeightAsString = value;

                OnPropertyChanged("ProductWeightAsString");

                //如果有去皮或者拆零，则重新设置皮重的描述信息
                ResetPeelInfo();

                //根据单价和重量数量重新计算总的金额
                ResetTotalMoney();

                //计算均重
                ResetAverageWeight();

                // After every weight edit under unit code "1", the doubling option is shown again.
                // Under other codes ShowMulti2 is left unchanged.
                if (TenantConfig.GetProductWeightUnitCode() == "1")
                {
                    ShowMulti2 = true;
                }
            }
        }

        /// <summary>
        /// Within this class it is only written by ResetTotalMoney. The setter notifies only when
        /// the text changes.
        /// </summary>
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

        public string AverageWeight
        {
            get
            {
                return this._averageWeight;
            }
            set
            {
                if (_averageWeight == value)
                {
                    return;
                }

                this._averageWeight = value;

                OnPropertyChanged("AverageWeight");
            }
        }

        /// <summary>
        /// 重新计算总的金额
        /// </summary>
        private void ResetTotalMoney()
        {
            // In weight mode, empty weight text gives "0.00". Otherwise the total is price times
            // net weight; price 8 with ProductWeight 10.5 and PeelWeight 0.5 gives 80, rounded to
            // two places.
            if (CartProduct.Product.IsSaleByWeight == true)
            {
                if (string.IsNullOrWhiteSpace(this.ProductWeightAsString))
                {
                    TotalMoneyAsString = "0.00";
                }
                else
                {
                    TotalMoneyAsString = MathCalculateUtil.RoundAsStringWithDecimalExactly(this.ProductPrice * (this.ProductWeight - this.PeelWeight), 2);
                }

            }
            else
            {
                // Package mode, and any product with neither mode set, uses price times count; 2.5
                // × 4 gives 10. BasketMoney and ExtraMoney are not added into this total.
                TotalMoneyAsString = MathCalculateUtil.RoundAsStringWithDecimalExactly(this.ProductPrice * this.ProductCount, 2);
            }
        }

        /// <summary>
        /// 重新计算均重
        /// </summary>
        private void ResetAverageWeight()
        {
            // Average weight is only computed for weight-mode products. For other products
            // AverageWeight keeps whatever it held.
            if (CartProduct.Product.IsSaleByWeight != true)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(this._productWeightAsString))
            {
                this.AverageWeight = "";
                return;
            }

            // A zero count clears the average instead of dividing by zero.
            if (this.ProductCount == 0)
            {
                this.AverageWeight = "";
                return;
            }

            // Net weight per piece, rounded to one decimal; (10.5 − 0.5) / 4 gives 2.5.
            this.AverageWeight = MathCalculateUtil.RoundAsString((this.ProductWeight - this.PeelWeight) / this.ProductCount, 1);
        }


        /// <summary>
        /// 估会显隐
        /// </summary>
        public bool ShowPeelOrBasket
        {
            // Reads the backing fields. The three flag setters raise this property's notification,
            // but the constructor's direct field writes do not.
            get
            {
                if (this._basketFlag || this._peelFlag || this._extraFlag)
                {
                    return true;
                }

                return false;
            }
        }

        #region 拆零销售相关属性声明

        private bool _basketFlag;
        /// <summary>
        /// 拆零销售标志
        /// </summary>
        public bool BasketFlag
        {
            get
            {
                return this._basketFlag;
            }
            set
            {
                // Notifies ShowPeelOrBasket as well, so a bound visibility updates with the flag.
                _basketFlag = value;
                OnPropertyChanged("BasketFlag");
                OnPropertyChanged("ShowPeelOrBasket");
            }
        }

        /// <summary>
        /// 拆零数量
        /// </summary>
        public int BasketCount { get; set; }

        /// <summary>
        /// 拆零单价
        /// </summary>
        public decimal UnitBasketPrice { get; set; }

        private string _basketCountAsString;

        /// <summary>
        /// 拆零数量
        /// </summary>
        public string BasketCountAsString
        {
            get
            {
                return this._basketCountAsString;
            }
            set
            {
                if (_basketCountAsString == value)
                {
                    return;
                }

                // This setter does not pass through InputCheck.MakeDoubleValue. The text must
                // parse as a whole number, or Convert.ToInt32 throws. Text from the count
                // follow-up is always whole.
                var thisCount = 0;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    // Counts above 99999 are clamped, and the text is rewritten.
                    thisCount = Convert.ToInt32(value);
                    if (thisCount > 99999)
                    {
                        thisCount = Convert.ToInt32(99999);
                        value = MathCalculateUtil.ToString(thisCount, "0.##");
                    }
                }

                this._basketCountAsString = value;
                this.BasketCount = thisCount;

                OnPropertyChanged("BasketCountAsString");
                // Basket money is recomputed on every accepted change. It does not touch the
                // total.
                ResetBasketMoney();
            }
        }

        private string _unitBasketPriceAsString;

        /// <summary>
        /// 拆零单价
        /// </summary>
        public string UnitBasketPriceAsString
        {
            get
            {
                return this._unitBasketPriceAsString;
            }
            set
            {
                if (_unitBasketPriceAsString == value)
                {
                    return;
                }

                value = InputCheck.MakeDoubleValue(value);

                var thisUnitBasketPrice = 0M;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    thisUnitBasketPrice = Convert.ToDecimal(value);
                    // Unit basket prices above 9999.99 are clamped, and the text is rewritten.
                    if (thisUnitBasketPrice > 9999.99M)
                    {
                        thisUnitBasketPrice = 9999.99M;
                        value = Convert.ToString(9999.99M);
                    }
                }

                this.UnitBasketPrice = thisUnitBasketPrice;
                this._unitBasketPriceAsString = value;

                OnPropertyChanged("UnitBasketPriceAsString");
                ResetBasketMoney();
            }
        }

        private decimal _basketMoney;

        /// <summary>
        /// 拆零费
        /// </summary>
        public decimal BasketMoney
        {
            get
            {
                return _basketMoney;
            }

            set
            {
                // Notifies on every assignment, including unchanged values.
                _basketMoney = value;
                OnPropertyChanged("BasketMoney");
            }
        }

        #endregion

        #region 去皮相关的属性声明

        private bool _peelFlag; 
        /// <summary>
        /// 去皮标志
        /// </summary>
        public bool PeelFlag
        {
            get
            {
                return this._peelFlag;
            }
            set
            {
                // Also notifies ShowPeelOrBasket. ResetPeelInfo reads this flag, but changing it
                // does not itself refresh the peel info.
                _peelFlag = value;
                OnPropertyChanged("PeelFlag");
                OnPropertyChanged("ShowPeelOrBasket");
            }
        }

        /// <summary>
        /// 皮重数量
        /// </summary>
        public int PeelCount { get; set; }

        /// <summary>
        /// 单位皮重
        /// </summary>
        public decimal UnitPeelWeight { get; set; }

        private string _peelCountAsString;

        /// <summary>
        /// 皮重数量
        /// </summary>
        public string PeelCountAsString
        {
            get
            {
                return this._peelCountAsString;
            }
            set
            {
                if (_peelCountAsString == value)
                {
                    return;
                }

                var thisCount = 0;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    thisCount = Convert.ToInt32(value);
                    // Peel counts are capped lower than basket and extra counts: 9999.
                    if (thisCount > 9999)
                    {
                        thisCount = 9999;
                        value = MathCalculateUtil.ToString(thisCount, "0.##");
                    }
                }

                this._peelCountAsString = value;

                this.PeelCount = thisCount;

                OnPropertyChanged("PeelCountAsString");
                // ResetPeelWeight cascades into peel info, total and average weight.
                ResetPeelWeight();
            }
        }

        private string _unitPeelWeightAsString;
        /// <summary>
        /// 单位皮重
        /// </summary>
        public string UnitPeelWeightAsString
        {
            get
            {
                return this._unitPeelWeightAsString;
            }
            set
            {
                if (_unitPeelWeightAsString == value)
                {
                    return;
                }

                value = InputCheck.MakeDoubleValue(value);

                var thisUnitPeelWeight = 0M;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    thisUnitPeelWeight = Convert.ToDecimal(value);
                    // Unit peel weights above 9999.99 are clamped, and the text is rewritten.
                    if (thisUnitPeelWeight > 9999.99M)
                    {
                        thisUnitPeelWeight = 9999.99M;
                        value = Convert.ToString(9999.99M);
                    }
                }

                this.UnitPeelWeight = thisUnitPeelWeight;

                this._unitPeelWeightAsString = value;

                OnPropertyChanged("UnitPeelWeightAsString");
                ResetPeelWeight();
            }
        }

        private decimal _peelWeight;
        /// <summary>
        /// 皮重
        /// </summary>
        public decimal PeelWeight
        {
            get
            {
                return _peelWeight;
            }

            set
            {
                // ProductWeight is gross and is not adjusted here. Only the net values computed
                // from ProductWeight minus PeelWeight change.
                _peelWeight = value;
                OnPropertyChanged("PeelWeight");
            }
        }

        private void ResetPeelWeight()
        {
            // Unit weight times count, rounded to two places; 0.25 × 3 gives 0.75. The refresh
            // order matches the weight setter.
            PeelWeight = MathCalculateUtil.Round(UnitPeelWeight * PeelCount, 2);

            //如果有去皮或者拆零，则重新设置皮重的描述信息
            ResetPeelInfo();

            //根据单价和重量数量重新计算总的金额
            ResetTotalMoney();

            //计算均重
            ResetAverageWeight();
        }

        private void ResetBasketMoney()
        {
            // Unit price times count, rounded to two places; 1.5 × 2 gives 3.
            BasketMoney = MathCalculateUtil.Round(UnitBasketPrice * BasketCount, 2);
        }

        private string _peelInfoAsString;
        /// <summary>
        /// 皮重信息，如果该商品做了去皮操作，则显示皮重和净重
        /// </summary>
        public string PeelInfoAsString
        {
            get
            {
                return this._peelInfoAsString;
            }
            set
            {
                if (_peelInfoAsString == value)
                {
                    return;
                }
                this._peelInfoAsString = value;

                OnPropertyChanged("PeelInfoAsString");
            }
        }

        /// <summary>
        /// 重新设置皮重的信息
        /// </summary>
        public void ResetPeelInfo()
        {
            // Only when PeelFlag is set is the peel weight shown, plus the net weight if weight
            // text exists; peel 0.5 with weight 10.5 gives "皮重:0.5 净重:10". Otherwise the info is
            // cleared.
            if (this.PeelFlag)
            {
                var info = "皮重:" + MathCalculateUtil.ToString(this.PeelWeight, "0.##");

                // Without weight text, net weight is omitted rather than shown as a negative
                // value.
                if (!string.IsNullOrWhiteSpace(this.ProductWeightAsString))
                {
                    info += " 净重:" + MathCalculateUtil.ToString(this.ProductWeight - this.PeelWeight, "0.##");
                }

                PeelInfoAsString = info;
            }
            else
            {
                PeelInfoAsString = "";
            }
        }

        #endregion

        /// <summary>
        /// 允许去皮
        /// </summary>
        public bool AllowPeel { get; private set; }

        /// <summary>
        /// Set only by the constructor: true when free pricing is allowed or the list price is
        /// zero, and false otherwise.
        /// </summary>
        public bool Dpzr { get; private set; }

        public decimal MaxCount { get; private set; }

        public decimal MaxWeight { get; private set; }

        public decimal MaxPrice { get; private set; }

        public bool AllowBasket { get; private set; }

        /// <summary>
        /// 允许加价
        /// </summary>
        public bool AllowExtra { get; private set; }

        /// <summary>
        /// Initialised like the basket and peel flags. When set, ProductCountAsString pushes the
        /// whole count into ExtraCountAsString.
        /// </summary>
        private bool _extraFlag;
        /// <summary>
        /// 加价标志
        /// </summary>
        public bool ExtraFlag
        {
            get
            {
                return this._extraFlag;
            }
            set
            {
                _extraFlag = value;
                OnPropertyChanged("ExtraFlag");
                OnPropertyChanged("ShowPeelOrBasket");
            }
        }

        /// <summary>
        /// 加价数量
        /// </summary>
        public int ExtraCount { get; set; }

        /// <summary>
        /// 单位加价
        /// </summary>
        public decimal ExtraPrice { get; set; }

        private string _extraCountAsString;

        /// <summary>
        /// 加价数量
        /// </summary>
        public string ExtraCountAsString
        {
            get
            {
                return this._extraCountAsString;
            }
            set
            {
                if (_extraCountAsString == value)
                {
                    return;
                }

                var thisCount = 0;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    // Same parsing as the basket count: whole-number text only, clamped at 99999.
                    thisCount = Convert.ToInt32(value);
                    if (thisCount > 99999)
                    {
                        thisCount = Convert.ToInt32(99999);
                        value = MathCalculateUtil.ToString(thisCount, "0.##");
                    }
                }

                this._extraCountAsString = value;
                this.ExtraCount = thisCount;

                OnPropertyChanged("ExtraCountAsString");

                // Extra money is count times unit extra price, rounded to two places; 3 × 0.5
                // gives 1.5. It stays separate from the total.
                ExtraMoney = MathCalculateUtil.Round(ExtraCount * ExtraPrice, 2);
            }
        }

        private string _extraPriceAsString;

        /// <summary>
        /// 单位加价
        /// </summary>
        public string ExtraPriceAsString
        {
            get
            {
                return this._extraPriceAsString;
            }
            set
            {
                if (_extraPriceAsString == value)
                {
                    return;
                }

                value = InputCheck.MakeDoubleValue(value);

                var thisUnitExtraPrice = 0M;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    thisUnitExtraPrice = Convert.ToDecimal(value);
                    if (thisUnitExtraPrice > 9999.99M)
                    {
                        thisUnitExtraPrice = 9999.99M;
                        value = Convert.ToString(9999.99M);
                    }
                }

                this.ExtraPrice = thisUnitExtraPrice;
                this._extraPriceAsString = value;

                OnPropertyChanged("ExtraPriceAsString");
                // Recomputed after the price is stored, using the current ExtraCount.
                ExtraMoney = MathCalculateUtil.Round(ExtraCount * ExtraPrice, 2);
            }
        }

        private decimal _extraMoney;

        /// <summary>
        /// 加价费
        /// </summary>
        public decimal ExtraMoney
        {
            get
            {
                return _extraMoney;
            }

            set
            {
                _extraMoney = value;
                OnPropertyChanged("ExtraMoney");
            }
        }
    }
}
