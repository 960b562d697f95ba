namespace BririRia.settings.model
{
    /// <summary>
    /// A product's sale mode as stored in SaleMode (int): 1 sells by weight with the count beside
    /// it, 2 sells by the piece (see Product.SaleModeAsString: 称重价 / 按件价).
    /// </summary>
    public enum SaleMode
    {
        WeightProductCountAndWeight = 1,
        ProductCount = 2
    }
}
