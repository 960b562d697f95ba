/*
 * Builds flow-document markup strings that print a member's bills, in a narrow receipt layout and
 * in a wide bordered-table layout. Each layout has four variants (sales detail of a settlement,
 * 对账, 全部账单, 赊欠账单), and a type code selects the variant. The public methods build a header text and
 * pass it, with the sales and the summary, to MakeNarrow or MakeWide. Those two methods fill the
 * templates held by PrintUtilsSupplierDz and reuse its number formatting and its wide total row.
 * Both layouts turn each sale into display lines through MakeItems, and names are XML-escaped
 * before they go into the markup.
 */
using BririRia.basket.model;
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.cache;
using BririRia.common.model;
using BririRia.common.utils;
using BririRia.print.model;
using BririRia.sale.model;
using BririRia.tenant.model;
using BririRia.vip.model;
using System;
using System.Collections.Generic;
using System.Security;

namespace BririRia.print.utils
{
    /// <summary>
    /// 会员账单打印，PrintUtilsSupplierDz 的会员版：同样的小票和宽格式模板，行来自销售单。
    /// A member's balance is negative when the member owes, so 欠款 and 应收欠款 print it negated.
    /// </summary>
    public static class PrintUtilsVipDz
    {
        /// <summary>
        /// Type codes passed as djlx to MakeNarrow and MakeWide. They are compared with ==, which
        /// compares string content.
        /// </summary>
        private const string Sqzd = "SQZD";
        private const string Ckzd = "CKZD";
        private const string Dz = "DZ";
        private const string Jsxs = "JSXS";

        /// <summary>
        /// The seven headings shared by every wide variant. MakeWide appends one or two variant
        /// headings after them, so there are 8, 7 or 9 headings, which matches the 7, 6 or 8 fixed
        /// widths plus the trailing Auto column.
        /// </summary>
        private static readonly string[] WideTitles = { "日期", "单据类型", "商品名称", "件数", "重量", "单价", "金额" };

        /// <summary>
        /// 合并打印 结算+销售 小票格式 销售单明细
        /// </summary>
        public static string MakeJsxs(List<Sale> saleList, DzSummaryInfo dzSummaryInfo, Sale sale)
        {
            // The header takes its time, code and name from the settlement sale itself rather than
            // from a Vip, and it has no period lines.
            string header = $"时间:{Time(sale.RecordedTime)}<LineBreak/>结算单号:{sale.SaleCode}<LineBreak/>客户:{SecurityElement.Escape(sale.VipName)}";
            return MakeNarrow("结算-销售单明细", header, saleList, dzSummaryInfo, Jsxs);
        }

        /// <summary>
        /// 会员对账
        /// </summary>
        public static string MakeDz(List<Sale> saleList, Vip vip, DzSummaryInfo dzSummaryInfo)
        {
            // Balance adds the owed amount, and the total owed when it differs. Period takes start
            // and end from the first and last sale, so saleList must not be empty.
            string header = $"客户:{SecurityElement.Escape(vip.VipName)}{Balance(vip, "<LineBreak/>")}{Period(saleList, "<LineBreak/>")}<LineBreak/>打印时间:{Time(TimeInterval.GetInstance().CurrentTime())}";
            return MakeNarrow("对账", header, saleList, dzSummaryInfo, Dz);
        }

        /// <summary>
        /// 全部账单
        /// </summary>
        public static string MakeCkzd(List<Sale> saleList, Vip vip, DzSummaryInfo dzSummaryInfo)
        {
            // Unlike 对账 and 赊欠账单, the narrow 全部账单 header carries no print time.
            string header = $"客户:{SecurityElement.Escape(vip.VipName)}{Period(saleList, "<LineBreak/>")}";
            return MakeNarrow("全部账单", header, saleList, dzSummaryInfo, Ckzd);
        }

        /// <summary>
        /// 赊欠账单
        /// </summary>
        public static string MakeSqzd(List<Sale> saleList, Vip vip, DzSummaryInfo dzSummaryInfo)
        {
            string header = $"客户:{SecurityElement.Escape(vip.VipName)}{Period(saleList, "<LineBreak/>")}<LineBreak/>打印时间:{Time(TimeInterval.GetInstance().CurrentTime())}";
            return MakeNarrow("赊欠账单", header, saleList, dzSummaryInfo, Sqzd);
        }

