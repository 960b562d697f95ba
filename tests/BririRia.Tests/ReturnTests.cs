using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.Serialization;
using BririRia.common.cache;
using BririRia.common.model;
using BririRia.product.model;
using BririRia.sale.model;
using Xunit;

namespace BririRia.Tests
{
    /// <summary>
    /// Rules under returns and back-dated sales: the amounts of a return line as its dialog edits
    /// them (SaleProductModel on a CartProduct made for a return) and BdModel's date bounds.
    /// </summary>
    public class ReturnTests
    {
        [Fact]
        public void ReturnLineRefundsPriceTimesNetWeightAndTakesNoExtra()
        {
            // Sold by weight at 12.50, with peel and extras switched on for the product.
            var product = new Product
            {
                SaleMode = 1, WeightPrice = 12.5m, EnablePeel = 1, UnitPeelWeight = 0.5m, EnableExtra = 1, ExtraPrice = 2m
            };
            // The weight is set so that the dialog model never asks the tenant's weight unit.
            var cartProduct = new CartProduct(true, product) { Price = 12.5m, Count = 1, Weight = 9.5m, PeelCount = 1, PeelWeight = 0.5m };

            var model = new SaleProductModel(cartProduct, new SaleConfig { AllowPeel = true, AllowExtra = true });

            Assert.Equal("退货", model.ModalTitle);
            Assert.Equal("来筐", cartProduct.SyTyTitle);
            Assert.False(model.AllowExtra);
            Assert.False(model.ExtraFlag);
            Assert.True(model.PeelFlag);
            Assert.Equal("118.75", model.TotalMoneyAsString);

            // Without free pricing a return cannot pay back more than the product's price.
            model.ProductPriceAsString = "20";
            Assert.Equal(12.5m, model.ProductPrice);
            Assert.Equal("118.75", model.TotalMoneyAsString);
        }

        [Fact]
        public void BackDateIsBdUntilItComesBackToTodayWhichEndsContinuous()
        {
            // BdModel's constructor asks PermissionEnum.Check, whose MessageWindow Mono cannot
            // load, so the model is made without it.
            var model = (BdModel)FormatterServices.GetUninitializedObject(typeof(BdModel));
            model.CurrentTime = new DateTime(2026, 3, 20);

            model.BdTime = new DateTime(2026, 3, 18);
            model.IsBdContinuous = true;
            Assert.True(model.IsBd);
            Assert.True(model.IsBdContinuous);

            model.BdTime = new DateTime(2026, 3, 20);
            Assert.False(model.IsBd);
            Assert.False(model.IsBdContinuous);
        }

        [Theory]
        [InlineData("30", null, 30)]
        [InlineData("30", 10, 10)]
        [InlineData("30", 45, 30)]
        [InlineData("abc", 45, 45)]
        [InlineData("abc", 120, 100)]
        public void EarliestBackDateIsTheRejectDaysOrTheLastBalanceClear(string rejectDays, int? clearedDaysAgo, int expectedDays)
        {
            var model = (BdModel)FormatterServices.GetUninitializedObject(typeof(BdModel));
            model.CurrentTime = new DateTime(2026, 3, 20);
            // js_reject_time is read through the parameter cache; filled here, SQLite is not asked.
            var systemParams = (ConcurrentDictionary<string, string>)typeof(ParamCacheUtils)
                .GetField("SystemParamMap", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            systemParams["js_reject_time"] = rejectDays;
            try
            {
                model.InitStartTime(clearedDaysAgo == null ? (DateTime?)null : model.CurrentTime.AddDays(-clearedDaysAgo.Value).AddHours(15));

                Assert.Equal(model.CurrentTime.AddDays(-expectedDays), model.StartTime);
            }
            finally
            {
                systemParams.TryRemove("js_reject_time", out _);
            }
        }
    }
}
