/*
 * Seeds the numeric properties from a held PendingSaleProduct in the constructor, then builds each
 * input's text from them without going through the setters. After that, every edit enters through
 * a text setter, which parses, caps and stores both text and number. The count setter also pushes
 * its whole part into the peel, basket and extra counts whose flags are on, and turning a flag off
 * clears its count. PeelWeight, NetWeight, the three money values and the two Show flags are
 * computed on read, so they raise no change notices of their own.
 */
using System;
using BririRia.common;
using BririRia.common.model;
using BririRia.common.utils;

namespace BririRia.pending.model
{
    /// <summary>
    /// Edit model for one held line in PendingSaleOrderWindow. Each text property parses and caps
    /// its input, as SaleProductModel does, and stores the numeric twin; the peel weight, net
    /// weight and the three amounts are worked out from those on every read. The held line itself
    /// is only changed when the edit is submitted.
    /// </summary>
    public class ModifiablePendingSaleProduct : NotifyPropertyChangedModel
    {
        /// <summary>
        /// Backing text for each input box, kept in step with its numeric property by the setters;
        /// a zero value starts as an empty string, so its box shows blank.
        /// </summary>
        private string _productCountAsString;
        private string _productWeightAsString;
        private string _productPriceAsString;
        private string _peelCountAsString;
        private string _unitPeelWeightAsString;
        private string _basketCountAsString;
        private string _unitBasketPriceAsString;
        private string _extraCountAsString;
        private string _extraPriceAsString;
        /// <summary>
        /// The constructor writes these fields directly, so the flag setters' count clearing and
        /// notices do not run while the line is loaded.
        /// </summary>
        private bool _peelFlag;
        private bool _basketFlag;
        private bool _extraFlag;

        public ModifiablePendingSaleProduct(PendingSaleProduct pendingSaleProduct, bool allowFreePrice)
        {
            PendingSaleProduct = pendingSaleProduct;

            // These caps are used by the count and weight setters: 99999 for the count and 99999.9
            // for the weight.
            MaxCount = 99999M;
            MaxWeight = 99999.9M;

            // Without free pricing the held price is the ceiling, as SaleProductModel caps at the
            // product's price; a line held without a price may take any price.
            ProductPrice = pendingSaleProduct.ProductPrice.GetValueOrDefault();
            // Example: a held price of 8.8 without free pricing caps at 8.8, while a held price of
            // 0, or free pricing, caps at 9999.99.
            MaxPrice = allowFreePrice || ProductPrice == 0 ? 9999.99M : ProductPrice;

            // An unpack line edits its UnpackCount as a count or as a weight, by its unpack mode,
            // and carries no peel, basket or extra.
            if (pendingSaleProduct.UnpackByPackage)
            {
                ProductCount = pendingSaleProduct.UnpackCount.GetValueOrDefault();
            }
            else if (pendingSaleProduct.UnpackByWeight)
            {
                ProductWeight = pendingSaleProduct.UnpackCount.GetValueOrDefault();
            }
            else if (!pendingSaleProduct.IsUnpack)
            {
                // Only a line that is not unpacked loads a count, deductions and weight; an unpack
                // line that matches neither mode above keeps all of them at 0.
                ProductCount = pendingSaleProduct.ProductCount.GetValueOrDefault();

                _peelFlag = pendingSaleProduct.PeelFlag == 1;
                _basketFlag = pendingSaleProduct.BasketFlag == 1;
                _extraFlag = pendingSaleProduct.ExtraFlag == 1;

                // Numbers are set directly, not through the text setters, so the count setter's
                // cascade cannot overwrite the held peel, basket and extra counts.
                PeelCount = pendingSaleProduct.PeelCount.GetValueOrDefault();
                UnitPeelWeight = pendingSaleProduct.UnitPeelWeight.GetValueOrDefault();
                BasketCount = pendingSaleProduct.BasketCount.GetValueOrDefault();
                UnitBasketPrice = pendingSaleProduct.UnitBasketPrice.GetValueOrDefault();
                ExtraCount = pendingSaleProduct.ExtraCount.GetValueOrDefault();
                ExtraPrice = pendingSaleProduct.ExtraPrice.GetValueOrDefault();

                // The held weight is the net weight, so a peeled line shows its gross weight
                // again. Example: net 9.5 plus peel 0.5 shows 10.
                ProductWeight = pendingSaleProduct.ProductWeight.GetValueOrDefault();
                if (_peelFlag)
                {
                    ProductWeight += pendingSaleProduct.PeelWeight.GetValueOrDefault();
                }
            }

            // Text is built only after every number is final, so the weight box shows the peeled
            // gross weight computed above.
            _productCountAsString = ProductCount == 0 ? "" : MathCalculateUtil.ToString(ProductCount, "0.##");
            _productWeightAsString = ProductWeight == 0 ? "" : MathCalculateUtil.ToString(ProductWeight, "0.##");
            _productPriceAsString = ProductPrice == 0 ? "" : MathCalculateUtil.RoundAsStringWithDecimalExactly(ProductPrice, 2);

            // Counts are whole numbers and are printed with Convert.ToString, which matches what
            // the count setters accept.
            _peelCountAsString = PeelCount == 0 ? "" : Convert.ToString(PeelCount);
            _unitPeelWeightAsString = UnitPeelWeight == 0 ? "" : MathCalculateUtil.ToString(UnitPeelWeight, "0.##");
            _basketCountAsString = BasketCount == 0 ? "" : Convert.ToString(BasketCount);
            _unitBasketPriceAsString = UnitBasketPrice == 0 ? "" : MathCalculateUtil.RoundAsStringWithDecimalExactly(UnitBasketPrice, 2);
            _extraCountAsString = ExtraCount == 0 ? "" : Convert.ToString(ExtraCount);
            _extraPriceAsString = ExtraPrice == 0 ? "" : MathCalculateUtil.ToString(ExtraPrice, "0.##");
        }

