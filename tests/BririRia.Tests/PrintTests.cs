/*
 * Checks PrintUtils.IsZf and the PrintTemplate wide builders, using small templates whose
 * placeholders show where each builder writes. A builder takes a template, a model and a number,
 * which is 0 here. It returns the template with its #{...} placeholders replaced by table markup
 * or text. One test sets TenantInfoCache.Employee, which is static and stays set afterwards.
 */
using System;
using System.Collections.Generic;
using BririRia.common.cache;
using BririRia.employee.model;
using BririRia.inventory.model;
using BririRia.noticeorder.model;
using BririRia.print.model;
using BririRia.print.utils;
using BririRia.sz.model;
using Xunit;

namespace BririRia.Tests
{
    // Only the wide row builders of PrintTemplate and PrintUtils.IsZf are reachable here: every
    // narrow slip and every statement reads PrintConfig (SQLite) or a PrintDialog.
    public class PrintTests
    {
        [Theory]
        [InlineData("XSFJ", true)]
        [InlineData("HYJSFJ", true)]
        [InlineData("SRFJ", true)]
        [InlineData("XS", false)]
        [InlineData("HYQK", false)]
        [InlineData(null, false)]
        public void VoidedDocumentsEndWithFj(string documentType, bool isZf)
        {
            // A type counts as voided when it ends in FJ, and null gives false.
            Assert.Equal(isZf, PrintUtils.IsZf(documentType));
        }

        [Fact]
        public void WideSaleRowsCarryPeelSummaryAndVoidNote()
        {
            // The first row masks count and price with ***, and the second row carries only peel
            // and gross weight. The void note is built from a name, a time and a reason.
            var info = new ProductInfo
            {
                SummaryInfo = "支付方式:现金",
                ZfBzInfo = new ZfBzInfo { Bz = "早到", ZfBz = PrintUtils.MakeZfBz("张三", new DateTime(2026, 3, 5, 14, 30, 0), "退错") }
            };
            info.PrintProductList.Add(new PrintProduct { ProductCode = "01", ProductName = "苹果", ProductCount = "***", UnitPrice = "***", TotalMoney = "30.00" });
            info.PrintProductList.Add(new PrintProduct { PeelWeight = "1.5", GrossWeight = "11.5" });

            // The peel row becomes a right-aligned paragraph spanning six columns, with gross
            // weight before peel weight. The description row joins the note and the void note,
            // which is formatted as name, MM-dd HH:mm in parentheses, then the reason.
            var text = PrintTemplate.MakeSaleProductListWide("#{ProductListRow}|#{DescriptionRow}", info, 0);

            Assert.Contains(">苹果<", text);
            Assert.Contains("ColumnSpan='6'>\n                                    <Paragraph TextAlignment='Right'>毛重:11.5 皮重:1.5<", text);
            Assert.Contains(">支付方式:现金<", text);
            Assert.EndsWith("|备注:早到 作废:(张三 03-05 14:30)退错", text);
        }

        [Fact]
        public void WideSaleRowsEscapeAProductNameAndANote()
        {
            var info = new ProductInfo { ZfBzInfo = new ZfBzInfo { Bz = "早到&晚走" } };
            info.PrintProductList.Add(new PrintProduct { ProductCode = "01", ProductName = "苹果&梨", ProductCount = "1", UnitPrice = "3.00", TotalMoney = "3.00" });

            // An ampersand in a product name or note is escaped to &amp;, since a bare one would
            // break the markup.
            var text = PrintTemplate.MakeSaleProductListWide("#{ProductListRow}|#{DescriptionRow}", info, 0);

            Assert.Contains(">苹果&amp;梨<", text);
            Assert.EndsWith("|备注:早到&amp;晚走", text);
        }

        [Fact]
        public void WideSupplyCentresTheSlashOfAMissingCount()
        {
            var info = new ProductInfo { SummaryInfo = "金额:12.00", ZfBzInfo = new ZfBzInfo() };
            info.PrintProductList.Add(new PrintProduct { ProductName = "梨", ProductCount = "/", ProductWeight = "12", UnitPrice = "1.00", TotalMoney = "12.00" });

            // A missing count written as a slash is centred, while the weight is right-aligned.
            // With no note, the description row ends with an empty note label.
            var text = PrintTemplate.MakeSupplyProductListWide("#{ProductListRow}#{DescriptionRow}", info, 0);

            Assert.Contains("<Paragraph TextAlignment='Center'>/</Paragraph>", text);
            Assert.Contains("<Paragraph TextAlignment='Right'>12</Paragraph>", text);
            Assert.EndsWith("备注:", text);
        }

