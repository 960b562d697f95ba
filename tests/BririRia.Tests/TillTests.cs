/*
 * Tests the till through SaleCartModel, SaleProductModel, UnpackSaleProductModel and
 * SaleUtil.RefactorPay. ByWeight builds a product with the peel, basket and extra switches on, and
 * ByPackage builds one with those switches unset, which lets the cart test show that the switches
 * decide what is added. The line models take a CartProduct and a SaleConfig whose Allow flags gate
 * peel, basket, extra and free pricing.
 */
using System;
using System.Linq;
using BririRia.pay.model;
using BririRia.product.model;
using BririRia.sale.model;
using BririRia.sale.util;
using Xunit;

namespace BririRia.Tests
{
    /// <summary>
    /// CashierModel (抹零 and the split of the amount due) holds Visibility fields, so Mono cannot
    /// load it; the till is tested through the cart, the line models and the pay list.
    /// </summary>
    public class TillTests
    {
        private static Product ByWeight() => new Product { Id = "w", SaleMode = 1, SupplyMode = 1, EnablePeel = 1, EnableBasket = 1, EnableExtra = 1 };

        private static Product ByPackage(decimal inventory) => new Product { Id = "p", SaleMode = 2, SupplyMode = 2, InventoryCount = inventory, PackagePrice = 12.5m };

        [Fact]
        public void CartTotalsAddBasketAndExtraOnlyWhereSwitchedOn()
        {
            var cart = new SaleCartModel();
            var weighed = new CartProduct(false, ByWeight()) { Price = 2, Weight = 9.5m, BasketMoney = 10, ExtraMoney = 3 };
            var packed = new CartProduct(false, ByPackage(10)) { Price = 5, Count = 3, BasketMoney = 7 };
            cart.ObservedCartProducts.Add(weighed);
            cart.ObservedCartProducts.Add(packed);

            // Reset recomputes the totals and the indexes. Product money is 2 × 9.5 + 5 × 3 = 34.
            // Only the weighed line adds basket 10 and extra 3, and the packed line's basket of 7
            // is left out, so the total is 47. Lines are numbered from 1.
            cart.Reset();

            Assert.Equal(34m, cart.TotalProductMoney);
            Assert.Equal(10m, cart.TotalBasketMoney);
            Assert.Equal(3m, cart.TotalExtraMoney);
            Assert.Equal(47m, cart.TotalMoney);
            Assert.Equal(new[] { 1, 2 }, cart.ObservedCartProducts.Select(c => c.Index));
        }

        [Fact]
        public void LineTotalUsesTheNetWeightAndKeepsBasketAndExtraApart()
        {
            // A line that already has a weight, so the model does not look up the weight unit.
            var cartProduct = new CartProduct(false, ByWeight()) { Price = 2, Weight = 10 };
            var model = new SaleProductModel(cartProduct, new SaleConfig { AllowPeel = true, AllowBasket = true, AllowExtra = true });

            // The peel is 0.25 × 4 = 1, which comes off the weight of 10, and the net 9 × price 2
            // gives 18.00. The basket 3 × 5 = 15 and the extra 1.5 × 2 = 3 stay in their own
            // fields and are not part of the line total.
            model.UnitPeelWeightAsString = "0.25";
            model.PeelCountAsString = "4";
            model.BasketCountAsString = "3";
            model.UnitBasketPriceAsString = "5";
            model.ExtraPriceAsString = "1.5";
            model.ExtraCountAsString = "2";

            Assert.Equal("18.00", model.TotalMoneyAsString);
            Assert.Equal("皮重:1 净重:9", model.PeelInfoAsString);
            Assert.Equal(15m, model.BasketMoney);
            Assert.Equal(3m, model.ExtraMoney);
        }

        [Theory]
        [InlineData(false, 12.5)]
        [InlineData(true, 20)]
        public void PriceAboveTheProductPriceNeedsFreePrice(bool allowFreePrice, double expected)
        {
            var cartProduct = new CartProduct(false, ByPackage(10)) { Price = 12.5m, Weight = 1 };
            var model = new SaleProductModel(cartProduct, new SaleConfig { AllowFreePrice = allowFreePrice });

            // Without AllowFreePrice, a typed price above the product's 12.5 is refused and 12.5
            // stays. With the flag set, 20 is kept.
            model.ProductPriceAsString = "20";

            Assert.Equal((decimal)expected, model.ProductPrice);
        }

        [Theory]
        [InlineData(7, false, true)]
        [InlineData(8, false, false)]
        [InlineData(8, true, true)]
        public void NegativeStockIsRefusedUnlessAllowed(int count, bool allowNegative, bool canSell)
        {
            // 10 in stock, 3 of them opened for unpacking.
            var product = ByPackage(10);
            // With 10 in stock and 3 opened, selling 7 is allowed but 8 is not unless negative
            // stock is allowed, so opened units count against the stock.
            product.CurrentUnpackCount = 3;

            Assert.Equal(canSell, SaleCartModel.CanSell(new CartProduct(false, product), count, allowNegative));
        }

        [Fact]
        public void StockByWeightIsLeftToTheDialog()
        {
            // CanSell returns true for a by-weight product even for 1000 units with no stock set.
            Assert.True(SaleCartModel.CanSell(new CartProduct(false, ByWeight()), 1000, false));
        }

        [Theory]
        [InlineData(40, 2)]
        [InlineData(0, 1)]
        [InlineData(null, 1)]
        public void SecondPaymentIsKeptOnlyWithAnAmount(int? second, int payments)
        {
            var sale = new Sale();
            // The first payment gets 100 minus the second amount. A second payment of 0 or null is
            // dropped, which leaves one line of 100, and the first mode stays first.
            SaleUtil.RefactorPay(sale, new PostPay { PayMode = "XJ", Money = 100 - (second ?? 0) },
                new PostPay { PayMode = "WZF", Money = second });

            Assert.Equal(payments, sale.PayList.Count);
            Assert.Equal(100m, sale.PayList.Sum(p => p.Money ?? 0));
            Assert.Equal("XJ", sale.PayList[0].PayMode);
        }

        [Fact]
        public void UnpackLineStartsFromTheUnpackPriceAndCapsTheCount()
        {
            var product = new Product { Id = "u", SaleMode = 2, UnpackMode = 22, UnpackSpec = 6, UnpackPrice = 2.5m };
            // The third argument true marks the cart line as an unpack line. Its price starts from
            // UnpackPrice 2.5, so a count of 4 gives 10.00.
            var model = new UnpackSaleProductModel(new CartProduct(false, product, true));

            model.ProductCountAsString = "4";
            Assert.Equal("10.00", model.TotalMoneyAsString);

            // An oversized count is capped at 99999.9.
            model.ProductCountAsString = "123456";
            Assert.Equal(99999.9m, model.ProductCount);
        }
    }
}
