/*
 * Builds WPF FlowDocument XAML strings for printing supplier statements from a list of Supply
 * records. There are four statements: a settlement-with-purchase detail, a reconciliation, an
 * all-bills list and a credit-bills list, each in a narrow receipt form and a wide table form.
 * Every public method copies a template string, fills its #{...} placeholders with escaped text
 * and generated rows through string Replace, and passes the result to PrintTemplate. The narrow
 * path runs through MakeProductList, MakeProductHeader, MakeProduct and MakeSubtotal. The wide
 * path runs through MakeSupplyProductWide, MakeJsWide and MakeTotalWide, which also sum row
 * heights into an out docHeight. The constants Sqzd, Ckzd, Dz and Jsjh choose which extra columns
 * and totals each helper emits.
 */
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.cache;
using BririRia.common.model;
using BririRia.common.utils;
using BririRia.print.model;
using BririRia.supply.model;
using BririRia.tenant.model;
using System;
using System.Collections.Generic;
using System.Security;

namespace BririRia.print.utils
{
    /// <summary>
    /// Keeps no per-call state. Each builder reads the static height fields and the two template
    /// strings and writes neither. Several wide builders do write into the DzSummaryInfo object
    /// they are given.
    /// </summary>
    public static class PrintUtilsSupplierDz
    {
        /// <summary>
        /// Mode code for the credit-bill statement. In this mode MakeProductHeader shows the
        /// outstanding credit instead of RealMoney, and MakeProductList adds a subtotal footer per
        /// bill. MakeSubtotal and MakeTotalRowWide print the credit total, and
        /// MakeSupplyProductWide adds a credit column that is filled only on a bill's first row.
        /// </summary>
        private const string Sqzd = "SQZD";
        /// <summary>
        /// Mode code for the all-bills statement. The narrow helpers treat it like any non-credit
        /// mode. The wide helpers treat it like Dz, adding the settlement and running-balance
        /// columns.
        /// </summary>
        private const string Ckzd = "CKZD";
        /// <summary>
        /// Mode code for the reconciliation statement. In the wide helpers it turns on a running
        /// balance per product line and the two trailing cells of the total row.
        /// </summary>
        private const string Dz = "DZ";
        /// <summary>
        /// Mode code for the wide settlement-with-purchase detail. It matches none of the mode
        /// checks in MakeSupplyProductWide, so its rows stop after the amount cell. That gives the
        /// seven cells the MakeJsjhWide header expects.
        /// </summary>
        private const string Jsjh = "JSJH";

        /// <summary>
        /// 合并打印 进货+结算 小票格式 进货单明细
        /// </summary>
        /// <param name="supplyList"></param>
        /// <param name="dzSummaryInfo">进货单主表信息</param>
        /// <param name="supply">结算单信息</param>
        /// <returns></returns>
        public static string MakeJsjh(List<Supply> supplyList, DzSummaryInfo dzSummaryInfo, Supply supply)
        {
            // Starts from the narrow template. Unlike the other narrow builders, the header here
            // comes from the settlement record, so supplyList is never indexed. An empty list just
            // yields an empty product section above the count line.
            string doc = Template;

            // A null, empty or whitespace-only tenant name is replaced with a fixed label, so the
            // title paragraph never prints blank.
            string tenantName = String.IsNullOrWhiteSpace(TenantInfoCache.TenantInfo.TenantName) ? "未设置店铺名称" : TenantInfoCache.TenantInfo.TenantName;
            // The doubled braces in the interpolated string produce the literal text
            // #{FontSizeTitle}. That placeholder is left in the output and is not filled by this
            // class. The tenant name goes through SecurityElement.Escape so characters such as &
            // or < cannot break the XAML.
            doc = doc.Replace("#{TenantName}", $"<Paragraph TextAlignment='Center' FontSize='#{{FontSizeTitle}}'>{SecurityElement.Escape(tenantName)}(结算-进货单明细)</Paragraph>"); // #{TenantName}

            // 不同形态的进货单，打印格式设置
            string header = "<Paragraph Margin='0 5 0 0' TextAlignment='Left'>" +
                $"时间:{supply.RecordedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss")}" +
                $"<LineBreak/>结算单号:{supply.SupplyCode}" +
                $"<LineBreak/>供商:{SecurityElement.Escape(supply.SupplierName)}" +
                "</Paragraph>";
            // The header shows RecordedTime, which is not used by the other builders. A null time
            // falls back to the DateTime default and prints as 0001-01-01 00:00:00.
            doc = doc.Replace("#{Header}", header); // #{Header}

            // An empty mode string means no credit wording and no per-bill subtotal. Only JH, JT
            // and the four GS settlement types produce rows inside the generated tables.
            string p1 = MakeProductList(supplyList, string.Empty);
            
            // Unlike MakeSubtotal, this closing paragraph shows only the bill count. Its top
            // border separates it from the last table.
            p1 += "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>";
            // The count comes from dzSummaryInfo.Count, not from counting supplyList, so the
            // caller decides what is counted.
            p1 += $"单数:{dzSummaryInfo.Count}";
            p1 += "</Paragraph>";
            // Template holds exactly one #{Content}, inside the single table cell below the title
            // and header.
            doc = doc.Replace("#{Content}", p1); // #{Content}