        [Theory]
        [InlineData(true, "优惠金额")]
        [InlineData(false, "抹零金额")]
        public void WideSettlementShowsAmountsInWordsAndItsDiscountLabel(bool isVipJs, string discountLabel)
        {
            var info = new ZfBzInfo { Je = "1203.45", Yh = "0.55", ZfTitle = "支付方式", Zffs = "现金", Bz = "" };

            // The amount is printed with a currency sign and also written out in words. The
            // discount label switches with isVipJs.
            var text = PrintTemplate.MakeJsOrderContentWide("#{JsRow}", info, 0, isVipJs);

            Assert.Contains("￥1203.45", text);
            Assert.Contains("壹仟贰佰零叁元肆角伍分", text);
            Assert.Contains(discountLabel, text);
        }

        [Fact]
        public void WideVoidedBackDatedIncomeSlip()
        {
            var sz = new SzOrder
            {
                DocumentType = "SRFJ", SzTypeName = "租金", PayMoney = -200, PayModes = "XJ", Description = "三月",
                CreatedTime = new DateTime(2026, 3, 4), RecordedTime = new DateTime(2026, 3, 5),
                RejectedEmployeeName = "李四", RejectedTime = new DateTime(2026, 3, 6, 9, 0, 0), RejectedDescription = "重复"
            };

            // SRFJ is a voided income type. The negative pay money prints as 200.00 and in words.
            // The note shows the created day, because it differs from the recorded day, then the
            // description and then the void note.
            var text = PrintTemplate.MakeSzOrderContentWide("#{SzRow}|#{DescriptionRow}", sz, 0);

            Assert.Contains("收入名称", text);
            Assert.Contains("￥200.00", text);
            Assert.Contains("贰佰元整", text);
            Assert.EndsWith("|备注:(补:03-04)三月 作废:(李四 03-06 09:00)重复", text);
        }

        [Theory]
        [InlineData("V01", "A&B<C", "", "客户:A&amp;B&lt;C")]
        [InlineData("0000", "散客", "小&王", "微信:小&amp;王")]
        public void WideNoticeOrderTitleEscapesTheCustomer(string vipCode, string vipName, string alias, string expected)
        {
            TenantInfoCache.Employee = new Employee { EmployeeName = "王五" };
            var order = new NoticeOrder { VipCode = vipCode, VipName = vipName, AliasName = alias, NickName = "nick", VipMobilePhone = "1<2", CreatedTime = new DateTime(2026, 3, 5) };

            // The & and < characters are escaped in both the customer and the phone. Code V01 is
            // shown by name, while 0000 is shown by alias under a different label. The printed
            // time here is CreatedTime in yyyy-MM-dd HH:mm:ss form.
            var text = PrintTemplate.MakeNoticeOrderTitle("#{VipName}|#{VipMobilePhone}|#{PrintTime}", order, true);

            Assert.Equal(expected + "|手机:1&lt;2|打印:2026-03-05 00:00:00", text);
        }

        [Fact]
        public void WideInventoryPadsToFourRowsAndSplitsGainAndLoss()
        {
            var inventory = new Inventory
            {
                ProfitLoss = 18,
                ProductList = new List<InventoryItem>
                {
                    new InventoryItem { ProductName = "桃", SupplyMode = 2, InventoryBefore = 5, InventoryAfter = 8, ChangedCount = 3, ProfitLoss = 30 },
                    new InventoryItem { ProductName = "李", SupplyMode = 2, InventoryBefore = 4, InventoryAfter = 2, ChangedCount = -2, ProfitLoss = -12 }
                }
            };

            // Two items are padded to four table rows, and a count change shows signed with its
            // unit. The summary lists gain and loss separately, +3 worth 30.00 and 2 worth 12.00,
            // followed by the inventory's net 18.00.
            var text = PrintTemplate.MakeInventoryContentWide("#{ProductListRow}|#{InventorySummary}", inventory, 0);

            Assert.Equal(4, text.Split(new[] { "<TableRow>" }, StringSplitOptions.None).Length - 1);
            Assert.Contains(">+3件<", text);
            Assert.EndsWith("|盘盈:3件 金额:30.00 盘亏:2件 金额:12.00 盈亏金额:18.00", text);
        }
    }
}
