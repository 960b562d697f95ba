/*
 * Loads a stored sale line into editable form and keeps its money in step with every edit. The
 * constructor turns the stored nullable fields into plain numbers and matching display strings,
 * and then computes the line money. Each text setter returns early on unchanged text, caps the
 * parsed number, stores both forms, raises change events and calls one of the Reset methods. Line
 * money goes through ResetTotalMoney only. Crate deposit and extra charge are kept apart from it
 * and show through their flags. Setting the count also writes to the shared Product record and
 * pushes the whole-piece count into the peel, crate and extra counts that are switched on.
 */
using System;
using BririRia.common;
using BririRia.common.model;
using BririRia.common.utils;
using BririRia.product.model;

namespace BririRia.sale.model
{
    /// <summary>
    /// One editable line of a posted sale: a product line, or a returned-crate (IsTy) or expense
    /// (IsSz) line with no Product. As in SaleProductModel, each text property parses and caps its
    /// input, keeps the number beside the text and recomputes the money that depends on it.
    /// </summary>
    public class ModifiableSaleProduct : NotifyPropertyChangedModel
    {
        /// <summary>
        /// Display text for each editable number, kept beside its parsed value; an empty string
        /// stands for zero or, for the money and price fields, an unset stored value.
        /// </summary>
        private string _productCountAsString;
        private string _productWeightAsString;
        private string _productPriceAsString;
        private string _totalMoneyAsString;
        private string _peelCountAsString;
        private string _unitPeelWeightAsString;
        private string _basketCountAsString;
        private string _unitBasketPriceAsString;
        private string _extraCountAsString;
        private string _extraPriceAsString;
        /// <summary>
        /// Loaded from the stored 1/0 fields; the peel flag changes the line money, while the crate
        /// and extra flags only decide whether BasketMoney and ExtraMoney count.
        /// </summary>
        private bool _peelFlag;
        private bool _basketFlag;
        private bool _extraFlag;
        /// <summary>
        /// The rounded part sums are kept even while a flag is off, so switching the flag back on
        /// shows the earlier amount without retyping.
        /// </summary>
        private decimal _totalMoney;
        private decimal _peelWeight;
        private decimal _basketMoney;
        private decimal _extraMoney;
        /// <summary>
        /// The count the line was loaded with, fixed after construction; it raises MaxCount and
        /// turns Product.SelectedCount into a difference, e.g. loaded 5 and typed 8 gives 3.
        /// </summary>
        private readonly decimal _originalCount;

        public SaleProduct SaleProduct { get; private set; }

        /// <summary>
        /// The local product record; null for crate and expense lines.
        /// </summary>
        public Product Product { get; private set; }

        /// <summary>
        /// Highest count that may be typed. A sale that may not take stock below zero may sell at
        /// most what is in stock plus what the line already sold.
        /// </summary>
        public decimal MaxCount { get; private set; }

        public decimal ProductCount { get; private set; }

        /// <summary>
        /// The weight as typed: the gross weight when peel is on.
        /// </summary>
        public decimal ProductWeight { get; private set; }

        public decimal ProductPrice { get; private set; }

        /// <summary>
        /// Held as a positive number whatever sign it was stored with.
        /// </summary>
        public int PeelCount { get; private set; }

        public decimal UnitPeelWeight { get; private set; }

        public int BasketCount { get; private set; }

        public decimal UnitBasketPrice { get; private set; }

        public int ExtraCount { get; private set; }

        public decimal ExtraPrice { get; private set; }