        /// <summary>
        /// The 0 closing balance is never printed, because MakeWide writes only the bill count for
        /// Jsxs and skips MakeTotalRowWide.
        /// </summary>
        public static string MakeJsxsWide(List<Sale> saleList, DzSummaryInfo dzSummaryInfo, Sale sale, out double docHeight)
        {
            return MakeWide("结算-销售单明细", $"结算编号:{sale.SaleCode}   客户:{SecurityElement.Escape(sale.VipName)}", saleList, dzSummaryInfo, 0, Jsxs, out docHeight);
        }

        /// <summary>
        /// The closing balance of the total row is the member's balance over the period.
        /// </summary>
        public static string MakeDzWide(List<Sale> saleList, Vip vip, DzSummaryInfo dzSummaryInfo, out double docHeight)
        {
            // Negating turns a negative (owing) balance into a positive debt, so a
            // TimeAccountBalance of -120 prints as 120.00. A null balance counts as 0.
            return MakeWide("对账", $"客户:{SecurityElement.Escape(vip.VipName)}{Balance(vip, "   ")}", saleList, dzSummaryInfo, -vip.TimeAccountBalance.GetValueOrDefault(), Dz, out docHeight);
        }

        /// <summary>
        /// The closing balance of the total row is the one after the last bill, so the list is in
        /// time order.
        /// </summary>
        public static string MakeCkzdWide(List<Sale> saleList, Vip vip, DzSummaryInfo dzSummaryInfo, out double docHeight)
        {
            // Reads BalanceAfter of the last sale, so an empty list throws and an unordered list
            // gives the wrong closing balance.
            return MakeWide("全部账单", $"客户:{SecurityElement.Escape(vip.VipName)}", saleList, dzSummaryInfo, -saleList[saleList.Count - 1].BalanceAfter.GetValueOrDefault(), Ckzd, out docHeight);
        }

        /// <summary>
        /// The credit bill passes 0 as the closing balance to the total row.
        /// </summary>
        public static string MakeSqzdWide(List<Sale> saleList, Vip vip, DzSummaryInfo dzSummaryInfo, out double docHeight)
        {
            return MakeWide("赊欠账单", $"客户:{SecurityElement.Escape(vip.VipName)}", saleList, dzSummaryInfo, 0, Sqzd, out docHeight);
        }

