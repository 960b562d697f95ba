/*
 * Prints member and supplier statements and settlement slips without blocking the caller: each
 * public method runs on a thread-pool task, gets a dialog from CheckPrinter and reads
 * print_ticket_mode. The value "w" sends the slip through a wide builder that also measures its
 * height, a wide FlowDocument wrapper and DoPrintWide; anything else sends it through a narrow
 * builder, PrintTemplate.MakeFlowDocument and DoPrint. Both print routines parse the XAML string,
 * size or pad the page from configuration, skip a direct queue that WMI reports offline, and print
 * one to three copies from print_times. Failures inside a task are logged and go no further.
 * MakeSaleZffs formats the payment-mode text of a sale slip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Xml;
using BririRia.app;
using BririRia.common.byenum;
using BririRia.common.model;
using BririRia.common.utils;
using BririRia.pay.model;
using BririRia.print.model;
using BririRia.product.model;
using BririRia.sale.model;
using BririRia.supply.model;
using BririRia.vip.model;
using Newtonsoft.Json.Linq;

namespace BririRia.print.utils
{
    public static partial class PrintUtils
    {
        /// <summary>
        /// Prints the Sqzd statement for a member's sale list; the call returns at once and the
        /// slip is built and printed on a thread-pool task, so the caller gets no result or error
        /// back.
        /// </summary>
        public static void PrintSqzd(List<Sale> saleList, Vip vip, DzSummaryInfo dzSummaryInfo)
        {
            // Nothing awaits this task, so two quick calls run concurrently and their slips may
            // come out in either order.
            Task.Run(() =>
            {
                try
                {
                    var printDialog = CheckPrinter();
                    // A null dialog from CheckPrinter ends the task quietly: nothing is printed
                    // and nothing is logged here.
                    if (printDialog == null)
                    {
                        return;
                    }
                    // Only the exact value "w" selects the wide layout; any other value, a missing
                    // one included, falls to the narrow path.
                    var printType = PrintConfig.Get("print_ticket_mode");
                    if (printType == "w")
                    {
                        // The wide builder reports the content height through this out value;
                        // DoPrintWide uses it only when print_wide_size is "16", adding the margin
                        // of 30 passed below.
                        var height = 0d;
                        var template = PrintUtilsVipDz.MakeSqzdWide(saleList, vip, dzSummaryInfo, out height);
                        // Sqzd is wrapped by MakeFlowDocumentWide, while the Ckzd and Dz
                        // statements use MakeFlowDocumentWideWithDz.
                        template = PrintTemplate.MakeFlowDocumentWide("XS", template);
                        DoPrintWide(printDialog, template, height, 30);
                    }
                    else
                    {
                        var template = PrintUtilsVipDz.MakeSqzd(saleList, vip, dzSummaryInfo);
                        // Sqzd and PrintSupplierSqzd pass true as the last argument of
                        // MakeFlowDocument; every other statement here passes false.
                        DoPrint(printDialog, PrintTemplate.MakeFlowDocument("XS", template, true));
                    }
                }
                catch (Exception ex)
                {
                    // Message and stack trace are written as two separate log entries, and the
                    // exception ends here.
                    App.log.Error(ex.Message);
                    App.log.Error(ex.StackTrace);
                }
            });
        }

        /// <summary>
        /// Same flow as PrintSqzd for the Ckzd statement, differing only in the builders and
        /// document wrappers it calls.
        /// </summary>
        public static void PrintCkzd(List<Sale> saleList, Vip vip, DzSummaryInfo dzSummaryInfo)
        {
            Task.Run(() =>
            {
                try
                {
                    var printDialog = CheckPrinter();
                    if (printDialog == null)
                    {
                        return;
                    }
                    var printType = PrintConfig.Get("print_ticket_mode");
                    if (printType == "w")
                    {
                        var height = 0d;
                        var template = PrintUtilsVipDz.MakeCkzdWide(saleList, vip, dzSummaryInfo, out height);
                        template = PrintTemplate.MakeFlowDocumentWideWithDz("XS", template);
                        DoPrintWide(printDialog, template, height, 30);
                    }
                    else
                    {
                        var template = PrintUtilsVipDz.MakeCkzd(saleList, vip, dzSummaryInfo);
                        DoPrint(printDialog, PrintTemplate.MakeFlowDocument("XS", template, false));
                    }
                }
                catch (Exception ex)
                {
                    App.log.Error(ex.Message);
                    App.log.Error(ex.StackTrace);
                }
            });
        }

        /// <summary>
        /// Same flow for the Dz statement; its wide and narrow wrappers match those of PrintCkzd.
        /// </summary>
        public static void PrintDz(List<Sale> saleList, Vip vip, DzSummaryInfo dzSummaryInfo)
        {
            Task.Run(() =>
            {
                try
                {
                    var printDialog = CheckPrinter();
                    if (printDialog == null)
                    {
                        return;
                    }
                    var printType = PrintConfig.Get("print_ticket_mode");
                    if (printType == "w")
                    {
                        var height = 0d;
                        var template = PrintUtilsVipDz.MakeDzWide(saleList, vip, dzSummaryInfo, out height);
                        template = PrintTemplate.MakeFlowDocumentWideWithDz("XS", template);
                        DoPrintWide(printDialog, template, height, 30);
                    }
                    else
                    {
                        var template = PrintUtilsVipDz.MakeDz(saleList, vip, dzSummaryInfo);
                        DoPrint(printDialog, PrintTemplate.MakeFlowDocument("XS", template, false));
                    }
                }
                catch (Exception ex)
                {
                    App.log.Error(ex.Message);
                    App.log.Error(ex.StackTrace);
                }
            });
        }

        /// <summary>
        /// Supplier counterpart of PrintJsxs: builds the Jsjh slip from supply records through
        /// PrintUtilsSupplierDz, with the selected supply as the last argument.
        /// </summary>
        public static void PrintSupplierJsjh(List<Supply> supplyList, DzSummaryInfo dzSummaryInfo, Supply supply)
        {
            Task.Run(() =>
            {
                try
                {
                    var printDialog = CheckPrinter();
                    if (printDialog == null)
                    {
                        return;
                    }
                    var printType = PrintConfig.Get("print_ticket_mode");
                    if (printType == "w")
                    {
                        var height = 0d;
                        var template = PrintUtilsSupplierDz.MakeJsjhWide(supplyList, dzSummaryInfo, supply, out height);
                        template = PrintTemplate.MakeFlowDocumentWide("XS", template);
                        DoPrintWide(printDialog, template, height, 30);
                    }
                    else
                    {
                        var template = PrintUtilsSupplierDz.MakeJsjh(supplyList, dzSummaryInfo, supply);
                        DoPrint(printDialog, PrintTemplate.MakeFlowDocument("XS", template, false));
                    }
                }
                catch (Exception ex)
                {
                    App.log.Error(ex.Message);
                    App.log.Error(ex.StackTrace);
                }
            });
        }

        /// <summary>
        /// 会员结算单的销售单明细，PrintSupplierJsjh 的会员版
        /// </summary>
        public static void PrintJsxs(List<Sale> saleList, DzSummaryInfo dzSummaryInfo, Sale sale)
        {
            Task.Run(() =>
            {
                try
                {
                    var printDialog = CheckPrinter();
                    if (printDialog == null)
                    {
                        return;
                    }
                    // The mode is read inline here, but the choice is the same as in the other
                    // entry points.
                    if (PrintConfig.Get("print_ticket_mode") == "w")
                    {
                        var height = 0d;
                        var template = PrintUtilsVipDz.MakeJsxsWide(saleList, dzSummaryInfo, sale, out height);
                        template = PrintTemplate.MakeFlowDocumentWide("XS", template);
                        DoPrintWide(printDialog, template, height, 30);
                    }
                    else
                    {
                        var template = PrintUtilsVipDz.MakeJsxs(saleList, dzSummaryInfo, sale);
                        DoPrint(printDialog, PrintTemplate.MakeFlowDocument("XS", template, false));
                    }
                }
                catch (Exception ex)
                {
                    App.log.Error(ex.Message);
                    App.log.Error(ex.StackTrace);
                }
            });
        }

        /// <summary>
        /// Supplier version of PrintSqzd; the wide builder takes dzSummaryInfo before supplier,
        /// while the narrow builder takes supplier first.
        /// </summary>
        public static void PrintSupplierSqzd(List<Supply> supplyList, Supplier supplier, DzSummaryInfo dzSummaryInfo)
        {
            Task.Run(() =>
            {
                try
                {
                    var printDialog = CheckPrinter();
                    if (printDialog == null)
                    {
                        return;
                    }
                    var printType = PrintConfig.Get("print_ticket_mode");
                    if (printType == "w")
                    {
                        var height = 0d;
                        var template = PrintUtilsSupplierDz.MakeSqzdWide(supplyList, dzSummaryInfo, supplier, out height);
                        template = PrintTemplate.MakeFlowDocumentWide("XS", template);
                        DoPrintWide(printDialog, template, height, 30);
                    }
                    else
                    {
                        var template = PrintUtilsSupplierDz.MakeSqzd(supplyList, supplier, dzSummaryInfo);
                        DoPrint(printDialog, PrintTemplate.MakeFlowDocument("XS", template, true));
                    }
                }
                catch (Exception ex)
                {
                    App.log.Error(ex.Message);
                    App.log.Error(ex.StackTrace);
                }
            });
        }

        /// <summary>
        /// Supplier version of PrintCkzd, using the WithDz wrapper on the wide path.
        /// </summary>
        public static void PrintSupplierCkzd(List<Supply> supplyList, Supplier supplier, DzSummaryInfo dzSummaryInfo)
        {
            Task.Run(() =>
            {
                try
                {
                    var printDialog = CheckPrinter();
                    if (printDialog == null)
                    {
                        return;
                    }
                    var printType = PrintConfig.Get("print_ticket_mode");
                    if (printType == "w")
                    {
                        var height = 0d;
                        var template = PrintUtilsSupplierDz.MakeCkzdWide(supplyList, supplier, dzSummaryInfo, out height);
                        template = PrintTemplate.MakeFlowDocumentWideWithDz("XS", template);
                        DoPrintWide(printDialog, template, height, 30);
                    }
                    else
                    {
                        var template = PrintUtilsSupplierDz.MakeCkzd(supplyList, supplier, dzSummaryInfo);
                        DoPrint(printDialog, PrintTemplate.MakeFlowDocument("XS", template, false));
                    }
                }
                catch (Exception ex)
                {
                    App.log.Error(ex.Message);
                    App.log.Error(ex.StackTrace);
                }
            });
        }

        /// <summary>
        /// Supplier version of PrintDz, with the same wrappers and margin.
        /// </summary>
        public static void PrintSupplierDz(List<Supply> supplyList, Supplier supplier, DzSummaryInfo dzSummaryInfo)
        {
            Task.Run(() =>
            {
                try
                {
                    var printDialog = CheckPrinter();
                    if (printDialog == null)
                    {
                        return;
                    }
                    var printType = PrintConfig.Get("print_ticket_mode");
                    if (printType == "w")
                    {
                        var height = 0d;
                        var template = PrintUtilsSupplierDz.MakeDzWide(supplyList, supplier, dzSummaryInfo, out height);
                        template = PrintTemplate.MakeFlowDocumentWideWithDz("XS", template);
                        DoPrintWide(printDialog, template, height, 30);
                    }
                    else
                    {
                        var template = PrintUtilsSupplierDz.MakeDz(supplyList, supplier, dzSummaryInfo);
                        DoPrint(printDialog, PrintTemplate.MakeFlowDocument("XS", template, false));
                    }
                }
                catch (Exception ex)
                {
                    App.log.Error(ex.Message);
                    App.log.Error(ex.StackTrace);
                }
            });
        }

        /// <summary>
        /// Prints a narrow slip: the template is parsed as XAML into a FlowDocument, padded on the
        /// left to sit mid-width, and sent once per configured copy. Parsing and padding lie
        /// outside the inner try, so a malformed template, or a root that is not a FlowDocument
        /// (doc becomes null), raises an exception in the calling task's handler instead.
        /// </summary>
        private static void DoPrint(PrintDialog printDialog, string template)
        {
            var sr = new StringReader(template);
            var xr = new XmlTextReader(sr);
            var doc = XamlReader.Load(xr) as FlowDocument;
            var dp = ((IDocumentPaginatorSource)doc).DocumentPaginator;

            // PrintableAreaWidth is in WPF units of 1/96 inch; print_size picks a content width of
            // 183 for "1", 240 for "2" and 272 for anything else.
            var printableAreaWidth = printDialog.PrintableAreaWidth;
            var printSize = PrintConfig.Get("print_size");
            if (printSize == "1")
            {
                // An area narrower than the content width is raised to it, which makes the padding
                // 0 instead of negative.
                if (printableAreaWidth < 183)
                {
                    printableAreaWidth = 183;
                }
                // Half the spare width becomes the left padding: a 300-wide area gives (300 - 183)
                // / 2 = 58.5, which centres a 183-wide column.
                var padding = (printableAreaWidth - 183) / 2;
                doc.PagePadding = new Thickness(padding, 0, 0, 0);
            }
            else if (printSize == "2")
            {
                if (printableAreaWidth < 240)
                {
                    printableAreaWidth = 240;
                }
                // For example, a 280-wide area gives (280 - 240) / 2 = 20.
                var padding = (printableAreaWidth - 240) / 2;
                doc.PagePadding = new Thickness(padding, 0, 0, 0);
            }
            else
            {
                if (printableAreaWidth < 272)
                {
                    printableAreaWidth = 272;
                }
                // Any print_size other than "1" or "2", a missing one included, lands here; a
                // 272-wide area gets no padding.
                var padding = (printableAreaWidth - 272) / 2;
                doc.PagePadding = new Thickness(padding, 0, 0, 0);
            }

            //heigth设置大一点，增大页面面积
            doc.PageHeight = 10000;
            try
            {
                // A queue that is not direct prints without a check; a direct queue prints only
                // when WMI reports the printer online, and otherwise the slip is dropped without a
                // log entry.
                if (!printDialog.PrintQueue.IsDirect || (printDialog.PrintQueue.IsDirect && IsPrinterOnline(printDialog.PrintQueue.Name)))
                {
                    // A missing print_times converts to 0; a non-numeric one throws a
                    // FormatException, which the catch below logs before anything prints.
                    var times = Convert.ToInt32(PrintConfig.Get("print_times"));
                    // Copies are clamped to 1..3: a setting of 5 prints three times, 0 or a
                    // negative value prints once.
                    if (times > 3)
                    {
                        times = 3;
                    }
                    if (times < 1)
                    {
                        times = 1;
                    }
                    for (var i = 0; i < times; i++)
                    {
                        // Each pass sends the same paginator as a separate print job with an empty
                        // description.
                        printDialog.PrintDocument(dp, "");
                    }
                }
            }
            catch (Exception ex)
            {
                App.log.Error("PrintUtils->DoPrintWide");
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
            }
        }

        /// <summary>
        /// Prints a wide slip on the paper chosen in print_wide_size: the 241mm continuous sheets
        /// cut at 93, 140 or 280mm, A4 ("11") and A5 ("17") keep their own height; "16" ends the
        /// page right after the slip, that is the content height plus margin; "12" and unset leave
        /// the paper to the printer. Copies and the online check follow DoPrint.
        /// </summary>
        private static void DoPrintWide(PrintDialog printDialog, string template, double height, double margin)
        {
            // Parsing is outside the try, so a bad template, or a root other than FlowDocument,
            // fails into the caller's catch rather than the one below.
            var doc = XamlReader.Load(new XmlTextReader(new StringReader(template))) as FlowDocument;
            // Converts millimetres to WPF units of 1/96 inch: 96 / 25.4 is about 3.78 per mm, so
            // 241 mm is about 910.9 units.
            const double mm = 96 / 25.4;
            var pageWidth = 241 * mm;
            double pageHeight;
            switch (PrintConfig.Get("print_wide_size"))
            {
                case "15":
                    // For example, "15" gives 93 × 3.78, about 351.5 units of height on the 241 mm
                    // width.
                    pageHeight = 93 * mm;
                    break;
                case "14":
                    pageHeight = 140 * mm;
                    break;
                case "13":
                    pageHeight = 280 * mm;
                    break;
                case "16":
                    // With the callers' margin of 30, a slip measured at 600 by its builder gets a
                    // page 630 units high.
                    pageHeight = height + margin;
                    break;
                case "11":
                    pageWidth = 210 * mm;
                    pageHeight = 297 * mm;
                    break;
                case "17":
                    pageWidth = 148 * mm;
                    pageHeight = 210 * mm;
                    break;
                default:
                    // The default keeps the printer's own printable area, so the test below finds
                    // no difference and the print ticket stays as it was.
                    pageWidth = printDialog.PrintableAreaWidth;
                    pageHeight = printDialog.PrintableAreaHeight;
                    break;
            }
            doc.PageWidth = pageWidth;
            doc.PageHeight = pageHeight;
            // Doubles are compared exactly, so even a tiny difference from the printable area
            // overrides the media size.
            if (pageWidth != printDialog.PrintableAreaWidth || pageHeight != printDialog.PrintableAreaHeight)
            {
                // This writes to the dialog's own PrintTicket, so the new media size stays on that
                // ticket after this call.
                printDialog.PrintTicket.PageMediaSize = new PageMediaSize(pageWidth, pageHeight);
            }
            var dp = ((IDocumentPaginatorSource)doc).DocumentPaginator;
            try
            {
                if (!printDialog.PrintQueue.IsDirect || IsPrinterOnline(printDialog.PrintQueue.Name))
                {
                    var times = Convert.ToInt32(PrintConfig.Get("print_times"));
                    // For example, a setting of 0 gives 1 copy and 7 gives 3.
                    times = Math.Max(1, Math.Min(3, times));
                    for (var i = 0; i < times; i++)
                    {
                        printDialog.PrintDocument(dp, "");
                    }
                }
            }
            catch (Exception ex)
            {
                App.log.Error("PrintUtils->DoPrintWide");
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
            }
        }

        /// <summary>
        /// Asks WMI whether the printer is set to work offline; a name WMI does not know counts as
        /// offline.
        /// </summary>
        private static bool IsPrinterOnline(string printerName)
        {
            // Backslashes are doubled and single quotes escaped so the name fits inside the quoted
            // WQL string; a shared name like \\host\queue becomes \\\\host\\queue.
            var query = "SELECT WorkOffline FROM Win32_Printer WHERE Name = '" + printerName.Replace("\\", "\\\\").Replace("'", "\\'") + "'";
            using (var searcher = new ManagementObjectSearcher(query))
            {
                // Only the first returned row is read, and WorkOffline is inverted so that true
                // means online.
                foreach (var printer in searcher.Get())
                {
                    return !(bool)printer["WorkOffline"];
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the payment-mode text of a sale slip from at most the first two Pay entries;
        /// printMoney decides whether amounts are shown or masked.
        /// </summary>
        private static string MakeSaleZffs(List<Pay> payList, bool printMoney)
        {
            var zffs = string.Empty;
            // A null or empty list yields an empty string.
            if (payList != null && payList.Count > 0)
            {
                if (payList.Count == 1)
                {
                    // A single payment shows only its mode name, never an amount.
                    zffs = PayModeEnum.FromCode(payList[0].PayMode).Name;
                }
                else
                {
                    // Entries beyond the second are ignored.
                    var payModeEnum1 = PayModeEnum.FromCode(payList[0].PayMode);
                    var payModeEnum2 = PayModeEnum.FromCode(payList[1].PayMode);
                    // When one of the two entries has code "YH", only the other entry's name is
                    // shown, without amounts; when both do, the second name is used.
                    if (payModeEnum1.Code == "YH")
                    {
                        zffs = payModeEnum2.Name;
                    }
                    else if (payModeEnum2.Code == "YH")
                    {
                        zffs = payModeEnum1.Name;
                    }
                    else
                    {
                        if (printMoney)
                        {
                            // Amounts are taken as absolute values, with a null Money counted as
                            // 0, and rounded to two decimals by MathCalculateUtil, so an entry of
                            // -12.5 prints the same as one of 12.5.
                            zffs = payModeEnum1.Name + MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(payList[0].Money.GetValueOrDefault()), 2) +
                                   "+" + payModeEnum2.Name + MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(payList[1].Money.GetValueOrDefault()), 2);
                        }
                        else
                        {
                            // Without printMoney, each amount is replaced by "***", giving the
                            // first name, "***+", the second name, then "***".
                            zffs = payModeEnum1.Name + "***+" + payModeEnum2.Name + "***";
                        }
                    }
                }
            }
            return zffs;
        }
    }
}