        public ModifiableSaleProduct(SaleProduct saleProduct, Product product, bool allowNegative, bool saleMode)
        {
            SaleProduct = saleProduct;
            Product = product;

            // Expense lines leave the constructor here, so _originalCount stays 0 and the text
            // fields other than the money stay null.
            if (saleProduct.IsSz)
            {
                // An expense line is only its money, starting from the amount it was loaded with.
                _totalMoney = saleProduct.RealMoney.GetValueOrDefault();
                // An unset amount shows as empty text, while a stored 0 shows as a two-decimal
                // zero.
                _totalMoneyAsString = saleProduct.RealMoney == null
                    ? ""
                    : MathCalculateUtil.RoundAsStringWithDecimalExactly(_totalMoney, 2);
                MaxCount = 99999M;
                return;
            }

            if (saleProduct.IsUnpack)
            {
                // An unpack line keeps its quantity in UnpackCount: pieces for mode 22, weight for
                // mode 21.
                if (saleProduct.UnpackMode == 21)
                {
                    ProductWeight = saleProduct.UnpackCount.GetValueOrDefault();
                }
                else
                {
                    ProductCount = saleProduct.UnpackCount.GetValueOrDefault();
                }
            }
            else
            {
                // A whole line takes its count, flags and peel, crate and extra fields from the
                // stored line; a flag is on only when stored as 1.
                ProductCount = saleProduct.ProductCount.GetValueOrDefault();
                _peelFlag = saleProduct.PeelFlag == 1;
                _basketFlag = saleProduct.BasketFlag == 1;
                _extraFlag = saleProduct.ExtraFlag == 1;
                PeelCount = Math.Abs(saleProduct.PeelCount.GetValueOrDefault());
                UnitPeelWeight = saleProduct.UnitPeelWeight.GetValueOrDefault();
                // The peel weight is worked out before ProductWeight because the gross weight adds
                // it back, e.g. 4 × 0.25 = 1.00.
                _peelWeight = MathCalculateUtil.Round(PeelCount * UnitPeelWeight, 2);
                // The sale stores the net weight; the gross weight is edited again, e.g. net 9.5
                // with peel 0.5 is shown as 10.
                ProductWeight = saleProduct.ProductWeight.GetValueOrDefault() + (_peelFlag ? _peelWeight : 0);
                BasketCount = saleProduct.BasketCount.GetValueOrDefault();
                UnitBasketPrice = saleProduct.UnitBasketPrice.GetValueOrDefault();
                // Crate and extra money are computed even with their flags off, so that switching
                // a flag on shows the stored amount.
                _basketMoney = MathCalculateUtil.Round(BasketCount * UnitBasketPrice, 2);
                ExtraCount = saleProduct.ExtraCount.GetValueOrDefault();
                ExtraPrice = saleProduct.ExtraPrice.GetValueOrDefault();
                _extraMoney = MathCalculateUtil.Round(ExtraCount * ExtraPrice, 2);
            }

            // Taken after both branches, so an unpack line by pieces (mode 22) keeps its pieces
            // here and a line by weight (mode 21) keeps 0.
            _originalCount = ProductCount;
            MaxCount = 99999M;
            // Only a sale that may not take stock below zero, on a known whole line supplied by
            // package, is limited. A stock of 3 with 5 already sold on the line gives 8, and a
            // stock of -7 with 5 gives Max(0, -2) = 0.
            if (saleMode && !allowNegative && product != null && !saleProduct.IsUnpack && product.IsSupplyByPackage == true)
            {
                MaxCount = Math.Min(99999M, Math.Max(0, product.InventoryCount.GetValueOrDefault() + _originalCount));
            }

            // The price is loaded for crate lines too; their money is price times count.
            ProductPrice = saleProduct.ProductPrice.GetValueOrDefault();
            // Zero counts and weights show as empty text, and others as up to two decimals, e.g.
            // 2.50 shows as "2.5".
            _productCountAsString = ProductCount == 0 ? "" : MathCalculateUtil.ToString(ProductCount, "0.##");
            _productWeightAsString = ProductWeight == 0 ? "" : MathCalculateUtil.ToString(ProductWeight, "0.##");
            // The price shows as empty only when it is unset, whereas a zero extra price also
            // shows as empty.
            _productPriceAsString = saleProduct.ProductPrice == null
                ? ""
                : MathCalculateUtil.RoundAsStringWithDecimalExactly(ProductPrice, 2);
            _peelCountAsString = PeelCount == 0 ? "" : Convert.ToString(PeelCount);
            _unitPeelWeightAsString = UnitPeelWeight == 0 ? "" : MathCalculateUtil.ToString(UnitPeelWeight, "0.##");
            _basketCountAsString = BasketCount == 0 ? "" : Convert.ToString(BasketCount);
            _unitBasketPriceAsString = saleProduct.UnitBasketPrice == null
                ? ""
                : MathCalculateUtil.RoundAsStringWithDecimalExactly(UnitBasketPrice, 2);
            _extraCountAsString = ExtraCount == 0 ? "" : Convert.ToString(ExtraCount);
            _extraPriceAsString = ExtraPrice == 0 ? "" : MathCalculateUtil.ToString(ExtraPrice, "0.##");
            // The line money is recomputed from the loaded values here, not taken from a stored
            // amount, and a returned-crate line comes out negative.
            ResetTotalMoney();
        }