        /// <summary>
        /// One heading per bill (type, date and its money, or what is still owed on the credit
        /// bill), its lines in a four-column table, then the totals.
        /// </summary>
        private static string MakeNarrow(string title, string header, List<Sale> saleList, DzSummaryInfo dzSummaryInfo, string djlx)
        {
            // The doubled braces in the interpolated string emit the literal text #{FontSizeTitle}
            // into the markup.
            string doc = PrintUtilsSupplierDz.Template
                .Replace("#{TenantName}", $"<Paragraph TextAlignment='Center' FontSize='#{{FontSizeTitle}}'>{TenantName()}({title})</Paragraph>")
                .Replace("#{Header}", $"<Paragraph Margin='0 5 0 0' TextAlignment='Left'>{header}</Paragraph>");

            string content = "";
            foreach (Sale sale in saleList)
            {
                // On the credit bill, the heading shows what is still unpaid: QkMoney 500 with
                // QkPaidMoney 200 prints 赊欠300.00. Other variants show DocMoney.
                string money = djlx == Sqzd ? "赊欠" + Money(Qk(sale)) : Money(DocMoney(sale));
                // The heading table's top border separates one bill from the next. The type name
                // and the MM-dd creation date go on the left and the money goes on the right.
                content += "<Table BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0'>" +
                           "<Table.Columns><TableColumn/><TableColumn/></Table.Columns><TableRowGroup><TableRow>" +
                           Cell($"{TypeName(sale)} {sale.CreatedTime.GetValueOrDefault():MM-dd}", "Left") + Cell(money, "Right") +
                           "</TableRow></TableRowGroup></Table>";

                string rows = "";
                foreach (WideItem item in MakeItems(sale))
                {
                    // Settlement lines carry no ProductMoney, so the ?? falls back to JsMoney and
                    // the received amount still lands in the money column.
                    rows += "<TableRow>" + Cell(item.ProductName, "Left") + Cell(CountText(item), "Right") +
                            Cell(item.ProductPrice, "Right") + Cell(item.ProductMoney ?? item.JsMoney, "Right") + "</TableRow>";
                }
                // The unpaid amount is in the heading, so the credit bill repeats the full bill
                // amount here as a subtotal.
                if (djlx == Sqzd)
                {
                    rows += "<TableRow><TableCell ColumnSpan='4'><Paragraph TextAlignment='Right'>小计:" + Money(DocMoney(sale)) + "</Paragraph></TableCell></TableRow>";
                }
                // The four column widths stay as the placeholders #{Cw1} to #{Cw4} instead of
                // fixed numbers.
                content += "<Table><Table.Columns><TableColumn Width='#{Cw1}'/><TableColumn Width='#{Cw2}'/><TableColumn Width='#{Cw3}'/><TableColumn Width='#{Cw4}'/></Table.Columns>" +
                           "<TableRowGroup>" + rows + "</TableRowGroup></Table>";
            }

            // The bill count is always printed. The sales detail (Jsxs) prints nothing else in
            // this paragraph.
            content += "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>单数:" + dzSummaryInfo.Count;
            if (djlx == Sqzd)
            {
                // The credit bill prints only count, weight and the outstanding credit, without
                // the fee lines of the other variants.
                content += $"<LineBreak/>件数:{dzSummaryInfo.ProductCountAsString}  重量:{dzSummaryInfo.ProductWeightAsString}<LineBreak/>赊欠金额:{Money(dzSummaryInfo.QkMoney)}";
            }
            else if (djlx != Jsxs)
            {
                // 汇总里为零或为空的附加费、收押、退押、杂费、欠款不打印
                content += $"<LineBreak/>件数:{dzSummaryInfo.ProductCountAsString}  重量:{dzSummaryInfo.ProductWeightAsString}<LineBreak/>金额:{Money(dzSummaryInfo.ProductMoney)}" +
                           (dzSummaryInfo.ExtraMoney == 0 ? "" : $"<LineBreak/>{SecurityElement.Escape(dzSummaryInfo.ExtraName)}:{Money(dzSummaryInfo.ExtraMoney)}") +
                           (string.IsNullOrWhiteSpace(dzSummaryInfo.SyInfo) ? "" : $"<LineBreak/>收押:{dzSummaryInfo.SyInfo}") +
                           (string.IsNullOrWhiteSpace(dzSummaryInfo.TyInfo) ? "" : $"<LineBreak/>退押:{dzSummaryInfo.TyInfo}") +
                           (dzSummaryInfo.ZcMoney == 0 ? "" : $"<LineBreak/>杂费:{Money(dzSummaryInfo.ZcMoney)}") +
                           (dzSummaryInfo.QkMoney == 0 ? "" : $"<LineBreak/>欠款:{Money(dzSummaryInfo.QkMoney)}") +
                           $"<LineBreak/>合计:{Money(dzSummaryInfo.TotalMoney)}";
            }
            // Closes the summary paragraph opened above, whichever branch ran.
            content += "</Paragraph>";

            // The bills and the summary go into #{Content} of the template, and the tenant details
            // are added with the flag false.
            return PrintTemplate.MakeTenantInfo(doc.Replace("#{Content}", content), false);
        }

