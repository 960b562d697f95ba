/*
 * Tests the history models without storage. Sale derives its pay text and whether it has anything
 * besides goods. DzSale wraps a Sale with the settlement figures shown in a list.
 * ModifiableSaleProduct edits a posted line against its Product, and SaleProduct computes its own
 * sale money. The third ModifiableSaleProduct argument decides whether stock may go negative, and
 * the fourth is true throughout.
 */
using System.Collections.Generic;
using BririRia.pay.model;
using BririRia.product.model;
using BririRia.sale.model;
using BririRia.vip.model;
using Xunit;

namespace BririRia.Tests
{
    /// <summary>
    /// Sales history: the pay text and summary of a sale, the settlement state of a listed sale,
    /// and the editable lines of a posted sale (SaleOrderPage's edit mode).
    /// </summary>
    public class HistoryTests
    {
        /// <summary>
        /// Shorthand for a Pay with a mode code and an amount.
        /// </summary>
        private static Pay P(string mode, decimal money) => new Pay {PayMode = mode, Money = money};

        [Fact]
        public void PayTextOfASaleDropsRoundingOffAndShowsSplitAmounts()
        {
            // A YH entry is dropped from the text when other modes exist. With two real modes each
            // amount is shown as an absolute value, but a single real mode shows only its name.
            // PayModes alone gives names without amounts, YH on its own shows its label, and an
            // empty Sale gives an empty text.
            Assert.Equal("现金", new Sale {PayList = new List<Pay> {P("XJ", 30), P("YH", 0.5M)}}.ZFFS);
            Assert.Equal("现金12.50+微支付30.00", new Sale {PayList = new List<Pay> {P("XJ", -12.5M), P("WZF", 30)}}.ZFFS);
            Assert.Equal("现金+支付宝", new Sale {PayModes = "XJ,YH,ZFB"}.ZFFS);
            Assert.Equal("抹零", new Sale {PayModes = "YH"}.ZFFS);
            Assert.Equal("", new Sale().ZFFS);
        }

        [Fact]
        public void OthersAreCratesExtrasOrExpensesBesideTheGoods()
        {
            // Zero expense money beside positive sale money means no others. Any nonzero
            // crate-return or extra money, even a negative one, counts as others.
            Assert.False(new Sale {SaleMoney = 100, SzTotalMoney = 0}.HasOthers);
            Assert.True(new Sale {BackBasketMoney = -5}.HasOthers);
            Assert.True(new Sale {ExtraTotalMoney = 2}.HasOthers);
        }

        [Theory]
        [InlineData("XS", 100, 30, "已结30.00")]
        [InlineData("XS", 100, 100, "已结清")]
        [InlineData("SY", -20, 0, "已结清")]
        [InlineData("XT", 50, 0, "已结清")]
        [InlineData("HYJS", 50, 0, "")]
        public void SettlementStateOfAListedSale(string type, int qk, int paid, string expected)
        {
            // For XS, the amount paid is shown until it equals the debt, after which the sale
            // shows as settled. SY and XT show as settled even with nothing paid, and HYJS shows
            // nothing. The second constructor argument is null here.
            var dzSale = new DzSale(new Sale {DocumentType = type, QkMoney = qk, QkPaidMoney = paid}, null);
            Assert.Equal(expected, dzSale.PayOrderStateAsString);
        }

        [Fact]
        public void DebtLeftIsTheDebtLessWhatWasSettled()
        {
            // Values set after construction replace the Sale's: a debt of 100 less 30 settled
            // leaves 70.00. The state text instead shows the Sale's ActualQkMoney of 20. HYCZ with
            // zero actual debt gives an empty state.
            var dzSale = new DzSale(new Sale {DocumentType = "XS", ActualQkMoney = 20}, null) {QkMoney = 100, QkPaidMoney = 30};
            Assert.Equal("70.00", dzSale.QkMoneyAsString);
            Assert.Equal("赊欠:20.00", dzSale.StateAsString);
            Assert.True(dzSale.HasJs);
            Assert.Equal("", new DzSale(new Sale {DocumentType = "HYCZ", ActualQkMoney = 0}, null).StateAsString);
        }

