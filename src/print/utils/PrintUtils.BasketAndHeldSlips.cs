/*
 * Builds markup for printed slips from a crate (basket) document and from a held sale, then sends
 * it to a printer. The public entry points read the print_ticket_mode setting. With "w" they queue
 * the wide printers on a pool thread. Otherwise the narrow printers run on a pool thread when
 * neither template image source exists, and on the caller's thread when one does. Each narrow
 * printer gets a print dialog from CheckPrinter, records the entity with SaveLastPrint, and fills
 * a copy of PrintTemplate.SaleTemplate by replacing its #{...} section placeholders one at a time.
 * MakeTenantInfo, MakeFlowDocument and DoPrint then produce the page, and any exception is logged
 * and swallowed.
 */
using BririRia.app;
using BririRia.print.model;
using BririRia.tenant.model;
using BririRia.sale.model;
using BririRia.basket.model;
using System.Collections.Generic;
using BririRia.product.model;
using BririRia.common.utils;
using BririRia.vip.model;
using System.Printing;
using System;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using System.Windows.Xps.Packaging;
using BririRia.pending.model;

namespace BririRia.print.utils
{   
    /// <summary>
    /// 打印工具类
    /// </summary>
    public static partial class PrintUtils
    {
        /// <summary>
        /// 打印销售单
        /// </summary>
        /// <param name="sale">销售单实体</param>
        /// <param name="vipAccountBalance">拥有vip时，vip的账户余额</param>
        /// <param name="isDirectly">是否直接打印，否则用左右键切换之后打印</param>
        public static void PrintSale(Sale sale, decimal vipAccountBalance, bool isDirectly)
        {
            // The wide mode returns right after queuing the job, so the template-image check below
            // applies only to the narrow layout, and the caller is not told when printing ends.
            if (PrintConfig.Get("print_ticket_mode") == "w")
            {
                Task.Run(() => PrintSaleWide(sale, vipAccountBalance, isDirectly));
                return;
            }

            // Printing moves off the calling thread only when both image sources are absent. If
            // either exists, the narrow print runs synchronously and the caller waits until
            // DoPrint returns.
            if (PrintTemplate.WmImageSource() == null && PrintTemplate.SkImageSource() == null)
            {
                Task.Run(() => PrintSaleSync(sale, vipAccountBalance, isDirectly));
            }
            else
            {
                PrintSaleSync(sale, vipAccountBalance, isDirectly);                
            }
        }

        /// <summary>
        /// 打印退货单
        /// </summary>
        /// <param name="basket">退货单实体</param>
        /// <param name="vipAccountBalance">拥有vip时，vip的账户余额</param>
        /// <param name="isDirectly">是否直接打印，否则用左右键切换之后打印</param>
        public static void PrintBasket(Basket basket, decimal vipAccountBalance, bool isDirectly)
        {
            // Uses the same dispatch as PrintSale, so a change to the mode or thread rules should
            // be made in both entry points.
            if (PrintConfig.Get("print_ticket_mode") == "w")
            {
                Task.Run(() => PrintBasketWide(basket, vipAccountBalance, isDirectly));
                return;
            }


            // With a template image present, the call stays on the caller's thread and blocks
            // until the whole slip is built and sent.
            if (PrintTemplate.WmImageSource() == null && PrintTemplate.SkImageSource() == null)
            {
                Task.Run(() => PrintBasketSync(basket, vipAccountBalance, isDirectly));
            }
            else
            {
                PrintBasketSync(basket, vipAccountBalance, isDirectly);                
            }
        }       

        

