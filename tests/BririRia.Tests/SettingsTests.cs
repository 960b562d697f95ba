/*
 * Checks that PrintSettingsModel maps stored key and value rows onto its settings properties, and
 * that SettingsModel's about texts raise change notifications. Each print test builds rows with
 * Load, which pairs its arguments into PrintConfig records and hands them to
 * SetDefaultFromPrintConfigList on a fresh model. Properties are then read directly, or by name
 * through Read so that one Theory row can name any property. The image-path test writes the static
 * TenantInfoCache.TenantInfo and clears it in finally, so the shared cache is empty again for
 * later tests.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using BririRia.common.cache;
using BririRia.print.model;
using BririRia.settings.model;
using BririRia.tenant.model;
using Xunit;

namespace BririRia.Tests
{
    /// <summary>
    /// PrintSettingsModel's setters save through PrintConfig.Set into SQLite, which names App and
    /// cannot run under Mono; these tests go through the load side, which reads the same
    /// t_print_config keys back into the settings page, and through SettingsModel's texts.
    /// </summary>
    public class SettingsTests
    {
        /// <summary>
        /// Arguments alternate key then value, so Load("print_times", "3") yields one row. Callers
        /// must pass an even number of strings, because the loop reads keyValues[i + 1] for every
        /// key.
        /// </summary>
        private static PrintSettingsModel Load(params string[] keyValues)
        {
            var rows = new List<PrintConfig>();
            for (var i = 0; i < keyValues.Length; i += 2)
            {
                rows.Add(new PrintConfig { Key = keyValues[i], Value = keyValues[i + 1] });
            }
            var model = new PrintSettingsModel();
            // Rows are handed over in the order given, which lets the later-row test put one key
            // twice and see which value is kept.
            model.SetDefaultFromPrintConfigList(rows);
            return model;
        }

        /// <summary>
        /// A misspelt property name makes GetProperty return null, and the call then throws instead
        /// of comparing a wrong value.
        /// </summary>
        private static object Read(object model, string property)
        {
            return model.GetType().GetProperty(property).GetValue(model);
        }

        [Fact]
        public void WithoutStoredRowsTheDefaultsStay()
        {
            var model = new PrintSettingsModel();
            // A null list and an empty list are both fed to the same model to show that neither
            // one changes a default.
            model.SetDefaultFromPrintConfigList(null);
            model.SetDefaultFromPrintConfigList(new List<PrintConfig>());
            Assert.Equal(new object[] { "1", "3", "15", "15", false, true, false, true, false },
                new object[] { model.PrintTimes, model.PrintSize, model.PrintFontSize, model.PrintWideSize,
                    model.DoPrint, model.PrintHorizontal, model.PrintVertical, model.PrintNormal, model.PrintWide });
        }

        [Theory]
        [InlineData("do_print", "DoPrint", false)]
        [InlineData("print_horizontal", "PrintHorizontal", true)]
        [InlineData("print_vertical", "PrintVertical", false)]
        [InlineData("print_tenant_address", "PrintTenantAddress", true)]
        [InlineData("print_tenant_telephone", "PrintTenantTelephone", true)]
        [InlineData("print_tenant_mobile_phone", "PrintTenantMobilePhone", true)]
        [InlineData("print_tenant_sk_code", "PrintTenantSkCode", true)]
        [InlineData("print_tenant_wm_code", "PrintTenantWmCode", true)]
        [InlineData("print_sale_count", "PrintSaleCount", true)]
        [InlineData("print_sale_price", "PrintSalePrice", true)]
        [InlineData("print_sale_money", "PrintSaleMoney", true)]
        public void SwitchKeysAreOnOnlyForOne(string key, string property, bool defaultValue)
        {
            // The first assert pins the constructor default. After that only the exact text "1"
            // turns a switch on. "0", "true" and a null value all read as off, even for switches
            // whose default is on.
            Assert.Equal(defaultValue, Read(new PrintSettingsModel(), property));
            Assert.Equal(true, Read(Load(key, "1"), property));
            Assert.Equal(false, Read(Load(key, "0"), property));
            Assert.Equal(false, Read(Load(key, "true"), property));
            Assert.Equal(false, Read(Load(key, null), property));
        }

        [Theory]
        [InlineData("print_times", "PrintTimes", "3")]
        [InlineData("print_size", "PrintSize", "1")]
        [InlineData("print_font_size", "PrintFontSize", "13.5")]
        [InlineData("print_wide_size", "PrintWideSize", "17")]
        [InlineData("printer_name", "PrinterName", "POS-80C")]
        public void ValueKeysAreTakenAsStored(string key, string property, string value)
        {
            // Value keys are copied without parsing, so "13.5" and a printer name come back
            // unchanged.
            Assert.Equal(value, Read(Load(key, value), property));
        }

        [Fact]
        public void StoredSizeKeepsTheStoredFontSize()
        {
            // The font size row comes before the size row, and loading print_size afterwards still
            // leaves PrintFontSize at the stored 15.
            var model = Load("print_font_size", "15", "print_size", "1");
            Assert.Equal("1", model.PrintSize);
            Assert.Equal("15", model.PrintFontSize);
        }

        [Theory]
        [InlineData("w", true)]
        [InlineData("n", false)]
        [InlineData("W", false)]
        [InlineData(null, false)]
        public void TicketModeWideOnlyForW(string value, bool wide)
        {
            // Only lower-case "w" selects wide mode. "W", "n" and null all leave normal mode, and
            // PrintWide and PrintNormal are asserted to be opposites in every row.
            var model = Load("print_ticket_mode", value);
            Assert.Equal(wide, model.PrintWide);
            Assert.Equal(!wide, model.PrintNormal);
        }

        [Fact]
        public void LaterRowWinsAndUnknownKeysAreIgnored()
        {
            // print_times appears twice and the later "3" is kept. last_print_order_id is not a
            // settings key and changes nothing, and PrintSize stays at its default 3.
            var model = Load("print_times", "2", "last_print_order_id", "99", "print_times", "3");
            Assert.Equal("3", model.PrintTimes);
            Assert.Equal("3", model.PrintSize);
        }

        [Theory]
        [InlineData(1, "ali.png")]
        [InlineData(2, "wx.png")]
        [InlineData(3, "ylk.png")]
        [InlineData(null, "ylk.png")]
        public void CodeImagesLiveUnderResources(int? wmLinkCode, string skFile)
        {
            // WmLinkCode picks the sk image: 1 selects PersonalAlipayCodeLink, 2 selects
            // PersonalWechatCodeLink, and both 3 and null fall to PersonalYlkCodeLink.
            TenantInfoCache.TenantInfo = new TenantInfo
            {
                WmLinkCode = wmLinkCode,
                PersonalAlipayCodeLink = "ali.png",
                PersonalWechatCodeLink = "wx.png",
                PersonalYlkCodeLink = "ylk.png",
                WxacodeUrl = "https://cdn.example/wxacode/t1/code-1.png"
            };
            try
            {
                var dir = AppDomain.CurrentDomain.BaseDirectory;
                // Each path is the application base directory joined with a Resources subfolder.
                // For WxacodeUrl only the last path segment, code-1.png, is kept under
                // Resources/wxacode.
                Assert.Equal(dir + "Resources/images/" + skFile, PrintSettingsModel.SkImageSource);
                Assert.Equal(dir + "Resources/wxacode/code-1.png", PrintSettingsModel.WmImageSource);
                // The test creates no file at that path, and IsWmCodeExist reads false.
                Assert.False(PrintSettingsModel.IsWmCodeExist);
            }
            finally
            {
                // Resetting in finally means a failing assert still leaves no tenant in the static
                // cache for other tests.
                TenantInfoCache.TenantInfo = null;
            }
        }

        [Theory]
        [InlineData("Ip")]
        [InlineData("Username")]
        [InlineData("CompanyName")]
        [InlineData("CompanyTelphone")]
        [InlineData("CompanyQq")]
        [InlineData("CompanyWechat")]
        [InlineData("CompanyEmail")]
        [InlineData("CompanyAddress")]
        public void AboutTextsReachTheView(string property)
        {
            var model = new SettingsModel();
            var raised = new List<string>();
            // Every PropertyChanged name is recorded, so the test can require exactly one
            // notification and that it is named after the property that was set.
            model.PropertyChanged += (sender, args) => raised.Add(args.PropertyName);
            model.GetType().GetProperty(property).SetValue(model, "text");
            Assert.Equal("text", Read(model, property));
            Assert.Equal(new[] { property }, raised);
            // SoftwareVersion keeps the same text after an about text has been set.
            Assert.Equal("2.5.6", model.SoftwareVersion);
        }
    }
}