        /// <summary>
        /// The held line is read here, not written; ShowCountInput, ShowWeightInput and TotalMoney
        /// consult its mode flags on every read.
        /// </summary>
        public PendingSaleProduct PendingSaleProduct { get; private set; }

        public decimal MaxCount { get; private set; }

        public decimal MaxWeight { get; private set; }

        /// <summary>
        /// Set once in the constructor; the price setter caps against it.
        /// </summary>
        public decimal MaxPrice { get; private set; }

        public decimal ProductCount { get; private set; }

        /// <summary>
        /// The weight typed in: the gross weight when the line is peeled.
        /// </summary>
        public decimal ProductWeight { get; private set; }

        public decimal ProductPrice { get; private set; }

        public int PeelCount { get; private set; }

        public decimal UnitPeelWeight { get; private set; }

        public int BasketCount { get; private set; }

        public decimal UnitBasketPrice { get; private set; }

        public int ExtraCount { get; private set; }

        public decimal ExtraPrice { get; private set; }

        /// <summary>
        /// Unit peel weight times peel count, to two places; 0 once peel is turned off.
        /// </summary>
        public decimal PeelWeight
        {
            // Example: a unit peel of 0.25 times 2 pieces gives 0.5.
            get { return PeelFlag ? MathCalculateUtil.Round(UnitPeelWeight * PeelCount, 2) : 0; }
        }

        public decimal NetWeight
        {
            // PeelWeight is already 0 when peel is off, so NetWeight then equals ProductWeight.
            get { return ProductWeight - PeelWeight; }
        }

        public decimal BasketMoney
        {
            // Example: 3 baskets at 2.5 give 7.5; the value is 0 when baskets are off.
            get { return BasketFlag ? MathCalculateUtil.Round(UnitBasketPrice * BasketCount, 2) : 0; }
        }

        public decimal ExtraMoney
        {
            // Same pattern as BasketMoney, using the extra price and extra count.
            get { return ExtraFlag ? MathCalculateUtil.Round(ExtraPrice * ExtraCount, 2) : 0; }
        }

