/*
 * Builds and prints wide slips for a basket document and for a sale document. Each method gets a
 * PrintDialog from CheckPrinter and stops quietly when it is null. It then saves the document
 * through SaveLastPrint, fills the placeholders in a wide markup template string and collects the
 * printable rows into a ProductInfo. The template then passes through the PrintTemplate helpers
 * before DoPrintWide prints it. The page height passed to DoPrintWide is counted up while the rows
 * are built, so any row added later must also be counted. Any exception after the printer check is
 * logged and swallowed.
 */
using System.Windows.Controls;

using BririRia.app;
using BririRia.basket.model;
using BririRia.common.utils;
using BririRia.print.model;
using BririRia.sale.model;
using BririRia.sale.window;
using BririRia.tenant.model;
using System;
using System.Collections.Generic;
using System.Printing;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;

namespace BririRia.print.utils
{
    public static partial class PrintUtils
    {
        //筐
        private static void PrintBasketWide(Basket basket, decimal vipAccountBalance, bool isDirectly)
        {
            // CheckPrinter supplies the dialog used for the final print. A null result means
            // nothing is saved or printed, and the method returns without logging.
            PrintDialog printDialog = CheckPrinter();
            if (printDialog == null)
            {
                return;
            }

            // SaveLastPrint runs before any template work, so the basket is stored as the last
            // print even when a later step throws into the catch below. The placeholders are
            // filled by chained string replacements. An unset RecordedTime prints as 0001-01-01
            // 00:00:00 because GetValueOrDefault yields DateTime.MinValue.
            try
            {
                //保存打印数据
                SaveLastPrint(basket);

                //步骤 1. 缩放 确定 页面配置
                string template = PrintTemplate.BasketTemplateWide;

                //租户名称
                template = template.Replace("#{TenantName}", MakeTenantName(basket.DocumentType, true));
                //会员信息
                string vipInfoTemp = template
                    .Replace("#{VipInfo}", "客户:" + EscapeText(basket.VipName))
                    .Replace("#{VipMobilePhone}", "手机:" + EscapeText(basket.VipMobilePhone));
                //订单信息
                template = vipInfoTemp
                    .Replace("#{CreatedTime}",
                        "录入:" + basket.RecordedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss"))
                    .Replace("#{EmployeeInfo}", "职员:" + EscapeText(basket.EmployeeName))
                    .Replace("#{OrderCode}", "单号:" + basket.BasketCode);
                //打印时间
                template = template.Replace("#{PrintTime}",
                    "打印:" + MakePrintTime(isDirectly, basket.RecordedTime.GetValueOrDefault(), IsZf(basket.DocumentType),
                        basket.RejectedTime.GetValueOrDefault()));

                // dw is the label placed before the basket count in the summary line; je is the
                // money label in that same line.
                string dw = "押筐";
                string je = "金额";
                // For the XTTY, TY and TYFJ document types the count label switches to the other
                // label. Every other document type keeps the default.
                if (basket.DocumentType == "XTTY" || basket.DocumentType == "TY" || basket.DocumentType == "TYFJ")
                {
                    dw = "来筐";
                }
                //页面高度计算参数（包含租户信息）height 176.21
                double height = PrintTemplate.SaleBaseHeight;

                //步骤 2. 商品明细 和 补打、作废信息
                ProductInfo productInfo = new ProductInfo();
                // Bz starts with a prefix holding the month and day of CreatedTime when IsBd is
                // set, followed by Description. ZfBz stays null unless IsZf is true for the
                // document type; in that case MakeZfBz combines the rejecting employee, the
                // rejected time and the rejected note.
                productInfo.ZfBzInfo = new ZfBzInfo
                {
                    Bz = (basket.IsBd ? "(补:" + basket.CreatedTime.GetValueOrDefault().ToString("MM-dd") + ")" : "") +
                         basket.Description,
                    ZfBz = (!IsZf(basket.DocumentType)
                        ? null
                        : MakeZfBz(basket.RejectedEmployeeName, basket.RejectedTime.GetValueOrDefault(),
                            basket.RejectedDescription))
                };
                // Count and money are printed as absolute values, so a negative total shows
                // without its sign. For example, TotalCount -4 and TotalMoney -120 print as 4 and
                // as 120 rounded to two places, followed by ZFFS in parentheses. Null totals print
                // as 0.
                productInfo.ProductSummary = dw + ":" + Math.Abs(basket.TotalCount ?? 0) + " " + je + ":" +
                                             MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                                 Math.Abs(basket.TotalMoney ?? 0), 2) + "(" + basket.ZFFS + ")";
                //页面高度计算参数（商品清单）height 176.21+48.22
                height = height + 48.22;

                //商品清单表头
                string zcTableHeader = @"";
                // The header row is markup text with three bordered cells for count, unit price
                // and money. These match the three values set on each PrintProduct below.
                zcTableHeader = zcTableHeader + @"<TableRow FontWeight='Bold'>
                                <TableCell Style='{StaticResource BorderedCell}'>
                                    <Paragraph TextAlignment='Center'>个数</Paragraph>
                                </TableCell>
                                <TableCell Style='{StaticResource BorderedCell}'>
                                    <Paragraph TextAlignment='Center'>单价</Paragraph>
                                </TableCell>
                                <TableCell Style='{StaticResource BorderedCell}'>
                                    <Paragraph TextAlignment='Center'>金额</Paragraph>
                                </TableCell>
                            </TableRow>
";
                template = template.Replace("#{ProductListHeaderRow}", zcTableHeader);
                //商品清单
                int totalCount = basket.BasketItemList.Count;
                // The item area reserves at least three rows. With 2 items the height grows by 3 ×
                // TableRowHeight, and with 5 items by 5 × TableRowHeight. An empty list still
                // reserves three rows. A null list throws here and ends in the catch, so nothing
                // prints.
                height += ((totalCount <= 3 ? 3 : totalCount) * PrintTemplate.TableRowHeight);
                foreach (var basketItem in basket.BasketItemList)
                {
                    string weight = "";

                    // Each item row keeps only count, unit price and money. Count and money are
                    // absolute values, while the unit price keeps its sign.
                    PrintProduct product = new PrintProduct
                    {
                        ProductCount = Math.Abs(basketItem.BasketCount ?? 0) + weight,
                        UnitPrice =
                            MathCalculateUtil.RoundAsStringWithDecimalExactly(basketItem.UnitBasketPrice ?? 0, 2),
                        TotalMoney =
                            MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(basketItem.BasketMoney ?? 0), 2)
                    };
                    productInfo.PrintProductList.Add(product);
                }
                // All item rows are handed to MakeBasketItemListWide at once, after the header
                // placeholder has been replaced. MakeFlowDocumentWide runs last, on the fully
                // filled template, and its result goes to DoPrintWide together with the computed
                // height.
                template = PrintTemplate.MakeBasketItemListWide(template, productInfo, 0);

                //步骤 3. 租户信息
                template = PrintTemplate.MakeTenantInfoWide(template, 0);

                //步骤 4. 单据类型
                template = PrintTemplate.MakeFlowDocumentWide(basket.DocumentType, template);

                //步骤 5. 打印
                DoPrintWide(printDialog, template, height, 30);
            }
            catch (Exception e)
            {
                // Any failure while saving, building or printing is written to App.log as a fixed
                // tag, then the message, then the stack trace. It is not rethrown, so callers
                // cannot tell that the slip was not printed.
                App.log.Error("PrintUtils->DoPrint");
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
            }
        }