        /// <summary>
        /// The bordered table of the supplier statements with the member's lines. The credit bill
        /// adds 赊欠金额 on each bill's first line; 对账 and 全部账单 add 结算金额 and the balance after
        /// each bill on its last line; the sales detail closes with the bill count instead of a
        /// total row. The height is WideBasicHeight plus one row height per line and for the total.
        /// </summary>
        private static string MakeWide(string title, string customerLine, List<Sale> saleList, DzSummaryInfo dzSummaryInfo, decimal ljMoney, string djlx, out double docHeight)
        {
            // When the config value print_wide_size is exactly "17", the smaller widths are used.
            // Any other value gets the larger set.
            bool a5 = PrintConfig.Get("print_wide_size") == "17";
            string[] widths;
            string[] titles;
            if (djlx == Sqzd)
            {
                widths = a5 ? new[] { "55", "65", "100", "50", "55", "55", "60" } : new[] { "70", "80", "110", "90", "90", "90", "100" };
                titles = new[] { "赊欠金额" };
            }
            else if (djlx == Jsxs)
            {
                widths = a5 ? new[] { "45", "65", "90", "70", "75", "75" } : new[] { "70", "80", "160", "100", "110", "110" };
                titles = new string[0];
            }
            else
            {
                widths = a5 ? new[] { "50", "60", "90", "45", "50", "45", "55", "55" } : new[] { "60", "90", "110", "65", "75", "75", "85", "85" };
                titles = new[] { "结算金额", djlx == Dz ? "应收欠款" : "赊欠变动" };
            }

            // Every variant ends with an Auto column after its fixed widths.
            string columns = "<Table.Columns>";
            foreach (string width in widths)
            {
                columns += $"<TableColumn Width='{width}' />";
            }
            columns += "<TableColumn Width='Auto' /></Table.Columns>";

            // The bold heading row writes the shared titles first and then the variant titles, in
            // column order.
            string content = "<TableRow FontWeight='Bold'>";
            foreach (string text in WideTitles)
            {
                content += WideCell(text, "Center");
            }
            foreach (string text in titles)
            {
                content += WideCell(text, "Center");
            }
            content += "</TableRow>";

            // Worked example: two sales with 3 and 2 lines end with rowCount 6, so the height is
            // WideBasicHeight + 6 × WideRowHeight. A sale that yields no lines adds no rows.
            int rowCount = 1;
            foreach (Sale sale in saleList)
            {
                List<WideItem> items = MakeItems(sale);
                for (int i = 0; i < items.Count; i++)
                {
                    WideItem item = items[i];
                    content += "<TableRow>" + WideCell(item.CreatedTime, "Center") + WideCell(item.DocumentType, "Center") + WideCell(item.ProductName, "Center") +
                               WideCell(item.ProductCount, "Right") + WideCell(item.ProductWeight, "Right") + WideCell(item.ProductPrice, "Right") + WideCell(item.ProductMoney, "Right");
                    if (djlx == Sqzd)
                    {
                        // The outstanding credit goes only on a bill's first line, so the amount
                        // of a multi-line bill is printed once.
                        content += WideCell(i == 0 ? Money(Qk(sale)) : "", "Right");
                    }
                    else if (djlx != Jsxs)
                    {
                        // Goods lines have no JsMoney, and a null cell text interpolates as empty.
                        // The balance after the bill, negated like the member balance, appears
                        // only on the bill's last line.
                        content += WideCell(item.JsMoney, "Right") + WideCell(i == items.Count - 1 ? Money(-sale.BalanceAfter.GetValueOrDefault()) : "", "Right");
                    }
                    content += "</TableRow>";
                }
                rowCount += items.Count;
            }

            if (djlx == Jsxs)
            {
                // ColumnSpan 7 covers the Jsxs table exactly: six fixed widths plus the Auto
                // column.
                content += "<TableRow><TableCell Style='{StaticResource BorderedCell}' ColumnSpan='7'><Paragraph TextAlignment='Left'>  单数:" + dzSummaryInfo.Count + "</Paragraph></TableCell></TableRow>";
            }
            else
            {
                // Null count or weight strings become "" before reaching the shared total row.
                content += PrintUtilsSupplierDz.MakeTotalRowWide(dzSummaryInfo.ProductCountAsString ?? "", dzSummaryInfo.ProductWeightAsString ?? "",
                    Money(dzSummaryInfo.ProductMoney), ljMoney, Money(dzSummaryInfo.QkMoney), djlx);
            }

            // Start and end times come from the first and last sale, so the period is right only
            // when the list is in time order.
            string doc = PrintUtilsSupplierDz.WideTemplate
                .Replace("#{TenantName}", $"{TenantName()}({title})")
                .Replace("#{SupplierName}", customerLine)
                .Replace("#{StartTime}", "开始时间:" + Time(saleList[0].CreatedTime))
                .Replace("#{EndTime}", "结束时间:" + Time(saleList[saleList.Count - 1].CreatedTime))
                .Replace("#{PrintTime}", "打印时间:" + Time(TimeInterval.GetInstance().CurrentTime()))
                .Replace("#{TableColumns}", columns)
                .Replace("#{Content}", content);

            docHeight = PrintUtilsSupplierDz.WideBasicHeight + rowCount * PrintUtilsSupplierDz.WideRowHeight;
            // The tenant details are added to the wide document with argument 0.
            return PrintTemplate.MakeTenantInfoWide(doc, 0);
        }