        /// <summary>
        /// Product money of the line, without basket and extra. A line sold by weight (or unpacked
        /// by weight) is price times net weight, any other price times count. Example: 12.5 × (10
        /// − 0.5) = 118.75.
        /// </summary>
        public decimal TotalMoney
        {
            get
            {
                // Unpack is checked first, so an unpack line is never priced by NetWeight, even if
                // IsSaleByWeight is set.
                if (PendingSaleProduct.IsUnpack)
                {
                    // Unpack lines carry no peel, so ProductWeight is used as it is. Example:
                    // unpacked by weight, 2.4 at 10 gives 24; unpacked by package, 3 at 5 gives
                    // 15.
                    return MathCalculateUtil.Round(ProductPrice * (PendingSaleProduct.UnpackByWeight ? ProductWeight : ProductCount), 2);
                }

                // A line that is only supplied by weight still falls to the count branch, even
                // though ShowWeightInput gives it a weight box.
                if (PendingSaleProduct.IsSaleByWeight == true)
                {
                    return MathCalculateUtil.Round(ProductPrice * NetWeight, 2);
                }

                return MathCalculateUtil.Round(ProductPrice * ProductCount, 2);
            }
        }

        /// <summary>
        /// A line unpacked by weight has no count to edit.
        /// </summary>
        public bool ShowCountInput
        {
            // True for every line except one unpacked by weight.
            get { return !PendingSaleProduct.UnpackByWeight; }
        }

        /// <summary>
        /// Weight is edited for lines sold or supplied by weight and for lines unpacked by weight.
        /// </summary>
        public bool ShowWeightInput
        {
            get
            {
                // Unpack is tested first, so IsSaleByWeight and IsSupplyByWeight have no effect
                // for an unpack line.
                if (PendingSaleProduct.IsUnpack)
                {
                    return PendingSaleProduct.UnpackByWeight;
                }

                return PendingSaleProduct.IsSaleByWeight == true || PendingSaleProduct.IsSupplyByWeight == true;
            }
        }

        public string ProductCountAsString
        {
            get { return _productCountAsString; }
            set
            {
                // Setting the same text again returns early, so the cascade and the notice run
                // only on a real change.
                if (_productCountAsString == value)
                {
                    return;
                }

                // Convert.ToDecimal below parses whatever InputCheck.MakeDoubleValue returns and
                // throws on text it cannot read.
                value = InputCheck.MakeDoubleValue(value);

                var thisCount = 0M;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    thisCount = Convert.ToDecimal(value);
                    // Example: a parsed 123456 stores 99999 and rewrites the text to 99999, so the
                    // box shows the capped value.
                    if (thisCount > MaxCount)
                    {
                        thisCount = MaxCount;
                        value = MathCalculateUtil.ToString(thisCount, "0.##");
                    }
                }

                // Blank text stores a count of 0.
                _productCountAsString = value;
                ProductCount = thisCount;

                // Peel, basket and extra counts follow the whole count, as in SaleProductModel.
                var followCount = "";
                if (!string.IsNullOrWhiteSpace(value))
                {
                    // Example: a count of 3.7 gives peel, basket and extra counts of 3, and a
                    // blank count blanks them. The floor always yields whole-number text, which
                    // their Convert.ToInt32 parse accepts.
                    followCount = Convert.ToString(Convert.ToInt32(Math.Floor(thisCount)));
                }

                // A deduction whose flag is off keeps its current count, which the flag setter
                // cleared when the flag was turned off.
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

                // The count's own notice goes out after the notices of the counts it changed.
                OnPropertyChanged("ProductCountAsString");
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
                    // Example: a parsed 123456.7 becomes 99999.9 in both number and text; the
                    // weight changes no other count.
                    if (thisWeight > MaxWeight)
                    {
                        thisWeight = MaxWeight;
                        value = MathCalculateUtil.ToString(thisWeight, "0.##");
                    }
                }

                ProductWeight = thisWeight;
                _productWeightAsString = value;
                OnPropertyChanged("ProductWeightAsString");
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

                // Example: with MaxPrice 8.8, a parsed 9 stores 8.8 and shows 8.8; blank text
                // stores 0.
                var thisPrice = 0M;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    thisPrice = Convert.ToDecimal(value);
                    if (thisPrice > MaxPrice)
                    {
                        // The text is replaced by the capped value so the box shows what applies.
                        thisPrice = MaxPrice;
                        value = Convert.ToString(MaxPrice);
                    }
                }