        //销售单打印
        private static void PrintSaleWide(Sale sale, decimal vipAccountBalance, bool isDirectly)
        {
            // Same printer check as the basket slip: a null dialog ends the method before
            // SaveLastPrint is called.
            PrintDialog printDialog = CheckPrinter();
            if (printDialog == null)
            {
                return;
            }

            // The try covers saving, building and printing. The header placeholders are filled
            // exactly as for the basket slip, with SaleCode in place of BasketCode.
            try
            {
                //保存打印数据
                SaveLastPrint(sale);

                    //步骤 1. 缩放 确定 页面配置
                    string template = PrintTemplate.SaleTemplateWide;

                //租户名称
                template = template.Replace("#{TenantName}", MakeTenantName(sale.DocumentType, true));
                //会员信息
                string vipInfoTemp = template
                    .Replace("#{VipInfo}", "客户:" + EscapeText(sale.VipName))
                    .Replace("#{VipMobilePhone}", "手机:" + EscapeText(sale.VipMobilePhone));
                
                //订单信息
                template = vipInfoTemp
                    .Replace("#{CreatedTime}",
                        "录入:" + sale.RecordedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss"))
                    .Replace("#{EmployeeInfo}", "职员:" + EscapeText(sale.EmployeeName))
                    .Replace("#{OrderCode}", "单号:" + sale.SaleCode);
                //打印时间
                template = template.Replace("#{PrintTime}",
                    "打印:" + MakePrintTime(isDirectly, sale.RecordedTime.GetValueOrDefault(), IsZf(sale.DocumentType),
                        sale.RejectedTime.GetValueOrDefault()));

                //显示押筐还是来筐
                string dw = "押筐";
                // Only XT and XTFJ switch dw to the other label. dw then prefixes each per-product
                // basket row and the basket summary line.
                if (sale.DocumentType == "XT" || sale.DocumentType == "XTFJ")
                { //销售退货单
                    dw = "来筐";
                }

                //是否打印销售金额
                bool isPrintSaleMoney = PrintConfig.IsPrintItem("print_sale_money");
                //是否打印单价
                bool isPrintSalePrice = PrintConfig.IsPrintItem("print_sale_price");
                //是否打印数量
                bool isPrintSaleCount = PrintConfig.IsPrintItem("print_sale_count");

                //小票的行数控制，计算页面高度
                int productLine = 0;
                // productLine counts every printed line beyond the fixed base layout. Each branch
                // below that adds a summary line or a list row must also increment it. Otherwise
                // the height passed to DoPrintWide falls short by one TableRowHeight for each line
                // not counted. Null totals become 0 here.
                decimal totalAmount = sale.TotalSaleMoney ?? 0;
                decimal realAmount = sale.TotalRealMoney ?? 0;
                if (sale.DocumentType == "XT")
                {
                    totalAmount = -totalAmount; //销售退货单
                    realAmount = -realAmount; //~
                }

                //步骤 2. 商品明细 和 补打、作废信息
                ProductInfo productInfo = new ProductInfo();
                // Built the same way as for the basket slip: the prefix plus Description goes into
                // Bz, and ZfBz is set only when IsZf is true.
                productInfo.ZfBzInfo = new ZfBzInfo
                {
                    Bz = (sale.IsBd ? "(补:" + sale.CreatedTime.GetValueOrDefault().ToString("MM-dd") + ")" : "") +
                         sale.Description,
                    ZfBz = (!IsZf(sale.DocumentType)
                        ? null
                        : MakeZfBz(sale.RejectedEmployeeName, sale.RejectedTime.GetValueOrDefault(),
                            sale.RejectedDescription))
                };

                //统计模块（优先级：总金额 实际金额 其他 = 0   都要满足其中一个条件），单行限制40字符，加上后面换行限制
                //1->后面需要添加其他项目
                if (sale.HasOthers)
                {
                    // When the print_sale_money, print_sale_price or print_sale_count flags read
                    // above are off, the matching money, unit-price or count/weight text is
                    // replaced with ***. With HasOthers set, the line starts with the total label.
                    // Without it, the total is shown under the plain money label only when MlMoney
                    // is nonzero. Otherwise the line starts with the payment part.
                    productInfo.SummaryInfo += "总额:" +
                                               (isPrintSaleMoney
                                                   ? MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                                       Math.Abs(totalAmount), 2)
                                                   : "***");
                }
                //2->后面不需要添加其他项目
                else if ((sale.MlMoney ?? 0) != 0)
                {
                    productInfo.SummaryInfo += "金额:" +
                                               (isPrintSaleMoney
                                                   ? MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                                       Math.Abs(totalAmount), 2)
                                                   : "***");
                }
                // A nonzero MlMoney appends the received amount and then the MlMoney amount.
                // Example: TotalSaleMoney 100.40, TotalRealMoney 100 and MlMoney 0.40 with
                // HasOthers false give the money label with 100.40, then 100 and 0.40, each
                // rounded to two places.
                if ((sale.MlMoney ?? 0) != 0)
                {
                    productInfo.SummaryInfo += " 实收:" +
                                               (isPrintSaleMoney
                                                   ? MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                                       Math.Abs(realAmount), 2)
                                                   : "***");
                    // After this, MakeSaleZffs appends the payment methods in every case. The
                    // whole summary text counts as a single line.
                    productInfo.SummaryInfo += " 抹零:" +
                                               (isPrintSaleMoney
                                                   ? MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                                       Math.Abs(sale.MlMoney ?? 0), 2)
                                                   : "***");
                }
                //显示 支付方式
                productInfo.SummaryInfo += " 支付方式:" + MakeSaleZffs(sale.PayList, isPrintSaleMoney);

                //页面高度计算参数（支付金额行数）
                productLine++;

                //第二行（剥皮明细）

                string wgs = "";
                // The weight line appears only when PeelTotalCount is nonzero. The first figure is
                // PeelTotalWeight plus TotalWeight and the second is PeelTotalWeight alone. So
                // TotalWeight 10 with PeelTotalWeight 0.5 prints 10.5 and 0.5 using the 0.##
                // format.
                if ((sale.PeelTotalCount ?? 0) != 0)
                {
                    wgs += "毛重:";
                    wgs += isPrintSaleCount
                        ? MathCalculateUtil.ToString(
                            Math.Abs((sale.PeelTotalWeight ?? 0) + (sale.TotalWeight ?? 0)), "0.##")
                        : "***";
                    wgs += " 皮重:";
                    wgs += isPrintSaleCount
                        ? MathCalculateUtil.ToString(
                            Math.Abs((sale.PeelTotalWeight ?? 0)), "0.##")
                        : "***";
                }
                // The weight line becomes ProductSummary and takes one line only when it was
                // built. Otherwise ProductSummary is left untouched.
                if (!string.IsNullOrWhiteSpace(wgs))
                {
                    productInfo.ProductSummary = wgs;
                    productLine++;
                }


                //商品清单
                foreach (SaleProduct saleProduct in sale.ProductList)
                {
                    #region 商品清单循环处理
                    //筐
                    PrintProduct basketProduct = null;
                    //额外
                    PrintProduct extraProduct = null;
                    //商品
                    PrintProduct product = new PrintProduct
                    {
                        ProductCode = saleProduct.ProductCode,
                        ProductName = saleProduct.ProductName,
                        ProductSpec = saleProduct.ProductSpec, //规则【2】添加规格,//销售小票是否规格的规则
                        ProductPackageName = saleProduct.ProductPackageName, //销售小票是否包装的规则
                        UnitPrice = isPrintSalePrice
                            ? MathCalculateUtil.RoundAsStringWithDecimalExactly(saleProduct.ProductPrice ?? 0, 2)
                            : //2
                            "***",
                        TotalMoney = isPrintSaleMoney
                            ? MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(saleProduct.SaleMoney ?? 0), 2)
                            : //3
                            "***"
                    };
                    //如果是拆零的商品
                    if (saleProduct.IsUnpack)
                    {
                        // Unpacked items skip the basket and extra rows entirely. UnpackMode 22
                        // puts UnpackCount in the count column and 21 puts it in the weight
                        // column, both with a prefix. Any other mode leaves both columns unset.
                        switch (saleProduct.UnpackMode)
                        {
                            case 22:
                                //显示拆数量
                                product.ProductCount = isPrintSaleCount
                                    ? "拆" +
                                      MathCalculateUtil.ToString(Math.Abs(saleProduct.UnpackCount ?? 0), "0.##")
                                    : //3
                                    "拆***";
                                break;
                            case 21:
                                //显示拆重量
                                product.ProductWeight = isPrintSaleCount
                                    ? "拆" +
                                      MathCalculateUtil.ToString(Math.Abs(saleProduct.UnpackCount ?? 0), "0.##")
                                    : //3
                                    "拆***";
                                break;
                        }
                    }
                    else
                    {
                        //查询商品数量
                        var productCount = Math.Abs(saleProduct.ProductCount ?? 0);

                        //查询商品重量
                        var productWeight = Math.Abs(saleProduct.ProductWeight ?? 0);

                        // For other items, count and weight are shown independently as absolute
                        // values, and a zero value leaves its column blank rather than printing 0
                        // or ***. So an item with count 0 and weight 12.5 shows 12.5 only in the
                        // weight column.
                        if (productCount == 0)
                        {
                            product.ProductCount = "";
                        }
                        else
                        {
                            product.ProductCount = isPrintSaleCount //1
                                ? MathCalculateUtil.ToString(productCount, "0.##")
                                : //2
                                "***";
                        }
                        if (productWeight == 0)
                        {
                            product.ProductWeight = "";
                        }
                        else
                        {
                            product.ProductWeight = isPrintSaleCount
                                ? MathCalculateUtil.ToString(productWeight, "0.##")
                                : //3
                                "***";
                        }

                        //处理筐
                        if ((saleProduct.BasketCount ?? 0) != 0)
                        {
                            // A nonzero BasketCount produces a separate basket row named with dw,
                            // a slash and the product name. Its count and money are absolute, and
                            // its price and money are printed whatever the print flags say.
                            basketProduct = new PrintProduct
                            {
                                ProductCode = "",
                                ProductCount = Math.Abs(saleProduct.BasketCount ?? 0) + "",
                                ProductName = dw + "/" + saleProduct.ProductName, //销售小票是否筐的规则
                                ProductSpec = "",
                                ProductPackageName = "",
                                UnitPrice =
                                    MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                        saleProduct.UnitBasketPrice ?? 0, 2),
                                TotalMoney =
                                    MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                        Math.Abs(saleProduct.BasketMoney ?? 0), 2)
                            };
                        }

                        //处理额外
                        if ((saleProduct.ExtraCount ?? 0) != 0)
                        {
                            // A nonzero ExtraCount produces an extra row whose name starts with
                            // SaleWindow.Current.GetExtraName(). If Current is null, this throws
                            // and the slip is not printed.
                            extraProduct = new PrintProduct
                            {
                                ProductCode = "",
                                ProductCount = Math.Abs(saleProduct.ExtraCount ?? 0) + "",
                                ProductName = SaleWindow.Current.GetExtraName() + "/" + saleProduct.ProductName, //销售小票是否额外的规则
                                ProductSpec = "",
                                ProductPackageName = "",
                                UnitPrice =
                                    MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                        saleProduct.ExtraPrice ?? 0, 2),
                                TotalMoney =
                                    MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                        Math.Abs(saleProduct.ExtraMoney ?? 0), 2)
                            };
                        }
                    }

                    // The product row is added for every sale product, even when an unpack mode
                    // set neither column. It is counted as one line further down.
                    productInfo.PrintProductList.Add(product);

                    // 在每个商品信息之后处理皮重明细
                    if ((saleProduct.PeelFlag ?? 0) == 1)
                    {
                        // With PeelFlag 1, a peel row follows its product row in the same list.
                        // The gross figure is ProductWeight plus PeelWeight, so 20 and 1.5 give
                        // 21.5.
                        var peelProduct = new PrintProduct
                        {
                            PeelWeight =
                            isPrintSaleCount
                                ? MathCalculateUtil.ToString(Math.Abs(saleProduct.PeelWeight ?? 0), "0.##")
                                : //3
                                "***",
                            GrossWeight =
                            isPrintSaleCount
                                ? MathCalculateUtil.ToString(Math.Abs((saleProduct.ProductWeight ?? 0) + (saleProduct.PeelWeight ?? 0)), "0.##")
                                : //3
                                "***"
                        };

                        productInfo.PrintProductList.Add(peelProduct);
                        productLine++;
                    }

                    productLine++;

                    if (basketProduct != null)
                    {
                        productLine++;
                        productInfo.PrintBasketList.Add(basketProduct);
                        // Names longer than six characters reserve one more line for wrapping. dw
                        // plus the slash take three characters, so a basket row for a
                        // four-character product name (seven characters in all) adds two lines,
                        // while a two-character name adds one.
                        if (basketProduct.ProductName.Length > 6)
                        { //商品名称超过7个字符，需要添加一行处理  可能会拆成多行
                            productLine++;
                        }
                    }

                    if (extraProduct != null)
                    {
                        productLine++;
                        productInfo.PrintExtraList.Add(extraProduct);
                        // The same wrapping rule applies to extra rows, measured on the full name
                        // including the GetExtraName prefix.
                        if (extraProduct.ProductName.Length > 6)
                        { //商品名称超过7个字符，需要添加一行处理  可能会拆成多行
                            productLine++;
                        }
                    }
                    #endregion
                }
                //处理来筐信息
                if (sale.BasketItemList != null && sale.BasketItemList.Count > 0)
                {
                    #region 来筐处理
                    foreach (var basketItem in sale.BasketItemList)
                    {
                        // Only basket items with a null ProductId become rows in PrintBasketList2.
                        // Their count and money are printed without Math.Abs, so a negative value
                        // keeps its sign.
                        if (basketItem.ProductId == null)
                        {
                            productInfo.PrintBasketList2.Add(new PrintProduct
                            {
                                ProductCode = "",
                                ProductCount = "" + (basketItem.BasketCount ?? 0),
                                ProductName = "来筐",
                                ProductSpec = "",
                                ProductPackageName = "",
                                UnitPrice =
                                    MathCalculateUtil.RoundAsStringWithDecimalExactly(basketItem.UnitBasketPrice ?? 0,
                                        2),
                                TotalMoney =
                                    MathCalculateUtil.RoundAsStringWithDecimalExactly(basketItem.BasketMoney ?? 0, 2)
                            });
                            productLine++;
                        }
                    }
                    #endregion
                }
                //如果存在 押金 续费 ，打印在小票
                if (sale.SzList != null && sale.SzList.Count > 0)
                {
                    #region 额外和支出处理
                    foreach (var szItem in sale.SzList)
                    {
                        // Each SzList entry becomes a row with its SzTypeCode kept in ProductCode,
                        // an absolute money value, and blank count and price.
                        productInfo.PrintZcList.Add(new PrintProduct
                        {
                            ProductCode = szItem.SzTypeCode, //存编码
                            ProductCount = "",
                            ProductName = szItem.SzTypeName,
                            ProductSpec = "",
                            ProductPackageName = "",
                            UnitPrice = "",
                            TotalMoney = MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(szItem.SzMoney ?? 0), 2)
                        });
                        productLine++;
                    }
                    #endregion
                }

                //添加一行合计行，打印在小票
                #region 商品的合计

                var productSummary = new PrintProduct
                {
                    //显示合计。。。
                    ProductCode = "小计",
                    TotalMoney = isPrintSaleMoney
                            ? MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(sale.SaleMoney ?? 0), 2)
                            : "***"
                };
                // The subtotal row uses sale-level totals, not sums of the rows above. With
                // counting on, TotalCount 5 and UnpackTotalCount 2 print as 5(2). The weight is
                // TotalWeight plus UnpackTotalWeight and is blank when that sum is 0.
                if (!isPrintSaleCount)
                {
                    productSummary.ProductCount = "***";
                    productSummary.ProductWeight = "***";
                }
                else
                {
                    productSummary.ProductCount =
                        MathCalculateUtil.ToString(Math.Abs(sale.TotalCount ?? 0), "0.##");
                    if ((sale.UnpackTotalCount ?? 0) != 0)
                    {
                        productSummary.ProductCount += "(" +
                                                       MathCalculateUtil.ToString(Math.Abs(sale.UnpackTotalCount ?? 0), "0.##") +
                                                       ")";
                    }
                    var totalWeight = Math.Abs((sale.TotalWeight ?? 0) + (sale.UnpackTotalWeight ?? 0));
                    productSummary.ProductWeight = (totalWeight == 0
                        ? ""
                        : MathCalculateUtil.ToString(totalWeight, "0.##"));
                }


                // The subtotal is added after every product and peel row, so it is the last entry
                // in PrintProductList.
                productInfo.PrintProductList.Add(productSummary);
                productLine++;
                #endregion

                #region 整理页面数据
                //显示筐的合计
                string basketSummary = "";
                // The amounts come from ProductBasketCount/ProductBasketMoney and from
                // BackBasketCount/BackBasketMoney. Whether rows exist only decides which part is
                // shown. When both parts are present they are joined by one space.
                if (productInfo.PrintBasketList.Count > 0)
                {

                    basketSummary = dw + ":" + Math.Abs(sale.ProductBasketCount ?? 0) + " 金额:" +
                                    MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                        Math.Abs(sale.ProductBasketMoney ?? 0), 2);
                }

                //添加来筐的合计
                if (productInfo.PrintBasketList2.Count > 0)
                {
                    if (!string.IsNullOrWhiteSpace(basketSummary))
                    {
                        basketSummary += " ";
                    }
                    basketSummary += "来筐:" + Math.Abs(sale.BackBasketCount ?? 0) + " 金额:" +
                                     MathCalculateUtil.RoundAsStringWithDecimalExactly(sale.BackBasketMoney ?? 0, 2);
                }

                //设置商品合计（重只考虑一页，超过一页不处理）
                if (!string.IsNullOrWhiteSpace(basketSummary))
                {
                    // The combined basket line counts as a single line in the height, however long
                    // it is.
                    productInfo.BasketSummary = basketSummary;
                    productLine++;
                }

                //显示额外和支出信息
                string extraAndZcInfo = "";
                if (productInfo.PrintExtraList.Count > 0)
                {
                    // The extra part uses ExtraTotalMoney and the spending part uses SzTotalMoney.
                    // When both lists have rows, the two parts are joined by a space.
                    extraAndZcInfo = SaleWindow.Current.GetExtraName() + ":" +
                                     MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                         Math.Abs(sale.ExtraTotalMoney ?? 0), 2);
                }
                if (productInfo.PrintZcList.Count > 0)
                {
                    if (!string.IsNullOrWhiteSpace(extraAndZcInfo))
                    {
                        extraAndZcInfo += " ";
                    }
                    extraAndZcInfo += "支出:" +
                                      MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                          Math.Abs(sale.SzTotalMoney ?? 0), 2);
                }
                //设置额外和支出合计（重只考虑一页，超过一页不处理）
                if (!string.IsNullOrWhiteSpace(extraAndZcInfo))
                {
                    productInfo.ExtraAndZcInfo = extraAndZcInfo;
                    productLine++;
                }



                //页面高度计算参数（设置打印商品明细高度）
                double height = PrintTemplate.SaleBaseHeight + (productLine * PrintTemplate.TableRowHeight); //换一行需要24.11

                //步骤 3. 商品明细
                template = PrintTemplate.MakeSaleProductListWide(template, productInfo, 0);

                //步骤 4. 租户信息
                template = PrintTemplate.MakeTenantInfoWide(template, 0);

                //步骤 5. 单据类型
                template = PrintTemplate.MakeFlowDocumentWide(sale.DocumentType, template);
                #endregion

                //步骤 6. 打印
                DoPrintWide(printDialog, template, height, 30);
            }
            catch (Exception e)
            {
                // Failures are logged the same way as for the basket slip and are not rethrown.
                // Any rows built before the failure are discarded without printing.
                App.log.Error("PrintUtils->DoPrint");
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
            }
        }
    }
}