        /// <summary>
        /// A line sold by weight (or an unpack line by weight) is priced on its net weight; every
        /// other line on its count.
        /// </summary>
        public bool IsSaleByWeight
        {
            get
            {
                // Expense and returned-crate lines are never priced by weight.
                if (SaleProduct.IsSz || SaleProduct.IsTy)
                {
                    return false;
                }
                if (SaleProduct.IsUnpack)
                {
                    return SaleProduct.UnpackMode == 21;
                }
                // The line's own sale mode wins over the product's; when both are null the result
                // is false, so the line is priced on its count.
                return (SaleProduct.SaleMode ?? Product?.SaleMode) == 1;
            }
        }

        /// <summary>
        /// Whether the line takes a weight: lines sold by weight and goods stocked by weight.
        /// </summary>
        public bool ShowWeightInput
        {
            get
            {
                if (SaleProduct.IsSz || SaleProduct.IsTy)
                {
                    return false;
                }
                if (SaleProduct.IsUnpack)
                {
                    return SaleProduct.UnpackMode == 21;
                }
                // Goods stocked by weight take a weight even when they are priced by count, in
                // which case the weight does not change the money.
                return IsSaleByWeight || Product?.IsSupplyByWeight == true;
            }
        }

        /// <summary>
        /// The weight written back to the sale: the typed weight less the peel when peel is on.
        /// </summary>
        public decimal NetWeight => PeelFlag ? ProductWeight - PeelWeight : ProductWeight;

        public string ProductCountAsString
        {
            get { return _productCountAsString; }
            set
            {
                // Besides skipping needless work, this stops the follow-on count setters from
                // running again when their text would not change.
                if (_productCountAsString == value)
                {
                    return;
                }

                // The typed text is passed through InputCheck.MakeDoubleValue before it is parsed;
                // an empty or blank result means a count of 0.
                value = InputCheck.MakeDoubleValue(value);
                var thisCount = 0M;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    thisCount = Convert.ToDecimal(value);
                    // A count above the limit is cut to MaxCount and the text is rewritten, e.g.
                    // with MaxCount 8, typing 12 shows "8".
                    if (thisCount > MaxCount)
                    {
                        thisCount = MaxCount;
                        value = MathCalculateUtil.ToString(thisCount, "0.##");
                    }
                }

                _productCountAsString = value;
                ProductCount = thisCount;
                // An unpack line sets the product's CurrentUnpackCount to the whole count; a whole
                // line sets SelectedCount to the change from the loaded count, e.g. loaded 5 and
                // now 3 gives -2. Crate and expense lines have no Product and skip this.
                if (Product != null)
                {
                    if (SaleProduct.IsUnpack)
                    {
                        Product.CurrentUnpackCount = thisCount;
                    }
                    else
                    {
                        Product.SelectedCount = thisCount - _originalCount;
                    }
                }

                // Peel, crate and extra counts follow the whole pieces, e.g. 3.5 gives 3.
                var followCount = string.IsNullOrWhiteSpace(value)
                    ? ""
                    : Convert.ToString(Convert.ToInt32(Math.Floor(thisCount)));
                // Only the parts that are switched on follow the count, and each follow-on setter
                // recomputes its own amount; the peel setter also recomputes the line money.
                if (PeelFlag)
                {
                    PeelCountAsString = followCount;
                }
                if (BasketFlag)
                {
                    BasketCountAsString = followCount;
                }
                if (ExtraFlag)
                {
                    ExtraCountAsString = followCount;
                }

                // Raised after the follow-on updates, and the money is recomputed last so that it
                // uses both the new count and the new peel weight.
                OnPropertyChanged("ProductCountAsString");
                ResetTotalMoney();
            }
        }

