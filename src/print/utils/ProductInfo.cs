/*
 * Carries the product lists and summary texts that print builders fill for one slip; the five
 * lists are readonly and start empty, so callers add to them but cannot replace them, while every
 * string property starts null and IsGd starts false.
 */
using System.Collections.Generic;
using BririRia.print.model;

namespace BririRia.print.utils
{
    public class ProductInfo
    {
        public readonly List<PrintProduct> PrintProductList = new List<PrintProduct>();
        public readonly List<PrintProduct> PrintBasketList = new List<PrintProduct>();
        public readonly List<PrintProduct> PrintBasketList2 = new List<PrintProduct>();
        public readonly List<PrintProduct> PrintZcList = new List<PrintProduct>();
        public readonly List<PrintProduct> PrintExtraList = new List<PrintProduct>();
        public ZfBzInfo ZfBzInfo { get; set; }
        public string ProductSummary { get; set; }
        public string BasketSummary { get; set; }
        public string SummaryInfo { get; set; }
        public string ExtraAndZcInfo { get; set; }
        public bool IsGd { get; set; }
    }
}
