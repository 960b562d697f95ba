/*
 * Holds the edit state for one line of a purchase being entered. It wraps a SupplyProduct, keeps
 * the text of the count, weight and price boxes alongside their parsed decimals, and recomputes
 * TotalMoney when the count or price changes. What ProductCount holds depends on the product: for
 * a line by package it is the number of pieces, and the weight is entered separately; for a line
 * by weight, the count box carries the weight. Each text setter cleans its input through
 * InputCheck.MakeDoubleValue and caps the value. PostSupply.FromLines later reads the decimals and
 * TotalMoney from these lines.
 */
using BririRia.common;
using BririRia.common.model;
using BririRia.common.utils;
using System;
using System.Collections.Generic;

namespace BririRia.supply.model
{
    public class ModifiableSupplyProduct : NotifyPropertyChangedModel
    {
        private string _productCountAsString;
        private string _productWeightAsString;
        private string _productPriceAsString;
        private decimal _totalMoney;

        public SupplyProduct SupplyProduct { get; set; }

        public ModifiableSupplyProduct(SupplyProduct supplyProduct)
        {
            SupplyProduct = supplyProduct;
            // The total starts from the stored SupplyMoney, not from count times price, so a saved
            // line keeps its figure until the count or the price is edited.
            _totalMoney = supplyProduct.SupplyMoney.GetValueOrDefault();
            // When neither the package flag nor the weight flag is set, ProductCount stays 0 and
            // only the price is loaded.
            if (supplyProduct.IsSupplyByPackage.GetValueOrDefault())
            {
                ProductCount = supplyProduct.ProductCount.GetValueOrDefault();
                ProductWeight = supplyProduct.SupplyWeight.GetValueOrDefault();
                // A zero weight shows an empty box rather than a zero.
                if (ProductWeight == 0)
                {
                    _productWeightAsString = "";
                }
                else
                {
                    _productWeightAsString = MathCalculateUtil.ToString(ProductWeight, "0.##");
                }
            }
            else if (supplyProduct.IsSupplyByWeight.GetValueOrDefault())
            {
                ProductCount = supplyProduct.SupplyWeight.GetValueOrDefault();
            }
            ProductPrice = supplyProduct.SupplyPrice.GetValueOrDefault();

            // The count text uses the "0.##" format and the price text is rounded to 2 places, so
            // the boxes open with those forms.
            _productCountAsString = MathCalculateUtil.ToString(ProductCount, "0.##");
            _productPriceAsString = MathCalculateUtil.RoundAsStringWithDecimalExactly(ProductPrice, 2);
        }

        public string ProductWeightAsString
        {
            get
            {
                return _productWeightAsString;
            }
            set
            {
                // Changing the weight never touches TotalMoney, because the total is count times
                // price only.
                value = InputCheck.MakeDoubleValue(value);
                if (string.IsNullOrWhiteSpace(value))
                {
                    ProductWeight = 0;
                }
                else
                {
                    decimal val = Convert.ToDecimal(value);
                    // Values above 999999 are cut to 999999, and the box then shows the cut value
                    // instead of what was typed.
                    if (val > 999999)
                    {
                        val = 999999;
                        value = Convert.ToString(val);
                    }
                    ProductWeight = val;

                }
                _productWeightAsString = value;
                OnPropertyChanged("ProductWeightAsString");
            }
        }

        public string ProductCountAsString
        {
            get
            {
                return _productCountAsString;
            }
            set
            {
                value = InputCheck.MakeDoubleValue(value);
                if (string.IsNullOrWhiteSpace(value))
                {
                    ProductCount = 0;
                    // Clearing the count also clears the total, since nothing remains to multiply.
                    TotalMoney = 0;
                }
                else
                {
                    decimal val = Convert.ToDecimal(value);
                    if (val > 999999)
                    {
                        val = 999999;
                        value = MathCalculateUtil.ToString(val, "0.##");
                    }

                    ProductCount = val;
                    // e.g. a count of 3 at a price of 2.335 gives 7.005, handed to the rounding
                    // helper with 2 places.
                    TotalMoney = MathCalculateUtil.Round(val * ProductPrice, 2);
                }
                _productCountAsString = value;
                OnPropertyChanged("ProductCountAsString");
            }
        }

        public string ProductPriceAsString
        {
            get
            {
                return _productPriceAsString;
            }
            set
            {
                // Unlike the count and weight setters, an unchanged text returns early and raises
                // no notification.
                if (_productPriceAsString == value)
                    return;
                if (string.IsNullOrWhiteSpace(value))
                {
                    ProductPrice = 0;
                    TotalMoney = 0;
                }
                else
                {
                    // Emptiness is checked before cleaning, so input that MakeDoubleValue turns
                    // empty falls through to a price of 0 while the box keeps the cleaned text.
                    value = InputCheck.MakeDoubleValue(value);
                    decimal dValue = 0;
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        dValue = Convert.ToDecimal(value);
                        // Prices above 9999.99 are cut to 9999.99, and the box shows that cap.
                        if (dValue > 9999.99M)
                        {
                            dValue = 9999.99M;
                            value = "9999.99";
                        }
                    }
                    
                    ProductPrice = dValue;
                    TotalMoney = MathCalculateUtil.Round(dValue * ProductCount, 2);
                }

                _productPriceAsString = value;
                OnPropertyChanged("ProductPriceAsString");
            }
        }

        /// <summary>
        /// These three decimals can only be changed through the constructor and the text setters
        /// above, which keeps them in step with the box texts.
        /// </summary>
        public decimal ProductPrice { get; private set; }
        public decimal ProductCount { get; private set; }
        public decimal ProductWeight { get; private set; }
        /// <summary>
        /// TotalMoney has a public setter, so a caller can overwrite it; the next change to the
        /// count or the price recomputes it.
        /// </summary>
        public decimal TotalMoney
        {
            get { return _totalMoney; }
            set
            {
                _totalMoney = value;
                OnPropertyChanged("TotalMoney");
            }
        }

        /// <summary>
        /// A line by package asks for a price per piece; any other line, or a missing
        /// SupplyProduct, gets the plain price hint.
        /// </summary>
        public string ProductPriceHolder
        {
            get
            {
                if (SupplyProduct != null)
                {
                    if (!SupplyProduct.IsSupplyByPackage.GetValueOrDefault())
                    {
                        return "填写单价";
                    }
                    return "填写件单价";
                }
                return "填写单价";
            }
        }

        
    }
}
