/*
 * Property bag for a summary: a record count, product count and weight held as preformatted
 * strings, and decimal money amounts. Nothing here computes or checks them.
 */
namespace BririRia.common.model
{
    public class DzSummaryInfo
    {
        public long Count { get; set; }

        /// <summary>
        /// Count and weight are text, not numbers, so any arithmetic on them must happen before
        /// they are stored here.
        /// </summary>
        public string ProductCountAsString { get; set; }
        public string ProductWeightAsString { get; set; }
        public decimal ProductMoney { get; set; }

        public string ExtraName { get; set; }
        public decimal ExtraMoney { get; set; }

        public string SyInfo { get; set; }
        public string TyInfo { get; set; }
        public decimal ZcMoney { get; set; }
        public decimal QkMoney { get; set; }
        public decimal TotalMoney { get; set; }
        public decimal LjMoney { get; set; }
    }
}
