/*
 * Holds one inventory product's name, its quantity before the change and an editable after-value
 * text for a popup. The after-value raises a change notification when it is edited.
 */
using System.Collections.Generic;
using BririRia.common;
using BririRia.common.model;
using BririRia.inventory.model;

namespace BririRia.confirm.window
{
    class InventoryPopupModel : NotifyPropertyChangedModel
    {
        public InventoryPopupModel(InventoryProduct inventoryProduct)
        {
            _afterAsString = inventoryProduct.InventoryAfterAsString;
            // Only a true package flag selects the package count; any other flag value uses the
            // weight instead.
            if (inventoryProduct.IsSupplyByPackage == true)
            {
                BeforeCount = inventoryProduct.InventoryCount.GetValueOrDefault();
            }
            else
            {
                // GetValueOrDefault turns a missing count or weight into 0.
                BeforeCount = inventoryProduct.InventoryWeight.GetValueOrDefault();
            }
            ProductName = inventoryProduct.ProductName;
        }

        public decimal BeforeCount
        {
            get;
            private set;
        }

        public string ProductName
        {
            get;
            private set;
        }

        private string _afterAsString;

        public string AfterAsString
        {
            get { return _afterAsString; }
            set
            {
                // The comparison uses the raw input, but the text stored and announced is the one
                // returned by MakeDoubleValue.
                if (_afterAsString == value)
                    return;
                value = InputCheck.MakeDoubleValue(value);
                _afterAsString = value;
                OnPropertyChanged();
            }
        }
    }
}
