/*
 * Checks SzModel's money input, SzWindow's pay-mode buttons against SzOrder's ZFFS text, and
 * SzOrder's amount text. The button test parses the window's XAML from the source tree, which
 * FindRepoFile finds by walking up from the test output directory. The markup's Uid and Content
 * values are then checked against what SzOrder derives from the same Uid.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using BririRia.common.byenum;
using BririRia.sz.model;
using Xunit;

namespace BririRia.Tests
{
    public class SzTests
    {
        [Theory]
        [InlineData("12345678", "9999999.99")]
        [InlineData("9999999.99", "9999999.99")]
        [InlineData("-25.5", "25.5")]
        [InlineData("1a2", "12")]
        [InlineData("", "")]
        public void SzModelMoneyIsCappedAndNeverNegative(string input, string expected)
        {
            // SzModel's constructor calls PermissionEnum.Check(.., Window, ..), which Mono cannot
            // load, so the model is made without it; the Money setter itself touches no WPF type.
            var model = (SzModel)FormatterServices.GetUninitializedObject(typeof(SzModel));
            // Letters and the minus sign are dropped, so 1a2 becomes 12 and -25.5 becomes 25.5. A
            // value above 9999999.99 is replaced by that cap, and an empty value stays empty.
            model.Money = input;
            Assert.Equal(expected, model.Money);
        }

        [Fact]
        public void EachPayModeButtonOfSzWindowShowsTheZffsOfItsUid()
        {
            XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
            // Buttons are matched by their Click handler name and kept in document order, which
            // the Uid sequence assert depends on.
            var buttons = XDocument.Load(FindRepoFile("src/sz/window/SzWindow.xaml")).Descendants()
                .Where(e => e.Attribute("Click")?.Value == "PayMode_Button_Click").ToList();

            Assert.Equal(new[] { "XJ", "WZF", "ZFB", "YLK" }, buttons.Select(b => b.Attribute("Uid")?.Value));
            // x:Name lives in the XAML namespace, so it is looked up as x + "Name" rather than as
            // a plain attribute.
            Assert.Equal("XJ", buttons.Single(b => b.Attribute(x + "Name")?.Value == "PayModeXj").Attribute("Uid")?.Value);
            foreach (var button in buttons)
            {
                // ZFFS is derived from PayModes and must equal the button's Content for each Uid.
                var order = new SzOrder { PayModes = button.Attribute("Uid")?.Value };
                Assert.Equal(button.Attribute("Content")?.Value, order.ZFFS);
            }
        }

        [Fact]
        public void SzOrderShowsTheAbsoluteAmount()
        {
            // A negative amount is shown without its sign, and an unset PayMoney shows 0.00.
            Assert.Equal("12.50", new SzOrder { PayMoney = -12.5m }.PayMoneyAsString);
            Assert.Equal("0.00", new SzOrder().PayMoneyAsString);
        }

        private static string FindRepoFile(string relative)
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // The loop walks up through parent directories until the relative path exists. If it
            // passes the root, dir becomes null and the NotNull assert fails.
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, relative)))
            {
                dir = dir.Parent;
            }
            Assert.NotNull(dir);
            return Path.Combine(dir.FullName, relative);
        }
    }
}
