/*
 * Tests the supply-side models: ModifiableSupplyProduct lines that parse and cap typed text and
 * then recompute their totals, and ModifyPayModel, which keeps a payment in bounds. It also covers
 * PostSupply, which is built from lines and a payment and then copied into a Supply, as well as
 * plate-number sources, settlement and balance texts, statement rows and the supplier name check.
 * Lines come from Line, which wraps a SupplyProduct whose id and name are derived from the supply
 * mode. Models whose constructors read SQLite are made with
 * FormatterServices.GetUninitializedObject, which skips the constructor and leaves every field at
 * its default.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using BririRia.supply.model;
using BririRia.supply.window;
using Xunit;

namespace BririRia.Tests
{
    public class SupplyTests
    {
        /// <summary>
        /// These tests use mode 1 for lines by weight and mode 2 for lines by package. The optional
        /// money is the stored total, which the line shows until a field is edited.
        /// </summary>
        private static ModifiableSupplyProduct Line(int mode, decimal? count, decimal? weight, decimal? price, decimal? money = null)
        {
            return new ModifiableSupplyProduct(new SupplyProduct
            {
                ProductId = "p" + mode, ProductName = "n" + mode, SupplyMode = mode,
                ProductCount = count, SupplyWeight = weight, SupplyPrice = price, SupplyMoney = money
            });
        }

        [Fact]
        public void LineByPackageKeepsCountWeightAndStoredTotalUntilEdited()
        {
            // The price 2.335 is displayed rounded to 2.34, while TotalMoney keeps the stored 7
            // until a field is edited.
            var line = Line(2, 3, 12.5m, 2.335m, 7m);
            Assert.Equal("3", line.ProductCountAsString);
            Assert.Equal("12.5", line.ProductWeightAsString);
            Assert.Equal("2.34", line.ProductPriceAsString);
            Assert.Equal(7m, line.TotalMoney);
            Assert.Equal("填写件单价", line.ProductPriceHolder);

            // Re-entering the same count is enough to recompute the total: 3 × 2.335 = 7.005,
            // which comes out as 7.01. The next step shows that weight plays no part in a mode-2
            // total, and an empty price gives 0.
            line.ProductCountAsString = "3";
            Assert.Equal(7.01m, line.TotalMoney);
            line.ProductWeightAsString = "20";
            Assert.Equal(7.01m, line.TotalMoney);
            line.ProductPriceAsString = "";
            Assert.Equal(0m, line.TotalMoney);
        }

        [Fact]
        public void LineByWeightCarriesTheWeightInTheCount()
        {
            // With no count given, a mode-1 line copies its weight of 20 into ProductCount and
            // shows no weight text. A price of 2 then gives 20 × 2 = 40.
            var line = Line(1, null, 20, 1.5m);
            Assert.Equal(20m, line.ProductCount);
            Assert.Equal("20", line.ProductCountAsString);
            Assert.Null(line.ProductWeightAsString);
            Assert.Equal("填写单价", line.ProductPriceHolder);
            line.ProductPriceAsString = "2";
            Assert.Equal(40m, line.TotalMoney);
        }

        /// <summary>
        /// A count of 1234567 is cut to 999999, and a price of 0 keeps the total at 0. A price of
        /// 12345 is cut so that 2 × 9999.99 = 19999.98. An empty count stays empty and leaves the
        /// total at 0.
        /// </summary>
        [Theory]
        [InlineData("1234567", "0", "999999", "0.00")]
        [InlineData("2", "12345", "2", "19999.98")]
        [InlineData("", "5", "", "0.00")]
        public void LineInputIsCapped(string count, string price, string countShown, string total)
        {
            var line = Line(2, 0, 0, 0);
            line.ProductCountAsString = count;
            line.ProductPriceAsString = price;
            Assert.Equal(countShown, line.ProductCountAsString);
            Assert.Equal(total, line.TotalMoney.ToString("F2"));
        }

        /// <summary>
        /// Fkje starts at 0.00. A typed amount above Bcyf is cut to Bcyf, the minus sign is dropped
        /// so that -12 becomes 12, and a negative Bcyf clamps any payment to 0.
        /// </summary>
        [Theory]
        [InlineData("320.5", "500", "320.50", "320.5")]
        [InlineData("320.5", "-12", "12", "12")]
        [InlineData("-5", "3", "0.00", "0")]
        public void PaymentStaysBetweenZeroAndTheAmountDue(string bcyf, string typed, string shown, string fkje)
        {
            var pay = new ModifyPayModel { Bcyf = decimal.Parse(bcyf) };
            Assert.Equal("0.00", pay.FkjeAsString);
            pay.FkjeAsString = typed;
            Assert.Equal(shown, pay.FkjeAsString);
            Assert.Equal(decimal.Parse(fkje), pay.Fkje);
        }

        /// <summary>
        /// The two lines give 3 × 10 = 30 and 20 × 1.5 = 30, so 60 is due. The paid part goes to
        /// the mode passed in and the rest to SZ. A part of zero produces no pay line.
        /// </summary>
        [Theory]
        [InlineData("50", "XJ:50,SZ:10")]
        [InlineData("60", "XJ:60")]
        [InlineData("0", "SZ:60")]
        public void PostSupplyTotalsAndPayLines(string paid, string payLines)
        {
            var lines = new List<ModifiableSupplyProduct> { Line(2, 3, 12.5m, 10), Line(1, null, 20, 1.5m) };
            lines[0].ProductCountAsString = "3";
            lines[1].ProductCountAsString = "20";
            var pay = new ModifyPayModel { Bcyf = 60 };
            pay.FkjeAsString = paid;

            // The mode-1 line posts its amount only as SupplyWeight and leaves ProductCount null,
            // while the mode-2 line posts both its count and its weight.
            var post = PostSupply.FromLines(lines, pay, "XJ");
            Assert.Equal("JH", post.DocumentType);
            Assert.Equal(60m, post.TotalMoney);
            Assert.Equal(60m, post.RealMoney);
            Assert.Equal(payLines, string.Join(",", post.PayList.Select(p => p.PayMode + ":" + p.Money.Value.ToString("0.##"))));
            Assert.Equal(3m, post.ProductList[0].ProductCount);
            Assert.Equal(12.5m, post.ProductList[0].SupplyWeight);
            Assert.Null(post.ProductList[1].ProductCount);
            Assert.Equal(20m, post.ProductList[1].SupplyWeight);

            var supply = new Supply();
            // FillSupply writes the totals into the Supply. TotalCount holds only the mode-2
            // line's 3, TotalWeight adds 12.5 + 20 = 32.5, and each product's name and money come
            // from the matching line.
            post.FillSupply(supply, lines);
            Assert.Equal(3m, supply.TotalCount);
            Assert.Equal(32.5m, supply.TotalWeight);
            Assert.Equal(decimal.Parse(paid), supply.ActualPaidMoney);
            Assert.Equal("n1", supply.ProductList[1].ProductName);
            Assert.Equal(30m, supply.ProductList[0].SupplyMoney);
        }

        [Fact]
        public void CarNumberSourcesHoldEveryProvinceAndThePlateLetters()
        {
            // Duplicate names would not raise the count, because each check counts distinct names
            // only.
            var provinces = new ProvinceSource().Select(s => s.Name).ToList();
            Assert.Equal(31, provinces.Distinct().Count());
            Assert.Contains("京", provinces);
            var letters = new CarNoSource().Select(s => s.Name).ToList();
            Assert.Equal(24, letters.Distinct().Count());
            Assert.DoesNotContain("I", letters);
            Assert.DoesNotContain("O", letters);
        }

        // The constructor reads js_reject_time from SQLite, which Mono cannot load here, so the
        // model is made without it; the amount rules do not need it.
        [Fact]
        public void SettlementPaysAtMostTheDebtLessTheRoundingOff()
        {
            var model = (SupplierJsModel)FormatterServices.GetUninitializedObject(typeof(SupplierJsModel));
            model.AccountBalance = 500;
            Assert.Equal("500.00", model.PayMoney);
            // Yh is taken off the balance: 500 − 50 = 450. A typed PayMoney of 480 is then cut
            // back to that 450.
            model.Yh = "50";
            Assert.Equal("450.00", model.PayMoney);
            model.PayMoney = "480";
            Assert.Equal("450.00", model.PayMoney);
            // A Yh above the balance is itself capped at 500, which leaves 0.00 to pay.
            model.Yh = "600";
            Assert.Equal("500.00", model.Yh);
            Assert.Equal("0.00", model.PayMoney);
        }

        [Theory]
        [InlineData(-45.5, "-45.50", "45.50", "45.50")]
        [InlineData(120.0, "120.00", "0.00", "120.00")]
        [InlineData(null, "0.00", "0.00", "0.00")]
        public void SupplierBalanceTexts(double? balance, string yfqk, string yfye, string abs)
        {
            // A negative balance shows unchanged in Yfqk and as its absolute value in Yfye. A
            // positive balance leaves Yfye at 0.00, and a null balance reads 0.00 in all three
            // texts.
            var supplier = new Supplier { AccountBalance = (decimal?)balance };
            Assert.Equal(yfqk, supplier.Yfqk);
            Assert.Equal(yfye, supplier.Yfye);
            Assert.Equal(abs, supplier.AccountBalanceAbs);
        }

        [Theory]
        [InlineData("JH", 100.0, 30.0, 70.0, "赊欠:70.00", "已结30.00")]
        [InlineData("JH", 100.0, 100.0, 0.0, "已结清", "已结清")]
        [InlineData("JT", -20.0, 0.0, -20.0, "赊欠:-20.00", "已结清")]
        [InlineData("GSJS", 0.0, 0.0, 0.0, "", "")]
        public void StatementRowStates(string type, double qk, double paid, double actualQk, string state, string payState)
        {
            var supply = new Supply
            {
                DocumentType = type, QkMoney = (decimal)qk, QkPaidMoney = (decimal)paid, ActualQkMoney = (decimal)actualQk
            };
            // The row's own QkMoney and QkPaidMoney drive QkMoneyAsString, for example 100 − 30 =
            // 70.00, and HasJs is true whenever something was paid. A JT row with nothing paid
            // still reads 已结清 for its payment state, and a GSJS row shows no state text.
            var row = new DzSupply(supply, null) { QkMoney = (decimal)qk, QkPaidMoney = (decimal)paid };
            Assert.Equal(state, row.StateAsString);
            Assert.Equal(payState, row.PayOrderStateAsString);
            Assert.Equal(((decimal)(qk - paid)).ToString("F2"), row.QkMoneyAsString);
            Assert.Equal(paid != 0, row.HasJs);
        }

        [Theory]
        [InlineData("果蔬Abc12", true)]
        [InlineData("果蔬 12", false)]
        [InlineData("张三-", false)]
        public void SupplierNameCheck(string name, bool ok)
        {
            // Chinese characters, letters and digits pass. A space or a hyphen makes the name
            // fail.
            Assert.Equal(ok, BririRia.common.InputCheck.NameCheck(name));
        }
    }
}