            // The filled document goes to PrintTemplate.MakeTenantInfo with false, and that call's
            // result is what this method returns.
            doc = PrintTemplate.MakeTenantInfo(doc, false);
            return doc;
        }

        /// <summary>
        /// 进货单对账
        /// </summary>
        /// <param name="supplyList">进货单信息</param>
        /// <param name="supplier">供商信息</param>
        /// <param name="dzSummaryInfo">合计数据</param>
        /// <returns></returns>
        public static string MakeDz(List<Supply> supplyList, Supplier supplier, DzSummaryInfo dzSummaryInfo)
        {
            // Reconciliation receipt. It follows the same title, header and content flow as
            // MakeJsjh, but the header carries supplier balances and a time range read from
            // supplyList. An empty list therefore throws ArgumentOutOfRangeException at the first
            // index.
            string doc = Template;

            string tenantName = String.IsNullOrWhiteSpace(TenantInfoCache.TenantInfo.TenantName) ? "未设置店铺名称" : TenantInfoCache.TenantInfo.TenantName;
            // Same title handling as MakeJsjh; only the suffix in parentheses differs, marking
            // this as the reconciliation statement.
            doc = doc.Replace("#{TenantName}", $"<Paragraph TextAlignment='Center' FontSize='#{{FontSizeTitle}}'>{SecurityElement.Escape(tenantName)}(对账)</Paragraph>"); // #{TenantName}

            // 不同形态的进货单，打印格式设置
            string header = "<Paragraph Margin='0 5 0 0' TextAlignment='Left'>" +
                $"供商:{SecurityElement.Escape(supplier.SupplierName)}" +
                $"<LineBreak/>欠款:{MathCalculateUtil.RoundAsStringWithDecimalExactly(supplier.TimeAccountBalance.GetValueOrDefault(), 2)}";
            // TimeAccountBalance is always printed as 欠款. AccountBalance is added as 总欠款 only when
            // the two differ: 300 and 450 print both lines, while 300 and 300 print one. A null on
            // either side counts as 0.
            if (supplier.AccountBalance.GetValueOrDefault() != supplier.TimeAccountBalance.GetValueOrDefault())
            {
                header += $"<LineBreak/>总欠款:{MathCalculateUtil.RoundAsStringWithDecimalExactly(supplier.AccountBalance.GetValueOrDefault(), 2)}";
            }
            // The start and end times are the CreatedTime of the first and last list entries, so
            // the caller's ordering decides the range shown. The print time is read from
            // TimeInterval when the document is built.
            header += $"<LineBreak/>开始时间:{supplyList[0].CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss")}" +
                $"<LineBreak/>结束时间:{supplyList[supplyList.Count-1].CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss")}" +
                $"<LineBreak/>打印时间:{TimeInterval.GetInstance().CurrentTime().ToString("yyyy-MM-dd HH:mm:ss")}" +
                "</Paragraph>";
            // The header paragraph is closed above, so it is a complete element when placed in
            // #{Header}.
            doc = doc.Replace("#{Header}", header); // #{Header}

            // Returns the concatenated per-bill tables. MakeSubtotal then appends the totals
            // paragraph and places the combined text into #{Content}.
            string p1 = MakeProductList(supplyList, string.Empty);
            // Dz is not Sqzd, so the totals paragraph shows ProductMoney as 金额.
            doc = MakeSubtotal(p1, doc, dzSummaryInfo, Dz);

            // Tenant details are applied after all three placeholders are filled, the same order
            // used by every narrow builder.
            doc = PrintTemplate.MakeTenantInfo(doc, false);

            return doc;
        }

        /// <summary>
        /// 全部账单 打印
        /// </summary>
        /// <param name="supplyList"></param>
        /// <param name="supplier"></param>
        /// <param name="dzSummaryInfo"></param>
        /// <returns></returns>
        public static string MakeCkzd(List<Supply> supplyList, Supplier supplier, DzSummaryInfo dzSummaryInfo)
        {
            // All-bills receipt. It works like MakeDz, but the header has no balances and no print
            // time. The time range still indexes supplyList, which must not be empty.
            string doc = Template;

            string tenantName = String.IsNullOrWhiteSpace(TenantInfoCache.TenantInfo.TenantName) ? "未设置店铺名称" : TenantInfoCache.TenantInfo.TenantName;
            // Same title handling as the other narrow builders, with the all-bills suffix.
            doc = doc.Replace("#{TenantName}", $"<Paragraph TextAlignment='Center' FontSize='#{{FontSizeTitle}}'>{SecurityElement.Escape(tenantName)}(全部账单)</Paragraph>"); // #{TenantName}

            // 不同形态的进货单，打印格式设置
            string header = "<Paragraph Margin='0 5 0 0' TextAlignment='Left'>" +
                $"供商:{SecurityElement.Escape(supplier.SupplierName)}" +
                $"<LineBreak/>开始时间:{supplyList[0].CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss")}" +
                $"<LineBreak/>结束时间:{supplyList[supplyList.Count - 1].CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss")}" +
                "</Paragraph>";
            // The header holds only the supplier name and the first and last CreatedTime of the
            // list.
            doc = doc.Replace("#{Header}", header); // #{Header}

            string p1 = string.Empty;
            p1 = MakeProductList(supplyList, string.Empty);
            // In the narrow form Ckzd takes the same paths as Dz, since the narrow helpers only
            // test for Sqzd. The total line shows ProductMoney.
            doc = MakeSubtotal(p1, doc, dzSummaryInfo, Ckzd);

            // Tenant details are applied last and their result is returned.
            doc = PrintTemplate.MakeTenantInfo(doc, false);
            return doc;
        }
      
        /// <summary>
        /// 赊欠账单 打印
        /// </summary>
        /// <param name="supplyList"></param>
        /// <param name="dzSummaryInfo"></param>
        /// <returns></returns>
        public static string MakeSqzd(List<Supply> supplyList, Supplier supplier,DzSummaryInfo dzSummaryInfo)
        {
            // Credit-bill receipt. It is the only narrow builder that passes Sqzd into
            // MakeProductList, so each bill's header shows its outstanding credit and each bill
            // ends with a 小计 row.
            string doc = Template;

            string tenantName = String.IsNullOrWhiteSpace(TenantInfoCache.TenantInfo.TenantName) ? "未设置店铺名称" : TenantInfoCache.TenantInfo.TenantName;
            // Same title handling as the other narrow builders, with the credit-bill suffix.
            doc = doc.Replace("#{TenantName}", $"<Paragraph TextAlignment='Center' FontSize='#{{FontSizeTitle}}'>{SecurityElement.Escape(tenantName)}(赊欠账单)</Paragraph>"); // #{TenantName}
            

            // 不同形态的进货单，打印格式设置
            string header = "<Paragraph Margin='0 5 0 0' TextAlignment='Left'>" +
                $"供商:{SecurityElement.Escape(supplier.SupplierName)}" +
                $"<LineBreak/>开始时间:{supplyList[0].CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss")}" +
                $"<LineBreak/>结束时间:{supplyList[supplyList.Count - 1].CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss")}"+
                $"<LineBreak/>打印时间:{TimeInterval.GetInstance().CurrentTime().ToString("yyyy-MM-dd HH:mm:ss")}" +
                "</Paragraph>";
            // Unlike MakeCkzd, this header also prints the build time from TimeInterval.
            doc = doc.Replace("#{Header}", header); // #{Header}

            // In Sqzd mode, JH and JT bills get the credit-style header and a subtotal footer.
            // Settlement records still print their payment rows.
            string p1 = MakeProductList(supplyList,Sqzd);

            // Sqzd makes the totals paragraph print dzSummaryInfo.QkMoney as 赊欠金额 instead of
            // ProductMoney.
            doc = MakeSubtotal(p1, doc, dzSummaryInfo,Sqzd);

            // Tenant details are applied last, as in the other narrow builders.
            doc = PrintTemplate.MakeTenantInfo(doc, false);

            return doc;
        }
        /// <summary>
        /// 制作 进货单列表 打印
        /// </summary>
        /// <param name="supplyList"></param>
        /// <param name="djlx">单据类型</param>
        /// <returns></returns>
        private static string MakeProductList(List<Supply> supplyList, String djlx)
        {
            // Builds one block per supply: a two-column title table, only for JH and JT, followed
            // by a four-column detail table. The detail table is emitted for every supply, so a
            // record of any other type still adds an empty table. Its column widths stay as the
            // #{Cw1} to #{Cw4} placeholders, which this class does not fill.
            string p1 = string.Empty;
            // Records are emitted in list order, so the printout follows the caller's ordering.
            foreach (var supply in supplyList)
            {
                // rows and header are reset for each supply, so nothing carries over from the
                // previous bill.
                string rows = string.Empty;
                string header = string.Empty;
                //单据类型经营+采购/经营+进货/采购+进货不打印；结算单独处理；添加进项的以及扣除
                var documentTypeEnum = DocumentTypeEnum.FromCode(supply.DocumentType);
                // JH and JT bills print their product lines. ProductList is iterated without a
                // null test here, so it is expected to be non-null for these types.
                if (documentTypeEnum == DocumentTypeEnum.JH || documentTypeEnum == DocumentTypeEnum.JT)
                {
                    // rows is still empty at this point, so MakeProductHeader gets an empty
                    // accumulator. It returns a table whose only row is the bill title and amount,
                    // and the product rows go into the separate detail table below it.
                    header = MakeProductHeader(rows, documentTypeEnum, supply, djlx);
                    // foreach 明细
                    foreach (SupplyProduct supplyProduct in supply.ProductList)
                    {
                        // Each product adds one four-cell row from MakeProduct.
                        rows += MakeProduct(supplyProduct);
                    }
                    // djlx is compared with Equals, so it must not be null. Callers in this class
                    // pass either Sqzd or string.Empty.
                    if (djlx.Equals(Sqzd))
                    {
                        // The 小计 row is appended after all products, so it closes this bill's
                        // detail table.
                        rows = MakeProductFooter(rows,supply);
                    }
                }
                // 添加其他折扣
                else if (documentTypeEnum == DocumentTypeEnum.GSJS
                    || documentTypeEnum == DocumentTypeEnum.GSXDJS
                    || documentTypeEnum == DocumentTypeEnum.GSYF
                    || documentTypeEnum == DocumentTypeEnum.GSTK)
                {
                    // The amount on a settlement line is the cash paid plus the discount. For
                    // example, 98 paid with a discount of 2 shows 100 on this line, then a 抹零 row
                    // with 2 and a payment row with 98.
                    var payMoney = MathCalculateUtil.RoundAsStringWithDecimalExactly(supply.ActualPaidMoney.GetValueOrDefault() + supply.PayDiscountMoney.GetValueOrDefault(), 2);
                    // The title cell spans three columns and carries the type name with a
                    // month-day and time stamp. The total sits in the fourth column.
                    rows += $"<TableRow>\n" +
                                $"                                <TableCell ColumnSpan='3'>\n" +
                                    $"                                    <Paragraph TextAlignment='Left' Margin='0 5 0 0' >{documentTypeEnum.Name} {supply.CreatedTime.GetValueOrDefault().ToString("MM-dd HH:mm:ss")}</Paragraph>\n" +
                                $"                                </TableCell>\n" +
                                $"                                <TableCell ColumnSpan='1'>\n" +
                                    $"                                    <Paragraph TextAlignment='Right' Margin='0 5 0 0' >{payMoney}</Paragraph>\n" +
                                $"                                </TableCell>\n" +
                            $"                            </TableRow>\n";
                    // The discount row is skipped when PayDiscountMoney is null or 0.
                    if (supply.PayDiscountMoney.GetValueOrDefault() != 0)
                    {
                        // Label and value each span two columns, so the row still fills the
                        // four-column table.
                        rows += $"<TableRow>\n" +
                                $"                                <TableCell ColumnSpan='2'>\n" +
                                    $"                                    <Paragraph TextAlignment='Center'>抹零:</Paragraph>\n" +
                                $"                                </TableCell>\n" +
                                $"                                <TableCell ColumnSpan='2'>\n" +
                                    $"                                    <Paragraph TextAlignment='Right'>{MathCalculateUtil.RoundAsStringWithDecimalExactly(supply.PayDiscountMoney.GetValueOrDefault(), 2)}</Paragraph>\n" +
                                $"                                </TableCell>\n" +
                             $"                            </TableRow>\n";
                    }
                    // The payment row is always emitted for settlement types. It is labelled with
                    // ZFFS and shows ActualPaidMoney without the discount.
                    rows += $"<TableRow>\n" +
                                $"                                <TableCell ColumnSpan='2'>\n" +
                                    $"                                    <Paragraph TextAlignment='Center'>{supply.ZFFS}:</Paragraph>\n" +
                                $"                                </TableCell>\n" +
                                $"                                <TableCell ColumnSpan='2'>\n" +
                                    $"                                    <Paragraph TextAlignment='Right'>{MathCalculateUtil.RoundAsStringWithDecimalExactly(supply.ActualPaidMoney.GetValueOrDefault(), 2)}</Paragraph>\n" +
                                $"                                </TableCell>\n" +
                            $"                            </TableRow>\n";
                }
                // header is empty for settlement and other types, so those records get only the
                // detail table.
                p1 += header + "<Table BorderBrush='#666' >\n" +
                    "        <Table.Columns>\n" +
                    "            <TableColumn Width='#{Cw1}' />\n" +
                    "            <TableColumn Width='#{Cw2}' />\n" +
                    "            <TableColumn Width='#{Cw3}' />\n" +
                    "            <TableColumn Width='#{Cw4}' />\n" +
                    "        </Table.Columns>\n" +
                    "        <TableRowGroup>\n" +
                    rows +
                    "        </TableRowGroup>\n" +
                    "    </Table>";
            }
            // An empty list returns an empty string, leaving only the caller's totals in the
            // content.
            return p1;
        }

        /// <summary>
        /// 打印单据：标题 日期 金额
        /// </summary>
        /// <param name="p1"> 累加的字符串对象</param>
        /// <param name="documentTypeEnum"></param>
        /// <param name="supply"></param>
        /// <returns></returns>
        private static string MakeProductHeader(String p1, DocumentTypeEnum documentTypeEnum, Supply supply,string djlx)
        {
            // In the normal modes the header shows the bill's RealMoney.
            var realPayMoney = MathCalculateUtil.RoundAsStringWithDecimalExactly(supply.RealMoney.GetValueOrDefault(), 2);
            // 如果是赊欠单，比较特别,打印赊欠
            if (djlx.Equals(Sqzd))
            {
                // Credit mode prints the remaining credit instead. QkMoney 500 with QkPaidMoney
                // 200 gives 赊欠 followed by 300.
                realPayMoney = "赊欠" + MathCalculateUtil.RoundAsStringWithDecimalExactly(supply.QkMoney.GetValueOrDefault() - supply.QkPaidMoney.GetValueOrDefault(), 2);
            }
            // The row is appended after whatever p1 already holds. MakeProductList always passes
            // an empty string, so this is the only row.
            p1 += $"<TableRow>\n" +
                        $"                                <TableCell>\n" +
                            $"                                    <Paragraph TextAlignment='Left' Margin='0 5 0 0' >{documentTypeEnum.Name} {supply.CreatedTime.GetValueOrDefault().ToString("MM-dd")}</Paragraph>\n" +
                        $"                                </TableCell>\n" +
                        $"                                <TableCell>\n" +
                            $"                                    <Paragraph TextAlignment='Right' Margin='0 5 0 0' >{realPayMoney}</Paragraph>\n" +
                        $"                                </TableCell>\n" +
                    $"                            </TableRow>\n";
            // The row is wrapped in its own two-column table with a top border and margin, which
            // visually separates consecutive bills.
            return "<Table BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0'>\n" +
                    $"        <Table.Columns>\n" +
                    $"            <TableColumn/>\n" +
                    $"            <TableColumn/>\n" +
                    $"        </Table.Columns>\n" +
                    $"        <TableRowGroup>\n" +
                    p1 +
                    $"        </TableRowGroup>\n" +
                    $"    </Table>";
        }
        /// <summary>
        /// Appends a row that spans all four detail columns, showing the bill's RealMoney as 小计,
        /// and returns the extended row text. MakeProductList calls it only in Sqzd mode, after the
        /// product rows.
        /// </summary>
        private static string MakeProductFooter(string p1,Supply supply)
        {
            // The subtotal uses RealMoney even in credit mode, while the bill header above shows
            // the outstanding credit.
            p1 += $"<TableRow>\n" +
                        $"                                <TableCell ColumnSpan='4'>\n" +
                            $"                                    <Paragraph TextAlignment='Right' Margin='0 5 0 0' >小计:{MathCalculateUtil.RoundAsStringWithDecimalExactly(supply.RealMoney.GetValueOrDefault(), 2)}</Paragraph>\n" +
                        $"                                </TableCell>\n" +
                    $"                            </TableRow>\n";
            return p1;
        }

        /// <summary>
        /// 打印全部账单的合计金额
        /// </summary>
        /// <param name="p">单据数据</param>
        /// <param name="template">合计模板</param>
        /// <param name="dzSummaryInfo">合计数据</param>
        /// <param name="djlx">单据类型</param>
        /// <returns></returns>
        private static String MakeSubtotal(String p, String template, DzSummaryInfo dzSummaryInfo, String djlx)
        {
            // Appends a bordered totals paragraph after the bill tables. The count, piece and
            // weight figures come pre-formatted from the summary.
            p += "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>";
            // Pieces and weight share one line, separated by two spaces.
            p += $"单数:{dzSummaryInfo.Count}" +
                $"<LineBreak/>件数:{dzSummaryInfo.ProductCountAsString}  重量:{dzSummaryInfo.ProductWeightAsString}";
            // String == compares by value, so any string equal to the constant selects credit
            // mode.
            if (djlx == Sqzd)
            {
                // Credit mode totals the summary's QkMoney.
                p += $"<LineBreak/>赊欠金额:{MathCalculateUtil.RoundAsStringWithDecimalExactly(dzSummaryInfo.QkMoney, 2)}";
            }
            else
            {
                // Every mode other than Sqzd totals the summary's ProductMoney.
                p += $"<LineBreak/>金额:{MathCalculateUtil.RoundAsStringWithDecimalExactly(dzSummaryInfo.ProductMoney,2)}";
            }
            p += "</Paragraph>";
            // Template holds one #{Content}, so the product tables and totals end up in the single
            // cell beneath the header.
            template = template.Replace("#{Content}", p); // #{Content}
            return template;
        }
        /// <summary>
        /// 进货单明细
        /// </summary>
        /// <param name="supplyProduct"></param>
        /// <returns></returns>
        private static string MakeProduct(SupplyProduct supplyProduct)
        {
            // Builds the quantity text from count and weight. Count 3 with weight 0 gives the
            // count followed by 件. Count 3 with weight 12.5 gives count, slash, weight. Count 0
            // with weight 12.5 gives the weight followed by the tenant's weight unit. Both 0 give
            // just 件.
            string productCount = string.Empty;
            string moldPrice;
            string transactionPrice;

            // A null count and a zero count both leave the text empty.
            if (supplyProduct.ProductCount.GetValueOrDefault() != 0)
            {
                // The count is formatted with the "0.##" pattern.
                productCount = MathCalculateUtil.ToString(supplyProduct.ProductCount.GetValueOrDefault(), "0.##");
            }

            if (supplyProduct.SupplyWeight.GetValueOrDefault() != 0)
            {
                // When a count is already present, the weight is appended after a slash with no
                // unit.
                if (!string.IsNullOrWhiteSpace(productCount))
                {
                    productCount += "/" + MathCalculateUtil.ToString(supplyProduct.SupplyWeight.GetValueOrDefault(), "0.##");
                }
                else
                {
                    // Only a weight-only line gets the unit from
                    // TenantConfig.GetProductWeightUnit.
                    productCount += MathCalculateUtil.ToString(supplyProduct.SupplyWeight.GetValueOrDefault(), "0.##") + TenantConfig.GetProductWeightUnit();
                }
            }
            else
            {
                // With no weight the text ends in 件, even when the count was 0 and the text was
                // empty.
                productCount += "件";
            }

            // SupplyPrice fills the unit price cell.
            moldPrice = MathCalculateUtil.RoundAsStringWithDecimalExactly(supplyProduct.SupplyPrice.GetValueOrDefault(), 2);
            // The line's RealMoney fills the amount cell, not price times quantity.
            transactionPrice = MathCalculateUtil.RoundAsStringWithDecimalExactly(supplyProduct.RealMoney.GetValueOrDefault(), 2);

            // Four cells hold the escaped product name, the quantity text, the price and the
            // amount, matching the four #{Cw} columns of the detail table.
            return $"<TableRow>\n" +
                        $"                                <TableCell>\n" +
                            $"                                    <Paragraph TextAlignment='Left'>{SecurityElement.Escape(supplyProduct.ProductName)}</Paragraph>\n" +
                        $"                                </TableCell>\n" +
                        $"                                <TableCell>\n" +
                            $"                                    <Paragraph TextAlignment='Right'>{productCount}</Paragraph>\n" +
                        $"                                </TableCell>\n" +
                        $"                                <TableCell >\n" +
                            $"                                    <Paragraph TextAlignment='Right'>{moldPrice}</Paragraph>\n" +
                        $"                                </TableCell>\n" +
                        $"                                <TableCell >\n" +
                            $"                                    <Paragraph TextAlignment='Right'>{transactionPrice}</Paragraph>\n" +
                        $"                                </TableCell>\n" +
                    $"                            </TableRow>\n";
        }

        /// <summary>
        /// 如果是0，则显示空
        /// </summary>
        /// <param name="d"></param>
        /// <param name="returnNullIf0">如果是0，则返回空字符串</param>
        /// <returns></returns>
        internal static string DecimalToString(decimal d, bool returnNullIf0)
        {
            // With returnNullIf0 true, zero gives an empty string rather than null; the wide rows
            // use this to leave count or weight cells blank. In every other case the value is
            // formatted with "0.##".
            if (returnNullIf0 && d == 0)
            {
                return "";
            }
            return MathCalculateUtil.ToString(d, "0.##");
        }

        #region 宽格式打印单据
        /// <summary>
        /// 宽格式打印采购对账单
        /// </summary>
        /// <param name="supplyList"></param>
        /// <param name="supplier"></param>
        /// <param name="dzSummaryInfo"></param>
        /// <param name="docHeight"></param>
        /// <returns></returns>
        public static string MakeDzWide(List<Supply> supplyList, Supplier supplier, DzSummaryInfo dzSummaryInfo, out double docHeight)
        {
            // Wide reconciliation. It fills the wide template's header placeholders and builds a
            // nine-column table of product lines and payment lines with a running balance. It then
            // adds a total row and reports the height as WideBasicHeight plus each part's height.
            // supplyList must not be empty.
            string doc = WideTemplate;
            // Same fallback label as the narrow builders when the tenant name is blank.
            String tenantName = String.IsNullOrWhiteSpace(TenantInfoCache.TenantInfo.TenantName) ? "未设置店铺名称" : TenantInfoCache.TenantInfo.TenantName;

            // The default widths are in WPF device-independent units and sum to 645 for the eight
            // fixed columns. The ninth column is Auto and takes the remaining width.
            string col1Width = "60", col2Width = "90", col3Width = "110", col4Width = "65";
            string col5Width = "75", col6Width = "75", col7Width = "85", col8Width = "85";
            // Only the exact string "17" switches width sets; any other value keeps the defaults.
            if (PrintConfig.Get("print_wide_size") == "17")
            {
                // 默认宽度是17cm，根据长度比对，折算出需要的长度
                col1Width = "50"; col2Width = "60"; col3Width = "90"; col4Width = "45";
                // The narrower set sums to 450 for the same eight fixed columns.
                col5Width = "50"; col6Width = "45"; col7Width = "55"; col8Width = "55";
            }

            // The leading spaces survive in print because the template's supplier paragraph uses
            // xml:space='preserve'.
            string controlVariable = "   欠款:" + MathCalculateUtil.RoundAsStringWithDecimalExactly(supplier.TimeAccountBalance.GetValueOrDefault(), 2);
            // The balance rule matches MakeDz: 总欠款 appears only when AccountBalance differs from
            // TimeAccountBalance.
            if (supplier.AccountBalance.GetValueOrDefault() != supplier.TimeAccountBalance.GetValueOrDefault())
            {
                controlVariable += "   总欠款:" + MathCalculateUtil.RoundAsStringWithDecimalExactly(supplier.AccountBalance.GetValueOrDefault(), 2);
            }
            // Each Replace targets a placeholder that appears once in WideTemplate. Placeholders
            // not named here, such as #{ColumnWidth}, #{FontSize}, #{TitleFontSize},
            // #{HeaderFontSize} and the two header column widths, are not filled by this method.
            doc = doc.Replace("#{TenantName}", $"{SecurityElement.Escape(tenantName)}(对账)")
                            .Replace("#{SupplierName}", $"供商:{SecurityElement.Escape(supplier.SupplierName)}{controlVariable}") // #{SupplierName}供商
                            .Replace("#{StartTime}",$"开始时间:{supplyList[0].CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss")}")
                            .Replace("#{EndTime}",$"结束时间:{supplyList[supplyList.Count - 1].CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss")}")
                            .Replace("#{PrintTime}",$"打印时间:{TimeInterval.GetInstance().CurrentTime().ToString("yyyy-MM-dd HH:mm:ss")}")
                            .Replace("#{TableColumns}","                        <Table.Columns>\n" +
                        $"                            <TableColumn Width='{col1Width}' />\n" +
                        $"                            <TableColumn Width='{col2Width}' />\n" +
                        $"                            <TableColumn Width='{col3Width}' />\n" +
                        $"                            <TableColumn Width='{col4Width}' />\n" +
                        $"                            <TableColumn Width='{col5Width}' />\n" +
                        $"                            <TableColumn Width='{col6Width}' />\n" +
                        $"                            <TableColumn Width='{col7Width}' />\n" +
                        $"                            <TableColumn Width='{col8Width}' />\n" +
                        $"                            <TableColumn Width='Auto' />\n" +
                        $"                        </Table.Columns>\n"); // #{TableColumns}

            // A bold header row with nine cells. Every data row and the total row must also have
            // nine cells: MakeSupplyProductWide and MakeTotalRowWide do so in Dz mode, and
            // MakeJsWide always does.
            string content = "                            <TableRow FontWeight='Bold'>\n" +
                                    "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                    "                                    <Paragraph TextAlignment='Center'>日期</Paragraph>\n" +
                                    "                                </TableCell>\n" +
                                    "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                    "                                    <Paragraph TextAlignment='Center'>单据类型</Paragraph>\n" +
                                    "                                </TableCell>\n" +
                                    "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                    "                                    <Paragraph TextAlignment='Center'>商品名称</Paragraph>\n" +
                                    "                                </TableCell>\n" +
                                    "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                    "                                    <Paragraph TextAlignment='Center'>件数</Paragraph>\n" +
                                    "                                </TableCell>\n" +
                                    "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                    "                                    <Paragraph TextAlignment='Center'>重量</Paragraph>\n" +
                                    "                                </TableCell>\n" +
                                    "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                    "                                    <Paragraph TextAlignment='Center'>单价</Paragraph>\n" +
                                    "                                </TableCell>\n" +
                                    "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                    "                                    <Paragraph TextAlignment='Center'>金额</Paragraph>\n" +
                                    "                                </TableCell>\n" +
                                    "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                    "                                    <Paragraph TextAlignment='Center'>结算金额</Paragraph>\n" +
                                    "                                </TableCell>\n" +
                                    "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                    "                                    <Paragraph TextAlignment='Center'>应收欠款</Paragraph>\n" +
                                    "                                </TableCell>\n" +
                                    "                            </TableRow>\n";
            // totalHeight accumulates the height of every emitted row, and height receives each
            // helper's out value.
            double totalHeight = 0;
            double height = 0;
            // Rows follow list order, and the running balance restarts at each record's own
            // BalanceBefore.
            foreach (var supply in supplyList)
            {
                // Raw codes are compared here instead of DocumentTypeEnum. Codes not listed in any
                // branch add no rows and no height.
                if (supply.DocumentType == "JH")
                {
                    // JH bills become one row per product, with a running balance in Dz mode.
                    content += MakeSupplyProductWide(supply, Dz, out height);
                    totalHeight += height;
                }
                else if (supply.DocumentType == "JT")
                {
                    // JT takes exactly the same path as JH.
                    content += MakeSupplyProductWide(supply, Dz, out height);
                    totalHeight += height;
                }
                else if (supply.DocumentType == "GSJS" || supply.DocumentType == "GSXDJS"
                    || supply.DocumentType == "GSYF" || supply.DocumentType == "GSTK")
                {
                    // Settlement types become one row per payment code, with the balance counted
                    // down from the record's BalanceBefore.
                    content += MakeJsWide(supply, out height);
                    totalHeight += height;
                }
            }
            // This writes into the caller's summary object. The total row's balance cell shows the
            // supplier's TimeAccountBalance, and the change stays visible after return.
            dzSummaryInfo.LjMoney = supplier.TimeAccountBalance.GetValueOrDefault();
            // The total row contributes one WideRowHeight.
            content += MakeTotalWide(dzSummaryInfo, Dz, out height);
            totalHeight += height;

            // #{Content} sits inside the bordered data table's row group, right after the column
            // definitions.
            doc = doc.Replace("#{Content}", content);
            // MakeTenantInfoWide receives the document after #{Content} is filled, and its result
            // is returned.
            doc = PrintTemplate.MakeTenantInfoWide(doc, 0);

            // Two product lines and one total row give 110 + 3 × 24.11 = 182.33.
            docHeight = WideBasicHeight + totalHeight;
            return doc;
        }

        /// <summary>
        /// 宽打印进货单明细
        /// </summary>
        /// <param name="supplyList"></param>
        /// <param name="dzSummaryInfo">进货单主表信息</param>
        /// <param name="supplyPay">结算单信息</param>
        /// <param name="docHeight">返回文档高度</param>
        /// <returns></returns>
        public static string MakeJsjhWide(List<Supply> supplyList, DzSummaryInfo dzSummaryInfo, Supply supplyPay, out double docHeight)
        {
            // Wide settlement-with-purchase detail. It has seven columns, only JH and JT lines and
            // no balance columns, and ends with a count row instead of MakeTotalWide.
            string doc = WideTemplate;
            String tenantName = String.IsNullOrWhiteSpace(TenantInfoCache.TenantInfo.TenantName) ? "未设置店铺名称" : TenantInfoCache.TenantInfo.TenantName;

            // The defaults sum to 630 for six fixed columns, and the "17" set sums to 420. The
            // seventh column is Auto.
            string col1Width = "70", col2Width = "80", col3Width = "160", col4Width = "100", col5Width = "110", col6Width = "110";
            if (PrintConfig.Get("print_wide_size") == "17")
            {
                // 默认宽度是17cm，根据长度比对，折算出需要的长度
                col1Width = "45"; col2Width = "65"; col3Width = "90"; col4Width = "70";
                col5Width = "75"; col6Width = "75";
            }

            // The supplier line shows the settlement's SupplyCode and supplier name from
            // supplyPay. The time range still comes from supplyList, which must not be empty.
            doc = doc.Replace("#{TenantName}", $"{SecurityElement.Escape(tenantName)}(结算-进货单明细)")
                            .Replace("#{SupplierName}", $"结算编号:{supplyPay.SupplyCode}   供商:{SecurityElement.Escape(supplyPay.SupplierName)}") // #{SupplierName}供商
                            .Replace("#{StartTime}", $"开始时间:{supplyList[0].CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss")}")
                            .Replace("#{EndTime}", $"结束时间:{supplyList[supplyList.Count - 1].CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss")}")
                            .Replace("#{PrintTime}", $"打印时间:{TimeInterval.GetInstance().CurrentTime().ToString("yyyy-MM-dd HH:mm:ss")}")
                            .Replace("#{TableColumns}","                        <Table.Columns>\n" +
                        $"                            <TableColumn Width='{col1Width}' />\n" +
                        $"                            <TableColumn Width='{col2Width}' />\n" +
                        $"                            <TableColumn Width='{col3Width}' />\n" +
                        $"                            <TableColumn Width='{col4Width}' />\n" +
                        $"                            <TableColumn Width='{col5Width}' />\n" +
                        $"                            <TableColumn Width='{col6Width}' />\n" +
                        $"                            <TableColumn Width='Auto' />\n" +
                        $"                        </Table.Columns>\n"); // #{TableColumns}

            // A bold header row with seven cells, matching the seven cells each Jsjh-mode product
            // row produces.
            string content = "                            <TableRow FontWeight='Bold'>\n" +
                                    "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                    "                                    <Paragraph TextAlignment='Center'>日期</Paragraph>\n" +
                                    "                                </TableCell>\n" +
                                    "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                    "                                    <Paragraph TextAlignment='Center'>单据类型</Paragraph>\n" +
                                    "                                </TableCell>\n" +
                                    "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                    "                                    <Paragraph TextAlignment='Center'>商品名称</Paragraph>\n" +
                                    "                                </TableCell>\n" +
                                    "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                    "                                    <Paragraph TextAlignment='Center'>件数</Paragraph>\n" +
                                    "                                </TableCell>\n" +
                                    "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                    "                                    <Paragraph TextAlignment='Center'>重量</Paragraph>\n" +
                                    "                                </TableCell>\n" +
                                    "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                    "                                    <Paragraph TextAlignment='Center'>单价</Paragraph>\n" +
                                    "                                </TableCell>\n" +
                                    "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                    "                                    <Paragraph TextAlignment='Center'>金额</Paragraph>\n" +
                                    "                                </TableCell>\n" +
                                    "                            </TableRow>\n";
            double totalHeight = 0;
            double height = 0;
            // Settlement records in the list are skipped. Jsjh mode makes MakeSupplyProductWide
            // stop after the amount cell.
            foreach (var supply in supplyList)
            {
                if (supply.DocumentType == "JH")
                {
                    // The running balance and credit values are computed per row but not printed
                    // in Jsjh mode.
                    content += MakeSupplyProductWide(supply, Jsjh, out height);
                    totalHeight += height;
                }
                else if (supply.DocumentType == "JT")
                {
                    content += MakeSupplyProductWide(supply, Jsjh, out height);
                    totalHeight += height;
                }
            }

            //添加统计行
            content += $"                            <TableRow>\n" +
                $"                                <TableCell Style='{{StaticResource BorderedCell}}' ColumnSpan='7'>\n" +
                $"                                    <Paragraph TextAlignment='Left'>  单数:{dzSummaryInfo.Count}</Paragraph>\n" +
                $"                                </TableCell>\n" +
                $"                            </TableRow>\n";
            // The count row is built here rather than by a helper, so its single WideRowHeight is
            // added by hand.
            totalHeight += WideRowHeight;

            // Content is the header row, the product rows and the count row, with no total row.
            doc = doc.Replace("#{Content}", content);
            doc = PrintTemplate.MakeTenantInfoWide(doc, 0);

            // Four product lines give 110 + 5 × 24.11 = 230.55, counting the count row.
            docHeight = WideBasicHeight + totalHeight;
            return doc;
        }

        /// <summary>
        /// 打印全部账单
        /// </summary>
        /// <param name="supplyList"></param>
        /// <param name="supplier"></param>
        /// <param name="dzSummaryInfo"></param>
        /// <param name="docHeight"></param>
        /// <returns></returns>
        public static string MakeCkzdWide(List<Supply> supplyList, Supplier supplier, DzSummaryInfo dzSummaryInfo, out double docHeight)
        {
            // Wide all-bills list. It uses the same layout and row flow as MakeDzWide, except that
            // the last column is titled 赊欠变动, the supplier line has no balances, and the closing
            // balance comes from the last record.
            string doc = WideTemplate;
            String tenantName = String.IsNullOrWhiteSpace(TenantInfoCache.TenantInfo.TenantName) ? "未设置店铺名称" : TenantInfoCache.TenantInfo.TenantName;

            string col1Width = "60", col2Width = "90", col3Width = "110", col4Width = "65";
            string col5Width = "75", col6Width = "75", col7Width = "85", col8Width = "85";
            // Same width sets as MakeDzWide, since the column layout is identical.
            if (PrintConfig.Get("print_wide_size") == "17")
            {
                // 默认宽度是17cm，根据长度比对，折算出需要的长度
                col1Width = "50"; col2Width = "60"; col3Width = "90"; col4Width = "45";
                col5Width = "50"; col6Width = "45"; col7Width = "55"; col8Width = "55";
            }

            // The supplier line carries only the escaped name; the balance appears in the total
            // row instead.
            doc = doc.Replace("#{TenantName}", $"{SecurityElement.Escape(tenantName)}(全部账单)")
                            .Replace("#{SupplierName}", $"供商:{SecurityElement.Escape(supplier.SupplierName)}") // #{SupplierName}供商
                            .Replace("#{StartTime}", $"开始时间:{supplyList[0].CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss")}")
                            .Replace("#{EndTime}", $"结束时间:{supplyList[supplyList.Count - 1].CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss")}")
                            .Replace("#{PrintTime}", $"打印时间:{TimeInterval.GetInstance().CurrentTime().ToString("yyyy-MM-dd HH:mm:ss")}")
                            .Replace("#{TableColumns}", "                        <Table.Columns>\n" +
                        $"                            <TableColumn Width='{col1Width}' />\n" +
                        $"                            <TableColumn Width='{col2Width}' />\n" +
                        $"                            <TableColumn Width='{col3Width}' />\n" +
                        $"                            <TableColumn Width='{col4Width}' />\n" +
                        $"                            <TableColumn Width='{col5Width}' />\n" +
                        $"                            <TableColumn Width='{col6Width}' />\n" +
                        $"                            <TableColumn Width='{col7Width}' />\n" +
                        $"                            <TableColumn Width='{col8Width}' />\n" +
                        $"                            <TableColumn Width='Auto' />\n" +
                        $"                        </Table.Columns>\n"); // #{TableColumns}

            // Nine header cells, the same as MakeDzWide apart from the last title.
            string content = "                            <TableRow FontWeight='Bold'>\n" +
                                    "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                    "                                    <Paragraph TextAlignment='Center'>日期</Paragraph>\n" +
                                    "                                </TableCell>\n" +
                                    "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                    "                                    <Paragraph TextAlignment='Center'>单据类型</Paragraph>\n" +
                                    "                                </TableCell>\n" +
                                    "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                    "                                    <Paragraph TextAlignment='Center'>商品名称</Paragraph>\n" +
                                    "                                </TableCell>\n" +
                                    "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                    "                                    <Paragraph TextAlignment='Center'>件数</Paragraph>\n" +
                                    "                                </TableCell>\n" +
                                    "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                    "                                    <Paragraph TextAlignment='Center'>重量</Paragraph>\n" +
                                    "                                </TableCell>\n" +
                                    "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                    "                                    <Paragraph TextAlignment='Center'>单价</Paragraph>\n" +
                                    "                                </TableCell>\n" +
                                    "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                    "                                    <Paragraph TextAlignment='Center'>金额</Paragraph>\n" +
                                    "                                </TableCell>\n" +
                                    "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                    "                                    <Paragraph TextAlignment='Center'>结算金额</Paragraph>\n" +
                                    "                                </TableCell>\n" +
                                    "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                    "                                    <Paragraph TextAlignment='Center'>赊欠变动</Paragraph>\n" +
                                    "                                </TableCell>\n" +
                                    "                            </TableRow>\n";
            double totalHeight = 0;
            double height = 0;
            foreach (var supply in supplyList)
            {
                if (supply.DocumentType == "JH")
                {
                    // Ckzd takes the same branches in MakeSupplyProductWide as Dz, so the product
                    // rows show the settlement column and running balance.
                    content += MakeSupplyProductWide(supply, Ckzd, out height);
                    totalHeight += height;
                }
                else if (supply.DocumentType == "JT")
                {
                    content += MakeSupplyProductWide(supply, Ckzd, out height);
                    totalHeight += height;
                }
                else if (supply.DocumentType == "GSJS" || supply.DocumentType == "GSXDJS"
                    || supply.DocumentType == "GSYF" || supply.DocumentType == "GSTK")
                {
                    // Payment rows come from MakeJsWide, which ignores the mode and always emits
                    // nine cells.
                    content += MakeJsWide(supply, out height);
                    totalHeight += height;
                }
            }
            // LjMoney is set to the BalanceAfter of the last list entry, so the total row ends on
            // the balance after the final record in list order. This also changes the caller's
            // summary object.
            dzSummaryInfo.LjMoney = supplyList[supplyList.Count - 1].BalanceAfter.GetValueOrDefault();

            // The total row in Ckzd mode has nine cells, with LjMoney in the last one.
            content += MakeTotalWide(dzSummaryInfo, Ckzd, out height);
            totalHeight += height;

            doc = doc.Replace("#{Content}", content);
            doc = PrintTemplate.MakeTenantInfoWide(doc, 0);

            // The reported height covers the header rows only through WideBasicHeight, plus the
            // summed row heights.
            docHeight = WideBasicHeight + totalHeight;
            return doc;
        }
        /// <summary>
        /// 宽格式打印赊欠账单
        /// </summary>
        /// <param name="supplyList"></param>
        /// <param name="dzSummaryInfo"></param>
        /// <param name="docHeight"></param>
        /// <returns></returns>
        public static string MakeSqzdWide(List<Supply> supplyList, DzSummaryInfo dzSummaryInfo, Supplier supplier, out double docHeight)
        {
            // Wide credit list. It has eight columns and only JH and JT bills. Each bill's
            // outstanding credit is shown on its first product line, and the total row carries the
            // summary's QkMoney. The parameter order differs from MakeDzWide and MakeCkzdWide: the
            // summary comes before the supplier.
            string doc = WideTemplate;
            String tenantName = String.IsNullOrWhiteSpace(TenantInfoCache.TenantInfo.TenantName) ? "未设置店铺名称" : TenantInfoCache.TenantInfo.TenantName;

            // The defaults sum to 630 and the "17" set to 440 for seven fixed columns, plus an
            // Auto column.
            string col1Width = "70", col2Width = "80", col3Width = "110", col4Width = "90", col5Width = "90", col6Width = "90", col7Width = "100";
            if (PrintConfig.Get("print_wide_size") == "17")
            {
                // 默认宽度是17cm，根据长度比对，折算出需要的长度
                col1Width = "55"; col2Width = "65"; col3Width = "100"; col4Width = "50"; col5Width = "55"; col6Width = "55"; col7Width = "60";
            }

            // As in MakeCkzdWide, the supplier line has no balances.
            doc = doc.Replace("#{TenantName}", $"{SecurityElement.Escape(tenantName)}(赊欠账单)")
                            .Replace("#{SupplierName}", $"供商:{SecurityElement.Escape(supplier.SupplierName)}") // #{SupplierName}供商
                            .Replace("#{StartTime}", $"开始时间:{supplyList[0].CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss")}")
                            .Replace("#{EndTime}", $"结束时间:{supplyList[supplyList.Count - 1].CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss")}")
                            .Replace("#{PrintTime}", $"打印时间:{TimeInterval.GetInstance().CurrentTime().ToString("yyyy-MM-dd HH:mm:ss")}")
                            .Replace("#{TableColumns}", "                        <Table.Columns>\n" +
                        $"                            <TableColumn Width='{col1Width}' />\n" +
                        $"                            <TableColumn Width='{col2Width}' />\n" +
                        $"                            <TableColumn Width='{col3Width}' />\n" +
                        $"                            <TableColumn Width='{col4Width}' />\n" +
                        $"                            <TableColumn Width='{col5Width}' />\n" +
                        $"                            <TableColumn Width='{col6Width}' />\n" +
                        $"                            <TableColumn Width='{col7Width}' />\n" +
                        $"                            <TableColumn Width='Auto' />\n" +
                        $"                        </Table.Columns>\n"); // #{TableColumns}

            // Eight header cells; the last one holds each bill's credit amount.
            string content = "                            <TableRow FontWeight='Bold'>\n" +
                                "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                "                                    <Paragraph TextAlignment='Center'>日期</Paragraph>\n" +
                                "                                </TableCell>\n" +
                                "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                "                                    <Paragraph TextAlignment='Center'>单据类型</Paragraph>\n" +
                                "                                </TableCell>\n" +
                                "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                "                                    <Paragraph TextAlignment='Center'>商品名称</Paragraph>\n" +
                                "                                </TableCell>\n" +
                                "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                "                                    <Paragraph TextAlignment='Center'>件数</Paragraph>\n" +
                                "                                </TableCell>\n" +
                                "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                "                                    <Paragraph TextAlignment='Center'>重量</Paragraph>\n" +
                                "                                </TableCell>\n" +
                                "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                "                                    <Paragraph TextAlignment='Center'>单价</Paragraph>\n" +
                                "                                </TableCell>\n" +
                                "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                "                                    <Paragraph TextAlignment='Center'>金额</Paragraph>\n" +
                                "                                </TableCell>\n" +
                                "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                                "                                    <Paragraph TextAlignment='Center'>赊欠金额</Paragraph>\n" +
                                "                                </TableCell>\n" +
                                "                            </TableRow>\n";
            // As in the other wide builders, only the rows are measured here; WideBasicHeight is
            // added at the end.
            double totalHeight = 0;
            double height = 0;
            // 高度：货物行的高度 单据行的高度 统计行的高度
            foreach (var supply in supplyList)
            {
                // Settlement records are skipped, so payments do not appear in this list.
                if (supply.DocumentType == "JH")
                {
                    content += MakeSupplyProductWide(supply, Sqzd, out height);
                    totalHeight += height;
                }
                else if (supply.DocumentType == "JT")
                {
                    content += MakeSupplyProductWide(supply, Sqzd, out height);
                    totalHeight += height;
                }
            }

            // Sqzd adds the credit total cell, giving the eight cells the header has. LjMoney is
            // not printed in this mode, so it is not set.
            content += MakeTotalWide(dzSummaryInfo, Sqzd, out height);
            totalHeight += height;

            doc = doc.Replace("#{Content}", content);
            doc = PrintTemplate.MakeTenantInfoWide(doc, 0);

            // A bill with two products plus the total row gives 110 + 3 × 24.11 = 182.33.
            docHeight = WideBasicHeight + totalHeight;
            return doc;
        }
        #region 明细项
        /// <summary>
        /// 生成一个进货单的宽打印明细
        /// </summary>
        /// <param name="supply"></param>
        /// <param name="djlx">单据类型</param>
        /// <param name="rowHeight"></param>
        /// <returns></returns>
        private static string MakeSupplyProductWide(Supply supply, String djlx, out double rowHeight)
        {
            // Turns one bill into one table row per product. The date is printed as month-day and
            // the type label is the enum name with 单 appended.
            string createdTime = supply.CreatedTime.GetValueOrDefault().ToString("MM-dd");
            DocumentTypeEnum documentTypeEnum = DocumentTypeEnum.FromCode(supply.DocumentType);
            string documentType = documentTypeEnum.Name + "单";
            //明细
            string doc = "";
            int rowCount = 0;
            List<WideItem> list = new List<WideItem>();
            // The running balance starts from the balance this bill was recorded against.
            decimal dqJe = supply.BalanceBefore.GetValueOrDefault();//当前金额
            // A null ProductList yields no rows and a height of 0.
            if (supply.ProductList != null)
            {
                foreach (var supplyProduct in supply.ProductList)
                {
                    decimal tempMoney = supplyProduct.RealMoney.GetValueOrDefault();
                    // QkMoney minus QkPaidMoney is computed for every item, but only the first row
                    // prints it, and only in Sqzd mode.
                    WideItem tempWide = new WideItem()
                    {
                        CreatedTime = createdTime,
                        DocumentType = documentType,
                        ProductName = SecurityElement.Escape(supplyProduct.ProductName),
                        ProductCount = DecimalToString(supplyProduct.ProductCount.GetValueOrDefault(), true),
                        ProductWeight = DecimalToString(supplyProduct.SupplyWeight.GetValueOrDefault(), true),
                        ProductPrice = MathCalculateUtil.RoundAsStringWithDecimalExactly(supplyProduct.SupplyPrice.GetValueOrDefault(), 2),
                        ProductMoney = MathCalculateUtil.RoundAsStringWithDecimalExactly(tempMoney, 2),
                        QkMoney = MathCalculateUtil.RoundAsStringWithDecimalExactly(supply.QkMoney.GetValueOrDefault() - supply.QkPaidMoney.GetValueOrDefault(), 2)
                    };
                    // In Dz and Ckzd modes each product adds its RealMoney to the running balance.
                    // BalanceBefore 1000 with lines of 200 and 300 shows 1200, then 1500.
                    if (djlx == Dz || djlx == Ckzd)
                    {
                        dqJe += tempMoney;
                        tempWide.JsMoney = "";
                        tempWide.Lj = MathCalculateUtil.RoundAsStringWithDecimalExactly(dqJe, 2);
                    }
                    list.Add(tempWide);
                }
            }
            // 开支单据打印场景
            if ((djlx == Dz || djlx == Ckzd) && list.Count > 0)
            {
                // The last product row carries the bill's MinusMoney in the settlement column,
                // blank when 0. Its balance is overwritten with the stored BalanceAfter, so the
                // printed closing figure is the recorded one even if it differs from the summed
                // 1500.
                list[list.Count - 1].JsMoney = supply.MinusMoney.GetValueOrDefault() == 0 ? String.Empty : MathCalculateUtil.RoundAsStringWithDecimalExactly(supply.MinusMoney.GetValueOrDefault(), 2);
                list[list.Count - 1].Lj = MathCalculateUtil.RoundAsStringWithDecimalExactly(supply.BalanceAfter.GetValueOrDefault(), 2);
            }

            int initRowCount = 1;//第一行特殊用来打印赊欠
            //绘制
            foreach (WideItem wide in list)
            {
                // Seven cells are common to all modes. Count and weight are blank when zero,
                // because DecimalToString was called with true.
                doc += $"                            <TableRow>\n" +
            $"                                <TableCell Style='{{StaticResource BorderedCell}}'>\n" +
            $"                                    <Paragraph TextAlignment='Center'>{wide.CreatedTime}</Paragraph>\n" +
            $"                                </TableCell>\n" +
            $"                                <TableCell Style='{{StaticResource BorderedCell}}'>\n" +
            $"                                    <Paragraph TextAlignment='Center'>{wide.DocumentType}</Paragraph>\n" +
            $"                                </TableCell>\n" +
            $"                                <TableCell Style='{{StaticResource BorderedCell}}'>\n" +
            $"                                    <Paragraph TextAlignment='Center'>{wide.ProductName}</Paragraph>\n" +
            $"                                </TableCell>\n" +
            $"                                <TableCell Style='{{StaticResource BorderedCell}}'>\n" +
            $"                                    <Paragraph TextAlignment='Right'>{wide.ProductCount}</Paragraph>\n" +
            $"                                </TableCell>\n" +
            $"                                <TableCell Style='{{StaticResource BorderedCell}}'>\n" +
            $"                                    <Paragraph TextAlignment='Right'>{wide.ProductWeight}</Paragraph>\n" +
            $"                                </TableCell>\n" +
            $"                                <TableCell Style='{{StaticResource BorderedCell}}'>\n" +
            $"                                    <Paragraph TextAlignment='Right'>{wide.ProductPrice}</Paragraph>\n" +
            $"                                </TableCell>\n" +
            $"                                <TableCell Style='{{StaticResource BorderedCell}}'>\n" +
            $"                                    <Paragraph TextAlignment='Right'>{wide.ProductMoney}</Paragraph>\n" +
            $"                                </TableCell>\n";
                // 如果是赊欠单则多一列
                if (djlx == Sqzd)
                {
                    // In Sqzd mode the first row gets the credit amount and later rows an empty
                    // cell, so each row keeps eight cells for the bordered grid.
                    if (initRowCount == 1)
                        doc +=
                            $"                        <TableCell Style='{{StaticResource BorderedCell}}' >\n" +
                           $"                                    <Paragraph TextAlignment='Right'>{wide.QkMoney}</Paragraph>\n" +
                           $"                                </TableCell>\n";
                    else doc +=
                        $"                         <TableCell Style='{{StaticResource BorderedCell}}' >\n" +
                                $"                                </TableCell>\n";//添加占位列
                } // 开支单据打印场景
                else if (djlx == Dz || djlx == Ckzd)
                {
                    // Dz and Ckzd append the settlement and balance cells, making nine. Jsjh
                    // appends nothing, leaving seven.
                    doc += $"                                <TableCell Style='{{StaticResource BorderedCell}}'>\n" +
               $"                                    <Paragraph TextAlignment='Right'>{wide.JsMoney}</Paragraph>\n" +
               $"                                </TableCell>\n" +
               $"                                <TableCell Style='{{StaticResource BorderedCell}}'>\n" +
               $"                                    <Paragraph TextAlignment='Right'>{wide.Lj}</Paragraph>\n" +
               $"                                </TableCell>\n";
                }

                doc += "                            </TableRow>\n";
                initRowCount++;
            }
            // Height is one WideRowHeight per product plus WideRowWrapHeight per counted wrap.
            // rowCount stays 0 in this method, so three products give 72.33.
            rowHeight = list.Count * WideRowHeight + rowCount * WideRowWrapHeight;
            return doc;
        }

        /// <summary>
        /// Turns a settlement record into one nine-cell row per comma-separated code in PayModes.
        /// Each row has the payment label in the name cell, the amount in the settlement column,
        /// and a balance counted down from BalanceBefore. For example, BalanceBefore 1000, PayModes
        /// "XJ,YH", ActualPaidMoney 98 and PayDiscountMoney 2 give 现金 98 → 902 and 抹零 2 → 900.
        /// </summary>
        private static string MakeJsWide(Supply supply, out double height)
        {
            string createdTime = supply.CreatedTime.GetValueOrDefault().ToString("MM-dd");
            DocumentTypeEnum documentTypeEnum = DocumentTypeEnum.FromCode(supply.DocumentType);
            // Unlike product rows, no 单 suffix is added to the type name.
            string documentType = documentTypeEnum.Name;
            string doc = "";
            string moneyText = string.Empty;
            List<WideItem> list = new List<WideItem>();
            decimal dqJe = supply.BalanceBefore.GetValueOrDefault();//当前金额
            // PayModes must be non-null. Split keeps empty entries, so an empty string still gives
            // one row with a blank label.
            string[] payModeList = supply.PayModes.Split(',');
            bool paidCounted = false;
            if (payModeList.Length > 0)
            {
                foreach (string payMode in payModeList)
                {
                    // The first non-discount payment row shows the full ActualPaidMoney, later
                    // non-discount rows show nothing, and only the YH code shows PayDiscountMoney
                    // instead, so the paid amount is subtracted once from the running balance.
                    decimal tempMoney = paidCounted ? 0 : supply.ActualPaidMoney.GetValueOrDefault();
                    // 翻译付款方式
                    if (payMode.Equals("XJ"))
                    {
                        moneyText = "现金";
                    }
                    else if (payMode.Equals("WZF"))
                    {
                        moneyText = "微支付";
                    }
                    else if (payMode.Equals("ZFB"))
                    {
                        moneyText = "支付宝";
                    }
                    else if (payMode.Equals("YLK"))
                    {
                        moneyText = "银联卡";
                    }
                    else if (payMode.Equals("YE"))
                    {
                        moneyText = "充值卡";
                    }
                    else if (payMode.Equals("YH"))
                    {
                        moneyText = "抹零";
                        tempMoney = supply.PayDiscountMoney.GetValueOrDefault();
                    }
                    // JsMoney is blank for any non-YH code after the first, since its amount is 0.
                    // YH always shows the discount.
                    WideItem tempWide = new WideItem() { CreatedTime = createdTime, DocumentType = documentType, ProductName = moneyText, JsMoney = (paidCounted && !payMode.Equals("YH")) ? String.Empty : MathCalculateUtil.RoundAsStringWithDecimalExactly(tempMoney, 2) };
                    // Only non-YH codes mark the payment as counted. "YH,XJ" therefore gives 抹零 2
                    // → 998, then 现金 98 → 900.
                    if (!payMode.Equals("YH"))
                    {
                        paidCounted = true;
                    }
                    // After all rows the balance has fallen by ActualPaidMoney, plus
                    // PayDiscountMoney once for each YH code.
                    dqJe -= tempMoney;
                    tempWide.Lj = MathCalculateUtil.RoundAsStringWithDecimalExactly(dqJe, 2);
                    list.Add(tempWide);
                }
            }
            int initRowCount = 1;//第一行特殊用来打印赊欠
            foreach (WideItem wide in list)
            {
                // Count, weight, price and amount stay blank. Settlement amount and balance fill
                // the last two cells, matching the Dz and Ckzd header.
                doc += $"                            <TableRow>\n" +
            $"                                <TableCell Style='{{StaticResource BorderedCell}}'>\n" +
            $"                                    <Paragraph TextAlignment='Center'>{wide.CreatedTime}</Paragraph>\n" +
            $"                                </TableCell>\n" +
            $"                                <TableCell Style='{{StaticResource BorderedCell}}'>\n" +
            $"                                    <Paragraph TextAlignment='Center'>{wide.DocumentType}</Paragraph>\n" +
            $"                                </TableCell>\n" +
            $"                                <TableCell Style='{{StaticResource BorderedCell}}'>\n" +
            $"                                    <Paragraph TextAlignment='Center'>{wide.ProductName}</Paragraph>\n" +
            $"                                </TableCell>\n" +
            $"                                <TableCell Style='{{StaticResource BorderedCell}}'>\n" +
            $"                                    <Paragraph TextAlignment='Right'></Paragraph>\n" +
            $"                                </TableCell>\n" +
            $"                                <TableCell Style='{{StaticResource BorderedCell}}'>\n" +
            $"                                    <Paragraph TextAlignment='Right'></Paragraph>\n" +
            $"                                </TableCell>\n" +
            $"                                <TableCell Style='{{StaticResource BorderedCell}}'>\n" +
            $"                                    <Paragraph TextAlignment='Right'></Paragraph>\n" +
            $"                                </TableCell>\n" +
            $"                                <TableCell Style='{{StaticResource BorderedCell}}'>\n" +
            $"                                    <Paragraph TextAlignment='Right'></Paragraph>\n" +
            $"                                </TableCell>\n" +
            $"                                <TableCell Style='{{StaticResource BorderedCell}}'>\n" +
            $"                                    <Paragraph TextAlignment='Right'>{wide.JsMoney}</Paragraph>\n" +
            $"                                </TableCell>\n" +
            $"                                <TableCell Style='{{StaticResource BorderedCell}}'>\n" +
            $"                                    <Paragraph TextAlignment='Right'>{wide.Lj}</Paragraph>\n" +
            $"                                </TableCell>\n" +
            $"                            </TableRow>\n";
                initRowCount++;
            }
            // The number of codes equals the number of rows added, one WideRowHeight each.
            height = payModeList.Length * WideRowHeight;
            return doc;
        }
        #endregion

        #region 合计行
        /// <summary>
        /// Builds the single total row from the summary and reports its height as one
        /// WideRowHeight. Blank count or weight strings become empty. For Dz and Ckzd, LjMoney must
        /// be set first, as MakeDzWide and MakeCkzdWide do.
        /// </summary>
        private static string MakeTotalWide(DzSummaryInfo dzSummaryInfo, String djlx, out double height)
        {
            int exHeightRowCount = 0;
            string totalCount = String.IsNullOrWhiteSpace(dzSummaryInfo.ProductCountAsString) ? string.Empty : dzSummaryInfo.ProductCountAsString;
            string totalWeight = String.IsNullOrWhiteSpace(dzSummaryInfo.ProductWeightAsString) ? string.Empty : dzSummaryInfo.ProductWeightAsString;
            // Money and credit totals are formatted here, while LjMoney is passed as a decimal and
            // formatted inside MakeTotalRowWide.
            string doc = MakeTotalRowWide(totalCount, totalWeight, MathCalculateUtil.RoundAsStringWithDecimalExactly(dzSummaryInfo.ProductMoney, 2), dzSummaryInfo.LjMoney, MathCalculateUtil.RoundAsStringWithDecimalExactly(dzSummaryInfo.QkMoney, 2), djlx);
            exHeightRowCount++;

            height = exHeightRowCount * WideRowHeight;
            return doc;
        }

        /// <summary>
        /// 制作 宽打印 统计行
        /// </summary>
        /// <param name="totalCount"></param>
        /// <param name="totalWeight"></param>
        /// <param name="totalMoney"></param>
        /// <param name="ljMoney"></param>
        /// <param name="qkMoney"></param>
        /// <param name="djlx">单据类型</param>
        /// <returns></returns>
        internal static string MakeTotalRowWide(string totalCount, string totalWeight, string totalMoney, decimal ljMoney, string qkMoney, string djlx)
        {
            // Seven base cells: a blank date cell, 合计 under the type column, a blank name cell,
            // the count, the weight, a blank price cell and the money total.
            string doc = $"                            <TableRow>\n" +
                $"                                <TableCell Style='{{StaticResource BorderedCell}}'>\n" +
                $"                                    <Paragraph TextAlignment='Center'></Paragraph>\n" +
                $"                                </TableCell>\n" +
                $"                                <TableCell Style='{{StaticResource BorderedCell}}'>\n" +
                $"                                    <Paragraph TextAlignment='Center'>合计</Paragraph>\n" +
                $"                                </TableCell>\n" +
                $"                                <TableCell Style='{{StaticResource BorderedCell}}'>\n" +
                $"                                    <Paragraph TextAlignment='Center'></Paragraph>\n" +
                $"                                </TableCell>\n" +
                $"                                <TableCell Style='{{StaticResource BorderedCell}}'>\n" +
                $"                                    <Paragraph TextAlignment='Right'>{totalCount}</Paragraph>\n" +
                $"                                </TableCell>\n" +
                $"                                <TableCell Style='{{StaticResource BorderedCell}}'>\n" +
                $"                                    <Paragraph TextAlignment='Right'>{totalWeight}</Paragraph>\n" +
                $"                                </TableCell>\n" +
                $"                                <TableCell Style='{{StaticResource BorderedCell}}'>\n" +
                $"                                    <Paragraph TextAlignment='Right'></Paragraph>\n" +
                $"                                </TableCell>\n" +
                $"                                <TableCell Style='{{StaticResource BorderedCell}}'>\n" +
                $"                                    <Paragraph TextAlignment='Right'>{totalMoney}</Paragraph>\n" +
                $"                                </TableCell>\n";
            // Sqzd appends the credit total, giving eight cells.
            if (djlx == Sqzd)
            {
                doc += $"                                <TableCell Style='{{StaticResource BorderedCell}}'>\n" +
                         $"                                    <Paragraph TextAlignment='Right'>{qkMoney}</Paragraph>\n" +
                         $"                                </TableCell>\n";
            }
            // Dz and Ckzd append a blank settlement cell and the balance, giving nine. Any other
            // mode stops at seven.
            if (djlx.Equals(Dz) || djlx.Equals(Ckzd))
            {
                doc += $"                                <TableCell Style='{{StaticResource BorderedCell}}'>\n" +
                 $"                                    <Paragraph TextAlignment='Right'></Paragraph>\n" +
                 $"                                </TableCell>\n" +
                 $"                                <TableCell Style='{{StaticResource BorderedCell}}'>\n" +
                 $"                                    <Paragraph TextAlignment='Right'>{MathCalculateUtil.RoundAsStringWithDecimalExactly(ljMoney, 2)}</Paragraph>\n" +
                 $"                                </TableCell>\n";
            }
            doc +=
                $"                            </TableRow>\n";
            return doc;
        }
        #endregion

        #region 文档模板
        /// <summary>
        /// 单据基础尺寸高度
        /// </summary>
        public static double WideBasicHeight = 110;
        /// <summary>
        /// 明细行高度,不折行
        /// </summary>
        public static double WideRowHeight = 24.11;
        /// <summary>
        /// 明细行高度,折行
        /// </summary>
        public static double WideRowWrapHeight = 17.1;
        /// <summary>
        /// Narrow template: a one-column table whose single cell receives #{TenantName}, #{Header}
        /// and #{Content} in that order. #{FontSize} and #{ColumnWidth} are not filled by this
        /// class. The resources zero out margins and padding, so spacing comes only from the
        /// generated fragments' own attributes.
        /// </summary>
        internal static string Template = 