        [Fact]
        public void EditingAPeeledLineWorksOnTheGrossWeight()
        {
            // ProductWeight reads back as the gross, 9.5 + 2 × 0.25 = 10. The total is net ×
            // price, 9.5 × 12.5 = 118.75, and without peel it becomes 10 × 12.5 = 125.
            var line = new ModifiableSaleProduct(new SaleProduct
            {
                ProductId = "p", ProductCount = 2, ProductWeight = 9.5M, ProductPrice = 12.5M, SaleMode = 1,
                PeelFlag = 1, PeelCount = 2, UnitPeelWeight = 0.25M
            }, new Product {SaleMode = 1}, true, true);

            Assert.Equal(10M, line.ProductWeight);
            Assert.Equal(9.5M, line.NetWeight);
            Assert.Equal(118.75M, line.TotalMoney);
            // Taking the peel off prices the whole weight.
            line.PeelFlag = false;
            Assert.Equal(125M, line.TotalMoney);
        }

        [Fact]
        public void CratesAndExtrasFollowTheWholePiecesAndLeaveWithTheirFlag()
        {
            var line = new ModifiableSaleProduct(new SaleProduct
            {
                ProductId = "p", ProductCount = 2, ProductPrice = 10, SaleMode = 2,
                BasketFlag = 1, BasketCount = 2, UnitBasketPrice = 5, ExtraFlag = 1, ExtraCount = 2, ExtraPrice = 1
            }, new Product {SaleMode = 2}, true, true);

            // The money uses the full count, 3.5 × 10 = 35, but crates and extras follow only the
            // whole pieces: 3 × 5 = 15 and 3 × 1 = 3.
            line.ProductCountAsString = "3.5";
            Assert.Equal(35M, line.TotalMoney);
            Assert.Equal(3, line.BasketCount);
            Assert.Equal(15M, line.BasketMoney);
            Assert.Equal(3M, line.ExtraMoney);
            line.BasketFlag = false;
            Assert.Equal(0M, line.BasketMoney);
        }

        [Theory]
        [InlineData(false, "8", 5, "5")]
        [InlineData(true, "8", 8, "8")]
        public void WithoutNegativeStockACountStopsAtStockPlusWhatTheLineSold(bool allowNegative, string typed,
            int count, string text)
        {
            // The line already sold 3 and stock is 2, so without negative stock a typed 8 is cut
            // to 2 + 3 = 5. SelectedCount records the change against the sold count: 5 − 3 = 2, or
            // 8 − 3 = 5.
            var product = new Product {SupplyMode = 2, InventoryCount = 2};
            var line = new ModifiableSaleProduct(new SaleProduct {ProductId = "p", ProductCount = 3, ProductPrice = 1, SaleMode = 2},
                product, allowNegative, true);

            line.ProductCountAsString = typed;
            Assert.Equal(count, line.ProductCount);
            Assert.Equal(text, line.ProductCountAsString);
            Assert.Equal(count - 3, product.SelectedCount);
        }

        [Fact]
        public void ReturnedCratesPayTheDepositBackAndExpensesAreTyped()
        {
            // A returned-crate line with no product is negative, so 3 × 5 turns into −15. An
            // expense line opens with an empty total text, and a typed amount is capped at
            // 9999.99.
            var crates = new ModifiableSaleProduct(new SaleProduct {IsProduct = false, IsTy = true, ProductCount = 3, ProductPrice = 5},
                null, true, true);
            Assert.Equal(-15M, crates.TotalMoney);

            var expense = new ModifiableSaleProduct(new SaleProduct {IsProduct = false, IsSz = true, ProductId = "t"}, null, true, true);
            Assert.Equal("", expense.TotalMoneyAsString);
            expense.TotalMoneyAsString = "12000";
            Assert.Equal(9999.99M, expense.TotalMoney);
        }

        [Theory]
        [InlineData(1, null, null, 22.5)]
        [InlineData(2, null, null, 30)]
        [InlineData(2, 1, 1.5, 4.5)]
        public void SaleMoneyComesFromTheQuantityTheLineIsSoldBy(int saleMode, int? unpackFlag, double? unpackCount, double expected)
        {
            // By weight the money is 3 × 7.5 = 22.5 and by count it is 3 × 10 = 30. With
            // UnpackFlag 1, the unpack count replaces the count: 3 × 1.5 = 4.5.
            var saleProduct = new SaleProduct
            {
                SaleMode = saleMode, ProductPrice = 3, ProductCount = 10, ProductWeight = 7.5M,
                UnpackFlag = unpackFlag, UnpackCount = (decimal?) unpackCount
            };
            saleProduct.CalculateSaleMoney();
            Assert.Equal((decimal) expected, saleProduct.SaleMoney);
        }
    }
}