        /// <summary>
        /// The lines of one bill: goods (unpacked goods show 拆 and their count in the count or
        /// weight column by unpack mode) followed by its crates, extras and expenses; for a
        /// settlement, top-up or refund the discount and the received money as 结算金额; the crates
        /// of a deposit bill; the amount of a debt bill. Other document types give no lines.
        /// </summary>
        private static List<WideItem> MakeItems(Sale sale)
        {
            List<WideItem> list = new List<WideItem>();
            // Each document type code picks how the lines are built. A code not listed gives an
            // empty list, and the bill then prints a heading but no lines.
            switch (sale.DocumentType)
            {
                case "XS":
                case "XT":
                    // A null ProductList is treated as empty.
                    foreach (SaleProduct product in sale.ProductList ?? new List<SaleProduct>())
                    {
                        WideItem item = new WideItem
                        {
                            ProductName = SecurityElement.Escape(product.ProductName),
                            ProductCount = PrintUtilsSupplierDz.DecimalToString(product.ProductCount.GetValueOrDefault(), true),
                            ProductWeight = PrintUtilsSupplierDz.DecimalToString(product.ProductWeight.GetValueOrDefault(), true),
                            ProductPrice = Money(product.ProductPrice.GetValueOrDefault()),
                            ProductMoney = Money(product.RealMoney.GetValueOrDefault())
                        };
                        // For an unpacked product, mode 22 puts 拆 and the unpack count in the
                        // count column and mode 21 puts it in the weight column. Any other mode
                        // leaves both empty. The line's price and money are kept.
                        if (product.IsUnpack)
                        {
                            string unpack = "拆" + PrintUtilsSupplierDz.DecimalToString(product.UnpackCount.GetValueOrDefault(), false);
                            item.ProductCount = product.UnpackMode == 22 ? unpack : "";
                            item.ProductWeight = product.UnpackMode == 21 ? unpack : "";
                        }
                        list.Add(item);
                    }
                    // AddOther skips zero or null amounts, so a sale without crates, extras or
                    // expenses gets no such lines. Extras and expenses pass a null count and leave
                    // the count cell empty.
                    AddOther(list, "押筐", sale.ProductBasketCount, sale.ProductBasketMoney);
                    AddOther(list, "来筐", sale.BackBasketCount, sale.BackBasketMoney);
                    AddOther(list, SecurityElement.Escape(TenantConfig.GetExtraName()), null, sale.ExtraTotalMoney);
                    AddOther(list, "支出", null, sale.SzTotalMoney);
                    break;
                case "HYJS":
                case "HYXDJS":
                case "HYCZ":
                case "HYTK":
                    // A discount line appears only when the discount is non-zero.
                    if (sale.PayDiscountMoney.GetValueOrDefault() != 0)
                    {
                        list.Add(new WideItem { ProductName = "优惠", JsMoney = Money(sale.PayDiscountMoney.GetValueOrDefault()) });
                    }
                    // The payment method name becomes the line name. The received amount goes into
                    // JsMoney, which is the 结算金额 column in the wide table and the money column on
                    // the receipt.
                    list.Add(new WideItem { ProductName = sale.ZFFS, JsMoney = Money(sale.ReceivedMoney.GetValueOrDefault()) });
                    break;
                case "SY":
                case "TY":
                    foreach (var basketItem in sale.BasketItemList ?? new List<BasketItem>())
                    {
                        list.Add(new WideItem
                        {
                            ProductName = basketItem.BasketCount.GetValueOrDefault() > 0 ? "押筐" : "来筐",
                            ProductCount = basketItem.BasketCount.GetValueOrDefault().ToString(),
                            ProductPrice = Money(basketItem.UnitBasketPrice.GetValueOrDefault()),
                            ProductMoney = Money(basketItem.BasketMoney.GetValueOrDefault())
                        });
                    }
                    break;
                case "HYQK":
                    list.Add(new WideItem { ProductName = "历史欠款", ProductMoney = Money(sale.RealMoney.GetValueOrDefault()) });
                    break;
            }

            // Date and type are stamped after the switch, so every line of a bill, including crate
            // and fee lines, repeats them in the wide table.
            foreach (WideItem item in list)
            {
                item.CreatedTime = sale.CreatedTime.GetValueOrDefault().ToString("MM-dd");
                item.DocumentType = TypeName(sale);
            }
            return list;
        }

        private static void AddOther(List<WideItem> list, string name, int? count, decimal? money)
        {
            // A null amount becomes 0 here, so null and zero are both skipped.
            if (money.GetValueOrDefault() != 0)
            {
                list.Add(new WideItem { ProductName = name, ProductCount = count?.ToString(), ProductMoney = Money(money.GetValueOrDefault()) });
            }
        }