@"<FlowDocument xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
              FontFamily='宋体' FontSize='#{FontSize}' ColumnWidth='#{ColumnWidth}'
              PagePadding='0 0 0 0'>
    <FlowDocument.Resources>
        <Style TargetType='TableCell'>
            <Setter Property='Padding' Value='0'/>
        </Style>
        <Style TargetType='Table'>
            <Setter Property='Margin' Value='0'/>
            <Setter Property='Padding' Value='0'/>
            <Setter Property='CellSpacing' Value='0'/>
        </Style>
        <Style TargetType='Paragraph'>
            <Setter Property='Margin' Value='0'/>
            <Setter Property='Padding' Value='0'/>
        </Style>
    </FlowDocument.Resources>
    <Table>
        <Table.Columns>
            <TableColumn Width='#{ColumnWidth}'></TableColumn>
        </Table.Columns>
        <TableRowGroup>
            <TableRow>
                <TableCell>
                    #{TenantName}
                    #{Header}
                    #{Content}
                </TableCell>
            </TableRow>
        </TableRowGroup>
    </Table>
</FlowDocument>";

        /// <summary>
        /// Wide template: a title paragraph, a three-column header table for the supplier line and
        /// times, then the bordered data table filled from #{TableColumns} and #{Content}.
        /// BorderedTable draws top and left borders and BorderedCell draws right and bottom, so
        /// together they form a grid. PrintTemplate.TenantInfoBottomWide is appended when the class
        /// is initialized.
        /// </summary>
        internal static string WideTemplate =
