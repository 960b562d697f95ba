/*
 * Builds and prints the wide slips for notice orders, pending sales, member and supplier
 * settlements, supply orders, stock counts and income/expense orders. Each method follows one
 * sequence: get a dialog from CheckPrinter, record the entity with SaveLastPrint, fill the wide
 * template's #{...} placeholders, pass the string through a content builder, then
 * MakeTenantInfoWide and MakeFlowDocumentWide, and finally hand it to DoPrintWide with a height
 * computed from the rows laid out. The only exception is the two settlement forms, which stop
 * before printing for a document type they do not list. Where a method counts its own rows, that
 * count and the rows it builds must change together, because the count sets the printed height.
 */
using System;
using System.Windows.Controls;
using BririRia.app;
using BririRia.common.byenum;
using BririRia.common.utils;
using BririRia.inventory.model;
using BririRia.noticeorder.model;
using BririRia.pending.model;
using BririRia.print.model;
using BririRia.sale.model;
using BririRia.supply.model;
using BririRia.sz.model;
using BririRia.tenant.model;

namespace BririRia.print.utils
{
    /// <summary>
    /// The wide (A4/A5/241mm) forms of the slips. Each runs on the caller's task, as the narrow
    /// forms do: no printer means no slip, and any failure is only logged.
    /// </summary>
    public static partial class PrintUtils
    {
        //下单
        private static void PrintOrderWide(NoticeOrder noticeOrder, bool isDirectly)
        {
            // The dialog is obtained before the try block, so an exception thrown inside
            // CheckPrinter itself is not caught by this method's handler.
            PrintDialog printDialog = CheckPrinter();
            if (printDialog == null)
            {
                return;
            }

            try
            {
                // SaveLastPrint runs before any template work, so the entity is recorded even when
                // a later step throws and no slip comes out.
                SaveLastPrint(noticeOrder);

                // The tenant name is keyed to the fixed DD document code, not to a field of the
                // order. The true argument is the same one every wide form passes to
                // MakeTenantName.
                string template = PrintTemplate.NoticeOrderTemplateWide.Replace("#{TenantName}", MakeTenantName(DocumentTypeEnum.DD.Code, true));
                // Each Make* call takes the template string and returns a new one, so the order
                // matters. Title and content fill the raw template first, tenant info follows, and
                // MakeFlowDocumentWide comes last because it receives the finished text.
                template = PrintTemplate.MakeNoticeOrderTitle(template, noticeOrder, isDirectly);
                template = PrintTemplate.MakeNoticeOrderContentWide(template, noticeOrder, 0);
                template = PrintTemplate.MakeTenantInfoWide(template, 0);
                template = PrintTemplate.MakeFlowDocumentWide(DocumentTypeEnum.DD.Code, template);

                //商品行加收货地址行
                DoPrintWide(printDialog, template, PrintTemplate.SaleBaseHeight + (noticeOrder.ProductList.Count + 1) * PrintTemplate.TableRowHeight, 30);
            }
            catch (Exception e)
            {
                // The error is logged as three separate entries: the method tag, the message and
                // the stack trace. Nothing is rethrown, so the caller cannot tell a failed print
                // from a successful one.
                App.log.Error("PrintUtils->PrintOrderWide");
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
            }
        }