        public string ProductWeightAsString
        {
            get { return _productWeightAsString; }
            set
            {
                if (_productWeightAsString == value)
                {
                    return;
                }

                value = InputCheck.MakeDoubleValue(value);
                var thisWeight = 0M;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    thisWeight = Convert.ToDecimal(value);
                    // The weight has its own cap of 99999.9, apart from MaxCount.
                    if (thisWeight > 99999.9M)
                    {
                        thisWeight = 99999.9M;
                        value = MathCalculateUtil.ToString(thisWeight, "0.##");
                    }
                }

                _productWeightAsString = value;
                // The stored weight is the gross one, and ResetTotalMoney takes the peel off
                // through NetWeight.
                ProductWeight = thisWeight;
                OnPropertyChanged("ProductWeightAsString");
                ResetTotalMoney();
            }
        }

        public string ProductPriceAsString
        {
            get { return _productPriceAsString; }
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
                    // A price above 9999.99 is cut to that value and the text is rewritten to
                    // match.
                    if (thisPrice > 9999.99M)
                    {
                        thisPrice = 9999.99M;
                        value = Convert.ToString(9999.99M);
                    }
                }

                _productPriceAsString = value;
                ProductPrice = thisPrice;
                OnPropertyChanged("ProductPriceAsString");
                ResetTotalMoney();
            }
        }

        /// <summary>
        /// The line's money: typed for an expense line, computed for every other line.
        /// </summary>
        public string TotalMoneyAsString
        {
            get { return _totalMoneyAsString; }
            set
            {
                if (_totalMoneyAsString == value)
                {
                    return;
                }

                // Only an expense line turns the typed text into TotalMoney. On any other line the
                // text is only stored, and ResetTotalMoney overwrites it on the next
                // recomputation.
                if (SaleProduct.IsSz)
                {
                    value = InputCheck.MakeDoubleValue(value);
                    var thisMoney = 0M;
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        thisMoney = Convert.ToDecimal(value);
                        // Expense money has the same 9999.99 cap as a price.
                        if (thisMoney > 9999.99M)
                        {
                            thisMoney = 9999.99M;
                            value = Convert.ToString(9999.99M);
                        }
                    }
                    TotalMoney = thisMoney;
                }

                _totalMoneyAsString = value;
                OnPropertyChanged("TotalMoneyAsString");
            }
        }

        public decimal TotalMoney
        {
            get { return _totalMoney; }
            // The private setter raises the change, so bindings follow each recomputation.
            private set
            {
                _totalMoney = value;
                OnPropertyChanged("TotalMoney");
            }
        }

        /// <summary>
        /// Price times net weight for a line sold by weight, e.g. 12.5 × (10 − 0.5) = 118.75, and
        /// price times count otherwise. Returned crates are edited as a positive count but pay the
        /// deposit back, so their money is negative, as stored: 3 at 5.00 gives -15.00. Expense
        /// lines keep their typed money.
        /// </summary>
        private void ResetTotalMoney()
        {
            // The return keeps the typed money of an expense line from being overwritten by a
            // price-based result.
            if (SaleProduct.IsSz)
            {
                return;
            }

            // The product is rounded to two places before the sign is applied, e.g. a count of 3
            // at 3.333 gives 9.999, which rounds to 10.00.
            var money = MathCalculateUtil.Round(ProductPrice * (IsSaleByWeight ? NetWeight : ProductCount), 2);
            TotalMoney = SaleProduct.IsTy ? -money : money;
            // This goes through the text setter, which raises a change only when the formatted
            // text differs.
            TotalMoneyAsString = MathCalculateUtil.RoundAsStringWithDecimalExactly(TotalMoney, 2);
        }

        #region 去皮

        /// <summary>
        /// The setter has no equality check, so it always raises a change and recomputes. Switching
        /// peel off leaves ProductWeight as it is, so the gross weight is then priced.
        /// </summary>
        public bool PeelFlag
        {
            get { return _peelFlag; }
            set
            {
                _peelFlag = value;
                OnPropertyChanged("PeelFlag");
                // The net weight, and so the money, changes with the peel.
                ResetTotalMoney();
            }
        }

        public string PeelCountAsString
        {
            get { return _peelCountAsString; }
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
                    // The peel count is capped at 9999, below the 99999 cap on crate and extra
                    // counts.
                    if (thisCount > 9999)
                    {
                        thisCount = 9999;
                        value = MathCalculateUtil.ToString(thisCount, "0.##");
                    }
                }

                _peelCountAsString = value;
                PeelCount = thisCount;
                OnPropertyChanged("PeelCountAsString");
                // The peel weight is recomputed and then the line money, in that order, because
                // the money reads the new peel weight through NetWeight.
                ResetPeelWeight();
            }
        }

        public string UnitPeelWeightAsString
        {
            get { return _unitPeelWeightAsString; }
            set
            {
                if (_unitPeelWeightAsString == value)
                {
                    return;
                }

                value = InputCheck.MakeDoubleValue(value);
                var thisWeight = 0M;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    thisWeight = Convert.ToDecimal(value);
                    // The unit peel weight is capped at 9999.99 and the text is rewritten to
                    // match.
                    if (thisWeight > 9999.99M)
                    {
                        thisWeight = 9999.99M;
                        value = Convert.ToString(9999.99M);
                    }
                }

                _unitPeelWeightAsString = value;
                UnitPeelWeight = thisWeight;
                OnPropertyChanged("UnitPeelWeightAsString");
                ResetPeelWeight();
            }
        }

        public decimal PeelWeight
        {
            get { return _peelWeight; }
            private set
            {
                _peelWeight = value;
                OnPropertyChanged("PeelWeight");
            }
        }

        private void ResetPeelWeight()
        {
            // A unit peel of 0.25 × 4 gives 1.00, which comes off the net weight.
            PeelWeight = MathCalculateUtil.Round(UnitPeelWeight * PeelCount, 2);
            // The money is recomputed even with peel off; NetWeight then ignores the peel weight,
            // so the result is unchanged.
            ResetTotalMoney();
        }

        #endregion

        #region 押筐

        /// <summary>
        /// The line money is left alone because the crate deposit is summed apart from it; only
        /// BasketMoney is announced again.
        /// </summary>
        public bool BasketFlag
        {
            get { return _basketFlag; }
            set
            {
                _basketFlag = value;
                OnPropertyChanged("BasketFlag");
                OnPropertyChanged("BasketMoney");
            }
        }

        public string BasketCountAsString
        {
            get { return _basketCountAsString; }
            set
            {
                if (_basketCountAsString == value)
                {
                    return;
                }

                var thisCount = 0;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    thisCount = Convert.ToInt32(value);
                    // Crate counts above 99999 are cut to that value and the text is rewritten to
                    // match.
                    if (thisCount > 99999)
                    {
                        thisCount = 99999;
                        value = MathCalculateUtil.ToString(thisCount, "0.##");
                    }
                }

                _basketCountAsString = value;
                BasketCount = thisCount;
                OnPropertyChanged("BasketCountAsString");
                ResetBasketMoney();
            }
        }

        public string UnitBasketPriceAsString
        {
            get { return _unitBasketPriceAsString; }
            set
            {
                if (_unitBasketPriceAsString == value)
                {
                    return;
                }

                value = InputCheck.MakeDoubleValue(value);
                var thisPrice = 0M;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    thisPrice = Convert.ToDecimal(value);
                    // The unit crate price is capped at 9999.99, like the other prices.
                    if (thisPrice > 9999.99M)
                    {
                        thisPrice = 9999.99M;
                        value = Convert.ToString(9999.99M);
                    }
                }

                _unitBasketPriceAsString = value;
                UnitBasketPrice = thisPrice;
                OnPropertyChanged("UnitBasketPriceAsString");
                ResetBasketMoney();
            }
        }

        /// <summary>
        /// The crate deposit of the line; nothing once the crates are taken off the line.
        /// </summary>
        public decimal BasketMoney => BasketFlag ? _basketMoney : 0;

        private void ResetBasketMoney()
        {
            // The deposit is recomputed whatever the flag, e.g. 6 × 2.00 = 12.00, and BasketMoney
            // shows it only while the flag is on.
            _basketMoney = MathCalculateUtil.Round(UnitBasketPrice * BasketCount, 2);
            OnPropertyChanged("BasketMoney");
        }

        #endregion

        #region 加价

        /// <summary>
        /// Like the crate flag, it leaves the line money alone and only announces ExtraMoney again.
        /// </summary>
        public bool ExtraFlag
        {
            get { return _extraFlag; }
            set
            {
                _extraFlag = value;
                OnPropertyChanged("ExtraFlag");
                OnPropertyChanged("ExtraMoney");
            }
        }

        public string ExtraCountAsString
        {
            get { return _extraCountAsString; }
            set
            {
                if (_extraCountAsString == value)
                {
                    return;
                }

                var thisCount = 0;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    thisCount = Convert.ToInt32(value);
                    // Extra counts above 99999 are cut to that value and the text is rewritten to
                    // match.
                    if (thisCount > 99999)
                    {
                        thisCount = 99999;
                        value = MathCalculateUtil.ToString(thisCount, "0.##");
                    }
                }

                _extraCountAsString = value;
                ExtraCount = thisCount;
                OnPropertyChanged("ExtraCountAsString");
                ResetExtraMoney();
            }
        }

        public string ExtraPriceAsString
        {
            get { return _extraPriceAsString; }
            set
            {
                if (_extraPriceAsString == value)
                {
                    return;
                }

                value = InputCheck.MakeDoubleValue(value);
                var thisPrice = 0M;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    thisPrice = Convert.ToDecimal(value);
                    // The extra price is capped at 9999.99 and the text is rewritten to match.
                    if (thisPrice > 9999.99M)
                    {
                        thisPrice = 9999.99M;
                        value = Convert.ToString(9999.99M);
                    }
                }

                _extraPriceAsString = value;
                ExtraPrice = thisPrice;
                OnPropertyChanged("ExtraPriceAsString");
                ResetExtraMoney();
            }
        }

        /// <summary>
        /// The extra charge of the line; nothing once the extra is taken off the line.
        /// </summary>
        public decimal ExtraMoney => ExtraFlag ? _extraMoney : 0;

        private void ResetExtraMoney()
        {
            // The charge is recomputed whatever the flag, e.g. 4 × 1.50 = 6.00, and is shown
            // through ExtraMoney only while ExtraFlag is on.
            _extraMoney = MathCalculateUtil.Round(ExtraCount * ExtraPrice, 2);
            OnPropertyChanged("ExtraMoney");
        }

        #endregion
    }
}