@"<FlowDocument xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
              ColumnWidth='#{ColumnWidth}' FontSize='#{FontSize}' FontFamily='宋体'
              xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' PagePadding='0'>
    <FlowDocument.Resources>
        <Style TargetType='Table' x:Key='BorderedTable1'>
            <Setter Property='CellSpacing' Value='0' />
            <Setter Property='BorderThickness' Value='1' />
            <Setter Property='BorderBrush' Value='#666' />
        </Style>
        <Style TargetType='Table' x:Key='BorderedTable'>
            <Setter Property='CellSpacing' Value='0' />
            <Setter Property='BorderThickness' Value='1 1 0 0' />
            <Setter Property='BorderBrush' Value='#000' />
        </Style>
        <Style TargetType='TableCell' x:Key='BorderedCell'>
            <Setter Property='BorderThickness' Value='0 0 1 1' />
            <Setter Property='BorderBrush' Value='#000' />
            <Setter Property='Padding' Value='3' />
        </Style>
    </FlowDocument.Resources>
    <Table Margin='0'>
        <Table.Columns>
            <TableColumn Width='#{ColumnWidth}' />
        </Table.Columns>
        <TableRowGroup>
            <TableRow>
                <TableCell Padding='0 5'>
                    <Paragraph FontSize='#{TitleFontSize}' TextAlignment='Center'>
                        #{TenantName}
                    </Paragraph>
                    <Table FontSize='#{HeaderFontSize}' Margin='0'>
                        <Table.Columns>
                            <TableColumn Width='#{HeaderColumn1Width}' />
                            <TableColumn Width='#{HeaderColumn2Width}' />
                            <TableColumn Width='Auto' />
                        </Table.Columns>
                        <TableRowGroup>
                            <TableRow>
                                <TableCell ColumnSpan='3'>
                                    <Paragraph xml:space='preserve'>#{SupplierName}</Paragraph>
                                </TableCell>
                            </TableRow>
                            <TableRow>
                                <TableCell>
                                    <Paragraph>#{StartTime}</Paragraph>
                                </TableCell>
                                <TableCell>
                                    <Paragraph>#{EndTime}</Paragraph>
                                </TableCell>
                                <TableCell>
                                    <Paragraph TextAlignment='Right'>#{PrintTime}</Paragraph>
                                </TableCell>
                            </TableRow>
                        </TableRowGroup>
                    </Table>
                    <Table Style='{StaticResource BorderedTable}' Margin='0 0 0 0'>
                        #{TableColumns}
                        <TableRowGroup>
                                      #{Content}                        </TableRowGroup>
                    </Table>
                </TableCell>
            </TableRow>
        </TableRowGroup>
    </Table>
" + PrintTemplate.TenantInfoBottomWide + "</FlowDocument>\n";
        #endregion
        #endregion
    }
}
