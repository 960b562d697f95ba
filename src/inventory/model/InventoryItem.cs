/*
 * One line of an inventory record, holding a product's counts before and after, the change, the
 * profit or loss, and a unit chosen by supply mode.
 */
using System;
using BririRia.tenant.model;

namespace BririRia.inventory.model {
    public class InventoryItem{
        public String Id { get; set; }
        public Int32? Px { get; set; }
        public String InventoryId { get; set; }
        public String ProductId { get; set; }
        public decimal? InventoryBefore { get; set; }
        public decimal? InventoryAfter { get; set; }
        public decimal? ChangedCount { get; set; }
        public decimal? ProfitLoss { get; set; }
        public String ProductCode { get; set; }
        public String ProductName { get; set; }
        public int? SupplyMode { get; set; }
        private string _unit = null;

        public string Unit {
            get {
                // A non-null unit is cached; SupplyMode 2 gives the piece unit and 1 the tenant's
                // weight unit, while any other value leaves it null, so it is worked out again on
                // each read.
                if (_unit != null) {
                    return _unit;
                }
                switch (SupplyMode) {
                    case 2:
                        _unit = "件";
                        break;
                    case 1:
                        _unit = BririRia.tenant.model.TenantConfig.GetProductWeightUnit();
                        break;
                }
                return _unit;
            }
        }
    }
}