                ProductPrice = thisPrice;
                _productPriceAsString = value;
                OnPropertyChanged("ProductPriceAsString");
            }
        }

        public bool PeelFlag
        {
            get { return _peelFlag; }
            set
            {
                // There is no equality check here, so every set raises PeelFlag's notice. Turning
                // peel on does not refill the count from ProductCount; it stays as it was until
                // ProductCountAsString or PeelCountAsString is set again.
                _peelFlag = value;
                OnPropertyChanged("PeelFlag");
                // Turning a deduction off clears its count, so the row's count box changes text
                // and the window recounts its totals.
                if (!value)
                {
                    PeelCountAsString = "";
                }
            }
        }

        public bool BasketFlag
        {
            get { return _basketFlag; }
            set
            {
                _basketFlag = value;
                OnPropertyChanged("BasketFlag");
                // Same rule as PeelFlag: turning it off clears the basket count, and turning it on
                // leaves the count unchanged.
                if (!value)
                {
                    BasketCountAsString = "";
                }
            }
        }

        public bool ExtraFlag
        {
            get { return _extraFlag; }
            set
            {
                _extraFlag = value;
                OnPropertyChanged("ExtraFlag");
                // Same as BasketFlag, applied to the extra count.
                if (!value)
                {
                    ExtraCountAsString = "";
                }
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

                // Convert.ToInt32 throws on non-integer text. Peel counts are capped at 9999,
                // basket and extra counts at 99999.
                var thisCount = 0;
                // No MakeDoubleValue is applied here, unlike the decimal inputs. Example: 12000
                // stores 9999 and rewrites the text; blank stores 0.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    thisCount = Convert.ToInt32(value);
                    if (thisCount > 9999)
                    {
                        thisCount = 9999;
                        value = Convert.ToString(thisCount);
                    }
                }

                // The text is stored after capping, so the box and PeelCount agree.
                _peelCountAsString = value;
                PeelCount = thisCount;
                OnPropertyChanged("PeelCountAsString");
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
                // ParseCapped may rewrite value, so the text is stored after the call and shows
                // the cap when one applied.
                UnitPeelWeight = ParseCapped(ref value);
                _unitPeelWeightAsString = value;
                OnPropertyChanged("UnitPeelWeightAsString");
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
                    // Example: 123456 baskets store 99999 with the text rewritten; text such as
                    // 2.5 makes Convert.ToInt32 throw.
                    thisCount = Convert.ToInt32(value);
                    if (thisCount > 99999)
                    {
                        thisCount = 99999;
                        value = Convert.ToString(thisCount);
                    }
                }

                _basketCountAsString = value;
                BasketCount = thisCount;
                OnPropertyChanged("BasketCountAsString");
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
                // Same ParseCapped rule as the unit peel weight: 12345 stores 9999.99.
                UnitBasketPrice = ParseCapped(ref value);
                _unitBasketPriceAsString = value;
                OnPropertyChanged("UnitBasketPriceAsString");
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
                    // Same 99999 cap as the basket count; the count setter's cascade always passes
                    // whole-number text here.
                    thisCount = Convert.ToInt32(value);
                    if (thisCount > 99999)
                    {
                        thisCount = 99999;
                        value = Convert.ToString(thisCount);
                    }
                }

                _extraCountAsString = value;
                ExtraCount = thisCount;
                OnPropertyChanged("ExtraCountAsString");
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
                // The extra price shares the 9999.99 cap of the unit inputs, not MaxPrice.
                ExtraPrice = ParseCapped(ref value);
                _extraPriceAsString = value;
                OnPropertyChanged("ExtraPriceAsString");
            }
        }

        /// <summary>
        /// Unit weights and unit prices: blank is 0, and anything above 9999.99 is capped with the
        /// text rewritten to the cap.
        /// </summary>
        private static decimal ParseCapped(ref string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return 0;
            }

            // Convert.ToDecimal throws on text it cannot parse. Example: 12345 returns 9999.99 and
            // sets value to 9999.99 for the caller's text.
            var thisValue = Convert.ToDecimal(value);
            if (thisValue > 9999.99M)
            {
                thisValue = 9999.99M;
                value = Convert.ToString(9999.99M);
            }

            return thisValue;
        }
    }
}
