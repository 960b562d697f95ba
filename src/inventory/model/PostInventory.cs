/*
 * Groups a description with the per-product inventory items being posted.
 */
using System.Collections.Generic;

namespace BririRia.inventory.model
{
    public class PostInventory
    {
        public string Description { get; set; }

        public List<PostInventoryItem> ProductList { get; set; }
    }
}
