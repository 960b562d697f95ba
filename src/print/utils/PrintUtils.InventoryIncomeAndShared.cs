/*
 * Builds receipt printouts for stocktake records and income/expense records, and holds the helpers
 * shared by the print methods. Each public print method runs its work on a thread-pool task and
 * returns at once. Inside the task it hands the whole job to the wide variant when
 * print_ticket_mode is "w". Otherwise it resolves the configured printer, stores the record in the
 * shared last-print slot, and fills the #{...} tokens of a XAML template string with escaped
 * markup. It then turns the result into a flow document and prints it. RepeatPrint reads that
 * shared slot and sends the stored object back to the matching print method by its runtime type,
 * passing false for isDirectly. Errors inside the print bodies are written to the log and not
 * rethrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Printing;
using BririRia.sale.model;
using BririRia.inventory.model;
using System.Threading.Tasks;
using BririRia.common.cache;
using BririRia.print.model;
using BririRia.vip.service;
using BririRia.supply.service;
using BririRia.supply.model;
using BririRia.basket.model;
using BririRia.common.byenum;
using BririRia.tenant.model;
using BririRia.sz.model;
using System.Collections.Generic;
using BririRia.pending.model;
using BririRia.noticeorder.model;
using BririRia.common.utils;
using BririRia.app;
using System.Drawing.Printing;

namespace BririRia.print.utils
{
    public static partial class PrintUtils
    {
        /// <summary>
        /// 打印盘点单
        /// </summary>
        public static void PrintInventory(Inventory inventory,Boolean isDirectly)
        {
            
            // The caller gets no task handle back, so it cannot wait for printing or see whether
            // it succeeded; all outcomes end in this lambda.
            Task.Run(() =>
            {
                //2.5.6 支持票据打印
                if (PrintConfig.Get("print_ticket_mode") == "w")
                {
                    // The wide path does its own printer lookup and template work, so the
                    // narrow-format code below is skipped entirely in that mode.
                    PrintInventoryWide(inventory, isDirectly);
                    return;
                }
                
            // CheckPrinter has already logged which lookup failed, so a null result just abandons
            // this print quietly.
            PrintDialog printDialog = CheckPrinter();
            if (printDialog == null)
            {
                 return;
            }

            try
            {
                //2.3.2 保存上次打印的对象，需要打印的时候使用
                SaveLastPrint(inventory);
                // The record is stored before any template work, so if building or printing later
                // throws, RepeatPrint can still retry this same inventory.
                String template = PrintTemplate.InventoryTemplate;

                // The title's FontSize is itself a #{FontSizeTitle} token that this method does
                // not fill. A later step must replace it, or it stays literal in the markup.
                template = template.Replace("#{TenantName}", "<Paragraph TextAlignment='Center' FontSize='#{FontSizeTitle}'>" + EscapeText(TenantInfoCache.TenantInfo.TenantName) + "(盘点单)</Paragraph>");
                    
                  // A null CreatedTime becomes DateTime.MinValue through GetValueOrDefault and
                  // prints as 0001-01-01 00:00:00. The employee name goes through EscapeText, but
                  // InventoryCode is inserted as it stands.
                  String headerTemplate = "<Paragraph Margin='0 5 0 0' TextAlignment='Left'>时间:"
                + inventory.CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss")
                + "<LineBreak/>单号:" + inventory.InventoryCode + "<LineBreak/>职员:" + EscapeText(inventory.EmployeeName) + "</Paragraph>";

                    template = template.Replace("#{Header}", headerTemplate);
                    
                    // The card layout is the default; the four-column table is used only when the
                    // print_horizontal item is switched on.
                    Boolean isCardLayout = !PrintConfig.IsPrintItem("print_horizontal");
                    String productTemplate = "";
                    if (isCardLayout)
                    {
                       //小面额的使用卡片式布局
                       int index = 0;
                       // The count lets the loop recognise the last card, so no separator rule is
                       // emitted after it.
                       int totalCount = inventory.ProductList.Count;
                       foreach (InventoryItem item in inventory.ProductList)
                         {
                            //卡片布局的时候每个产品占据一个块
                            if (index == 0)
                            {
                                // Only the first card carries a top border, which divides the
                                // products from the header. Later cards are divided by the thin
                                // rule paragraph added at the end of the previous iteration.
                                productTemplate += "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>";
                            }
                            else
                            {
                                productTemplate += "<Paragraph Padding='0 5 0 0' TextAlignment='Left'>";
                            
                            }
                            
                             String c = "";
                             
                            // Only a positive change gets an explicit "+". A negative value
                            // already prints with "-" from the number format, and zero or null
                            // prints as plain 0, because the lifted comparison with null is false.
                            if (item.ChangedCount > 0)
                          {
                             c = "+";
                            }
                            
                          // Example with unit kg: before 10, after 12.5, change 2.5 gives the
                          // lines 原库存:10kg, 现库存:12.5kg and 正负差:+2.5kg, with only the signed number
                          // in the large font. The "0.##" format keeps at most two decimals and
                          // drops trailing zeros.
                          productTemplate = productTemplate + EscapeText(item.ProductName) + "<LineBreak/>原库存:" +
                          MathCalculateUtil.ToString(item.InventoryBefore.GetValueOrDefault(), "0.##") 
                          + item.Unit + "<LineBreak/>现库存:" + 
                          MathCalculateUtil.ToString(item.InventoryAfter.GetValueOrDefault(), "0.##") 
                          + item.Unit + "<LineBreak/>正负差:" + PrintTemplate.WrapperByLargeFontSizeRun(c + MathCalculateUtil.ToString(item.ChangedCount.GetValueOrDefault(), "0.##"))
                          + item.Unit;

                          productTemplate += "</Paragraph>";
                          // With three items, rules are added after index 0 and index 1 only. The
                          // font size of 1 keeps the paragraph a bare line, and its margin comes
                          // from the #{HalfMargin} token.
                          if (index != totalCount - 1)
                          {
                            productTemplate += "<Paragraph BorderBrush='#666' FontSize='1' BorderThickness='0 0 0 1' Padding='0 5 0 0' Margin='#{HalfMargin}'/>";

                          }

                          index++;
                         }
                    }
                    else
                    {
                        //横向, 按照表格输出
                        String productLineTemplate = "";
                        // In table mode each item becomes one four-cell row. Unlike the card
                        // layout, the signed change is printed at normal size.
                        foreach (InventoryItem item in inventory.ProductList)
                        {
                           
                            String c = "";
                            
                            if (item.ChangedCount > 0)
                          {
                             c = "+";
                             
                            }
                            
                          productLineTemplate += "" +
                           "<TableRow>\n" +
                           "                                <TableCell>\n" +
                           "                                    <Paragraph TextAlignment='Left'>" + EscapeText(item.ProductName) + "</Paragraph>\n" +
                           "                                </TableCell>\n" +
                           "                                <TableCell>\n" +
                           "                                    <Paragraph TextAlignment='Right'>" + MathCalculateUtil.ToString(item.InventoryBefore.GetValueOrDefault(), "0.##") + item.Unit + "</Paragraph>\n" +
                           "                                </TableCell>\n" +
                           "                                <TableCell >\n" +
                           "                                    <Paragraph TextAlignment='Right'>" + MathCalculateUtil.ToString(item.InventoryAfter.GetValueOrDefault(), "0.##") + item.Unit + "</Paragraph>\n" +
                           "                                </TableCell>\n" +
                           "                                <TableCell >\n" +
                           "                                    <Paragraph TextAlignment='Right'>" + c + MathCalculateUtil.ToString(item.ChangedCount.GetValueOrDefault(), "0.##") + item.Unit + "</Paragraph>\n" +
                           "                                </TableCell>\n" +
                           "                            </TableRow>\n";
                         }

                        // The bold header row is written once, ahead of all item rows. The column
                        // widths come from the #{Cw1} to #{Cw4} tokens, which are not filled in
                        // this method.
                        productTemplate = productTemplate +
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
                        "                    <Paragraph TextAlignment='Right'>原库存</Paragraph>\n" +
                        "                </TableCell>\n" +
                        "                <TableCell >\n" +
                        "                    <Paragraph TextAlignment='Right'>现库存</Paragraph>\n" +
                        "                </TableCell>\n" +
                        "                <TableCell >\n" +
                        "                    <Paragraph TextAlignment='Right'>正负差</Paragraph>\n" +
                        "                </TableCell>\n" +
                        "            </TableRow>\n" + productLineTemplate + "        </TableRowGroup>\n" +
                        "    </Table>";
                    }

                // With an empty product list, card mode inserts nothing, while table mode still
                // inserts a table holding only its header row.
                template = template.Replace("#{Product}", productTemplate);


                    //盘点的汇总信息
                    Decimal? totalProfitCount = null, totalLossCount = null, totalProfitWeight = null, totalLossWeight = null;
                    // The count and weight totals start as null so that "no item of this kind" can
                    // be told apart from a sum of zero. The money totals start at 0 because they
                    // are printed whenever their section appears.
                    Decimal? totalProfitMoney = 0, totalLossMoney = 0;
                    String summaryTemplate = "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>";

                    // Any item whose change is not positive, including zero, lands in the loss
                    // branch. So a piece-counted item with no change makes totalLossCount non-null
                    // and can bring up a loss line reading 0件.
                    foreach (InventoryItem item in inventory.ProductList)
                    {
                        
                        if (item.ChangedCount > 0)
                        {
                            //盘盈
                            if (item.SupplyMode == 2)
                            {
                                //按照件数
                                totalProfitCount = totalProfitCount.GetValueOrDefault() + item.ChangedCount;
                            }
                            else if(item.SupplyMode == 1)
                            {
                                // SupplyMode 1 items add to the weight total and SupplyMode 2
                                // items to the piece total. Items of any other mode add only to
                                // the money total.
                                totalProfitWeight = totalProfitWeight.GetValueOrDefault() + item.ChangedCount;
                            }
                            // A null per-item ProfitLoss counts as 0 here.
                            totalProfitMoney = totalProfitMoney + item.ProfitLoss.GetValueOrDefault();

                        }
                        else
                        {
                            //盘亏
                            if (item.SupplyMode == 2)
                            {
                                //按照件数
                                totalLossCount = totalLossCount.GetValueOrDefault() + item.ChangedCount;
                            }
                            else if (item.SupplyMode == 1)
                            {
                                totalLossWeight = totalLossWeight.GetValueOrDefault() + item.ChangedCount;
                            }

                            totalLossMoney = totalLossMoney + item.ProfitLoss.GetValueOrDefault();
                        }


                    }

                  // The gain line prints only if at least one gained item had SupplyMode 1 or 2.
                  // Gained items of other modes add money that then never appears on the receipt.
                  if (totalProfitCount != null || totalProfitWeight != null)
                    {
                        summaryTemplate = summaryTemplate + "盘盈:";
                        if (totalProfitCount != null)
                        {
                            // Math.Abs strips the sign so both sections read as plain quantities.
                            // For example, loss items of -3 and -2 pieces sum to -5 and print as
                            // 5件.
                            summaryTemplate = summaryTemplate + MathCalculateUtil.ToString(Math.Abs(totalProfitCount.GetValueOrDefault()), "0.##") + "件";
                            if (totalProfitWeight != null)
                            {
                                // Weight is rounded to two decimals before the "0.##" format, so a
                                // sum of 1.005 is rounded first and then printed without trailing
                                // zeros. The unit text comes from TenantConfig, not from the
                                // items.
                                summaryTemplate = summaryTemplate + "/" + MathCalculateUtil.ToString(MathCalculateUtil.Round(Math.Abs(totalProfitWeight.GetValueOrDefault()), 2), "0.##") + TenantConfig.GetProductWeightUnit();
                            }
                        }
                        else
                        {
                            summaryTemplate = summaryTemplate + MathCalculateUtil.ToString(MathCalculateUtil.Round(Math.Abs(totalProfitWeight.GetValueOrDefault()), 2), "0.##") + TenantConfig.GetProductWeightUnit();

                        }
                        // The gain money keeps its own sign and is formatted with two decimals.
                        summaryTemplate = summaryTemplate + "/￥" + MathCalculateUtil.RoundAsStringWithDecimalExactly(totalProfitMoney.GetValueOrDefault(), 2);
                        summaryTemplate += "<LineBreak/>";
                    }
                    
                    if (totalLossCount != null || totalLossWeight != null)
                    {
                        summaryTemplate += "盘亏:";
                        if (totalLossCount != null)
                        {
                            summaryTemplate = summaryTemplate + MathCalculateUtil.ToString(Math.Abs(totalLossCount.GetValueOrDefault()), "0.##") + "件";
                            if (totalLossWeight != null)
                            {
                                summaryTemplate = summaryTemplate + "/" + MathCalculateUtil.ToString(MathCalculateUtil.Round(Math.Abs(totalLossWeight.GetValueOrDefault()), 2), "0.##") + TenantConfig.GetProductWeightUnit();
                            }
                        }
                        else
                        {
                            summaryTemplate = summaryTemplate + MathCalculateUtil.ToString(MathCalculateUtil.Round(Math.Abs(totalLossWeight.GetValueOrDefault()), 2), "0.##") + TenantConfig.GetProductWeightUnit();

                        }

                        // The loss money is negated rather than passed through Abs, so a summed
                        // loss of -30 prints as 30.00. A positive sum here would print with a
                        // minus sign.
                        summaryTemplate = summaryTemplate + "/￥" + MathCalculateUtil.RoundAsStringWithDecimalExactly(-totalLossMoney.GetValueOrDefault(), 2);
                        summaryTemplate += "<LineBreak/>";
                    }
                // The closing total uses the inventory's own ProfitLoss, not the per-item sums
                // above, and prints it signed in the large font.
                summaryTemplate = summaryTemplate + "盈亏金额:" + PrintTemplate.WrapperByLargeFontSizeRun(MathCalculateUtil.RoundAsStringWithDecimalExactly(inventory.ProfitLoss.GetValueOrDefault(), 2)) + "</Paragraph>";
                    template = template.Replace("#{Summary}", summaryTemplate);

                    //盘点的备注信息
                    String descriptionTemplate = "";
                    String description = inventory.Description;
                    // A blank or null remark leaves the section empty; the token is still replaced
                    // below so no literal #{Description} reaches the printout.
                    if (!string.IsNullOrWhiteSpace(description))
                    {
                        descriptionTemplate = descriptionTemplate + "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>备注:" + EscapeText(description) + "</Paragraph>";
                    }
                    template = template.Replace("#{Description}", descriptionTemplate);
                
                //租户信息
                template = PrintTemplate.MakeTenantInfo(template,false);
                // Tenant details are filled before the flow document is built. The document type
                // is the fixed PD code, not a value read from the inventory.
                DoPrint(printDialog, PrintTemplate.MakeFlowDocument(DocumentTypeEnum.PD.Code, template, true));
            }
            catch (Exception e)
            {
                // Only the message and stack trace are recorded. The original caller has already
                // returned and gets no sign of the failure.
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
            }
            });
        }

        /// <summary>
        /// 打印商品收支
        /// </summary>
        public static void PrintSz(SzOrder szOrder, Boolean isDirectly)
        {
            // Same threading and hand-off pattern as PrintInventory: the method returns
            // immediately and the wide mode replaces everything below.
            Task.Run(() =>
            {
                //2.5.6 支持票据打印
                if (PrintConfig.Get("print_ticket_mode") == "w")
                {
                    PrintSzWide(szOrder, isDirectly);
                    return;
                }
                // A null dialog means no printer name is configured or the named queue was not
                // found, and either case has already been logged.
                PrintDialog printDialog = CheckPrinter();
                if (printDialog == null)
                {
                    return;
                }

                try
                {
                    //2.3.2 保存上次打印的对象，需要打印的时候使用
                    SaveLastPrint(szOrder);
                    // Income and expense records share the JsTemplate layout, so tokens this
                    // record type does not use are blanked below.
                    String template = PrintTemplate.JsTemplate;
                    //标题信息
                    template = template.Replace("#{TenantName}", "<Paragraph TextAlignment='Center' FontSize='#{FontSizeTitle}'>" + MakeTenantName(szOrder.DocumentType,true) + "</Paragraph>");

                    //表头信息
                    String headerTemplate = "<Paragraph Margin='0 5 0 0' TextAlignment='Left'>时间:"
                    + szOrder.RecordedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss")
                    + "<LineBreak/>单号:" + szOrder.SzCode + "<LineBreak/>职员:" + EscapeText(szOrder.EmployeeName) + "</Paragraph>";

                    // As with inventory, a null RecordedTime prints as DateTime.MinValue, and the
                    // code is inserted without escaping.
                    template = template.Replace("#{Header}", headerTemplate);

                    String jsInfoTemplate = "";
                    //收支信息
                    Boolean isZC = (szOrder.DocumentType == DocumentTypeEnum.ZC.Code || szOrder.DocumentType == DocumentTypeEnum.ZCFJ.Code);

                    // Only ZC and its voided form ZCFJ get the 支出 labels. Every other type, voided
                    // income included, is labelled 收入. PayMoneyAsString is inserted as already
                    // formatted, and ZFFS is not escaped.
                    jsInfoTemplate = "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>" +
                    (isZC == true ? "支出名称:" : "收入名称:") + EscapeText(szOrder.SzTypeName) + "<LineBreak/>" +
                     (isZC == true ? "支出金额:" : "收入金额:") + PrintTemplate.WrapperByLargeFontSizeRun(szOrder.PayMoneyAsString) + "<LineBreak/>" +
                    "支付方式:" + szOrder.ZFFS + "</Paragraph>";
                    // The balance section is cleared because this record type prints no account
                    // balance.
                    template = template.Replace("#{JsInfo}", jsInfoTemplate).Replace("#{BalanceInfo}", "");

                    //备注信息
                    jsInfoTemplate = "";
                    // IsZf treats any type code ending in FJ as voided, which decides whether the
                    // void line below is added.
                    Boolean isZf = IsZf(szOrder.DocumentType);

                    String description = szOrder.Description;
                    // The remark paragraph exists when there is a remark, a void, or both. It is
                    // omitted only when neither is present.
                    if (!string.IsNullOrWhiteSpace(description) || isZf)
                    {
                        jsInfoTemplate = jsInfoTemplate + "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>";
                        if (!string.IsNullOrWhiteSpace(description))
                        {
                            jsInfoTemplate = jsInfoTemplate + "备注:" + EscapeText(description);
                        }
                        if (isZf == true)
                        {
                            if (!string.IsNullOrWhiteSpace(description))
                            {
                                // The line break is needed only when a remark precedes the void
                                // text, so a void without a remark starts on the first line.
                                jsInfoTemplate += "<LineBreak />";
                            }
                            // The void line shows the escaped employee name and the void time as
                            // month-day and hour:minute in parentheses, followed by the escaped
                            // reason. A null RejectedTime prints as 01-01 00:00.
                            jsInfoTemplate = jsInfoTemplate + "作废:(" + EscapeText(szOrder.RejectedEmployeeName) + " " + szOrder.RejectedTime.GetValueOrDefault().ToString("MM-dd HH:mm") + ")" + EscapeText(szOrder.RejectedDescription);
                        }
                        jsInfoTemplate += "</Paragraph>";
                    }

                    template = template.Replace("#{Description}", jsInfoTemplate);

                    //2.4.9 租户信息
                    template = PrintTemplate.MakeTenantInfo(template,false);
                    // Here the flow document takes the record's own document type, unlike the
                    // inventory path, which uses a fixed code.
                    DoPrint(printDialog, PrintTemplate.MakeFlowDocument(szOrder.DocumentType, template, true));
                }
                catch (Exception e)
                {
                    App.log.Error(e.Message);
                    App.log.Error(e.StackTrace);
                }
            });

        }

         /// <summary>
        /// 重复打印
        /// </summary>
        public static void RepeatPrint()
        {
            // Runs on the caller's thread. The balance lookups below finish before any print task
            // starts, and only the print bodies are moved to background tasks.
            try
            {
                // Nothing has been printed yet in this process, so there is nothing to repeat.
                if (_lastPrintObject == null)
                {
                    return;
                }
                if (_lastPrintObject is Sale)
                {
                    Sale saleObject = (Sale)_lastPrintObject;
                    String documentType = saleObject.DocumentType;
                    // The balance is read fresh from the service, so a reprint shows the account
                    // balance at reprint time, not the value on the first receipt.
                    Decimal accountBalance = 0;

                    //散客没有余额
                    if (saleObject.VipCode != "0000")
                    {
                        accountBalance = VipService.SelectAccountBalance(saleObject.VipId);
                    }
                    // Sales and sale returns, voided or not, use the sale layout. Any other type
                    // stored in a Sale goes to the settlement layout.
                    if (DocumentTypeEnum.XS.Code == documentType || DocumentTypeEnum.XT.Code == documentType || DocumentTypeEnum.XSFJ.Code == documentType || DocumentTypeEnum.XTFJ.Code == documentType)
                    {
                        PrintSale(saleObject, accountBalance, false);
                    }
                    else
                    {
                        PrintVipJs(saleObject, accountBalance, false);
                    }

                }
                else if (_lastPrintObject is Supply)
                {
                    Supply supplyObject = (Supply)_lastPrintObject;

                    String documentType = supplyObject.DocumentType;
                    Decimal accountBalance = 0;
                    // A supplier code of "0000" skips the lookup and leaves the balance at 0, as
                    // the customer branch does.
                    if (supplyObject.SupplierCode != "0000")
                    {
                        accountBalance = SupplierService.SelectAccountBalance(supplyObject.SupplierId);
                    }

                    // Purchases and purchase returns, voided or not, use the supply layout. Every
                    // other Supply type is printed as a supplier settlement.
                    if (DocumentTypeEnum.JH.Code == documentType || DocumentTypeEnum.JT.Code == documentType || DocumentTypeEnum.JHFJ.Code == documentType || DocumentTypeEnum.JTFJ.Code == documentType)
                    {
                        PrintSupply(supplyObject, accountBalance, false);
                    }
                    else
                    {
                        PrintSupplierJs(supplyObject, accountBalance, false);
                    }
                }
                else if (_lastPrintObject is Basket)
                {
                    Basket basket = (Basket)_lastPrintObject;
                    Decimal accountBalance = 0;
                    if (basket.VipCode != "0000")
                    {
                        accountBalance = VipService.SelectAccountBalance(basket.VipId);
                    }

                    // Baskets have only one layout, so the balance is the only value worked out
                    // before dispatch.
                    PrintBasket((Basket)_lastPrintObject, accountBalance, false);
                }
                else if (_lastPrintObject is SzOrder)
                {
                    // The print methods call SaveLastPrint with this same object, so a repeat
                    // leaves the last-print slot unchanged.
                    PrintSz((SzOrder)_lastPrintObject, false);
                }else if (_lastPrintObject is Inventory)
                {
                    PrintInventory((Inventory)_lastPrintObject, false);
                }
                else if (_lastPrintObject is PendingSale)
                {
                    PrintPendingSale((PendingSale)_lastPrintObject, false);
                }else if (_lastPrintObject is NoticeOrder)
                {
                    // An object of any type not matched above is ignored without logging.
                    PrintOrder((NoticeOrder)_lastPrintObject, false);
                }
            }
            catch (Exception e)
            {
                // Exceptions from the balance services or the cast land here. Errors inside the
                // dispatched print tasks are logged by those tasks instead.
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace); 
            }
        }

        #region 辅助方法

        //选取打印机
        private static PrintDialog CheckPrinter()
        {
            // Both failure paths log different messages and return null, and every caller here
            // treats null as "skip this print".
            String printerName = PrintConfig.Get("printer_name");
            if (string.IsNullOrWhiteSpace(printerName))
            {
                App.log.Error("未设置打印机！");
                return null;
            }

            // A new dialog is created on every call. Its default queue is replaced below by the
            // queue matching the configured name.
            PrintDialog printDialog = new PrintDialog();

            // A null result is taken to mean that no queue matches the configured name.
            PrintQueue selectedPrinter = SelectedPrintServer(printerName);
            if (selectedPrinter == null)
            {
                App.log.Error("没有找到打印机！");
                return null;
            }

            // Assigning the queue lets DoPrint send output straight to that printer without
            // showing a dialog.
            printDialog.PrintQueue = selectedPrinter;
            return printDialog;

        }

        /// <summary>
        /// 构建作废备注信息
        /// </summary>
        /// <param name="rejectedEmployeeName"></param>
        /// <param name="rejectedTime"></param>
        /// <param name="desc"></param>
        /// <returns></returns>
        public static string MakeZfBz(string rejectedEmployeeName, DateTime rejectedTime, string desc)
        {
            // The parts are joined as raw text, with no EscapeText call, so markup characters in
            // the name or reason pass through unchanged.
            return "(" + rejectedEmployeeName + " " + rejectedTime.ToString("MM-dd HH:mm") + ")" + desc;
        }

        /// <summary>
        /// 是否作废单据：作废后的单据类型在原类型后加 FJ，如 XSFJ、HYJSFJ、SRFJ
        /// </summary>
        public static bool IsZf(string documentType)
        {
            // A null code gives false. Otherwise only the suffix counts, for example XSFJ gives
            // true and XS gives false, and the comparison is case-sensitive.
            return documentType != null && documentType.EndsWith("FJ");
        }

        private static void SaveLastPrint(Object o)
        {
            // One shared static slot: each call replaces the previous object, so only the most
            // recently stored record can be repeated.
            _lastPrintObject = o;
        }

        /// <summary>
        /// 构建租户名称
        /// </summary>
        /// <returns></returns>
        private static String MakeTenantName(String documentType,Boolean isWide)
        {
            // A blank tenant name is replaced by a fixed notice text. A real name is escaped,
            // because it goes straight into XAML.
            String name = String.IsNullOrWhiteSpace(TenantInfoCache.TenantInfo.TenantName) ? "未设置店铺名称" : EscapeText(TenantInfoCache.TenantInfo.TenantName);
            if (isWide)
            {
                // When isWide is true and the type is set, the name gets a suffix of the type's
                // print name plus 单 in parentheses. The GD and DD types get the print name without
                // 单, and a blank type adds no suffix.
                return name +(string.IsNullOrWhiteSpace(documentType) ? "" : "(" + DocumentTypeEnum.FromCode(documentType).PrintName + (documentType == DocumentTypeEnum.GD.Code || documentType == DocumentTypeEnum.DD.Code ? "" : "单") + ")");
            
            }
            return name;
        }

        /// <summary>
        /// 构建打印时间
        /// </summary>
        /// <param name="isDirectly">是否进行方法调用之前准备正确的打印时间</param>
        /// <param name="recordedTime">默认使用的录入时间</param>
        public static String MakePrintTime(Boolean isDirectly,DateTime recordedTime,Boolean isZf,DateTime rejectedTime)
        {
            // With isDirectly true the record's own time is used: the void time for a voided
            // record, otherwise the recorded time. With false, the current time from TimeInterval
            // is printed instead. All branches use the same yyyy-MM-dd HH:mm:ss format.
            if (isDirectly)
            {
                if (isZf)
                {
                    return rejectedTime.ToString("yyyy-MM-dd HH:mm:ss");
                }
                else
                {
                    return recordedTime.ToString("yyyy-MM-dd HH:mm:ss");
                }
            }
            else
            {
                return BririRia.common.TimeInterval.GetInstance().CurrentTime().ToString("yyyy-MM-dd HH:mm:ss");
            }
        }
       
        /// <summary>
        /// A test print of the wide sale layout. It runs on the caller's thread, uses fixed literal
        /// tenant text in place of cached tenant info, and never calls SaveLastPrint, so
        /// RepeatPrint cannot reproduce it.
        /// </summary>
        private static void PrintSaleTestWide(Sale sale)
        {
            try
            {
                PrintDialog printDialog = CheckPrinter();
                if (printDialog == null)
                {
                    return;
                }
                String template = PrintTemplate.SaleTemplateWide;
                
                template = template.Replace("#{TenantName}","示例商行(销售单)");
                
                template = template.Replace("#{VipInfo}", "客户:" + EscapeText(sale.VipName))
                    .Replace("#{VipMobilePhone}", "手机:" + EscapeText(sale.VipMobilePhone))
                    .Replace("#{CreatedTime}", "录入:" + sale.CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss"))
                    .Replace("#{EmployeeInfo}", "职员:" + EscapeText(sale.EmployeeName))
                    .Replace("#{OrderCode}", "单号:" + sale.SaleCode)
                    .Replace("#{PrintTime}", "打印:" + BririRia.common.TimeInterval.GetInstance().CurrentTime().ToString("yyyy-MM-dd HH:mm:ss"));

                //销售商品
                Boolean isPrintCount = PrintConfig.IsPrintItem("print_sale_count");
                // The count flag also controls the weight column, so one setting masks both
                // quantities.
                Boolean isPrintPrice = PrintConfig.IsPrintItem("print_sale_price");
                // When a flag is off, the value is replaced by *** rather than dropped, so the
                // column layout keeps its shape.
                Boolean isPrintTotalMoney = PrintConfig.IsPrintItem("print_sale_money");
                ProductInfo productInfo = new ProductInfo();
                productInfo.SummaryInfo = "支付方式:" + sale.ZFFS;
                // Only the remark is set; no void details are passed for this test record.
                productInfo.ZfBzInfo = new ZfBzInfo() { Bz = sale.Description };

                foreach (SaleProduct saleProduct in sale.ProductList)
                {
                    // The unit price and line total use two-decimal formatting, or *** when their
                    // print items are switched off.
                    BririRia.print.model.PrintProduct printProduct = new BririRia.print.model.PrintProduct()
                    {
                        ProductCode = saleProduct.ProductCode,
                        ProductName = saleProduct.ProductName,
                        ProductSpec = saleProduct.ProductSpec,
                        ProductPackageName = saleProduct.ProductPackageName,
                        UnitPrice = !isPrintPrice ? "***" : MathCalculateUtil.RoundAsStringWithDecimalExactly(saleProduct.ProductPrice.GetValueOrDefault(), 2),
                        TotalMoney = !isPrintTotalMoney ? "***" : MathCalculateUtil.RoundAsStringWithDecimalExactly(saleProduct.SaleMoney.GetValueOrDefault(), 2)
                    };

                    //注意此处使用引用方式，导致后面重复打印会影响前面打印
                    productInfo.PrintProductList.Add(printProduct);

                    //如果只打印金额则「件数」不显示
                    if (saleProduct.ProductCount.GetValueOrDefault() == 0)
                    {
                        // A zero count prints as blank even when counts are masked, so lines
                        // priced only by weight or money show no *** in the count column.
                        printProduct.ProductCount = "";
                    }
                    else
                    {
                        printProduct.ProductCount = !isPrintCount ? "***" : MathCalculateUtil.ToString(saleProduct.ProductCount.GetValueOrDefault(), "0.##");
                    }

                    // Weight follows the same rule: zero gives blank, and otherwise the count flag
                    // decides between the number and ***.
                    if (saleProduct.ProductWeight.GetValueOrDefault() == 0)
                    {
                        printProduct.ProductWeight = "";
                    }
                    else
                    {
                        printProduct.ProductWeight = !isPrintCount ? "***" : MathCalculateUtil.ToString(saleProduct.ProductWeight.GetValueOrDefault(), "0.##");
                    }
                }
                //小计
                productInfo.PrintProductList.Add(new BririRia.print.model.PrintProduct()
                {
                    ProductCode = "小计",
                    ProductCount = !isPrintCount ? "***" : MathCalculateUtil.ToString(sale.TotalCount, "0.##"),

                    ProductWeight = sale.TotalWeight.GetValueOrDefault() == 0 ? "" : !isPrintCount ? "***" : MathCalculateUtil.ToString(sale.TotalWeight.GetValueOrDefault(), "0.##"),
                    TotalMoney = !isPrintTotalMoney ? "***" : MathCalculateUtil.RoundAsStringWithDecimalExactly(sale.RealMoney.GetValueOrDefault(), 2)
                });

                // The subtotal row added last, labelled 小计, always shows a count, even 0, while
                // its weight is blank when zero. The 0d argument is the extra value
                // MakeSaleProductListWide takes.
                template = PrintTemplate.MakeSaleProductListWide(template, productInfo, 0d);
                
                // The address and phone tokens are filled with fixed text, not through
                // MakeTenantInfo as the other print paths do.
                template = template.Replace("#{TenantAddress}", "示例市示例区示例路1号").Replace("#{TenantPhone}", "000-*****000");
                
                //加工成flowdocument格式便于打印
                template = PrintTemplate.MakeFlowDocumentWide(sale.DocumentType, template);
                //打印打印指定区域哦
                DoPrintWide(printDialog,template,296.76,30d);
            }
            catch (Exception e)
            {
                // Errors are only logged. Because this runs on the caller's thread, a failed test
                // print returns normally with no signal.
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
            }
        }
        #endregion
    }
}