        /// <summary>
        /// 打印退货单-竖屏
        /// </summary>
        /// <param name="basket">退货单实体</param>
        /// <param name="vipAccountBalance">拥有vip时，vip的账户余额</param>
        /// <param name="isDirectly">是否直接打印，否则用左右键切换之后打印</param>
        private static void PrintBasketSync(Basket basket, decimal vipAccountBalance, bool isDirectly)
        {
            try
            {
                // A null dialog means no usable printer, so the method quits before anything is
                // recorded or built.
                PrintDialog localPrintDialog = CheckPrinter();
                if (localPrintDialog == null)
                {
                    return;
                }

                // The entity is recorded only after a printer is confirmed, so a failed printer
                // check leaves the previous last-print entry untouched.
                SaveLastPrint(basket);

                // The sale template is reused for crate slips, and the sections that belong only
                // to sales are blanked further down.
                var template = PrintTemplate.SaleTemplate;

                // The inserted paragraph carries its own #{FontSizeTitle} placeholder, which this
                // method never replaces and leaves for a later step to fill.
                template = template.Replace("#{TenantName}", "<Paragraph TextAlignment='Center' FontSize='#{FontSizeTitle}'>" + MakeTenantName(basket.DocumentType, true) + "</Paragraph>");
               
                // A VIP code of "0000" marks a document without a customer. That one flag controls
                // both the 客户 header line and the 应收欠款 section below.
                var haveVip = basket.VipCode != "0000";
                // Text typed by users passes through EscapeText before it is spliced into the
                // markup. A null RecordedTime prints as the DateTime default, 0001-01-01 00:00:00.
                var header = "<Paragraph Margin='0 5 0 0' TextAlignment='Left'>时间:" + basket.RecordedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss")
                             + "<LineBreak/>单号:" + basket.BasketCode
                             + "<LineBreak/>职员:" + EscapeText(basket.EmployeeName)
                             + (haveVip ? "<LineBreak/>客户:" + EscapeText(basket.VipName) : "")
                             + "</Paragraph>";
                template = template.Replace("#{Header}", header);

                // productStr is reused as a scratch buffer for three sections in turn: crate
                // lines, then VIP debt, then remarks and void details.
                var productStr = "";
                PrintConfig.IsPrintItem("print_horizontal");

                //模拟打印退筐|押筐
                var printBasketByParent = "押筐";
                var printBasketByChild = "金额";
                // For the three document types listed, the crate total is labelled 来筐 instead of
                // 押筐; every other type keeps the default.
                if(basket.DocumentType == "XTTY" || 
                    basket.DocumentType == "TY" || basket.DocumentType == "TYFJ")
                {
                    printBasketByParent = "来筐";
                }
                

                //2018.09.29 出门证中退货商品拆分多行打印
                {
                    // Each item adds a 金额 line followed by a large-font count×price=money run
                    // built from absolute values. Return documents with negative figures therefore
                    // still print positive numbers: count -3, price 5, money -15 prints as 3×5=15,
                    // with price and money rounded to two places.
                    foreach (BasketItem item in basket.BasketItemList)
                    {
                        // A line break is added only between items, never before the first one.
                        if (!String.IsNullOrWhiteSpace(productStr))
                        {
                            productStr += "<LineBreak/>";
                        }
                        productStr += printBasketByChild +
                        ":<LineBreak/>" + PrintTemplate.WrapperByLargeFontSizeRun(Math.Abs(item.BasketCount.GetValueOrDefault()) + "×" + MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(item.UnitBasketPrice.GetValueOrDefault()), 2) + "=" + MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(item.BasketMoney.GetValueOrDefault()), 2));
                    }

                    // An empty item list leaves productStr blank, so neither the item paragraph
                    // nor the total paragraph is produced and #{BasketInfo} is cleared.
                    if (!String.IsNullOrWhiteSpace(productStr))
                    {
                        // Items get their own top-bordered paragraph. A second paragraph follows
                        // with the absolute total count, the absolute total money and the payment
                        // method string.
                        productStr = "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>" + productStr + "</Paragraph>";

                        //打印押筐信息
                        productStr += "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>"
                                      + printBasketByParent + ":" + PrintTemplate.WrapperByLargeFontSizeRun(Convert.ToString(Math.Abs(basket.TotalCount.GetValueOrDefault())))
                                      + "<LineBreak/>" + printBasketByChild + ":" + PrintTemplate.WrapperByLargeFontSizeRun(MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(basket.TotalMoney.GetValueOrDefault()), 2))
                                      + "<LineBreak/>支付方式:" + basket.ZFFS
                                      + "</Paragraph>";
                    }
                }

                // The product, extra, ZC, pay and summary sections are sales-only, so they are
                // blanked here; skipping any of these replacements would leave the literal
                // placeholder in the markup.
                template = template.Replace("#{Product}", "");

                template = template.Replace("#{ExtraInfo}", "");

                template = template.Replace("#{ZcInfo}", "");

                template = template.Replace("#{PayInfo}", "");

                template = template.Replace("#{Summary}", "");
                

                // The crate section carries everything built above, or nothing when the document
                // has no items.
                template = template.Replace("#{BasketInfo}", productStr);  
               