        /// <summary>
        /// 单据金额：结算、充值、退款为收到的金额加优惠，销售、退货为应收总额，其他为实收金额
        /// </summary>
        private static decimal DocMoney(Sale sale)
        {
            switch (sale.DocumentType)
            {
                case "HYJS":
                case "HYXDJS":
                case "HYCZ":
                case "HYTK":
                    // The received money plus the discount: 95 received with a 5 discount gives
                    // 100.
                    return sale.ReceivedMoney.GetValueOrDefault() + sale.PayDiscountMoney.GetValueOrDefault();
                case "XS":
                case "XT":
                    return sale.TotalRealMoney.GetValueOrDefault();
                default:
                    return sale.RealMoney.GetValueOrDefault();
            }
        }

        /// <summary>
        /// 未结欠款
        /// </summary>
        private static decimal Qk(Sale sale)
        {
            // What is still unpaid on the credit part of the bill. Null parts count as 0.
            return sale.QkMoney.GetValueOrDefault() - sale.QkPaidMoney.GetValueOrDefault();
        }

        /// <summary>
        /// Count and weight in one narrow cell: "3/12.5", "3件" or "12.5" with the weight unit.
        /// </summary>
        private static string CountText(WideItem item)
        {
            // An unpacked line has "拆…" in one column and "" in the other. For example, count "拆5"
            // with an empty weight prints "拆5件".
            if (!string.IsNullOrEmpty(item.ProductCount) && !string.IsNullOrEmpty(item.ProductWeight))
            {
                return item.ProductCount + "/" + item.ProductWeight;
            }
            if (!string.IsNullOrEmpty(item.ProductCount))
            {
                return item.ProductCount + "件";
            }
            return string.IsNullOrEmpty(item.ProductWeight) ? "" : item.ProductWeight + TenantConfig.GetProductWeightUnit();
        }

        private static string Balance(Vip vip, string separator)
        {
            // Worked example: TimeAccountBalance -80 and AccountBalance -200 print 欠款:80.00 and
            // 总欠款:200.00. When the two balances are equal, only 欠款 is printed.
            string text = separator + "欠款:" + Money(-vip.TimeAccountBalance.GetValueOrDefault());
            if (vip.AccountBalance.GetValueOrDefault() != vip.TimeAccountBalance.GetValueOrDefault())
            {
                text += separator + "总欠款:" + Money(-vip.AccountBalance.GetValueOrDefault());
            }
            return text;
        }

        private static string Period(List<Sale> saleList, string separator)
        {
            // Indexes the first and last element, so an empty list throws.
            return separator + "开始时间:" + Time(saleList[0].CreatedTime) + separator + "结束时间:" + Time(saleList[saleList.Count - 1].CreatedTime);
        }

        private static string TypeName(Sale sale)
        {
            // When FromCode returns null, the name is null and prints as empty text.
            return DocumentTypeEnum.FromCode(sale.DocumentType)?.Name;
        }

        private static string TenantName()
        {
            // A blank tenant name is replaced by a fixed notice instead of leaving the title
            // empty.
            return string.IsNullOrWhiteSpace(TenantInfoCache.TenantInfo.TenantName) ? "未设置店铺名称" : SecurityElement.Escape(TenantInfoCache.TenantInfo.TenantName);
        }

        private static string Time(DateTime? time)
        {
            // A null time prints as DateTime's default, 0001-01-01 00:00:00.
            return time.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss");
        }

        private static string Money(decimal money)
        {
            // All printed money goes through here and is rounded to two decimal places by
            // MathCalculateUtil.
            return MathCalculateUtil.RoundAsStringWithDecimalExactly(money, 2);
        }

        private static string Cell(string text, string alignment)
        {
            // The text is inserted without escaping, so callers escape names before passing them
            // in.
            return $"<TableCell><Paragraph TextAlignment='{alignment}'>{text}</Paragraph></TableCell>";
        }

        private static string WideCell(string text, string alignment)
        {
            // The doubled braces emit the literal {StaticResource BorderedCell}, which gives every
            // wide cell the shared bordered style.
            return $"<TableCell Style='{{StaticResource BorderedCell}}'><Paragraph TextAlignment='{alignment}'>{text}</Paragraph></TableCell>";
        }
    }
}
