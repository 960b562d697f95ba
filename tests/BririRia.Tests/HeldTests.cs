/*
 * Tests the editing rules of ModifiablePendingSaleProduct, which wraps a held PendingSaleProduct.
 * As its text properties are set, it recomputes gross and net weight, the deductions and the
 * totals. The second constructor argument turns on free pricing, which lets a typed price rise
 * above the held price. ByWeightLine builds a fresh line for each test, so edits never carry over
 * between tests.
 */
using BririRia.pending.model;
using Xunit;

namespace BririRia.Tests
{
    /// <summary>
    /// Edit rules of a held line in PendingSaleOrderWindow (ModifiablePendingSaleProduct).
    /// </summary>
    public class HeldTests
    {
        /// <summary>
        /// The stored PeelWeight, BasketMoney and ExtraMoney already equal count times unit value,
        /// so the line opens in a consistent state.
        /// </summary>
        private static PendingSaleProduct ByWeightLine()
        {
            // Sold by weight: net 9.5 at 12.00 with 2 peels of 0.25, 2 crates at 5 and 2 extras
            // at 1.5.
            return new PendingSaleProduct
            {
                SaleMode = 1, SupplyMode = 2, ProductCount = 2, ProductWeight = 9.5m, ProductPrice = 12.00m,
                PeelFlag = 1, PeelCount = 2, UnitPeelWeight = 0.25m, PeelWeight = 0.5m,
                BasketFlag = 1, BasketCount = 2, UnitBasketPrice = 5m, BasketMoney = 10m,
                ExtraFlag = 1, ExtraCount = 2, ExtraPrice = 1.5m, ExtraMoney = 3m
            };
        }

        [Fact]
        public void HeldLineOpensWithItsGrossWeightAndAmounts()
        {
            // The text shows the gross weight, 9.5 + 0.5 = 10, while the total uses the net
            // weight: 9.5 × 12 = 114.
            var line = new ModifiablePendingSaleProduct(ByWeightLine(), false);

            Assert.Equal("10", line.ProductWeightAsString);
            Assert.Equal(9.5m, line.NetWeight);
            Assert.Equal(114m, line.TotalMoney);
            Assert.Equal(10m, line.BasketMoney);
            Assert.Equal(3m, line.ExtraMoney);
            Assert.True(line.ShowWeightInput);
        }

        [Fact]
        public void CountLeadsPeelBasketAndExtraCounts()
        {
            var line = new ModifiablePendingSaleProduct(ByWeightLine(), false);

            // The count keeps 3.7 as typed, but the peel, crate and extra counts follow only its
            // whole part, 3. That gives peel 3 × 0.25 = 0.75, crates 3 × 5 = 15 and extras 3 × 1.5
            // = 4.5. The gross stays 10, so net becomes 9.25 and the total 9.25 × 12 = 111.
            line.ProductCountAsString = "3.7";

            Assert.Equal(3.7m, line.ProductCount);
            Assert.Equal("3", line.PeelCountAsString);
            Assert.Equal(0.75m, line.PeelWeight);
            Assert.Equal(15m, line.BasketMoney);
            Assert.Equal(4.5m, line.ExtraMoney);
            // By weight: the count does not move the money, the net weight does.
            Assert.Equal(111m, line.TotalMoney);
        }

        [Fact]
        public void TurningADeductionOffClearsItsCountAndAmount()
        {
            // With every deduction off, nothing is taken from the gross 10. The total becomes 10 ×
            // 12 = 120, and crate and extra money drop to 0.
            var line = new ModifiablePendingSaleProduct(ByWeightLine(), false);

            line.PeelFlag = false;
            line.BasketFlag = false;
            line.ExtraFlag = false;

            Assert.Equal("", line.PeelCountAsString);
            Assert.Equal("", line.BasketCountAsString);
            Assert.Equal("", line.ExtraCountAsString);
            Assert.Equal(10m, line.NetWeight);
            Assert.Equal(120m, line.TotalMoney);
            Assert.Equal(0m, line.BasketMoney);
            Assert.Equal(0m, line.ExtraMoney);
        }

        [Theory]
        [InlineData(false, 12.00, "13", 12.00, "12")]
        [InlineData(false, 12.00, "11.5", 11.5, "11.5")]
        [InlineData(true, 12.00, "13", 13, "13")]
        [InlineData(false, 0, "13", 13, "13")]
        [InlineData(true, 12.00, "12345", 9999.99, "9999.99")]
        [InlineData(false, 12.00, "1a.2.3", 1.23, "1.23")]
        public void PriceAboveTheHeldPriceNeedsFreePricing(bool allowFreePrice, double heldPrice, string typed,
            double expectedPrice, string expectedText)
        {
            // SaleMode 2 prices by count, so the total is price × 2. Without free pricing, a typed
            // price above the held 12 falls back to 12, while a lower price is kept. A held price
            // of 0 lets any price through. The 9999.99 cap and the digit cleaning apply in every
            // case.
            var line = new ModifiablePendingSaleProduct(
                new PendingSaleProduct { SaleMode = 2, ProductCount = 2, ProductPrice = (decimal)heldPrice }, allowFreePrice);

            line.ProductPriceAsString = typed;

            Assert.Equal((decimal)expectedPrice, line.ProductPrice);
            Assert.Equal(expectedText, line.ProductPriceAsString);
            Assert.Equal((decimal)expectedPrice * 2, line.TotalMoney);
        }

        [Fact]
        public void EntriesAreCappedAndBlankMeansZero()
        {
            var line = new ModifiablePendingSaleProduct(ByWeightLine(), true);

            // Each entry has its own cap: count 99999, weight 99999.9, peel count 9999 and crate
            // price 9999.99.
            line.ProductCountAsString = "123456";
            line.ProductWeightAsString = "123456";
            line.PeelCountAsString = "12345";
            line.UnitBasketPriceAsString = "12345";

            Assert.Equal("99999", line.ProductCountAsString);
            Assert.Equal(99999.9m, line.ProductWeight);
            Assert.Equal(9999, line.PeelCount);
            Assert.Equal(9999.99m, line.UnitBasketPrice);

            // A blank weight sets the number to 0 rather than keeping the previous value.
            line.ProductWeightAsString = "";
            Assert.Equal(0m, line.ProductWeight);
        }

        [Theory]
        [InlineData(21, "2.5", 10)]
        [InlineData(22, "3", 12)]
        public void UnpackLineEditsItsUnpackCountByMode(int unpackMode, string unpackCountText, double expectedMoney)
        {
            // On an unpack line, peel is forced off even though the data has PeelFlag 1. Mode 21
            // edits the quantity through the weight box and mode 22 through the count box. Either
            // way the total is price × typed value: 4 × 2.5 = 10 and 4 × 3 = 12.
            var line = new ModifiablePendingSaleProduct(new PendingSaleProduct
            {
                UnpackFlag = 1, UnpackMode = unpackMode, UnpackCount = 1, ProductPrice = 4, SaleMode = 2, PeelFlag = 1
            }, false);

            Assert.False(line.PeelFlag);
            Assert.Equal(unpackMode == 22, line.ShowCountInput);
            Assert.Equal(unpackMode == 21, line.ShowWeightInput);

            if (unpackMode == 21) line.ProductWeightAsString = unpackCountText;
            else line.ProductCountAsString = unpackCountText;

            Assert.Equal((decimal)expectedMoney, line.TotalMoney);
        }
    }
}
