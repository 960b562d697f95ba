/*
 * xUnit tests of member-side models: the history-debt entry and how it changes what is owed, the
 * clamping of a selective settlement's discount, a member's signed balance texts and the cleared
 * state of a statement row.
 */
using BririRia.confirm.model;
using BririRia.sale.model;
using BririRia.vip.model;
using BririRia.vip.window;
using Xunit;

namespace BririRia.Tests
{
    // VipJsModel and VipCzModel hold a System.Windows.Visibility field, so Mono cannot load them
    // (PresentationCore); VipAddWindow's checks sit in the window and use InputCheck, tested with
    // the suppliers. What is left to reach: the history-debt model, the selective settlement
    // amount, the member's balance texts and the statement rows.
    public class VipTests
    {
        /// <summary>
        /// A balance of -50 is a debt of 50. The typed text is cleaned before it is stored: "1a2.5"
        /// keeps "12.5", and an overlong number is held at 9999999.99. The debt after is 50 plus
        /// the stored amount, so 50 + 9999999.99 = 10000049.99.
        /// </summary>
        [Theory]
        [InlineData("20", "20", "70.00")]
        [InlineData("", "", "50.00")]
        [InlineData("1a2.5", "12.5", "62.50")]
        [InlineData("123456789", "9999999.99", "10000049.99")]
        public void HistoryDebtAddsToWhatIsOwed(string typed, string stored, string debtAfter)
        {
            var model = new VipQkModel { AccountBalance = -50 };
            Assert.Equal("50.00", model.AccountBalanceAsString);
            model.PayMoney = typed;
            Assert.Equal(stored, model.PayMoney);
            Assert.Equal(debtAfter, model.AbAfterCzAsString);
        }

        /// <summary>
        /// The discount is kept between 0 and the total of 100, and the amount to pay is the total
        /// less the discount: 150 is held at 100, leaving 0, and -5 becomes 0, leaving 100.
        /// </summary>
        [Theory]
        [InlineData(30, 30, 70)]
        [InlineData(150, 100, 0)]
        [InlineData(-5, 0, 100)]
        public void SelectiveSettlementPaysTheTotalLessTheDiscount(int yh, int yhKept, int money)
        {
            var model = new SelectJsModel(100, 3) { Yh = yh };
            Assert.Equal(yhKept, model.Yh);
            Assert.Equal(money, model.Money);
        }

        /// <summary>
        /// A negative balance is money owed, shown positive under Ysqk with no top-up balance. A
        /// positive balance is a top-up balance, which Ysqk shows negated. A null balance reads as
        /// 0 in all three texts.
        /// </summary>
        [Theory]
        [InlineData(-45.5, "45.50", "0.00", "45.50")]
        [InlineData(120.0, "-120.00", "120.00", "120.00")]
        [InlineData(null, "0.00", "0.00", "0.00")]
        public void MemberBalanceTexts(double? balance, string ysqk, string czye, string abs)
        {
            var vip = new Vip { AccountBalance = (decimal?)balance };
            Assert.Equal(ysqk, vip.Ysqk);
            Assert.Equal(czye, vip.Czye);
            Assert.Equal(abs, vip.AccountBalanceAbs);
        }

        /// <summary>
        /// Once 80 of 80 is paid, the row stays 已结清 even after the sale's ActualQkMoney changes to
        /// 10. HasJs is false on a row where nothing has been paid.
        /// </summary>
        [Fact]
        public void ClearedStatementRowStaysClearedAndSettledRowsHaveJs()
        {
            var sale = new Sale { DocumentType = "XS", ActualQkMoney = 0 };
            var row = new DzSale(sale, null) { QkMoney = 80, QkPaidMoney = 80 };
            Assert.Equal("已结清", row.StateAsString);
            sale.ActualQkMoney = 10;
            Assert.Equal("已结清", row.StateAsString);
            Assert.True(row.HasJs);
            Assert.False(new DzSale(sale, null) { QkMoney = 80 }.HasJs);
        }
    }
}
