/*
 * Data for one inventory count record: its code, its total changed count and profit or loss, the
 * employee who made it, and its per-product line items.
 */
using System;
using System.Collections.Generic;
using BririRia.common.model;

namespace BririRia.inventory.model {
    public class Inventory : OrderBaseModel {
        public String Id { get;set; }
        public String InventoryCode { get; set; }
        public Decimal? ChangedCount { get; set; }
        public Decimal? ProfitLoss { get; set; }
        public List<InventoryItem> ProductList { get; set; }
        public String EmployeeName { get; set; }
        public String EmployeeCode { get; set; }
    }
}
