/*
 * Exercises the crate-document models through their public properties. ModifiableBasketItem wraps
 * a BasketItem and exposes count and price both as text and as numbers. BasketItem and Basket
 * derive labels and pay text from the sign of a count, a type code or a pay list. Each test builds
 * its own object, so no state is shared between tests.
 */
using System.Collections.Generic;
using BririRia.basket.model;
using BririRia.pay.model;
using Xunit;

namespace BririRia.Tests
{
    /// <summary>
    /// Crates: the editable lines of a crate document and the deposit/return labels and pay text.
    /// </summary>
    public class BasketTests
    {
        [Fact]
        public void AReturnLineIsEditedAsAPositiveCount()
        {
            // A count of -4 at 1.5 opens as 4 in both the text and the number, and the total is 4
            // × 1.5 = 6. Once the price becomes 2, the total follows as 4 × 2 = 8.
            var item = new ModifiableBasketItem(new BasketItem {BasketCount = -4, UnitBasketPrice = 1.5M});
            Assert.Equal("4", item.CountAsString);
            Assert.Equal(4, item.Count);
            Assert.Equal(6M, item.TotalMoney);

            item.PriceAsString = "2";
            Assert.Equal(8M, item.TotalMoney);
        }

        [Fact]
        public void CountAndPriceAreCappedAndABlankCountZeroesTheMoney()
        {
            var item = new ModifiableBasketItem(new BasketItem {BasketCount = 1, UnitBasketPrice = 1});
            // A typed count above 99999 and a typed price above 9999.99 are clamped, and the text
            // reads back the clamped value rather than what was typed.
            item.CountAsString = "100000";
            Assert.Equal(99999, item.Count);
            Assert.Equal("99999", item.CountAsString);
            item.PriceAsString = "10000";
            Assert.Equal(9999.99M, item.Price);
            Assert.Equal("9999.99", item.PriceAsString);

            // Blanking the count keeps the total at 0 even after a new price is typed, so a blank
            // count acts as zero rather than keeping the last value.
            item.CountAsString = "";
            Assert.Equal(0M, item.TotalMoney);
            item.PriceAsString = "3";
            Assert.Equal(0M, item.TotalMoney);
        }

        [Theory]
        [InlineData(3, "押筐", "SY")]
        [InlineData(-3, "来筐", "TY")]
        [InlineData(0, "", "")]
        public void TheSignOfTheCountTellsDepositFromReturn(int count, string name, string type)
        {
            // A positive count gives the first label and SY, a negative count gives the second
            // label and TY, and zero gives empty strings for both.
            var item = new BasketItem {BasketCount = count};
            Assert.Equal(name, item.BasketName);
            Assert.Equal(type, item.DocumentType);
        }

        [Theory]
        [InlineData("SY", "收押金")]
        [InlineData("XSSY", "收押金")]
        [InlineData("TY", "退押金")]
        [InlineData("XTTY", "退押金")]
        [InlineData("XS", "")]
        public void DocumentLabelOfACrateDocument(string type, string expected)
        {
            // SY and XSSY map to one label and TY and XTTY to the other, while the sale type XS
            // has no label.
            Assert.Equal(expected, new Basket {DocumentType = type}.DocumentTypeAsString);
        }

        [Fact]
        public void PayTextOfACrateDocument()
        {
            // Amounts appear as absolute values with two decimals, joined with + in pay-list
            // order. A PayModes string holding only YH codes gives an empty text.
            var basket = new Basket
            {
                PayList = new List<Pay> {new Pay {PayMode = "YE", Money = -20}, new Pay {PayMode = "XJ", Money = 5}}
            };
            Assert.Equal("充值卡20.00+现金5.00", basket.ZFFS);
            Assert.Equal("充值卡+现金", basket.ZFFSWithoutMoney);
            Assert.Equal("", new Basket {PayModes = "YH,YH"}.ZFFS);
        }
    }
}