                if (haveVip)
                {                    
                    // The balance is negated before formatting. A VIP balance of -120.5 prints as
                    // 应收欠款:120.5 rounded to two places, and a positive balance prints as a
                    // negative debt.
                    productStr = "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>应收欠款:" + MathCalculateUtil.RoundAsStringWithDecimalExactly(-vipAccountBalance, 2) ;                    
                    productStr += "</Paragraph>";
                    template = template.Replace("#{VipInfo}", productStr);
                }
                else
                {
                    // Without a VIP the section is removed instead of showing a zero debt.
                    template = template.Replace("#{VipInfo}", "");
                }

                // The buffer is reset so the remarks block starts fresh; the VIP markup is already
                // inside the template.
                productStr = "";
                {
                    // Whichever part adds text first, remark or void, writes the opening paragraph
                    // tag. The closing tag below is written only when something was added, which
                    // keeps the markup balanced.
                    var description = EscapeText(basket.Description);
                    if (!String.IsNullOrWhiteSpace(description))
                    {
                        productStr += "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>备注:" + description;
                    }

                    // IsZf decides from the document type whether void details are printed; they
                    // follow any remark inside the same paragraph.
                    if (IsZf(basket.DocumentType))
                    {
                        if (productStr == "")
                        {
                            productStr += "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>作废:";
                        }
                        else
                        {
                            productStr += "<LineBreak/>作废:";
                        }

                        // The format is (employee MM-dd HH:mm)reason. A missing RejectedTime
                        // prints as 01-01 00:00.
                        productStr += "(" + EscapeText(basket.RejectedEmployeeName) +
                            " " + basket.RejectedTime.GetValueOrDefault().ToString("MM-dd HH:mm") + ")" + EscapeText(basket.RejectedDescription);
                    }

                    if (productStr != "")
                    {
                        productStr += "</Paragraph>";
                    }

                    // With neither a remark nor a void, the empty string removes the section
                    // entirely.
                    template = template.Replace("#{Description}", productStr);

                    // Tenant details are merged only after every section placeholder has been
                    // replaced.
                    template = PrintTemplate.MakeTenantInfo(template, true);

                    // The finished markup becomes a flow document built for this document type and
                    // is sent through the dialog obtained at the start.
                    DoPrint(localPrintDialog, PrintTemplate.MakeFlowDocument(basket.DocumentType, template, true));
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so callers, including pool-thread runs, never
                // receive an exception from here.
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
            }
        }

        /// <summary>
        /// 打印挂单-竖屏
        /// </summary>
        /// <param name="pendingSale">挂单实体</param>
        /// <param name="isDirectly">是否直接打印，否则用左右键切换之后打印</param>
        private static void PrintPendingSaleSync(PendingSale pendingSale, bool isDirectly)
        {
            try
            {
                // As with crate slips, a missing printer ends the call before the held sale is
                // recorded.
                PrintDialog localPrintDialog = CheckPrinter();
                if (localPrintDialog == null)
                {
                    return;
                }

                SaveLastPrint(pendingSale);

                var template = PrintTemplate.SaleTemplate;

                // This is the same title paragraph as crate slips, and its #{FontSizeTitle} is
                // again left for a later step.
                template = template.Replace("#{TenantName}", "<Paragraph TextAlignment='Center' FontSize='#{FontSizeTitle}'>" + MakeTenantName(pendingSale.DocumentType, true) + "</Paragraph>");
                             
                // Unlike crate slips, the 客户 line is always printed, with no VIP check.
                var header = "<Paragraph Margin='0 5 0 0' TextAlignment='Left'>时间:" + pendingSale.CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss")
                            + "<LineBreak/>单号:" + pendingSale.SaleCode
                            + "<LineBreak/>职员:" + EscapeText(pendingSale.EmployeeName)
                            + "<LineBreak/>客户:" + EscapeText(pendingSale.VipName)
                            + "</Paragraph>";
                template = template.Replace("#{Header}", header);

                var productStr = "";
                // printHorizontal is true when the print_horizontal item is off, and it selects
                // the stacked-paragraph layout. When the item is on, the four-column table branch
                // runs instead.
                bool printHorizontal = !PrintConfig.IsPrintItem("print_horizontal");
                // The three switches mask count, unit price and money with *** when turned off.
                // The count switch also masks weights and peel figures and stops the package
                // totals from growing.
                bool printSaleCount = PrintConfig.IsPrintItem("print_sale_count");
                bool printSalePrice = PrintConfig.IsPrintItem("print_sale_price");
                bool printSaleMoney = PrintConfig.IsPrintItem("print_sale_money");

                // Extra-charge and crate lines are gathered per product in both layouts and placed
                // in their own sections after the product list.
                var extraInfo = "";
                var basketInfo = "";
                var extraName = EscapeText(TenantConfig.GetExtraName());
                // These totals add up the unpack quantities of unpacked items, split by package or
                // by weight. They grow only while counts are printable, which is the only case in
                // which the summary reads them.
                decimal totalPackageCount = 0;
                decimal totalPackageWeight = 0;

                if (printHorizontal)
                {
                    //2018.09.29 出门证中商品拆分多行打印
                     
                    var flag = 0;
                    // flag is the zero-based index of the current product. The first paragraph
                    // gets the top border, and a thin rule follows every product except the last,
                    // so three products give rules after the first and second.
                    var productListCount = pendingSale.ProductList.Count;
                    foreach (var p in pendingSale.ProductList)
                    {
                        //杂项+押筐
                        if (p.ExtraCount.GetValueOrDefault() != 0)
                        {
                            if (!String.IsNullOrWhiteSpace(extraInfo))
                            {
                                extraInfo += "<LineBreak/>";
                            }

                            extraInfo += extraName + "(" + EscapeText(p.ProductName) + "):<LineBreak/>" + PrintTemplate.WrapperByLargeFontSizeRun(Math.Abs(p.ExtraCount.GetValueOrDefault()) + "×" + MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(p.ExtraPrice.GetValueOrDefault()), 2) + "=" + MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(p.ExtraMoney.GetValueOrDefault()), 2));
                        }

                        // A crate line appears only for a non-zero crate count and always uses the
                        // fixed 押筐 label.
                        if (p.BasketCount.GetValueOrDefault() != 0)
                        {
                            if (!String.IsNullOrWhiteSpace(basketInfo))
                            {
                                basketInfo += "<LineBreak/>";
                            }

                            basketInfo += "押筐(" + EscapeText(p.ProductName) + "):<LineBreak/>" + PrintTemplate.WrapperByLargeFontSizeRun(Math.Abs(p.BasketCount.GetValueOrDefault()) + "×" + MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(p.UnitBasketPrice.GetValueOrDefault()), 2) + "=" + MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(p.BasketMoney.GetValueOrDefault()), 2));
                        }


                        if (flag == 0)
                        {
                            productStr += "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>";
                        }
                        else
                        {
                            productStr += "<Paragraph Padding='0 5 0 0' TextAlignment='Left'>";
                        }

                        // Counts start masked. They stay *** when counting is allowed but the
                        // product has neither count nor weight above zero.
                        var productCountDesc = "***";
                        if (printSaleCount)
                        {
                            // Unpacked items print 拆 with the unpack quantity. Package unpacks use
                            // 件 and add to totalPackageCount, and weight unpacks use the tenant
                            // weight unit and add to totalPackageWeight. Any other unpack keeps 件
                            // without touching either total.
                            if (p.IsUnpack)
                            {
                                var productUnitDesc = "件";
                                if (p.UnpackByPackage)
                                {
                                    totalPackageCount += p.UnpackCount.GetValueOrDefault();
                                }
                                else if (p.UnpackByWeight)
                                {
                                    productUnitDesc = TenantConfig.GetProductWeightUnit();
                                    totalPackageWeight += p.UnpackCount.GetValueOrDefault();
                                }
                                productCountDesc = "拆" + MathCalculateUtil.ToString(p.UnpackCount, "0.##") + productUnitDesc;

                            }
                            else
                            {
                                decimal productCount = Math.Abs(p.ProductCount.GetValueOrDefault());
                                decimal productWeight = Math.Abs(p.ProductWeight.GetValueOrDefault());

                                // Count and weight are compared as absolute values. With both
                                // present, this layout prints both with units, for example 2件/15.5
                                // followed by the weight unit.
                                if (productCount > 0 && productWeight > 0)
                                {
                                    productCountDesc = MathCalculateUtil.ToString(productCount, "0.##") + "件/" + MathCalculateUtil.ToString(productWeight, "0.##") + TenantConfig.GetProductWeightUnit();
                                }
                                else if (productCount > 0)
                                {
                                    productCountDesc = MathCalculateUtil.ToString(productCount, "0.##") + "件";
                                }
                                else if (productWeight > 0)
                                {
                                    productCountDesc = MathCalculateUtil.ToString(productWeight, "0.##") + TenantConfig.GetProductWeightUnit();
                                }
                            }
                        }
                        else if (p.IsUnpack)
                        {
                            // When counts are hidden, an unpacked item still shows the 拆 marker.
                            productCountDesc = "拆***";
                        }
                        else
                        {
                            productCountDesc = "***";
                        }

                        var productPrice = "***";
                        if (printSalePrice)
                        {
                            // Unit price is printed signed, unlike money, which uses its absolute
                            // value.
                            productPrice = MathCalculateUtil.RoundAsStringWithDecimalExactly(p.PriceAfterDiscount.GetValueOrDefault(), 2);
                        }

                        var productSaleMoney = "***";
                        if (printSaleMoney)
                        {
                            productSaleMoney = PrintTemplate.WrapperByLargeFontSizeRun(MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(p.SaleMoney.GetValueOrDefault()), 2));
                        }

                        productStr += EscapeText(p.ProductName) ;
                        // PeelFlag 1 adds gross and tare weights after the name. Gross is the
                        // absolute sum of peel and net weight, so peel 1.2 and weight 10 print
                        // 毛重:11.2 皮重:1.2.
                        if (p.PeelFlag == 1)
                        {
                            productStr += " 毛重:" + (printSaleCount ? MathCalculateUtil.ToString(Math.Abs((p.PeelWeight.GetValueOrDefault() + p.ProductWeight.GetValueOrDefault())), "0.##") : "***")
                                        + " 皮重:" + (printSaleCount ? MathCalculateUtil.ToString(Math.Abs(p.PeelWeight.GetValueOrDefault()), "0.##") : "***");
                        }
                        productStr += "<LineBreak/>数量:" + productCountDesc
                                + "<LineBreak/>单价:" + productPrice
                                + "<LineBreak/>金额:" + productSaleMoney;

                        productStr += "</Paragraph>";
                        

                        // The thin rule paragraph uses #{HalfMargin}, another placeholder that
                        // this method leaves unresolved.
                        if (flag != productListCount - 1)
                        {
                            productStr += "<Paragraph BorderBrush='#666' FontSize='1' BorderThickness='0 0 0 1' Padding='0 5 0 0' Margin='#{HalfMargin}'/>";
                        }

                        flag++;
                    }
                }
                else
                {
                    // Table rows are collected first and wrapped with the bold header row after
                    // the loop.
                    var strtr = "";                 

                    foreach (var p in pendingSale.ProductList)
                    {
                        if (p.ExtraCount.GetValueOrDefault() != 0)
                        {
                            if (!String.IsNullOrWhiteSpace(extraInfo))
                            {
                                extraInfo += "<LineBreak/>";
                            }

                            // The table layout builds the same extra and crate text as the stacked
                            // layout, but on one line and without the large-font run.
                            extraInfo += extraName + "(" + EscapeText(p.ProductName) +
                                    "):" + Math.Abs(p.ExtraCount.GetValueOrDefault()) + "×" + MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(p.ExtraPrice.GetValueOrDefault()), 2) + "=" + MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(p.ExtraMoney.GetValueOrDefault()), 2);                         
                        }

                        if (p.BasketCount.GetValueOrDefault() != 0)
                        {
                            if (!String.IsNullOrWhiteSpace(basketInfo))
                            {
                                basketInfo += "<LineBreak/>";
                            }

                            basketInfo += "押筐(" + EscapeText(p.ProductName) + "):" +  Math.Abs(p.BasketCount.GetValueOrDefault()) + "×" 
                                + MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(p.UnitBasketPrice.GetValueOrDefault()), 2) + "=" 
                                + MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(p.BasketMoney.GetValueOrDefault()), 2);
                        }

                        var productCountDesc = "***";
                        if (printSaleCount)
                        {
                            if (p.IsUnpack)
                            {
                                var productUnitDesc = "件";
                                if (p.UnpackByPackage)
                                {
                                    totalPackageCount += p.UnpackCount.GetValueOrDefault();
                                }
                                else if (p.UnpackByWeight)
                                {
                                    productUnitDesc = TenantConfig.GetProductWeightUnit();
                                    totalPackageWeight += p.UnpackCount.GetValueOrDefault();
                                }
                                productCountDesc = "拆" + MathCalculateUtil.ToString(p.UnpackCount, "0.##") + productUnitDesc;
                            }
                            else
                            {                                                                        
                                decimal productCount = Math.Abs(p.ProductCount.GetValueOrDefault());
                                decimal productWeight = Math.Abs(p.ProductWeight.GetValueOrDefault());

                                // In the table, count and weight are joined by a slash without
                                // units, for example 2/15.5, while a single value keeps its unit.
                                if (productCount > 0 && productWeight > 0)
                                {
                                    productCountDesc = MathCalculateUtil.ToString(productCount, "0.##") + "/" + MathCalculateUtil.ToString(productWeight, "0.##");
                                }
                                else if (productCount > 0)
                                {
                                    productCountDesc = MathCalculateUtil.ToString(productCount, "0.##") + "件";
                                }
                                else if (productWeight > 0)
                                {
                                    productCountDesc = MathCalculateUtil.ToString(productWeight, "0.##") + TenantConfig.GetProductWeightUnit();
                                }
                            }
                        }
                        else if (p.IsUnpack)
                        {
                            productCountDesc = "拆***";
                        }
                        else
                        {
                            productCountDesc = "***";
                        }

                        var productPrice = "***";
                        if (printSalePrice)
                        {
                            productPrice = MathCalculateUtil.RoundAsStringWithDecimalExactly(p.PriceAfterDiscount.GetValueOrDefault(), 2);
                        }

                        var productSaleMoney = "***";
                        if (printSaleMoney)
                        {
                            // Money cells are plain text here; only the stacked layout enlarges
                            // per-item money.
                            productSaleMoney = MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(p.SaleMoney.GetValueOrDefault()), 2);
                        }
                        // Items weighed with tare take two rows. The first holds the name and peel
                        // figures spanning all four columns, and the second holds count (spanning
                        // two columns), price and money.
                        if (p.PeelFlag == 1)
                        {
                            var peelDesc = " 毛重:" + (printSaleCount ? MathCalculateUtil.ToString(Math.Abs((p.PeelWeight.GetValueOrDefault() + p.ProductWeight.GetValueOrDefault())), "0.##") : "***")
                                + " 皮重:" + (printSaleCount ? MathCalculateUtil.ToString(Math.Abs(p.PeelWeight.GetValueOrDefault()), "0.##") : "***");

                            strtr += "<TableRow>\n" +
                    "                                <TableCell ColumnSpan='4'>\n" +
                    "                                    <Paragraph TextAlignment='Left'>" + EscapeText(p.ProductName) + peelDesc + "</Paragraph>\n" +
                    "                                </TableCell>\n" +
                    "                            </TableRow>\n";

                            strtr += "<TableRow>\n" +
                    "                                <TableCell ColumnSpan='2'>\n" +
                    "                                    <Paragraph TextAlignment='Right'>" + productCountDesc + "</Paragraph>\n" +
                    "                                </TableCell>\n" +
                    "                                <TableCell >\n" +
                    "                                    <Paragraph TextAlignment='Right'>" + productPrice + "</Paragraph>\n" +
                    "                                </TableCell>\n" +
                    "                                <TableCell >\n" +
                    "                                    <Paragraph TextAlignment='Right'>" + productSaleMoney + "</Paragraph>\n" +
                    "                                </TableCell>\n" +
                    "                            </TableRow>\n";
                        }
                        else
                        {
                            // Every other item takes a single four-cell row.
                            strtr += "<TableRow>\n" +
                    "                                <TableCell>\n" +
                    "                                    <Paragraph TextAlignment='Left'>" + EscapeText(p.ProductName) + "</Paragraph>\n" +
                    "                                </TableCell>\n" +
                    "                                <TableCell>\n" +
                    "                                    <Paragraph TextAlignment='Right'>" + productCountDesc + "</Paragraph>\n" +
                    "                                </TableCell>\n" +
                    "                                <TableCell >\n" +
                    "                                    <Paragraph TextAlignment='Right'>" + productPrice + "</Paragraph>\n" +
                    "                                </TableCell>\n" +
                    "                                <TableCell >\n" +
                    "                                    <Paragraph TextAlignment='Right'>" + productSaleMoney + "</Paragraph>\n" +
                    "                                </TableCell>\n" +
                    "                            </TableRow>\n";

                        }
                    }

                    // Column widths come from #{Cw1} to #{Cw4}, which are resolved later. With an
                    // empty product list, only the bold header row is printed.
                    productStr += "" +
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
                    "            </TableRow>\n" +
                    strtr +
                    "        </TableRowGroup>\n" +
                    "    </Table>";
                }

                // Either layout's markup fills #{Product`; in the stacked layout an empty list
                // yields an empty string.
                template = template.Replace("#{Product}", productStr);

                // The extra and crate sections get a bordered paragraph only when at least one
                // product contributed a line.
                if (!String.IsNullOrWhiteSpace(extraInfo))
                {
                    template = template.Replace("#{ExtraInfo}", "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>" + extraInfo + "</Paragraph>");
                }
                else
                {
                    template = template.Replace("#{ExtraInfo}", "");
                }

                if (!String.IsNullOrWhiteSpace(basketInfo))
                {
                    template = template.Replace("#{BasketInfo}", "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>" + basketInfo + "</Paragraph>");
                }
                else
                {
                    template = template.Replace("#{BasketInfo}", "");
                }

                var summary = "";
                var totalWeightDesc = "";
                //汇总信息
                {
                    // totalCount joins the sale's product count with the unpacked package total in
                    // brackets. With no counted products but 3 packages it reads 0(3); with
                    // neither it stays empty and the 件数 label is skipped.
                    var totalCount = "";
                    if (printSaleCount)
                    {
                        totalCount = "";                       
                        var productCount = pendingSale.ProductCount.GetValueOrDefault();
                        var productWeight = pendingSale.ProductWeight.GetValueOrDefault();

                        if (productCount > 0)
                        {
                            totalCount += MathCalculateUtil.ToString(productCount, "0.##");
                        }
                        if (totalPackageCount > 0)
                        {
                            if (String.IsNullOrWhiteSpace(totalCount))
                            {
                                totalCount += "0";
                            }
                            totalCount += "(" + MathCalculateUtil.ToString(totalPackageCount, "0.##") + ")";
                        }
                        // Weight sums the sale's product weight and the unpacked weight, so 12.5
                        // plus 2 prints 14.5. When both are zero, the 重量 label is left out.
                        if (productWeight > 0 || totalPackageWeight > 0)
                        {
                            totalWeightDesc += MathCalculateUtil.ToString(productWeight + totalPackageWeight, "0.##");
                        }
                    }
                    else
                    {
                        totalCount = "***";
                        totalWeightDesc = "***";
                    }

                    var saleTotalMoney = "***";
                    if (printSaleMoney)
                    {
                        saleTotalMoney = MathCalculateUtil.RoundAsStringWithDecimalExactly(pendingSale.SaleMoney.GetValueOrDefault(), 2);
                    }
                    summary = "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>";
                        
                    if (!String.IsNullOrWhiteSpace(totalCount))
                    {
                        summary += "件数:" + totalCount + " ";                        
                    }
                    if (!String.IsNullOrWhiteSpace(totalWeightDesc))
                    {
                        summary += "重量:" + totalWeightDesc;
                    }
                    summary += "<LineBreak/>金额:";
                    // When a grand total follows (ShowPeelOrBasketOrExtra) or money is masked, the
                    // sale money stays plain so only one figure is enlarged. Otherwise it gets the
                    // large font.
                    if (pendingSale.ShowPeelOrBasketOrExtra || saleTotalMoney == "***")
                    {
                        summary += saleTotalMoney;
                    }
                    else
                    {
                        summary += PrintTemplate.WrapperByLargeFontSizeRun(saleTotalMoney);
                    }



                    // Gross and tare totals appear only when PeelTotalCount is non-zero. Gross is
                    // the absolute sum of the total peel weight and the product weight.
                    if (pendingSale.PeelTotalCount.GetValueOrDefault() != 0)
                    {
                        summary += "<LineBreak/>毛重:";
                        if (printSaleCount)
                        {
                            summary += MathCalculateUtil.ToString(Math.Abs(pendingSale.PeelTotalWeight.GetValueOrDefault() + pendingSale.ProductWeight.GetValueOrDefault()), "0.##");
                        }
                        else
                        {
                            summary += "***";
                        }
                        summary +=  " 皮重:";
                        if (printSaleCount)
                        {
                            summary += MathCalculateUtil.ToString(Math.Abs(pendingSale.PeelTotalWeight.GetValueOrDefault()), "0.##") ;
                        }
                        else
                        {
                            summary += "***";
                        }
                      
                    }
                    summary += "</Paragraph>";

                    // The extra and crate totals come from the sale's own totals, not from summing
                    // the printed lines. Each appears only when its matching section has at least
                    // one line.
                    var extraAndBasket = "";
                    if (!String.IsNullOrWhiteSpace(extraInfo))
                    {
                        extraAndBasket = extraName + ":" + MathCalculateUtil.RoundAsStringWithDecimalExactly(pendingSale.ExtraTotalMoney.GetValueOrDefault(), 2);
                    }
                    if (!String.IsNullOrWhiteSpace(basketInfo))
                    {
                        if (!String.IsNullOrWhiteSpace(extraAndBasket))
                        {
                            extraAndBasket += "<LineBreak/>";
                        }
                        extraAndBasket += "押筐个数:" + Math.Abs(pendingSale.BasketTotalCount.GetValueOrDefault()) + " 金额:" + MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(pendingSale.BasketTotalMoney.GetValueOrDefault()), 2) ;
                    }

                    // A thin rule separates these totals from the main summary, and the whole
                    // block is appended after the summary paragraph.
                    if (!String.IsNullOrWhiteSpace(extraAndBasket))
                    {
                        summary += "<Paragraph BorderBrush='#666' FontSize='1' BorderThickness='0 0 0 1' Padding='0 5 0 0' Margin='#{HalfMargin}'/>";
                        summary += "<Paragraph BorderBrush='#666' BorderThickness='0 0 0 0' Padding='0 5 0 0' TextAlignment='Left'>" + extraAndBasket + "</Paragraph>";
                    }

                    template = template.Replace("#{Summary}", summary);
                }

                /*应付金额*/
                {
                    var pay = "";
                    // The grand total is the absolute sum of sale money, extra total and crate
                    // total, so 100, 10 and 20 print 130. It is masked with *** when money is
                    // hidden, and omitted unless ShowPeelOrBasketOrExtra is set.
                    if (pendingSale.ShowPeelOrBasketOrExtra)
                    {
                        pay = "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>总额:" + (printSaleMoney ? PrintTemplate.WrapperByLargeFontSizeRun(MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(pendingSale.SaleMoney.GetValueOrDefault() + pendingSale.ExtraTotalMoney.GetValueOrDefault() + pendingSale.BasketTotalMoney.GetValueOrDefault()), 2)) : "***") + "</Paragraph>";

                    }  
                    else
                    {
                        pay = string.Empty;
                    }

                    template = template.Replace("#{PayInfo}", pay);
                }

               
                // The VIP debt and ZC sections are not used for held sales, so their placeholders
                // are cleared.
                template = template.Replace("#{VipInfo}", "");

                template = template.Replace("#{ZcInfo}", ""); 

                // Remarks and void details follow the same single-paragraph rule as in
                // PrintBasketSync: the opening tag is written by the first part that adds text,
                // and the closing tag only when something was added.
                productStr = "";
                {
                    var description = EscapeText(pendingSale.Description);
                    if (!String.IsNullOrWhiteSpace(description))
                    {
                        productStr += "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>备注:" + description;
                    }

                    if (IsZf(pendingSale.DocumentType))
                    {
                        if (productStr == "")
                        {
                            productStr += "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>作废:";
                        }
                        else
                        {
                            productStr += "<LineBreak/>作废:";
                        }

                        productStr += "(" + EscapeText(pendingSale.RejectedEmployeeName) +
                            " " + pendingSale.RejectedTime.GetValueOrDefault().ToString("MM-dd HH:mm") + ")" + EscapeText(pendingSale.RejectedDescription);
                    }

                    if (productStr != "")
                    {
                        productStr += "</Paragraph>";
                    }

                    template = template.Replace("#{Description}", productStr);

                    template = PrintTemplate.MakeTenantInfo(template, true);

                    // The held sale's document type selects how the flow document is built before
                    // it is printed.
                    DoPrint(localPrintDialog, PrintTemplate.MakeFlowDocument(pendingSale.DocumentType, template, true));
                }
            }
            catch (Exception ex)
            {
                // As in the crate printer, any failure is logged with its stack trace and
                // swallowed.
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
            }
        }
    }
}
