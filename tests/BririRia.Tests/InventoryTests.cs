/*
 * Tests the stock-count models. InventoryProduct derives the counted-after text, the difference
 * from recorded stock and an icon flag, and raises PropertyChanged for these when the count
 * changes. InventoryPopupModel is built and read through reflection, with the product as its only
 * constructor argument.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using BririRia.inventory.model;
using Xunit;

namespace BririRia.Tests
{
    public class InventoryTests
    {
        /// <summary>
        /// Maps null to a null decimal, so a theory row can leave a quantity unset.
        /// </summary>
        private static decimal? Dec(string s) => s == null ? (decimal?)null : decimal.Parse(s);

        /// <summary>
        /// The theory rows show that supply mode 2 compares against InventoryCount and mode 1
        /// against InventoryWeight.
        /// </summary>
        private static InventoryProduct Product(int? supplyMode, string count, string weight) =>
            new InventoryProduct { SupplyMode = supplyMode, InventoryCount = Dec(count), InventoryWeight = Dec(weight), ProductName = "苹果" };

        // InventoryPopupModel is internal to the app, so it is reached by reflection.
        private static readonly Type PopupModelType =
            typeof(InventoryProduct).Assembly.GetType("BririRia.confirm.window.InventoryPopupModel", true);

        /// <summary>
        /// Reads a popup model property by name. GetProperty returns null for an unknown name, so a
        /// renamed property surfaces here as an exception.
        /// </summary>
        private static object Get(object o, string name) => PopupModelType.GetProperty(name).GetValue(o);

        [Theory]
        [InlineData(2, "5", null, "7", "7", "2")]
        [InlineData(2, "5", null, "5", "", "0")]
        [InlineData(2, null, null, "0", "", "0")]
        [InlineData(1, null, "3", "2.50", "2.5", "-0.5")]
        [InlineData(1, "5", "3", "5", "5", "2")]
        public void AfterCountShowsOnlyWhenItDiffersFromTheRecordedStock(int supplyMode, string count, string weight,
            string after, string afterText, string difference)
        {
            // In count mode with stock 5, an after-count of 7 shows 7 with a difference of 2,
            // while 5 equals the stock and shows no text. Missing stock acts as 0. In weight mode
            // the weight 3 is the base: 2.50 shows as 2.5 with −0.5, and 5 shows with a difference
            // of 2.
            var product = Product(supplyMode, count, weight);
            product.InventoryAfter = Dec(after);
            Assert.Equal(afterText, product.InventoryAfterAsString);
            Assert.Equal(afterText != "", product.ShowIcon);
            Assert.Equal(difference, product.SubValueAsString);
        }

        [Fact]
        public void RemovingTheCountClearsTheTextAndTellsTheBindings()
        {
            // Clearing a count that was set leaves a difference of 0 − 5 = −5. The three derived
            // names are raised once each, in exactly this order.
            var product = Product(2, "5", null);
            product.InventoryAfter = 7;
            var raised = new List<string>();
            product.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
            product.InventoryAfter = null;
            Assert.Equal("", product.InventoryAfterAsString);
            Assert.False(product.ShowIcon);
            Assert.Equal("-5", product.SubValueAsString);
            Assert.Equal(new[] { "InventoryAfterAsString", "SubValueAsString", "ShowIcon" }, raised);
        }

        [Theory]
        [InlineData(2, "5", "3", null, 5, "")]
        [InlineData(1, "5", "3", "4", 3, "4")]
        [InlineData(null, "5", null, null, 0, "")]
        public void PopupShowsTheRecordedStockByModeAndTheCountSoFar(int? supplyMode, string count, string weight,
            string after, int before, string afterText)
        {
            // BeforeCount follows the supply mode: the count 5 in mode 2, the weight 3 in mode 1,
            // and 0 when the mode is null even though a count exists. AfterAsString is empty when
            // no count was taken.
            var product = Product(supplyMode, count, weight);
            product.InventoryAfter = Dec(after);
            var model = Activator.CreateInstance(PopupModelType, product);
            Assert.Equal((decimal)before, Get(model, "BeforeCount"));
            Assert.Equal(afterText, Get(model, "AfterAsString"));
            Assert.Equal("苹果", Get(model, "ProductName"));
        }

        [Theory]
        [InlineData("7件", "7")]
        [InlineData("-.5", "0.5")]
        [InlineData("1.2.3", "1.23")]
        public void PopupInputKeepsOnlyANumberAndNotifies(string input, string expected)
        {
            // Setting AfterAsString keeps digits and the first point only, adds a leading 0 and
            // drops the minus. PropertyChanged is raised exactly once.
            var model = Activator.CreateInstance(PopupModelType, Product(2, "5", null));
            var raised = 0;
            ((INotifyPropertyChanged)model).PropertyChanged += (s, e) => raised++;
            PopupModelType.GetProperty("AfterAsString").SetValue(model, input);
            Assert.Equal(expected, Get(model, "AfterAsString"));
            Assert.Equal(1, raised);
        }
    }
}
