/*
 * Holds the editable per-package and per-weight prices of one Product, each as a decimal and as
 * the text shown for editing. The constructor seeds both forms from the product. The text setters
 * parse what the user types, cap it and write the decimal, so the two forms stay in step after
 * each edit. Nothing in this class writes back to the Product.
 */
using BririRia.common;
using BririRia.common.model;
using BririRia.common.utils;
using System;
using System.Collections.Generic;

namespace BririRia.product.model
{
    /// <summary>
    /// 售价类型实体
    /// </summary>
    public class SalePriceModel : NotifyPropertyChangedModel
    {
        public SalePriceModel(Product product)
        {
            Product = product;

            // GetValueOrDefault makes null count as 0, so a missing or zero price leaves the text
            // null and the decimal 0. The backing field is set directly, so no notification fires.
            if (product.PackagePrice.GetValueOrDefault() != 0)
            {
                _packagePriceAsString = product.PackagePrice.GetValueOrDefault().RoundAsStringWithDecimalExactly(2);
                PackagePrice = product.PackagePrice.GetValueOrDefault();
            }

            if (product.WeightPrice.GetValueOrDefault() != 0)
            {
                _weightPriceAsString = product.WeightPrice.GetValueOrDefault().RoundAsStringWithDecimalExactly(2);
                WeightPrice = product.WeightPrice.GetValueOrDefault();
            }
        }

        public Product Product { get; private set; }

        /// <summary>
        /// 按包价
        /// </summary>
        public decimal PackagePrice { get; private set; }

        /// <summary>
        /// 按斤售价
        /// </summary>
        public decimal WeightPrice { get; private set; }

        private string _packagePriceAsString;

        public string PackagePriceAsString
        {
            get => _packagePriceAsString;
            set
            {
                // Blank or whitespace text sets the price to 0 but is stored as typed.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    value = InputCheck.MakeDoubleValue(value);
                    decimal doubleValue = Convert.ToDecimal(value);
                    // Only an upper cap applies. For example, 12345 becomes 9999.99 and the stored
                    // text is replaced with the capped value, while anything at or below the cap
                    // passes through unchanged.
                    if (doubleValue > 9999.99M)
                    {
                        doubleValue = 9999.99M;
                        value = 9999.99M.RoundAsStringWithDecimalExactly(2);
                    }

                    PackagePrice = doubleValue;
                }
                else
                {
                    PackagePrice = 0;
                }

                _packagePriceAsString = value;
                OnPropertyChanged(nameof(PackagePriceAsString));
            }
        }

        private string _weightPriceAsString;

        public string WeightPriceAsString
        {
            get => _weightPriceAsString;
            set
            {
                // Uses the same parsing and cap as PackagePriceAsString, applied to WeightPrice.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    value = InputCheck.MakeDoubleValue(value);
                    decimal doubleValue = Convert.ToDecimal(value);
                    if (doubleValue > 9999.99M)
                    {
                        doubleValue = 9999.99M;
                        value = 9999.99M.RoundAsStringWithDecimalExactly(2);
                    }
                    WeightPrice = doubleValue;
                }
                else
                {
                    WeightPrice = 0;
                }

                _weightPriceAsString = value;
                OnPropertyChanged(nameof(WeightPriceAsString));
            }
        }
    }
}
