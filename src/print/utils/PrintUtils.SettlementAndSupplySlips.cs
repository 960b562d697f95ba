/*
 * Builds and prints narrow receipt slips for pending sales, member-account settlements, supplier
 * settlements and supply orders. When the print_ticket_mode setting is "w", each job goes to its
 * ...Wide variant instead. Each builder takes a template string from PrintTemplate and swaps its
 * #{...} placeholders for XAML paragraph or table fragments built from the order. The result
 * passes through MakeTenantInfo and MakeFlowDocument and goes to DoPrint with the dialog from
 * CheckPrinter. The settlement and supply builders run on a thread-pool task, call SaveLastPrint
 * before building, and log exceptions through App.log rather than letting them reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using BririRia.app;
using BririRia.common.utils;
using BririRia.pending.model;
using BririRia.print.model;
using BririRia.sale.model;
using BririRia.supply.model;
using BririRia.tenant.model;
using System.Windows.Markup;


namespace BririRia.print.utils
{
    public static partial class PrintUtils
    {

        /// <summary>
        /// Chooses the thread the pending-sale slip is printed on. The mode setting is read here on
        /// the caller's thread, whereas the other methods in this file read it inside their task.
        /// </summary>
        public static void PrintPendingSale(PendingSale pendingSale, bool isDirectly)
        {
            if (PrintConfig.Get("print_ticket_mode") == "w")
            {
                Task.Run(() => { PrintPendingSaleWide(pendingSale, isDirectly); });
                return;
            }

            // Both image sources must be null for the narrow path to go to a background task. If
            // either one is set, PrintPendingSaleSync runs on the calling thread, and this method
            // returns only after it finishes.
            if (PrintTemplate.WmImageSource() == null && PrintTemplate.SkImageSource() == null)
            {
                Task.Run(() => { PrintPendingSaleSync(pendingSale, isDirectly); });
                return;
            }

            PrintPendingSaleSync(pendingSale, isDirectly);
        }

        /// <summary>
        /// Prints a member-account settlement slip for sale. The mode check, printer check and
        /// building all happen inside Task.Run, so the method returns at once and the caller never
        /// sees printing errors.
        /// </summary>
        public static void PrintVipJs(Sale sale, decimal vipAccountBalance, bool isDirectly)
        {
            Task.Run(() =>
            {
                if (PrintConfig.Get("print_ticket_mode") == "w")
                {
                    PrintVipJsWide(sale, vipAccountBalance, isDirectly);
                    return;
                }

                // A null dialog from CheckPrinter ends the job silently, before anything is saved
                // or built.
                PrintDialog printDialog = CheckPrinter();
                if (printDialog is null)
                {
                    return;
                }
                try
                {
                    // SaveLastPrint runs before the document type is checked below, so the sale is
                    // recorded even when its type matches no branch and nothing is printed.
                    SaveLastPrint(sale);

                    // Each Replace returns a new string, so every step must be reassigned to the
                    // same variable. The #{FontSizeTitle} inserted here is itself a token that
                    // this method does not replace.
                    string vipJsTemplate = PrintTemplate.JsTemplate;
                    vipJsTemplate = vipJsTemplate.Replace("#{TenantName}",
                        @"<Paragraph TextAlignment='Center' FontSize='#{FontSizeTitle}'>" +
                        MakeTenantName(sale.DocumentType, true) + "</Paragraph>");

                    // A null RecordedTime prints as the DateTime default through GetValueOrDefault
                    // instead of throwing. Employee and customer names pass through EscapeText
                    // before entering the markup, while the sale code is inserted as is.
                    string header =
                        "<Paragraph Margin='0 5 0 0' TextAlignment='Left'>时间:" + sale.RecordedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss") +
                        "<LineBreak/>单号:" + sale.SaleCode +
                        "<LineBreak/>职员:" + EscapeText(sale.EmployeeName) +
                        "<LineBreak/>客户:" + EscapeText(sale.VipName) +
                        "</Paragraph>";
                    vipJsTemplate = vipJsTemplate.Replace("#{Header}", header);

                    // Opens the settlement paragraph with a top border. Every branch below closes
                    // it with </Paragraph>, so a new branch must do the same or the markup is left
                    // unbalanced.
                    string jsInfo = "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' " +
                                    "TextAlignment='Left'>";


                    // The four settlement types show ActualPaidMoneyAsString in the large-font
                    // run, then the discount, with a null PayDiscountMoney printed as zero.
                    if (sale.DocumentType == "HYJS" || sale.DocumentType == "HYJSFJ" || sale.DocumentType == "HYXDJS" || sale.DocumentType == "HYXDJSFJ")
                    {
                        jsInfo += "结算金额:" + PrintTemplate.WrapperByLargeFontSizeRun(sale.ActualPaidMoneyAsString) +
                                  "<LineBreak/>优惠金额:" + MathCalculateUtil.RoundAsStringWithDecimalExactly(sale.PayDiscountMoney ?? 0, 2) +
                                  "<LineBreak/>支付方式:" + sale.ZFFS + "</Paragraph>";
                    }
                    else if (sale.DocumentType == "HYCZ" || sale.DocumentType == "HYCZFJ")
                    {
                        // Math.Abs drops the sign, so a stored ReceivedMoney of -200 prints as
                        // 200.
                        jsInfo += "充值金额:" + PrintTemplate.WrapperByLargeFontSizeRun(MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(sale.ReceivedMoney ?? 0), 2)) +
                                    "<LineBreak/>支付方式:" + sale.ZFFS + "</Paragraph>";
                    }
                    else if (sale.DocumentType == "HYQK" || sale.DocumentType == "HYQKFJ")
                    {
                        // This branch has no payment-method line and reads RealMoney rather than
                        // ReceivedMoney.
                        jsInfo += "历史欠款:" + PrintTemplate.WrapperByLargeFontSizeRun(MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(sale.RealMoney ?? 0), 2)) +
                                  "</Paragraph>";
                    }
                    else if (sale.DocumentType == "HYTK")
                    {
                        jsInfo += "退款金额:" + PrintTemplate.WrapperByLargeFontSizeRun(MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(sale.ReceivedMoney ?? 0), 2)) +
                                  "<LineBreak/>支付方式:" + sale.ZFFS + "</Paragraph>";
                    }
                    else
                    {
                        // Any other document type ends the task here; the partly filled template
                        // is discarded and nothing is printed.
                        return;
                    }

                    vipJsTemplate = vipJsTemplate.Replace("#{JsInfo}", jsInfo);

                    string balanceInfo = "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' " +
                                         "TextAlignment='Left'>";
                    // The balance is negated before rounding to two places. A vipAccountBalance of
                    // -150.5 prints as 150.5 owed, and a positive balance prints as a negative
                    // figure.
                    balanceInfo += "应收欠款:" + PrintTemplate.WrapperByLargeFontSizeRun(MathCalculateUtil.RoundAsStringWithDecimalExactly(-vipAccountBalance, 2)) + "</Paragraph>";
                    vipJsTemplate = vipJsTemplate.Replace("#{BalanceInfo}", balanceInfo);

                    // The remark paragraph is built only for a non-blank description or when IsZf
                    // reports the type. Otherwise #{Description} is replaced with an empty string
                    // so the raw token never reaches the document.
                    string description = "";
                    string saleDescription = sale.Description;
                    bool isZf = IsZf(sale.DocumentType);
                    if (!string.IsNullOrWhiteSpace(saleDescription) || isZf)
                    {
                        description += "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' " +
                                "TextAlignment='Left'>";
                        if (!string.IsNullOrWhiteSpace(saleDescription))
                        {
                            description += "备注:" + EscapeText(saleDescription);
                        }
                        if (isZf)
                        {
                            // The line break is added only when a remark comes first, so a slip
                            // carrying just the IsZf line does not open with a blank line.
                            if (!string.IsNullOrWhiteSpace(saleDescription))
                            {
                                description += "<LineBreak />";
                            }
                            // A null RejectedTime prints as 01-01 00:00, the default DateTime in
                            // this format. The rejecting employee's name and the rejection text
                            // are escaped.
                            description += "作废:(" + EscapeText(sale.RejectedEmployeeName) + " " + sale.RejectedTime.GetValueOrDefault().ToString("MM-dd HH:mm") + ")" +
                                     EscapeText(sale.RejectedDescription);
                        }
                        description += "</Paragraph>";
                    }

                    vipJsTemplate = vipJsTemplate.Replace("#{Description}", description);

                    // MakeTenantInfo is applied only after all order placeholders are filled and
                    // before MakeFlowDocument, the same order used by every builder in this file.
                    vipJsTemplate = PrintTemplate.MakeTenantInfo(vipJsTemplate, false);


                    // MakeFlowDocument receives the document type along with the filled template;
                    // its string result is printed with the dialog obtained at the start of the
                    // task.
                    string document = PrintTemplate.MakeFlowDocument(sale.DocumentType, vipJsTemplate, true);

                    DoPrint(printDialog, document);
                }
                catch (Exception ex)
                {
                    // Errors from building or printing are logged as message and then stack trace
                    // and are swallowed, so the task completes normally.
                    App.log.Error(ex.Message);
                    App.log.Error(ex.StackTrace);
                }
            });
        }

        /// <summary>
        /// Supplier counterpart of PrintVipJs with the same step order. It differs in the header
        /// label, the document types it accepts, and in printing supplierAccountBalance unchanged
        /// rather than negated.
        /// </summary>
        public static void PrintSupplierJs(Supply supplyOrder, decimal supplierAccountBalance, bool isDirectly)
        {
            Task.Run(() =>
            {
                if (PrintConfig.Get("print_ticket_mode") == "w")
                {
                    PrintSupplierJsWide(supplyOrder, supplierAccountBalance, isDirectly);
                    return;
                }
                PrintDialog printDialog = CheckPrinter();
                if (printDialog is null)
                {
                    return;
                }
                try
                {
                    // As in PrintVipJs, the order is saved before an unmatched document type
                    // returns without printing.
                    SaveLastPrint(supplyOrder);

                    string supplierJsTemplate = PrintTemplate.JsTemplate;
                    supplierJsTemplate = supplierJsTemplate.Replace("#{TenantName}",
                        @"<Paragraph TextAlignment='Center' FontSize='#{FontSizeTitle}'>" +
                        MakeTenantName(supplyOrder.DocumentType, true) + "</Paragraph>");

                    // The header has the same four lines as the member slip; the supplier name
                    // replaces the customer and is escaped the same way.
                    string header =
                        "<Paragraph Margin='0 5 0 0' TextAlignment='Left'>时间:" + supplyOrder.RecordedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss") +
                        "<LineBreak/>单号:" + supplyOrder.SupplyCode +
                        "<LineBreak/>职员:" + EscapeText(supplyOrder.EmployeeName) +
                        "<LineBreak/>供商:" + EscapeText(supplyOrder.SupplierName) +
                        "</Paragraph>";
                    supplierJsTemplate = supplierJsTemplate.Replace("#{Header}", header);

                    string jsInfo = "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' " +
                                    "TextAlignment='Left'>";


                    // Settlement types show the paid amount in the large run and PayDiscountMoney,
                    // a null value printing as zero, under the label 抹零 rather than the member
                    // slip's 优惠.
                    if (supplyOrder.DocumentType == "GSJS" || supplyOrder.DocumentType == "GSJSFJ" || supplyOrder.DocumentType == "GSXDJS" || supplyOrder.DocumentType == "GSXDJSFJ")
                    {
                        jsInfo += "结算金额:" + PrintTemplate.WrapperByLargeFontSizeRun(supplyOrder.ActualPaidMoneyAsString) +
                                  "<LineBreak/>抹零金额:" + MathCalculateUtil.RoundAsStringWithDecimalExactly(supplyOrder.PayDiscountMoney ?? 0, 2) +
                                  "<LineBreak/>支付方式:" + supplyOrder.ZFFS + "</Paragraph>";
                    }
                    else if (supplyOrder.DocumentType == "GSTK")
                    {
                        // GSTK and the GSYF types both read ActualPaidMoney and drop its sign with
                        // Math.Abs; only the label differs.
                        jsInfo += "退款金额:" + PrintTemplate.WrapperByLargeFontSizeRun(MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(supplyOrder.ActualPaidMoney ?? 0), 2)) +
                                  "<LineBreak/>支付方式:" + supplyOrder.ZFFS + "</Paragraph>";
                    }
                    else if (supplyOrder.DocumentType == "GSYF" || supplyOrder.DocumentType == "GSYFFJ")
                    {
                        jsInfo += "预付金额:" + PrintTemplate.WrapperByLargeFontSizeRun(MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(supplyOrder.ActualPaidMoney ?? 0), 2)) +
                                  "<LineBreak/>支付方式:" + supplyOrder.ZFFS + "</Paragraph>";
                    }
                    else
                    {
                        // Unlisted document types end the task without printing.
                        return;
                    }

                    supplierJsTemplate = supplierJsTemplate.Replace("#{JsInfo}", jsInfo);

                    string balanceInfo = "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' " +
                                         "TextAlignment='Left'>";
                    // Unlike the member slip, the balance keeps its own sign: 320 prints as 320
                    // and -40 as -40.
                    balanceInfo += "应付欠款:" + PrintTemplate.WrapperByLargeFontSizeRun(MathCalculateUtil.RoundAsStringWithDecimalExactly(supplierAccountBalance, 2)) + "</Paragraph>";
                    supplierJsTemplate = supplierJsTemplate.Replace("#{BalanceInfo}", balanceInfo);

                    string description = "";
                    // The value comes from the supply order's Description; the block below builds
                    // the same remark and IsZf paragraph as PrintVipJs.
                    string saleDescription = supplyOrder.Description;
                    bool isZf = IsZf(supplyOrder.DocumentType);
                    if (!string.IsNullOrWhiteSpace(saleDescription) || isZf)
                    {
                        description += "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' " +
                                "TextAlignment='Left'>";
                        if (!string.IsNullOrWhiteSpace(saleDescription))
                        {
                            description += "备注:" + EscapeText(saleDescription);
                        }
                        if (isZf)
                        {
                            if (!string.IsNullOrWhiteSpace(saleDescription))
                            {
                                description += "<LineBreak />";
                            }
                            description += "作废:(" + EscapeText(supplyOrder.RejectedEmployeeName) + " " + supplyOrder.RejectedTime.GetValueOrDefault().ToString("MM-dd HH:mm") + ")" +
                                     EscapeText(supplyOrder.RejectedDescription);
                        }
                        description += "</Paragraph>";
                    }

                    supplierJsTemplate = supplierJsTemplate.Replace("#{Description}", description);

                    supplierJsTemplate = PrintTemplate.MakeTenantInfo(supplierJsTemplate, false);


                    string document = PrintTemplate.MakeFlowDocument(supplyOrder.DocumentType, supplierJsTemplate, true);

                    DoPrint(printDialog, document);
                }
                catch (Exception ex)
                {
                    App.log.Error(ex.Message);
                    App.log.Error(ex.StackTrace);
                }
            });
        }

        /// <summary>
        /// Prints a supply-order slip listing each product, totals and payment, plus the supplier
        /// balance unless SupplierCode is "0000". It has the same checks, save, error logging and
        /// final steps as the settlement slips, but uses SupplyTemplate, whose #{Product},
        /// #{Summary} and #{SupplierInfo} tokens are filled here.
        /// </summary>
        public static void PrintSupply(Supply supply, decimal supplierAccountBalance, bool isDirectly)
        {
            Task.Run(() =>
            {
                if (PrintConfig.Get("print_ticket_mode") == "w")
                {
                    PrintSupplyWide(supply, supplierAccountBalance, isDirectly);
                    return;
                }

                PrintDialog printDialog = CheckPrinter();
                if (printDialog is null)
                {
                    return;
                }
                try
                {
                    SaveLastPrint(supply);
                    string supplyTemplate = PrintTemplate.SupplyTemplate;
                    supplyTemplate = supplyTemplate.Replace("#{TenantName}", @"<Paragraph TextAlignment='Center' FontSize='#{FontSizeTitle}'>"
                                                                             + MakeTenantName(supply.DocumentType, true) + "</Paragraph>");


                    // The car number adds a line only when CarNo is not blank, so the header has
                    // four or five lines.
                    string header =
                        "<Paragraph Margin='0 5 0 0' TextAlignment='Left'>时间:" +
                        supply.RecordedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss") +
                        "<LineBreak/>单号:" + supply.SupplyCode +
                        "<LineBreak/>职员:" + EscapeText(supply.EmployeeName) +
                        "<LineBreak/>供商:" + EscapeText(supply.SupplierName) +
                        (string.IsNullOrWhiteSpace(supply.CarNo) ? "" : "<LineBreak/>车号:" + EscapeText(supply.CarNo))    +
                        "</Paragraph>";
                    supplyTemplate = supplyTemplate.Replace("#{Header}", header);

                    string product = "";

                    // The print_horizontal item switches the product section between one stacked
                    // paragraph per item and a four-column table. Both layouts fill the same
                    // #{Product} token.
                    if (!PrintConfig.IsPrintItem("print_horizontal"))
                    {
                        // len is read once from ProductList.Count. An empty list leaves product
                        // empty, so #{Product} is replaced by nothing.
                        for (int i = 0, len = supply.ProductList.Count; i < len; i++)
                        {
                            SupplyProduct p = supply.ProductList[i];

                            // Only the first item's paragraph carries the top border that
                            // separates the list from the header. Later items get a plain
                            // paragraph, because the divider added after each item already
                            // separates them.
                            if (i == 0)
                            {
                                product += "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0'" +
                                           " TextAlignment='Left'>";
                            }
                            else
                            {
                                product += "<Paragraph BorderBrush='#888' Padding='0 5 0 0' TextAlignment='Left'>";
                            }
                            product += EscapeText(p.ProductName);
                            // In mode 2 the quantity is a piece count with an optional weight.
                            // ProductCount 5 with SupplyWeight 12.5 prints the count, 件, a slash,
                            // the weight and the tenant weight unit; a zero or null weight leaves
                            // only the count and 件.
                            if (p.SupplyMode == 2)
                            {
                                product += "<LineBreak/>数量:" +
                                           MathCalculateUtil.ToString(
                                               Math.Abs(p.ProductCount ?? 0), "0.##") + "件";
                                if ((p.SupplyWeight ?? 0) != 0)
                                {
                                    product += "/" + MathCalculateUtil.ToString(Math.Abs(p.SupplyWeight ?? 0), "0.##") +
                                               TenantConfig.GetProductWeightUnit();
                                }
                                product += "<LineBreak/>单价:" +
                                           MathCalculateUtil.RoundAsStringWithDecimalExactly(p.SupplyPrice ?? 0, 2);
                            }
                            else
                            {
                                // Any other SupplyMode is shown by weight only: the absolute
                                // SupplyWeight and the unit are printed, and ProductCount is
                                // ignored.
                                product += "<LineBreak/>数量:" +
                                           MathCalculateUtil.ToString(
                                               Math.Abs(p.SupplyWeight ?? 0), "0.##") + TenantConfig.GetProductWeightUnit();
                                product += "<LineBreak/>单价:" +
                                           MathCalculateUtil.RoundAsStringWithDecimalExactly(p.SupplyPrice ?? 0, 2);
                            }
                            // Counts, weights and money drop their sign with Math.Abs, while
                            // SupplyPrice is printed as stored.
                            product += "<LineBreak/>金额:" +
                                       PrintTemplate.WrapperByLargeFontSizeRun(MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                       Math.Abs(p.SupplyMoney ?? 0), 2)) + "</Paragraph>";
                            // The 1-point-font bottom-border paragraph divides items and is added
                            // after every item except the last, so three products get two
                            // dividers. Its #{HalfMargin} token is not replaced in this method.
                            if (i != len - 1)
                            {
                                product += "<Paragraph BorderBrush='#666' FontSize='1' BorderThickness='0 0 0 1' Padding='0 5 0 0' Margin='#{HalfMargin}'/>";
                            }
                        }
                    }
                    else
                    {

                        // Rows are accumulated first and spliced in after the bold header row when
                        // the table string is assembled below.
                        string tableRow = "";
                        foreach (SupplyProduct p in supply.ProductList)
                        {
                            string productCount;
                            string price;
                            // The table cell text differs from the stacked layout. With a weight
                            // it reads count/weight with no 件 and no unit, for example 5/12.5;
                            // without a weight it reads 5件.
                            if (p.SupplyMode == 2)
                            {
                                productCount = MathCalculateUtil.ToString(
                                    Math.Abs(p.ProductCount ?? 0), "0.##");
                                if ((p.SupplyWeight ?? 0) != 0)
                                {
                                    productCount += "/" + MathCalculateUtil.ToString(Math.Abs(p.SupplyWeight ?? 0), "0.##");
                                }
                                else
                                {
                                    productCount += "件";
                                }
                                price = MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                    p.SupplyPrice ?? 0, 2);
                            }
                            else
                            {
                                productCount = MathCalculateUtil.ToString(
                                    Math.Abs(p.SupplyWeight ?? 0),
                                    "0.##") + TenantConfig.GetProductWeightUnit();
                                price = MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                    p.SupplyPrice ?? 0, 2);
                            }

                            // Product names are escaped, but count, price and money go in as
                            // returned by the formatting helpers. The money cell has no large-font
                            // run, unlike the stacked layout.
                            tableRow += "<TableRow>\n" +
                            "                                <TableCell>\n" +
                            "                                    <Paragraph TextAlignment='Left'>" + EscapeText(p.ProductName) +
                            "</Paragraph>\n" +
                            "                                </TableCell>\n" +
                            "                                <TableCell>\n" +
                            "                                    <Paragraph TextAlignment='Right'>" + productCount +
                            "</Paragraph>\n" +
                            "                                </TableCell>\n" +
                            "                                <TableCell >\n" +
                            "                                    <Paragraph TextAlignment='Right'>" + price +
                            "</Paragraph>\n" +
                            "                                </TableCell>\n" +
                            "                                <TableCell >\n" +
                            "                                    <Paragraph TextAlignment='Right'>" +
                                       MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                       Math.Abs(p.SupplyMoney ?? 0), 2) + "</Paragraph>\n" +
                            "                                </TableCell>\n" +
                            "                            </TableRow>\n";
                        }

                        // Column widths are #{Cw1} to #{Cw4} tokens that this method does not
                        // replace. The bold header cells follow the same order as the cells of
                        // each data row.
                        product +=
                            "    <Table BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 2 0 0'>\n" +
                            "        <Table.Columns>\n" +
                            "            <TableColumn Width='#{Cw1}' />\n" +
                            "            <TableColumn Width='#{Cw2}' />\n" +
                            "            <TableColumn Width='#{Cw3}' />\n" +
                            "            <TableColumn Width='#{Cw4}' />\n" +
                            "        </Table.Columns>\n" +
                            "        <TableRowGroup>\n" +
                            "            <TableRow FontWeight='Bold'>\n" +
                            "                <TableCell >\n" +
                            "                    <Paragraph TextAlignment='Left'>商品</Paragraph>\n" +
                            "                </TableCell>\n" +
                            "                <TableCell >\n" +
                            "                    <Paragraph TextAlignment='Right'>数量</Paragraph>\n" +
                            "                </TableCell>\n" +
                            "                <TableCell >\n" +
                            "                    <Paragraph TextAlignment='Right'>单价</Paragraph>\n" +
                            "                </TableCell>\n" +
                            "                <TableCell >\n" +
                            "                    <Paragraph TextAlignment='Right'>金额</Paragraph>\n" +
                            "                </TableCell>\n" +
                            "            </TableRow>\n" + tableRow + "        </TableRowGroup>\n" +
                            "    </Table>";

                    }


                    supplyTemplate = supplyTemplate.Replace("#{Product}", product);


                    string summary = "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' " +
                                     "TextAlignment='Left'>";


                    // Count and weight are taken as absolute values and each is printed only when
                    // above zero. An order with neither starts the paragraph directly with the
                    // line break before the amount.
                    decimal totalCount = Math.Abs(supply.TotalCount ?? 0);
                    if (totalCount > 0)
                    {
                        summary += "件数:" + MathCalculateUtil.ToString(totalCount, "0.##") + " ";
                    }

                    decimal totalWeight = Math.Abs(supply.TotalWeight ?? 0);

                    if (totalWeight > 0)
                    {
                        summary += "重量:" + MathCalculateUtil.ToString(totalWeight, "0.##");
                    }


                    // The total gets the large-font run only when MlMoney is not positive;
                    // otherwise the emphasis moves to the 实付 line below. A null MlMoney makes the
                    // lifted comparison false, so it is treated like zero.
                    summary += "<LineBreak/>金额:" +
                           (supply.MlMoney > 0 && supply.MlMoney != null
                               ? MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(supply.TotalMoney ?? 0), 2)
                               : PrintTemplate.WrapperByLargeFontSizeRun(MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(supply.TotalMoney ?? 0), 2)));

                    summary += "</Paragraph>";
                    summary += "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' " +
                               "TextAlignment='Left'>";
                    // Example: with MlMoney 0.3, the total prints plainly, RealMoney prints large
                    // and 0.3 appears as 抹零. With MlMoney 0 or null, this paragraph holds only the
                    // payment method.
                    if (supply.MlMoney > 0 && supply.MlMoney != null)
                    {
                        summary += "实付:" + PrintTemplate.WrapperByLargeFontSizeRun(MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(supply.RealMoney ?? 0), 2)) + "<LineBreak/>";
                        summary += "抹零:" + MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(supply.MlMoney ?? 0), 2) + "<LineBreak/>";
                    }
                    summary += "支付方式:" + supply.ZFFS + "</Paragraph>";
                    supplyTemplate = supplyTemplate.Replace("#{Summary}", summary);

                    // SupplierCode "0000" gets no balance section, but the token is still replaced
                    // with an empty string so it does not reach the document.
                    if (supply.SupplierCode != "0000")
                    {
                        string supplierInfo =
                            "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' " +
                            "TextAlignment='Left'>";
                        // The balance keeps its own sign and, unlike on the settlement slips, is
                        // printed without the large-font run.
                        supplierInfo += "应付欠款:" + MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                            supplierAccountBalance, 2) +
                                        "</Paragraph>";
                        supplyTemplate = supplyTemplate.Replace("#{SupplierInfo}", supplierInfo);
                    }
                    else
                    {
                        supplyTemplate = supplyTemplate.Replace("#{SupplierInfo}", "");
                    }

                    // The remark paragraph is built in pieces: whichever part comes first supplies
                    // the opening tag, and the closing tag is added only if something was opened.
                    string description = "";
                    string supplyDescription = supply.Description;
                    if (!string.IsNullOrWhiteSpace(supplyDescription))
                    {
                        description += "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' " +
                                        "TextAlignment='Left'>备注:" + EscapeText(supplyDescription);
                    }
                    if (IsZf(supply.DocumentType))
                    {
                        // An empty string means no remark opened the paragraph yet. Otherwise the
                        // IsZf text is joined with a line break rather than opening a second
                        // paragraph.
                        if (description == "")
                        {
                            description += "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' " +
                                "TextAlignment='Left'>作废:";
                        }
                        else
                        {
                            description += "<LineBreak/>作废:";
                        }
                        description += "(" + EscapeText(supply.RejectedEmployeeName) + " " +
                                            supply.RejectedTime.GetValueOrDefault().ToString("MM-dd HH:mm") + ")" +
                                            EscapeText(supply.RejectedDescription);
                    }

                    // Without this check an order with no remark and no IsZf line would emit a
                    // stray closing tag.
                    if (description != "")
                    {
                        description += "</Paragraph>";
                    }

                    supplyTemplate = supplyTemplate.Replace("#{Description}", description);

                    supplyTemplate = PrintTemplate.MakeTenantInfo(supplyTemplate, false);

                    // As in the settlement slips, the filled template goes through
                    // MakeFlowDocument with the document type and is printed with the dialog
                    // obtained at the start of the task.
                    string document = PrintTemplate.MakeFlowDocument(supply.DocumentType, supplyTemplate, true);

                    DoPrint(printDialog, document);
                }
                catch (Exception ex)
                {

                    App.log.Error(ex.Message);
                    App.log.Error(ex.StackTrace);
                }
            });
        }
    }
}
