/*
 * Extends a product with the result of an inventory count. Setting InventoryAfter compares the new
 * value with the stored count or weight, depending on how the product is supplied, and keeps a
 * widget string only when they differ. That string drives ShowIcon and InventoryAfterAsString, and
 * change notifications refresh any bound views.
 */
using System;
using System.Collections.Generic;
using BririRia.common.utils;
using BririRia.product.model;

namespace BririRia.inventory.model
{
    public class InventoryProduct : Product
    {
        public bool ShowIcon
        {
            get{
                if (string.IsNullOrWhiteSpace(this.AfterCountInWidget))
                {
                    return false;
                }
                return true;
            }
        }

        private decimal? _inventoryAfter;
        public decimal? InventoryAfter
        {
            get { return _inventoryAfter; }
            set
            {
                _inventoryAfter = value;
                // Package supply compares against InventoryCount and weight supply against
                // InventoryWeight, with nulls read as zero; for example, after 7 with count 5
                // gives "7", and after 5 gives "". If neither flag is true, the widget string
                // keeps its previous value.
                if (IsSupplyByPackage == true)
                {
                    if (_inventoryAfter.GetValueOrDefault() != InventoryCount.GetValueOrDefault())
                    {
                        AfterCountInWidget = Convert.ToString(_inventoryAfter);
                    }
                    else
                    {
                        AfterCountInWidget = "";
                    }
                }
                else if (IsSupplyByWeight == true)
                {
                    if (_inventoryAfter.GetValueOrDefault() != InventoryWeight.GetValueOrDefault())
                    {
                        AfterCountInWidget = Convert.ToString(_inventoryAfter);
                    }
                    else
                    {
                        AfterCountInWidget = "";
                    }
                }

                // These computed properties read InventoryAfter or the widget string, so they have
                // to be notified by name.
                OnPropertyChanged("InventoryAfterAsString");
                OnPropertyChanged("SubValueAsString");
                OnPropertyChanged("ShowIcon");
            }
        }

        private string AfterCountInWidget { get; set; }

        public string InventoryAfterAsString
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(AfterCountInWidget))
                {
                    return MathCalculateUtil.ToString(InventoryAfter,"0.##");
                }
                return "";
            }
        }

        public string SubValueAsString
        {
            get {
                // Subtracts the weight for weight-supplied products and the count otherwise; for
                // example, after 3.5 with weight 5 gives "-1.5".
                return MathCalculateUtil.ToString(InventoryAfter.GetValueOrDefault() - (this.IsSupplyByWeight.GetValueOrDefault() ? this.InventoryWeight.GetValueOrDefault() : this.InventoryCount.GetValueOrDefault()), "0.##");
            }
        }
    }
}
