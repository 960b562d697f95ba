/*
 * Holds one product's inventory before and after counting, keyed by product id.
 */
namespace BririRia.inventory.model
{
    public class PostInventoryItem
    {
        public string ProductId { get; set; }

        public decimal? InventoryBefore { get; set; }

        public decimal? InventoryAfter { get; set; }
    }
}
