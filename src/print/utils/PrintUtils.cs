/*
 * Builds receipt markup for notice orders and test sales, then prints it. Each print fills the
 * #{...} placeholders of a PrintTemplate template with XML-escaped order or sale data, wraps the
 * result with PrintTemplate.MakeFlowDocument and hands it to DoPrint. CheckPrinter runs first and
 * must return a dialog, or nothing is printed. When print_ticket_mode is "w", the wide-ticket
 * methods take over instead. PrintOrder always builds on a thread-pool task. PrintSaleTest picks
 * the thread depending on whether template images exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Xps;
using System.Drawing.Printing;
using BririRia.common;
using BririRia.common.model;
using BririRia.app;
using BririRia.sale.model;
using BririRia.vip.model;
using BririRia.tenant.model;
using BririRia.common.cache;
using BririRia.product.service;
using BririRia.Properties;
using BririRia.common.utils;
using BririRia.confirm.window;
using BririRia.print.model;
using System.ComponentModel;
using BririRia.noticeorder.model;
using System.Net.NetworkInformation;

namespace BririRia.print.utils
{
    public static partial class PrintUtils
    {
        private static Object _lastPrintObject;

        /// <summary>
        /// A static constructor runs once, before the first use of any PrintUtils member, so the
        /// font registry step happens before any printing code in the class.
        /// </summary>
        static PrintUtils()
        {
            FontsClearup.FixRegistryFonts(null);
        }

        /// <summary>
        /// Only checks that a printer name is configured, not that the printer is installed or
        /// reachable. If the name is blank it shows a modal info message owned by the given window
        /// and returns false.
        /// </summary>
        public static bool CanPrint(Window window)
        {
            string printerName = PrintConfig.Get("printer_name");
            if (string.IsNullOrWhiteSpace(printerName))
            {
                new MessageWindow("请先在设置中选择打印机！", false, false, window, MessageType.Info).ShowDialog(false, true, 0d);
                return false;
            }

            return true;
        }

        /// <summary>
        /// SecurityElement.Escape turns &lt;, &gt;, &amp;, " and ' into XML entities, so text such
        /// as "A&amp;B" becomes "A&amp;amp;B" and cannot break the XAML markup it is spliced into.
        /// Null stays null, which string concatenation then prints as nothing.
        /// </summary>
        private static string EscapeText(string text)
        {
            return text == null ? null : System.Security.SecurityElement.Escape(text);
        }

        /// <summary>
        /// Finds the configured printer by substring match against the installed printer names. If
        /// several names contain it, the last one enumerated is used. For example, a configured
        /// "HP" with "HP LaserJet" installed resolves to the "HP LaserJet" queue. It returns null
        /// when nothing matches or any step throws.
        /// </summary>
        private static PrintQueue SelectedPrintServer(string printerName)
        {
            try
            {
                var installPrinters = PrinterSettings.InstalledPrinters;
                PrintServer localPrintServer = null;
                string prnName = printerName;

                foreach (string item in installPrinters)
                {
                    if (item.Contains(printerName))
                    {
                        prnName = item;
                        localPrintServer = new PrintServer();
                    }
                }

                // localPrintServer stays null only when no installed name matched, so that is the
                // no-printer case.
                if (localPrintServer == null)
                    return null;

                PrintQueue pq = localPrintServer.GetPrintQueue(prnName);
                return pq;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// All work runs inside Task.Run, so the caller returns at once and the printing happens on
        /// a thread-pool thread. isDirectly is only passed on to the wide-ticket path. Exceptions
        /// thrown inside the inner try are logged and never reach the caller.
        /// </summary>
        public static void PrintOrder(NoticeOrder noticeOrder, bool isDirectly)
        {
            Task.Run(() =>
            {
                if (PrintConfig.Get("print_ticket_mode") == "w")
                {
                    PrintOrderWide(noticeOrder, isDirectly);
                    return;
                }

                // A null dialog means no usable printer, and the order is dropped silently without
                // being saved as the last print.
                var printDialog = CheckPrinter();

                if (printDialog == null)
                    return;

                try
                {
                    // Runs before any markup is built, so the order is recorded even if building
                    // or printing later throws.
                    SaveLastPrint(noticeOrder);

                    string content = PrintTemplate.OrderTemplate;

                    // The inserted paragraph itself contains #{FontSizeTitle}, which this method
                    // never replaces, so that placeholder stays in the content passed on.
                    content = content.Replace("#{TenantName}", "<Paragraph TextAlignment='Center' FontSize='#{FontSizeTitle}'>" + MakeTenantName("DD", true) + "</Paragraph>");

                    string realBillNoInfo;

                    // An empty VipCode or the code "0000" is treated as a non-member order, so the
                    // WeChat name is shown instead of a customer. For example, VipCode "0000",
                    // AliasName "" and NickName "Lily" give "微信:Lily".
                    if (string.IsNullOrWhiteSpace(noticeOrder.VipCode) || noticeOrder.VipCode == "0000")
                    {
                        realBillNoInfo = "微信:" + EscapeText(string.IsNullOrWhiteSpace(noticeOrder.AliasName) ? noticeOrder.NickName: noticeOrder.AliasName);
                    }
                    else
                    {
                        realBillNoInfo = "客户:" + EscapeText(noticeOrder.VipName);

                        // The phone line is added only for members who have one, so it never shows
                        // as an empty "手机:".
                        if (!string.IsNullOrWhiteSpace(noticeOrder.VipMobilePhone))
                            realBillNoInfo += "<LineBreak/>手机:" + EscapeText(noticeOrder.VipMobilePhone);
                    }

                    // A missing CreatedTime falls back to DateTime.MinValue and prints as
                    // "0001-01-01 00:00:00".
                    string header = "<Paragraph Margin='0 5 0 0' TextAlignment='Left'>" 
                                  + "时间:" + noticeOrder.CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss") 
                                  + "<LineBreak/>单号:" + EscapeText(noticeOrder.OrderCode) 
                                  + "<LineBreak/>" + realBillNoInfo 
                                  + "</Paragraph>";

                    content = content.Replace("#{Header}", header);

                    string product = "";
                    // These config flags decide whether price and count show real values or the
                    // mask "***".
                    bool isPrice = PrintConfig.IsPrintItem("print_sale_price");
                    bool isWeight = PrintConfig.IsPrintItem("print_sale_count");

                    // With a null product list, #{Product} is replaced by an empty string and no
                    // table is printed.
                    if (noticeOrder.ProductList != null)
                    {
                        // Column widths stay as #{Cw1}–#{Cw3} placeholders. Each row below must
                        // keep exactly three cells to match these three columns.
                        product += "<Table BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0'>\n" +
                                    "        <Table.Columns>\n" +
                                    "            <TableColumn Width='#{Cw1}'></TableColumn>\n" +
                                    "            <TableColumn Width='#{Cw2}'></TableColumn>\n" +
                                    "            <TableColumn Width='#{Cw3}'></TableColumn>\n" +
                                    "        </Table.Columns>\n" +
                                    "        <TableRowGroup>\n";

                        int rowIndex = 1;

                        foreach (var item in noticeOrder.ProductList)
                        {
                            // Count is formatted with "0.##", so 2.50 prints as "2.5件" and 3
                            // prints as "3件".
                            product += "<TableRow>" +
                                        "    <TableCell>" +
                                        "        <Paragraph TextAlignment='Left'>" + EscapeText(item.ProductName) + "</Paragraph>" +
                                        "    </TableCell>" +
                                        "    <TableCell>" +
                                        "        <Paragraph TextAlignment='Center'>" + (isPrice ? EscapeText(item.ProductPriceAsString) : "***") + "</Paragraph>" +
                                        "    </TableCell>" +
                                        "    <TableCell>" +
                                        "        <Paragraph TextAlignment='Right'>" + (isWeight ? MathCalculateUtil.ToString(item.ProductCount, "0.##") + "件" : "***") + "</Paragraph>" +
                                        "    </TableCell>" +
                                        "</TableRow>";

                            rowIndex++;
                        }

                        product += "    </TableRowGroup>\n" +
                                    "</Table>";
                    }

                    content = content.Replace("#{Product}", product);
                    
                    // The product variable is reused to build the remarks block.
                    product = "";

                    //备注
                    if (!string.IsNullOrWhiteSpace(noticeOrder.Description) || !string.IsNullOrWhiteSpace(noticeOrder.Address))
                    {
                        // The bordered remarks paragraph is added only when a description or an
                        // address exists. isFirst makes the line break appear only when both are
                        // present.
                        product = "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>";

                        bool isFirst = false;

                        if (!string.IsNullOrWhiteSpace(noticeOrder.Description))
                        {
                            isFirst = true;
                            product += "备注:" + EscapeText(noticeOrder.Description);
                        }

                        if (!string.IsNullOrWhiteSpace(noticeOrder.Address))
                        {
                            if (isFirst)
                                product += "<LineBreak/>";

                            product += "收货地址:" + EscapeText(noticeOrder.Address);
                        }

                        product += "</Paragraph>";
                    }

                    content = content.Replace("#{Description}", product);

                    // "DD" is the document type given to MakeFlowDocument, matching the type used
                    // for the tenant name. The false flag here differs from the true used by the
                    // test sale.
                    DoPrint(printDialog, PrintTemplate.MakeFlowDocument("DD", content, false));
                }
                catch (Exception ex)
                {
                    // Failures are only logged. The user sees no message from this background
                    // task.
                    App.log.Error(ex.Message);
                    App.log.Error(ex.StackTrace);
                }
            });
        }

        /// <summary>
        /// Builds a test sale receipt with the fixed tenant name "示例商行" and the current employee
        /// from TenantInfoCache. The tenant info block comes from MakeTenantInfoForTest.
        /// PrintSaleTest decides the thread it runs on, and any exception is logged rather than
        /// thrown.
        /// </summary>
        private static void PrintSaleTestSync(Sale sale, decimal vipAccountBalance)
        {
            try
            {
                var printDialog = CheckPrinter();

                if (printDialog == null)
                    return;

                string content = PrintTemplate.SaleTemplate;

                content = content.Replace("#{TenantName}", "<Paragraph TextAlignment='Center' FontSize='#{FontSizeTitle}'>示例商行</Paragraph>");

                // Only the exact code "0000" marks a non-member here. A null or empty VipCode
                // counts as a member and gets the customer line and the arrears block.
                bool isVip = (sale.VipCode != "0000");
                string header = "<Paragraph Margin='0 5 0 0' TextAlignment='Left'>"
                                + "时间:" + sale.CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss")
                                + "<LineBreak/>单号:" + EscapeText(sale.SaleCode)
                                + "<LineBreak/>职员:" + EscapeText(TenantInfoCache.Employee.EmployeeName)
                                + (isVip ? ("<LineBreak/>客户:" + EscapeText(sale.VipName)) : "")
                                + "</Paragraph>";

                content = content.Replace("#{Header}", header);

                string product = "";
                // The vertical layout is used unless print_horizontal is enabled.
                bool isVerticalLayout = !PrintConfig.IsPrintItem("print_horizontal");
                bool isShowWeight = PrintConfig.IsPrintItem("print_sale_count");
                bool isShowPrice = PrintConfig.IsPrintItem("print_sale_price");
                bool isShowSaleMoney = PrintConfig.IsPrintItem("print_sale_money");

                if (isVerticalLayout)
                {
                    // In the vertical layout each product is its own paragraph. Only the first
                    // carries the top border, and a thin divider paragraph goes between items but
                    // not after the last one, which is why listCount is needed. A null ProductList
                    // throws here and ends up in the log.
                    int index = 0;
                    int listCount = sale.ProductList.Count;
                    foreach (var item in sale.ProductList)
                    {
                        if (index == 0)
                            product += "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>";
                        else
                            product += "<Paragraph Padding='0 5 0 0' TextAlignment='Left'>";

                        string weight = string.Empty;

                        if (isShowWeight)
                        {
                            // Absolute values are printed, so a count of -3 with a weight of 1.5
                            // shows as "3件/1.5" followed by the tenant weight unit. A zero weight
                            // leaves only "3件".
                            weight = MathCalculateUtil.ToString(Math.Abs(item.ProductCount.GetValueOrDefault()), "0.##") + "件";

                            decimal weightNo = Math.Abs(item.ProductWeight.GetValueOrDefault());
                            if (weightNo > 0)
                            {
                                weight += "/" + MathCalculateUtil.ToString(weightNo, "0.##") + TenantConfig.GetProductWeightUnit();
                            }
                        }
                        else
                        {
                            weight = "***";
                        }

                        string price = isShowPrice ? MathCalculateUtil.RoundAsStringWithDecimalExactly(item.ProductPrice.GetValueOrDefault(), 2) : "***";
                        // Only the vertical layout wraps item money in the large-font run. The
                        // horizontal table prints it plain.
                        string itemMoney = isShowSaleMoney ? PrintTemplate.WrapperByLargeFontSizeRun(MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(item.SaleMoney.GetValueOrDefault()), 2)) : "***";

                        product += EscapeText(item.ProductName)
                            + "<LineBreak/>数量:" + weight
                            + "<LineBreak/>单价:" + price
                            + "<LineBreak/>金额:" + itemMoney;

                        product += "</Paragraph>";

                        if (index != listCount - 1)
                            product += "<Paragraph BorderBrush='#666' FontSize='1' BorderThickness='0 0 0 1' Padding='0 5 0 0' Margin='#{HalfMargin}'/>";
                        index++;
                    }
                }
                else
                {
                    // Horizontal rows are gathered in tr first, then placed after the bold header
                    // row inside the four-column table.
                    string tr = "";

                    foreach (var item in sale.ProductList)
                    {
                        string weight = string.Empty;

                        if (isShowWeight)
                        {
                            decimal quantityNo = Math.Abs(item.ProductCount.GetValueOrDefault());
                            decimal weightNo = Math.Abs(item.ProductWeight.GetValueOrDefault());

                            // For the quantity cell, a count and weight both above zero give
                            // "2/1.5" without units. A count alone gives "2件", and a weight alone
                            // gives "1.5" plus the unit. When both are zero the cell stays empty
                            // rather than masked.
                            if (quantityNo > 0 && weightNo > 0)
                            {
                                weight = MathCalculateUtil.ToString(quantityNo, "0.##") + "/" + MathCalculateUtil.ToString(weightNo, "0.##");
                            }
                            else if (quantityNo > 0)
                            {
                                weight = MathCalculateUtil.ToString(Math.Abs(item.ProductCount.GetValueOrDefault()), "0.##") + "件";
                            }
                            else if (weightNo > 0)
                            {
                                weight = MathCalculateUtil.ToString(weightNo, "0.##") + TenantConfig.GetProductWeightUnit();
                            }
                        }
                        else
                        {
                            weight = "***";
                        }

                        string price = isShowPrice ? MathCalculateUtil.RoundAsStringWithDecimalExactly(item.ProductPrice.GetValueOrDefault(), 2) : "***";
                        string itemMoney = isShowSaleMoney ? MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(item.SaleMoney.GetValueOrDefault()), 2) : "***";

                        tr += "<TableRow>\n" +
                            "                                <TableCell>\n" +
                            "                                    <Paragraph TextAlignment='Left'>" + EscapeText(item.ProductName) + "</Paragraph>\n" +
                            "                                </TableCell>\n" +
                            "                                <TableCell>\n" +
                            "                                    <Paragraph TextAlignment='Right'>" + weight + "</Paragraph>\n" +
                            "                                </TableCell>\n" +
                            "                                <TableCell >\n" +
                            "                                    <Paragraph TextAlignment='Right'>" + price + "</Paragraph>\n" +
                            "                                </TableCell>\n" +
                            "                                <TableCell >\n" +
                            "                                    <Paragraph TextAlignment='Right'>" + itemMoney + "</Paragraph>\n" + 
                            "                                </TableCell>\n" +
                            "                            </TableRow>\n";
                    }
                    
                    // The widths #{Cw1}–#{Cw4} are left unreplaced here, and each row built above
                    // must keep exactly four cells.
                    product += "    <Table BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 2 0 0'>\n" +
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
                     "            </TableRow>\n" + tr +
                     "        </TableRowGroup>\n" +
                     "    </Table>";

                }

                content = content.Replace("#{Product}", product);
                // A test receipt has no extra, basket or ZcInfo sections, so these placeholders
                // are blanked so they do not print as literal text.
                content = content.Replace("#{ExtraInfo}", "");
                content = content.Replace("#{BasketInfo}", "");
                content = content.Replace("#{ZcInfo}", "");
                
                product = "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>";

                // A total shows "***" when counts are hidden, and also when it is zero even if
                // counts are shown. For example, TotalCount 0 with TotalWeight 2.5 prints "件数:***
                // 重量:2.5".
                string count = "***";
                string weightAmount = "***";
                if (isShowWeight)
                {
                    decimal countNo = Math.Abs(sale.TotalCount.GetValueOrDefault());
                    decimal weightNo = Math.Abs(sale.TotalWeight.GetValueOrDefault());

                    if (countNo > 0)
                        count = MathCalculateUtil.ToString(countNo, "0.##");

                    if (weightNo > 0)
                        weightAmount = MathCalculateUtil.ToString(weightNo, "0.##");
                }

                string money = "***";
                if (isShowSaleMoney)
                {
                    money = PrintTemplate.WrapperByLargeFontSizeRun(MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(sale.SaleMoney.GetValueOrDefault()), 2));
                }

                product += "件数:" + count + " 重量:" + weightAmount + "<LineBreak/>金额:" + money + "</Paragraph>";

                content = content.Replace("#{Summary}", product);

                //支付信息
                product = "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>支付方式:" + EscapeText(sale.ZFFS) + "</Paragraph>";

                // The payment method comes straight from sale.ZFFS after escaping, and this
                // section is always present.
                content = content.Replace("#{PayInfo}", product);
                

                // The arrears line prints the balance with its sign flipped, so a balance of
                // -120.5 is passed on as 120.5 with two decimal places requested.
                if (isVip)
                {
                    product = "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>应收欠款:"
                    + MathCalculateUtil.RoundAsStringWithDecimalExactly((-vipAccountBalance), 2);

                    product += "</Paragraph>";

                    content = content.Replace("#{VipInfo}", product);
                }
                else
                {
                    content = content.Replace("#{VipInfo}", "");
                }

                //备注
                product = "";
                // The description is escaped before the whitespace check, and the escaped text is
                // what gets printed.
                string description = EscapeText(sale.Description);
                if (!string.IsNullOrWhiteSpace(description))
                {
                    product += "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>备注:" + description;
                }
                
                // A voided document adds a "作废" line. It opens the bordered paragraph itself if
                // there were no remarks, or continues the remarks paragraph after a line break.
                if (IsZf(sale.DocumentType))
                {
                    if (product == "")
                        product += "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>作废:";
                    else
                        product += "<LineBreak/>作废:";

                    // The void line shows the current employee's name rather than any name stored
                    // on the sale, followed by RejectedTime as "MM-dd HH:mm" and the rejection
                    // reason.
                    product += "(" + EscapeText(TenantInfoCache.Employee.EmployeeName) + " " + sale.RejectedTime.GetValueOrDefault().ToString("MM-dd HH:mm") + ")" + EscapeText(sale.RejectedDescription);
                }

                // The paragraph is closed once, and only if a remark or a void line opened it, so
                // #{Description} is empty otherwise.
                if (product != "")
                    product += "</Paragraph>";

                content = content.Replace("#{Description}", product);

                content = PrintTemplate.MakeTenantInfoForTest(content);

                // The sale's own DocumentType is given to MakeFlowDocument, with the flag set to
                // true for the test receipt.
                DoPrint(printDialog, PrintTemplate.MakeFlowDocument(sale.DocumentType, content, true));
            }
            catch (Exception ex)
            {
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
            }
        }

        /// <summary>
        /// When images exist, the call runs synchronously on the calling thread and blocks it until
        /// the receipt is built and handed to DoPrint. The other two paths return immediately.
        /// </summary>
        public static void PrintSaleTest(Sale sale, decimal vipAccountBalance)
        {
            if (PrintConfig.Get("print_ticket_mode") == "w")
            {
                Task.Run(() =>
                {
                    // The wide path receives only the sale, so vipAccountBalance is not used for
                    // wide tickets.
                    PrintSaleTestWide(sale);
                });
                return;
            }

            //无图片时，直接调用即可
            if (PrintTemplate.WmImageSource() == null && PrintTemplate.SkImageSource() == null)
            {
                Task.Run(() =>
                {
                    PrintSaleTestSync(sale, vipAccountBalance);
                });
                return;
            }
            
            //有图片时需要主线程执行
            PrintSaleTestSync(sale, vipAccountBalance);
        }
    }
}