        //挂单
        private static void PrintPendingSaleWide(PendingSale pendingSale, bool isDirectly)
        {
            PrintDialog printDialog = CheckPrinter();
            if (printDialog == null)
            {
                return;
            }

            try
            {
                SaveLastPrint(pendingSale);

                // IsZf is decided from the document type alone. It feeds MakePrintTime together
                // with RejectedTime, and the ZfBz remark below is built only when it is true.
                bool isZf = IsZf(pendingSale.DocumentType);
                // Free-text values (customer name, phone, employee) go through EscapeText, while
                // SaleCode and the formatted times are inserted as they are. A null CreatedTime
                // prints as DateTime's default through GetValueOrDefault.
                string template = PrintTemplate.SaleTemplateWide
                    .Replace("#{TenantName}", MakeTenantName(pendingSale.DocumentType, true))
                    .Replace("#{VipInfo}", "客户:" + EscapeText(pendingSale.VipName))
                    .Replace("#{VipMobilePhone}", "手机:" + EscapeText(pendingSale.VipMobilePhone))
                    .Replace("#{CreatedTime}", "录入:" + pendingSale.CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss"))
                    .Replace("#{EmployeeInfo}", "职员:" + EscapeText(pendingSale.EmployeeName))
                    .Replace("#{OrderCode}", "单号:" + pendingSale.SaleCode)
                    .Replace("#{PrintTime}", "打印:" + MakePrintTime(isDirectly, pendingSale.CreatedTime.GetValueOrDefault(), isZf, pendingSale.RejectedTime.GetValueOrDefault()));

                // The three switches are read once per slip, and each replaces its own values with
                // "***". Count covers counts, weights, unpack, peel and gross figures; price
                // covers the unit price; money covers line totals, the subtotal money and the
                // grand total. Basket and extra rows and their summary lines are never masked.
                bool isPrintSaleCount = PrintConfig.IsPrintItem("print_sale_count");
                bool isPrintSalePrice = PrintConfig.IsPrintItem("print_sale_price");
                bool isPrintSaleMoney = PrintConfig.IsPrintItem("print_sale_money");
                string extraName = TenantConfig.GetExtraName();

                // IsGd is set to true only in this form. ZfBz stays null unless the document type
                // is one IsZf accepts.
                ProductInfo productInfo = new ProductInfo
                {
                    IsGd = true,
                    ZfBzInfo = new ZfBzInfo
                    {
                        Bz = pendingSale.Description,
                        ZfBz = isZf ? MakeZfBz(pendingSale.RejectedEmployeeName, pendingSale.RejectedTime.GetValueOrDefault(), pendingSale.RejectedDescription) : null
                    }
                };
                // productLine counts every row and summary line the list will take, with one
                // increment paired to each Add or summary assignment. For example, two products
                // where the first has a peel row and a basket row give 2 + 1 + 1 = 4 item rows.
                // Adding the subtotal, the basket summary and the total brings it to 7.
                int productLine = 0;

                foreach (PendingSaleProduct p in pendingSale.ProductList)
                {
                    // Unit price and line money are rounded to exactly two decimals, with null
                    // treated as 0. Line money is printed without its sign.
                    PrintProduct product = new PrintProduct
                    {
                        ProductCode = p.ProductCode,
                        ProductName = p.ProductName,
                        UnitPrice = isPrintSalePrice ? MathCalculateUtil.RoundAsStringWithDecimalExactly(p.PriceAfterDiscount ?? 0, 2) : "***",
                        TotalMoney = isPrintSaleMoney ? MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(p.SaleMoney ?? 0), 2) : "***"
                    };
                    // An unpacked line fills only one column, the weight column or the count
                    // column, and the other stays unset. The amount drops its sign first, so
                    // UnpackCount -3 and 3 print alike after the 拆 prefix. When counts are hidden
                    // the cell is 拆***.
                    if (p.IsUnpack)
                    {
                        //拆零：按重量拆的写在重量栏，其余写在件数栏
                        string unpack = isPrintSaleCount ? "拆" + MathCalculateUtil.ToString(Math.Abs(p.UnpackCount ?? 0), "0.##") : "拆***";
                        if (p.UnpackByWeight)
                        {
                            product.ProductWeight = unpack;
                        }
                        else
                        {
                            product.ProductCount = unpack;
                        }
                    }
                    else
                    {
                        // On a whole line a zero count or weight prints as an empty string rather
                        // than 0, so a weight-only line leaves its count cell blank. Masking with
                        // "***" applies only to non-zero values.
                        decimal count = Math.Abs(p.ProductCount ?? 0);
                        decimal weight = Math.Abs(p.ProductWeight ?? 0);
                        product.ProductCount = count == 0 ? "" : isPrintSaleCount ? MathCalculateUtil.ToString(count, "0.##") : "***";
                        product.ProductWeight = weight == 0 ? "" : isPrintSaleCount ? MathCalculateUtil.ToString(weight, "0.##") : "***";
                    }
                    productInfo.PrintProductList.Add(product);
                    productLine++;

                    // PeelFlag 1 adds a second row holding only the peel and gross weights. Gross
                    // is ProductWeight + PeelWeight before the sign is dropped, so net 20 with
                    // peel 2 gives 22, and -20 with -2 also gives 22.
                    if (p.PeelFlag == 1)
                    {
                        productInfo.PrintProductList.Add(new PrintProduct
                        {
                            PeelWeight = isPrintSaleCount ? MathCalculateUtil.ToString(Math.Abs(p.PeelWeight ?? 0), "0.##") : "***",
                            GrossWeight = isPrintSaleCount ? MathCalculateUtil.ToString(Math.Abs((p.ProductWeight ?? 0) + (p.PeelWeight ?? 0)), "0.##") : "***"
                        });
                        productLine++;
                    }

                    // Basket and extra charges go to their own lists instead of the product list,
                    // but each still adds one to productLine. Their values always print and ignore
                    // the print switches.
                    if ((p.BasketCount ?? 0) != 0)
                    {
                        productInfo.PrintBasketList.Add(new PrintProduct
                        {
                            ProductName = "押筐/" + p.ProductName,
                            ProductCount = Math.Abs(p.BasketCount ?? 0) + "",
                            UnitPrice = MathCalculateUtil.RoundAsStringWithDecimalExactly(p.UnitBasketPrice ?? 0, 2),
                            TotalMoney = MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(p.BasketMoney ?? 0), 2)
                        });
                        productLine++;
                    }

                    if ((p.ExtraCount ?? 0) != 0)
                    {
                        // The label joins the tenant's extra name from TenantConfig with the
                        // product name, separated by a slash.
                        productInfo.PrintExtraList.Add(new PrintProduct
                        {
                            ProductName = extraName + "/" + p.ProductName,
                            ProductCount = Math.Abs(p.ExtraCount ?? 0) + "",
                            UnitPrice = MathCalculateUtil.RoundAsStringWithDecimalExactly(p.ExtraPrice ?? 0, 2),
                            TotalMoney = MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(p.ExtraMoney ?? 0), 2)
                        });
                        productLine++;
                    }
                }

                //小计：件数(拆零件数) 重量(含拆零重量)
                pendingSale.CalculateUnpackCount();
                // The subtotal reads TotalCountAsString and TotalWeightAsString from the same sale
                // on which CalculateUnpackCount was just called, so that call has to stay ahead of
                // this Add. ProductCode carries the 小计 label.
                productInfo.PrintProductList.Add(new PrintProduct
                {
                    ProductCode = "小计",
                    ProductCount = isPrintSaleCount ? pendingSale.TotalCountAsString : "***",
                    ProductWeight = isPrintSaleCount ? pendingSale.TotalWeightAsString : "***",
                    TotalMoney = isPrintSaleMoney ? MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(pendingSale.SaleMoney ?? 0), 2) : "***"
                });
                productLine++;

                // A summary line is added only when its list has rows, and it takes one
                // productLine. The basket summary uses the sale's own totals, not a sum of the
                // printed rows.
                if (productInfo.PrintBasketList.Count > 0)
                {
                    productInfo.BasketSummary = "押筐:" + Math.Abs(pendingSale.BasketTotalCount ?? 0) + " 金额:" + MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(pendingSale.BasketTotalMoney ?? 0), 2);
                    productLine++;
                }

                if (productInfo.PrintExtraList.Count > 0)
                {
                    // Unlike the other amounts, ExtraTotalMoney is printed without Math.Abs, so a
                    // negative total keeps its minus sign.
                    productInfo.ExtraAndZcInfo = extraName + ":" + MathCalculateUtil.RoundAsStringWithDecimalExactly(pendingSale.ExtraTotalMoney ?? 0, 2);
                    productLine++;
                }

                //总额（商品+押筐+额外），有皮重时先写毛重、皮重
                string summaryInfo = "";
                // Gross and peel figures lead the line only when PeelTotalCount is non-zero. Gross
                // is the sale's PeelTotalWeight + ProductWeight, so peel 4 and product 50 give
                // 毛重:54 皮重:4, followed by the total.
                if ((pendingSale.PeelTotalCount ?? 0) != 0)
                {
                    summaryInfo = "毛重:" + (isPrintSaleCount ? MathCalculateUtil.ToString(Math.Abs((pendingSale.PeelTotalWeight ?? 0) + (pendingSale.ProductWeight ?? 0)), "0.##") : "***")
                                  + " 皮重:" + (isPrintSaleCount ? MathCalculateUtil.ToString(Math.Abs(pendingSale.PeelTotalWeight ?? 0), "0.##") : "***") + " ";
                }
                // The total line is always added, so even a sale with no products has a subtotal
                // and a total row, and productLine is at least 2.
                productInfo.SummaryInfo = summaryInfo + "总额:" + (isPrintSaleMoney ? MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(pendingSale.TotalMoneyWithBasketAndExtra ?? 0), 2) : "***");
                productLine++;

                // MakeSaleProductListWide lays out exactly the rows and summaries assembled above,
                // so any row added here without a matching productLine increment would not be
                // counted in the height.
                template = PrintTemplate.MakeSaleProductListWide(template, productInfo, 0);
                template = PrintTemplate.MakeTenantInfoWide(template, 0);
                template = PrintTemplate.MakeFlowDocumentWide(pendingSale.DocumentType, template);

                // The height grows with productLine. With the seven-row example above it is
                // SaleBaseHeight + 7 * TableRowHeight.
                DoPrintWide(printDialog, template, PrintTemplate.SaleBaseHeight + productLine * PrintTemplate.TableRowHeight, 30);
            }
            catch (Exception e)
            {
                App.log.Error("PrintUtils->PrintPendingSaleWide");
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
            }
        }

        //会员结算、充值、欠款、退款
        private static void PrintVipJsWide(Sale sale, decimal vipAccountBalance, bool isDirectly)
        {
            PrintDialog printDialog = CheckPrinter();
            if (printDialog == null)
            {
                return;
            }

            try
            {
                SaveLastPrint(sale);

                bool isZf = IsZf(sale.DocumentType);
                // Member and supplier slips share JsTemplateWide. Here the party placeholders are
                // filled with 客户 and the member's phone. RecordedTime, not CreatedTime, fills both
                // 录入 and the print time.
                string template = PrintTemplate.JsTemplateWide
                    .Replace("#{TenantName}", MakeTenantName(sale.DocumentType, true))
                    .Replace("#{VipOrSupplierInfo}", "客户:" + EscapeText(sale.VipName))
                    .Replace("#{VipOrSupplierMobilePhone}", "手机:" + EscapeText(sale.VipMobilePhone))
                    .Replace("#{CreatedTime}", "录入:" + sale.RecordedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss"))
                    .Replace("#{EmployeeInfo}", "职员:" + EscapeText(sale.EmployeeName))
                    .Replace("#{OrderCode}", "单号:" + sale.SaleCode)
                    .Replace("#{PrintTime}", "打印:" + MakePrintTime(isDirectly, sale.RecordedTime.GetValueOrDefault(), isZf, sale.RejectedTime.GetValueOrDefault()));

                // When IsBd is set, Bz starts with (补:MM-dd) taken from CreatedTime, while the
                // header shows RecordedTime. Otherwise Bz is only the description.
                ZfBzInfo zfBzInfo = new ZfBzInfo
                {
                    ZfTitle = "支付方式",
                    Zffs = sale.ZFFS,
                    Bz = (sale.IsBd ? "(补:" + sale.CreatedTime.GetValueOrDefault().ToString("MM-dd") + ")" : "") + sale.Description,
                    ZfBz = isZf ? MakeZfBz(sale.RejectedEmployeeName, sale.RejectedTime.GetValueOrDefault(), sale.RejectedDescription) : null
                };

                //结算金额与优惠金额；充值、退款为收到的金额；欠款为历史欠款；其他单据不打印
                string documentType = sale.DocumentType;
                // Types are matched by exact string code. The settlement codes fill both the paid
                // amount and the discount and call MakeJsOrderContentWide with true, where the
                // supplier form passes false.
                if (documentType == "HYJS" || documentType == "HYJSFJ" || documentType == "HYXDJS" || documentType == "HYXDJSFJ")
                {
                    zfBzInfo.Je = sale.ActualPaidMoneyAsString;
                    zfBzInfo.Yh = MathCalculateUtil.RoundAsStringWithDecimalExactly(sale.PayDiscountMoney ?? 0, 2);
                    template = PrintTemplate.MakeJsOrderContentWide(template, zfBzInfo, 0, true);
                }
                else if (documentType == "HYCZ" || documentType == "HYCZFJ" || documentType == "HYTK")
                {
                    // Recharge and refund amounts come from ReceivedMoney, and arrears from
                    // RealMoney, both without sign. Neither branch sets Yh, so it keeps whatever
                    // ZfBzInfo starts with.
                    zfBzInfo.Je = MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(sale.ReceivedMoney ?? 0), 2);
                    template = PrintTemplate.MakeCzOrderContentWide(template, zfBzInfo, 0);
                }
                else if (documentType == "HYQK" || documentType == "HYQKFJ")
                {
                    zfBzInfo.Je = MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(sale.RealMoney ?? 0), 2);
                    template = PrintTemplate.MakeCzOrderContentWide(template, zfBzInfo, 0);
                }
                else
                {
                    // Any other document type leaves without printing, but SaveLastPrint has
                    // already run for the sale.
                    return;
                }

                template = PrintTemplate.MakeTenantInfoWide(template, 0);
                template = PrintTemplate.MakeFlowDocumentWide(documentType, template);

                // Settlement slips have no item list, so the height is a fixed three rows above
                // SaleBaseHeight whatever the branch.
                DoPrintWide(printDialog, template, PrintTemplate.SaleBaseHeight + 3 * PrintTemplate.TableRowHeight, 30);
            }
            catch (Exception e)
            {
                App.log.Error("PrintUtils->PrintVipJsWide");
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
            }
        }

        //供商结算、退款、预付
        private static void PrintSupplierJsWide(Supply supplyOrder, decimal supplierAccountBalance, bool isDirectly)
        {
            PrintDialog printDialog = CheckPrinter();
            if (printDialog == null)
            {
                return;
            }

            try
            {
                SaveLastPrint(supplyOrder);

                bool isZf = IsZf(supplyOrder.DocumentType);
                // The supplier slip reuses the member template with 供商, the supplier's name and
                // phone, and SupplyCode in place of SaleCode.
                string template = PrintTemplate.JsTemplateWide
                    .Replace("#{TenantName}", MakeTenantName(supplyOrder.DocumentType, true))
                    .Replace("#{VipOrSupplierInfo}", "供商:" + EscapeText(supplyOrder.SupplierName))
                    .Replace("#{VipOrSupplierMobilePhone}", "手机:" + EscapeText(supplyOrder.SupplierMobilePhone))
                    .Replace("#{CreatedTime}", "录入:" + supplyOrder.RecordedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss"))
                    .Replace("#{EmployeeInfo}", "职员:" + EscapeText(supplyOrder.EmployeeName))
                    .Replace("#{OrderCode}", "单号:" + supplyOrder.SupplyCode)
                    .Replace("#{PrintTime}", "打印:" + MakePrintTime(isDirectly, supplyOrder.RecordedTime.GetValueOrDefault(), isZf, supplyOrder.RejectedTime.GetValueOrDefault()));

                ZfBzInfo zfBzInfo = new ZfBzInfo
                {
                    ZfTitle = "支付方式",
                    Zffs = supplyOrder.ZFFS,
                    Bz = (supplyOrder.IsBd ? "(补:" + supplyOrder.CreatedTime.GetValueOrDefault().ToString("MM-dd") + ")" : "") + supplyOrder.Description,
                    ZfBz = isZf ? MakeZfBz(supplyOrder.RejectedEmployeeName, supplyOrder.RejectedTime.GetValueOrDefault(), supplyOrder.RejectedDescription) : null
                };

                string documentType = supplyOrder.DocumentType;
                // The GS codes mirror the member ones. Settlement inserts the preformatted
                // ActualPaidMoneyAsString as it is, while refund and prepay round ActualPaidMoney
                // and drop its sign.
                if (documentType == "GSJS" || documentType == "GSJSFJ" || documentType == "GSXDJS" || documentType == "GSXDJSFJ")
                {
                    zfBzInfo.Je = supplyOrder.ActualPaidMoneyAsString;
                    zfBzInfo.Yh = MathCalculateUtil.RoundAsStringWithDecimalExactly(supplyOrder.PayDiscountMoney ?? 0, 2);
                    template = PrintTemplate.MakeJsOrderContentWide(template, zfBzInfo, 0, false);
                }
                else if (documentType == "GSTK" || documentType == "GSYF" || documentType == "GSYFFJ")
                {
                    zfBzInfo.Je = MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(supplyOrder.ActualPaidMoney ?? 0), 2);
                    template = PrintTemplate.MakeCzOrderContentWide(template, zfBzInfo, 0);
                }
                else
                {
                    // Unlisted types return after SaveLastPrint has run, as in the member form.
                    return;
                }

                template = PrintTemplate.MakeTenantInfoWide(template, 0);
                template = PrintTemplate.MakeFlowDocumentWide(documentType, template);

                DoPrintWide(printDialog, template, PrintTemplate.SaleBaseHeight + 3 * PrintTemplate.TableRowHeight, 30);
            }
            catch (Exception e)
            {
                App.log.Error("PrintUtils->PrintSupplierJsWide");
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
            }
        }

        //进货单
        private static void PrintSupplyWide(Supply supply, decimal supplierAccountBalance, bool isDirectly)
        {
            PrintDialog printDialog = CheckPrinter();
            if (printDialog == null)
            {
                return;
            }

            try
            {
                SaveLastPrint(supply);

                bool isZf = IsZf(supply.DocumentType);
                // #{BatchNo} is filled with the car number, or becomes empty when CarNo is null or
                // whitespace, so no bare 车号: label is printed.
                string template = PrintTemplate.SupplyTemplateWide
                    .Replace("#{TenantName}", MakeTenantName(supply.DocumentType, true))
                    .Replace("#{SupplierInfo}", "供商:" + EscapeText(supply.SupplierName))
                    .Replace("#{BatchNo}", string.IsNullOrWhiteSpace(supply.CarNo) ? "" : "车号:" + EscapeText(supply.CarNo))
                    .Replace("#{CreatedTime}", "录入:" + supply.RecordedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss"))
                    .Replace("#{EmployeeInfo}", "职员:" + EscapeText(supply.EmployeeName))
                    .Replace("#{OrderCode}", "单号:" + supply.SupplyCode)
                    .Replace("#{PrintTime}", "打印:" + MakePrintTime(isDirectly, supply.RecordedTime.GetValueOrDefault(), isZf, supply.RejectedTime.GetValueOrDefault()));

                // Only the note and void remark go into ZfBzInfo here, because the payment method
                // is appended to the summary line instead.
                ProductInfo productInfo = new ProductInfo
                {
                    ZfBzInfo = new ZfBzInfo
                    {
                        Bz = (supply.IsBd ? "(补:" + supply.CreatedTime.GetValueOrDefault().ToString("MM-dd") + ")" : "") + supply.Description,
                        ZfBz = isZf ? MakeZfBz(supply.RejectedEmployeeName, supply.RejectedTime.GetValueOrDefault(), supply.RejectedDescription) : null
                    }
                };

                //按件进货的写件数（有重量再写重量），按重量进货的件数栏写 "/"
                foreach (SupplyProduct p in supply.ProductList)
                {
                    // Only SupplyMode 2 prints a count, and its weight cell shows / when the
                    // weight is zero. Any other mode prints / for the count and always prints the
                    // weight, even 0. For example, mode 2 with count 5 and weight 0 gives 5 and /,
                    // while another mode with weight 12.5 gives / and 12.5.
                    decimal weight = Math.Abs(p.SupplyWeight ?? 0);
                    productInfo.PrintProductList.Add(new PrintProduct
                    {
                        ProductName = p.ProductName,
                        ProductCount = p.SupplyMode == 2 ? MathCalculateUtil.ToString(Math.Abs(p.ProductCount ?? 0), "0.##") : "/",
                        ProductWeight = p.SupplyMode == 2 && weight == 0 ? "/" : MathCalculateUtil.ToString(weight, "0.##"),
                        UnitPrice = MathCalculateUtil.RoundAsStringWithDecimalExactly(p.SupplyPrice ?? 0, 2),
                        TotalMoney = MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(p.SupplyMoney ?? 0), 2)
                    });
                }

                //件数 重量 金额，有抹零时写实付、抹零，最后是支付方式
                string summaryInfo = "";
                // Count and weight are added only when non-zero, each followed by a space, so the
                // line may start directly with 金额. For example, count 10, weight 0 and money 300
                // give 件数:10 金额:300.00.
                if ((supply.TotalCount ?? 0) != 0)
                {
                    summaryInfo += "件数:" + MathCalculateUtil.ToString(Math.Abs(supply.TotalCount ?? 0), "0.##") + " ";
                }
                if ((supply.TotalWeight ?? 0) != 0)
                {
                    summaryInfo += "重量:" + MathCalculateUtil.ToString(Math.Abs(supply.TotalWeight ?? 0), "0.##") + " ";
                }
                summaryInfo += "金额:" + MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(supply.TotalMoney ?? 0), 2);
                // 实付 and 抹零 appear only for a positive MlMoney. A zero or negative value leaves
                // them out.
                if ((supply.MlMoney ?? 0) > 0)
                {
                    summaryInfo += " 实付:" + MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(supply.RealMoney ?? 0), 2)
                                   + " 抹零:" + MathCalculateUtil.RoundAsStringWithDecimalExactly(supply.MlMoney ?? 0, 2);
                }
                // The payment method always closes the summary line, whether or not the other
                // parts appeared.
                productInfo.SummaryInfo = summaryInfo + " 支付方式:" + supply.ZFFS;

                // MakeSupplyProductListWide receives exactly one row per SupplyProduct, which is
                // why the height can be derived from ProductList.Count plus one summary row.
                template = PrintTemplate.MakeSupplyProductListWide(template, productInfo, 0);
                template = PrintTemplate.MakeTenantInfoWide(template, 0);
                template = PrintTemplate.MakeFlowDocumentWide(supply.DocumentType, template);

                //商品行加合计行
                DoPrintWide(printDialog, template, PrintTemplate.SaleBaseHeight + (supply.ProductList.Count + 1) * PrintTemplate.TableRowHeight, 30);
            }
            catch (Exception e)
            {
                App.log.Error("PrintUtils->PrintSupplyWide");
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
            }
        }

        //盘点单
        private static void PrintInventoryWide(Inventory inventory, bool isDirectly)
        {
            PrintDialog printDialog = CheckPrinter();
            if (printDialog == null)
            {
                return;
            }

            try
            {
                SaveLastPrint(inventory);

                // As in the order form, the tenant name and the flow document are keyed to a fixed
                // code, here PD. The title and content builders read the inventory directly.
                string template = PrintTemplate.InventoryTemplateWide.Replace("#{TenantName}", MakeTenantName(DocumentTypeEnum.PD.Code, true));
                template = PrintTemplate.MakeInventoryTitle(template, inventory, isDirectly);
                // The height uses InventoryBaseHeight rather than SaleBaseHeight, with a floor of
                // four rows. Two products still reserve 4 * TableRowHeight, while ten reserve 10.
                template = PrintTemplate.MakeInventoryContentWide(template, inventory, 0);
                template = PrintTemplate.MakeTenantInfoWide(template, 0);
                template = PrintTemplate.MakeFlowDocumentWide(DocumentTypeEnum.PD.Code, template);

                //明细至少 4 行（不足时补空行）
                DoPrintWide(printDialog, template, PrintTemplate.InventoryBaseHeight + Math.Max(4, inventory.ProductList.Count) * PrintTemplate.TableRowHeight, 30);
            }
            catch (Exception e)
            {
                App.log.Error("PrintUtils->PrintInventoryWide");
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
            }
        }

        //收支单
        private static void PrintSzWide(SzOrder szOrder, bool isDirectly)
        {
            PrintDialog printDialog = CheckPrinter();
            if (printDialog == null)
            {
                return;
            }

            try
            {
                SaveLastPrint(szOrder);

                // The income/expense slip has no party fields. IsZf is evaluated inline only for
                // the print time, and the body is left entirely to MakeSzOrderContentWide.
                string template = PrintTemplate.SzTemplateWide
                    .Replace("#{TenantName}", MakeTenantName(szOrder.DocumentType, true))
                    .Replace("#{EmployeeInfo}", "职员:" + EscapeText(szOrder.EmployeeName))
                    .Replace("#{CreatedTime}", "录入:" + szOrder.RecordedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss"))
                    .Replace("#{OrderCode}", "单号:" + szOrder.SzCode)
                    .Replace("#{PrintTime}", "打印:" + MakePrintTime(isDirectly, szOrder.RecordedTime.GetValueOrDefault(), IsZf(szOrder.DocumentType), szOrder.RejectedTime.GetValueOrDefault()));
                template = PrintTemplate.MakeSzOrderContentWide(template, szOrder, 0);
                template = PrintTemplate.MakeTenantInfoWide(template, 0);
                template = PrintTemplate.MakeFlowDocumentWide(szOrder.DocumentType, template);

                // The height is fixed at three rows above SaleBaseHeight, like the settlement
                // slips, whatever MakeSzOrderContentWide puts in the body.
                DoPrintWide(printDialog, template, PrintTemplate.SaleBaseHeight + 3 * PrintTemplate.TableRowHeight, 30);
            }
            catch (Exception e)
            {
                App.log.Error("PrintUtils->PrintSzWide");
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
            }
        }
    }
}
