/*
 * Turns one sale into a printable slip: it fills the placeholders of the sale template with XAML
 * text and sends the result to the printer. PrintSaleSync builds the slip in a fixed order: tenant
 * name, header, product lines, extra and basket blocks, expense lines, summary, payment, VIP
 * balance, and description or void note. Three print configuration flags decide whether counts,
 * prices and money show their values or "***". Placeholders such as #{HalfMargin},
 * #{FontSizeTitle} and #{Cw1} to #{Cw4} are left in the text for PrintTemplate to fill. Text that
 * comes from the sale is passed through EscapeText before it goes into markup.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Printing;
using BririRia.app;
using BririRia.basket.model;
using BririRia.common.utils;
using BririRia.print.model;
using BririRia.product.model;
using BririRia.sale.model;
using BririRia.tenant.model;
using BririRia.vip.model;

namespace BririRia.print.utils {
    public static partial class PrintUtils {
        /// <summary>
        /// Builds the slip by calling template.Replace once for each section, so every #{...}
        /// placeholder that the sale template holds ends up replaced, either with content or with
        /// an empty string. Any exception is caught and logged at the end, so a caller never sees a
        /// failure. The isDirectly argument is not read in this body.
        /// </summary>
        private static void PrintSaleSync(Sale sale, decimal vipAccountBalance, bool isDirectly) {
            try {
                // A null result from CheckPrinter ends the method here, before SaveLastPrint runs
                // and before any markup is built.
                var printDialog = CheckPrinter();
                if (printDialog == null) return;

                // This runs before any formatting. If a later step throws, the sale has still been
                // passed to SaveLastPrint even though nothing gets printed.
                SaveLastPrint(sale);

                // Each section below replaces the whole placeholder text. string.Replace swaps
                // every occurrence, so a placeholder that appears twice in the template gets the
                // same content twice.
                var template = PrintTemplate.SaleTemplate;

                // 商户名
                template = template.Replace("#{TenantName}",
                    "<Paragraph TextAlignment='Center' FontSize='#{FontSizeTitle}'>" + MakeTenantName(sale.DocumentType, true) + "</Paragraph>");

                // 头部摘要
                var vipCode = sale.VipCode;
                // Any code other than the literal "0000" counts as having VIP info, and that
                // includes a null VipCode. This flag alone decides whether the balance paragraph
                // appears near the end.
                var haveVipInfo = vipCode != "0000";

                // A null RecordedTime is printed as DateTime.MinValue, which shows as 0001-01-01
                // 00:00:00. The code, employee and customer names are escaped because they go
                // straight into XAML.
                var body = "<Paragraph Margin='0 5 0 0' TextAlignment='Left'>时间:" + sale.RecordedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss") + "<LineBreak/>单号:" + EscapeText(sale.SaleCode) + "<LineBreak/>职员:" + EscapeText(sale.EmployeeName) + "<LineBreak/>客户:" + EscapeText(sale.VipName) + "</Paragraph>";
                template = template.Replace("#{Header}", body);

                // 商品列表
                var productInfo = "";
                // The flag is inverted. The one-paragraph-per-product layout runs when
                // "print_horizontal" is not enabled. When it is enabled, the four-column table in
                // the else branch is built instead.
                var horizontal = !PrintConfig.IsPrintItem("print_horizontal"); //横式

                // When this flag is off, product counts, weights, gross and tare weights, and
                // summary counts all print as "***".
                var printSaleCount = PrintConfig.IsPrintItem("print_sale_count");
                // When this flag is off, only the unit price on each product line is masked. Extra
                // and basket unit prices are still printed.
                var printSalePrice = PrintConfig.IsPrintItem("print_sale_price");
                // This flag masks line money, summary money, and the totals and rounding lines in
                // the pay block. It is also passed on to MakeSaleZffs.
                var printSaleMoney = PrintConfig.IsPrintItem("print_sale_money");

                // extraInfo and basketInfo are filled by both layouts. The non-empty checks after
                // the product loop read them to decide whether their paragraphs and the matching
                // summary lines appear.
                var extraInfo = "";
                var basketInfo = "";
                // Escaped once and reused in every extra line and in the extra total of the
                // summary.
                var extraName = EscapeText(TenantConfig.GetExtraName());
                // This label heads the per-product basket lines and the product-basket total in
                // the summary. Only the XT and XTFJ document types switch it to the other label.
                var backName = "押筐";
                if (sale.DocumentType == "XT" || sale.DocumentType == "XTFJ") {
                    backName = "来筐";
                }

                // In the horizontal layout each product gets its own paragraph. Extra and basket
                // amounts are also stacked, with the figures on a second line in the large font
                // run.
                if (horizontal) {
                    var i = 0;
                    // The count is used only to leave out the separator after the last product.
                    var len = sale.ProductList.Count;

                    foreach (var saleProduct in sale.ProductList) {
                        // A null ExtraCount is treated as 0 and skipped. The count, price and
                        // money are printed through Math.Abs, so an ExtraCount of -2 prints as 2.
                        if ((saleProduct.ExtraCount ?? 0) != 0) {
                            // A line break goes in only between entries, so the block never starts
                            // with an empty line.
                            if (!string.IsNullOrWhiteSpace(extraInfo)) {
                                extraInfo += "<LineBreak/>";
                            }
                            extraInfo += extraName + "(" + EscapeText(saleProduct.ProductName) + "):<LineBreak/>" +
                                         PrintTemplate.WrapperByLargeFontSizeRun(Math.Abs(saleProduct.ExtraCount ?? 0) + "×" +
                                                                                 MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(saleProduct.ExtraPrice ?? 0), 2) + "=" +
                                                                                 MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(saleProduct.ExtraMoney ?? 0), 2));
                        }

                        // Built the same way as the extra lines, from BasketCount, UnitBasketPrice
                        // and BasketMoney. The label comes from backName.
                        if ((saleProduct.BasketCount ?? 0) != 0) {
                            if (!string.IsNullOrWhiteSpace(basketInfo)) {
                                basketInfo += "<LineBreak/>";
                            }
                            basketInfo += backName + "(" + EscapeText(saleProduct.ProductName) + "):<LineBreak/>" +
                                          PrintTemplate.WrapperByLargeFontSizeRun(Math.Abs(saleProduct.BasketCount ?? 0) + "×" +
                                                                                  MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                                                                      Math.Abs(saleProduct.UnitBasketPrice ?? 0),
                                                                                      2) + "=" +
                                                                                  MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                                                                      Math.Abs(saleProduct.BasketMoney ?? 0), 2));
                        }

                        // Only the first product paragraph has a top border, and that border
                        // separates the product list from the header.
                        if (i == 0) {
                            productInfo +=
                                "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>";
                        } else {
                            productInfo += "<Paragraph Padding='0 5 0 0' TextAlignment='Left'>";
                        }

                        // If printSaleCount is on but the product is not unpacked and both count
                        // and weight are 0 or null, this stays empty and the line shows a blank
                        // count.
                        var productCount = string.Empty;

                        if (printSaleCount) {
                            // For unpacked products, UnpackMode 22 is labelled with the piece unit
                            // and any other mode with the tenant's weight unit. For example,
                            // UnpackCount -1.5 with mode 22 gives the unpack marker, then "1.5",
                            // then the piece unit.
                            if (saleProduct.IsUnpack) {
                                //拆零
                                productCount = "拆" + MathCalculateUtil.ToString(Math.Abs(saleProduct.UnpackCount ?? 0), "0.##") +
                                               (saleProduct.UnpackMode == 22 ? "件" : TenantConfig.GetProductWeightUnit());
                            } else {
                                //非拆零
                                var count = Math.Abs(saleProduct.ProductCount ?? 0);
                                // Count and weight both go through Math.Abs, so only a positive
                                // magnitude picks one of the three branches below.
                                var weight = Math.Abs(saleProduct.ProductWeight ?? 0);

                                // Both present gives count, piece unit, "/", weight and weight
                                // unit, for example 3 and 12.5 produce "3件/12.5" plus the unit.
                                // Only the weight-only case wraps the number in the large font
                                // run.
                                if (count > 0 && weight > 0) {
                                    productCount = MathCalculateUtil.ToString(count, "0.##") + "件/" +
                                                   MathCalculateUtil.ToString(weight, "0.##") +
                                                   TenantConfig.GetProductWeightUnit();
                                } else if (count > 0) {
                                    productCount = MathCalculateUtil.ToString(count, "0.##") + "件";
                                } else if (weight > 0) {
                                    productCount = PrintTemplate.WrapperByLargeFontSizeRun(MathCalculateUtil.ToString(weight, "0.##")) +
                                                   TenantConfig.GetProductWeightUnit();
                                }
                            }
                        } else {
                            // With counts hidden, the unpack marker is still shown, so the reader
                            // can tell an unpacked line from a plain one.
                            if (saleProduct.IsUnpack) {
                                productCount = "拆***";
                            } else {
                                productCount = "***";
                            }
                        }

                        // The unit price is formatted with its sign. Line money and the other
                        // amounts in this loop go through Math.Abs first.
                        var productPrice = !printSalePrice
                            ? "***"
                            : MathCalculateUtil.RoundAsStringWithDecimalExactly(saleProduct.ProductPrice ?? 0, 2);

                        // The large font run is added only when the money is visible. The "***"
                        // mask stays at normal size.
                        var saleMoney = !printSaleMoney
                            ? "***"
                            : PrintTemplate.WrapperByLargeFontSizeRun(
                                MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(saleProduct.SaleMoney ?? 0), 2));

                        var line1 = EscapeText(saleProduct.ProductName);

                        // With PeelFlag 1, gross weight is PeelWeight plus ProductWeight, and both
                        // are shown after the name. For example, peel 2 and net 10 print gross 12
                        // and tare 2. printSaleCount masks both values.
                        if (saleProduct.PeelFlag == 1) {
                            line1 += " 毛重:" + (!printSaleCount ? "***" : MathCalculateUtil.ToString(Math.Abs((saleProduct.PeelWeight ?? 0) + (saleProduct.ProductWeight ?? 0)), "0.##")) + " 皮重:" + (!printSaleCount ? "***" : MathCalculateUtil.ToString(Math.Abs(saleProduct.PeelWeight ?? 0), "0.##"));
                        }
                        productInfo += line1 + "<LineBreak/>数量:" + productCount + "<LineBreak/>单价:" +
                                       productPrice + "<LineBreak/>金额:" + saleMoney;
                        productInfo += "</Paragraph>";

                        // A thin bottom-bordered paragraph separates products and is left out
                        // after the last one. Its #{HalfMargin} is not replaced in this method.
                        if (i != len - 1) {
                            productInfo +=
                                "<Paragraph BorderBrush='#666' FontSize='1' BorderThickness='0 0 0 1' Padding='0 5 0 0' Margin='#{HalfMargin}'/>";
                        }

                        // i must increase on every pass so that the first-paragraph border and the
                        // last-product check match the real position in ProductList.
                        i++;
                    }
                } else {
                    //纵式
                    productInfo += "" +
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
                                   "            </TableRow>\n";

                    // Row markup is collected separately and appended only after the loop, just
                    // before the row group and table are closed.
                    var vertical = "";

                    // Extra and basket entries here stay on one line each, with no break after the
                    // colon and no large font. This differs from the horizontal branch.
                    foreach (var saleProduct in sale.ProductList) {
                        if ((saleProduct.ExtraCount ?? 0) != 0) {
                            if (!string.IsNullOrWhiteSpace(extraInfo)) {
                                extraInfo += "<LineBreak/>";
                            }
                            extraInfo += extraName + "(" + EscapeText(saleProduct.ProductName) + "):" +
                                         Math.Abs(saleProduct.ExtraCount ?? 0) + "×" +
                                         MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(saleProduct.ExtraPrice ?? 0),
                                             2) + "=" +
                                         MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(saleProduct.ExtraMoney ?? 0),
                                             2);
                        }

                        if ((saleProduct.BasketCount ?? 0) != 0) {
                            if (!string.IsNullOrWhiteSpace(basketInfo)) {
                                basketInfo += "<LineBreak/>";
                            }
                            basketInfo += backName + "(" + EscapeText(saleProduct.ProductName) + "):" +
                                          Math.Abs(saleProduct.BasketCount ?? 0) + "×" +
                                          MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                              Math.Abs(saleProduct.UnitBasketPrice ?? 0), 2) + "=" +
                                          MathCalculateUtil.RoundAsStringWithDecimalExactly(
                                              Math.Abs(saleProduct.BasketMoney ?? 0), 2);
                        }

                        var productCount = string.Empty;

                        if (printSaleCount) {
                            // Unlike the horizontal branch, the table layout puts the unpack
                            // number in the large font run, and no other count case is enlarged.
                            if (saleProduct.IsUnpack) {
                                //拆零
                                productCount = "拆" +
                                               PrintTemplate.WrapperByLargeFontSizeRun(
                                                   MathCalculateUtil.ToString(Math.Abs(saleProduct.UnpackCount ?? 0),
                                                       "0.##")) +
                                               (saleProduct.UnpackMode == 22 ? "件" : TenantConfig.GetProductWeightUnit());
                            } else {
                                //非拆零
                                var count = Math.Abs(saleProduct.ProductCount ?? 0);
                                var weight = Math.Abs(saleProduct.ProductWeight ?? 0);

                                // When both are present, the table cell shows only "count/weight",
                                // for example "3/12.5", with no piece or weight unit, to fit the
                                // narrower column.
                                if (count > 0 && weight > 0) {
                                    productCount = MathCalculateUtil.ToString(count, "0.##") + "/" +
                                                   MathCalculateUtil.ToString(weight, "0.##");
                                } else if (count > 0) {
                                    productCount = MathCalculateUtil.ToString(count, "0.##") + "件";
                                } else if (weight > 0) {
                                    productCount = MathCalculateUtil.ToString(weight, "0.##") +
                                                   TenantConfig.GetProductWeightUnit();
                                }
                            }
                        } else {
                            if (saleProduct.IsUnpack) {
                                productCount = "拆***";
                            } else {
                                productCount = "***";
                            }
                        }


                        // The same masking rules as the horizontal branch, except that money gets
                        // no large font run inside the table.
                        var productPrice = !printSalePrice
                            ? "***"
                            : MathCalculateUtil.RoundAsStringWithDecimalExactly(saleProduct.ProductPrice ?? 0, 2);

                        var saleMoney = !printSaleMoney
                            ? "***"
                            : MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(saleProduct.SaleMoney ?? 0), 2);

                        // A peeled product takes two rows. The first holds the name with gross and
                        // tare weight across all four columns. The second holds the count across
                        // two columns, then price and money. Other products take a single
                        // four-cell row.
                        if (saleProduct.PeelFlag == 1) {
                            var extra = " 毛重:" +
                                        (!printSaleCount
                                            ? "***"
                                            : MathCalculateUtil.ToString(
                                                Math.Abs((saleProduct.PeelWeight ?? 0) + (saleProduct.ProductWeight ?? 0)),
                                                "0.##")) +
                                        " 皮重:" +
                                        (!printSaleCount
                                            ? "***"
                                            : MathCalculateUtil.ToString(Math.Abs(saleProduct.PeelWeight ?? 0), "0.##"));

                            vertical +=
                                "<TableRow>\n" +
                                "                                <TableCell ColumnSpan='4'>\n" +
                                "                                    <Paragraph TextAlignment='Left'>" +
                                EscapeText(saleProduct.ProductName) + extra +
                                "</Paragraph>\n" +
                                "                                </TableCell>\n" +
                                "                            </TableRow>\n";

                            vertical +=
                                "<TableRow>\n" +
                                "                                <TableCell ColumnSpan='2'>\n" +
                                "                                    <Paragraph TextAlignment='Right'>" + productCount +
                                "</Paragraph>\n" +
                                "                                </TableCell>\n" +
                                "                                <TableCell >\n" +
                                "                                    <Paragraph TextAlignment='Right'>" + productPrice +
                                "</Paragraph>\n" +
                                "                                </TableCell>\n" +
                                "                                <TableCell >\n" +
                                "                                    <Paragraph TextAlignment='Right'>" + saleMoney +
                                "</Paragraph>\n" +
                                "                                </TableCell>\n" +
                                "                            </TableRow>\n";
                        } else {
                            vertical +=
                                "<TableRow>\n" +
                                "                                <TableCell>\n" +
                                "                                    <Paragraph TextAlignment='Left'>" +
                                EscapeText(saleProduct.ProductName) + "</Paragraph>\n" +
                                "                                </TableCell>\n" +
                                "                                <TableCell>\n" +
                                "                                    <Paragraph TextAlignment='Right'>" + productCount +
                                "</Paragraph>\n" +
                                "                                </TableCell>\n" +
                                "                                <TableCell >\n" +
                                "                                    <Paragraph TextAlignment='Right'>" + productPrice +
                                "</Paragraph>\n" +
                                "                                </TableCell>\n" +
                                "                                <TableCell >\n" +
                                "                                    <Paragraph TextAlignment='Right'>" + saleMoney +
                                "</Paragraph>\n" +
                                "                                </TableCell>\n" +
                                "                            </TableRow>\n";
                        }
                    }

                    // Closes the row group and the table that were opened before the loop, so the
                    // product markup is always a complete Table element.
                    productInfo += vertical + "        </TableRowGroup>\n" + "    </Table>";
                }

                // Both layouts end with productInfo as finished markup, so one replace covers
                // either case.
                template = template.Replace("#{Product}", productInfo);

                // The extra paragraph, with its top border, appears only if some product had a
                // non-zero ExtraCount. Otherwise the placeholder is cleared.
                if (!string.IsNullOrWhiteSpace(extraInfo)) {
                    template = template.Replace("#{ExtraInfo}",
                        "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>" + extraInfo + "</Paragraph>");
                } else {
                    template = template.Replace("#{ExtraInfo}", "");
                }

                // Basket items with no ProductId are added as standalone return lines. This
                // happens only when BackBasketMoney is non-zero and the list has entries. Their
                // count and money are printed with their sign, and only the unit price goes
                // through Math.Abs.
                if ((sale.BackBasketMoney ?? 0) != 0 && sale.BasketItemList != null && sale.BasketItemList.Count > 0) {
                    foreach (var item in sale.BasketItemList) {
                        if (item.ProductId == null) {
                            if (!string.IsNullOrWhiteSpace(basketInfo)) {
                                basketInfo += "<LineBreak/>";
                            }
                            // In the horizontal layout the figures move to a second line, which
                            // matches the product basket lines above.
                            basketInfo += "来筐:" + (horizontal ? "<LineBreak/>" : "") + (item.BasketCount ?? 0) + "×" +
                                          MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(item.UnitBasketPrice ?? 0),
                                              2) + "=" +
                                          MathCalculateUtil.RoundAsStringWithDecimalExactly(item.BasketMoney ?? 0, 2);
                        }
                    }
                }

                // The basket paragraph appears if either the product basket lines or the
                // standalone return lines produced text.
                if (!string.IsNullOrWhiteSpace(basketInfo)) {
                    template = template.Replace("#{BasketInfo}",
                        "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>" + basketInfo + "</Paragraph>");
                } else {
                    template = template.Replace("#{BasketInfo}", "");
                }


                // 支出信息
                var zcInfo = "";
                // Each expense entry becomes "type name: amount", with the amount printed through
                // Math.Abs, and entries are joined by line breaks. A null or empty SzList leaves
                // zcInfo empty.
                if (sale.SzList != null && sale.SzList.Count > 0) {
                    foreach (var szItem in sale.SzList) {
                        if (!string.IsNullOrWhiteSpace(zcInfo)) {
                            zcInfo += "<LineBreak/>";
                        }
                        zcInfo += EscapeText(szItem.SzTypeName) + ":" +
                                  MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(szItem.SzMoney ?? 0), 2);
                    }
                }

                // An empty zcInfo removes the placeholder, and it also keeps the expense total out
                // of the summary further down.
                if (!string.IsNullOrWhiteSpace(zcInfo)) {
                    template = template.Replace("#{ZcInfo}",
                        "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>" + zcInfo + "</Paragraph>");
                } else {
                    template = template.Replace("#{ZcInfo}", "");
                }

                // 摘要
                var summaryInfo =
                    "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>";

                // The summary count and weight stay empty when their totals are zero. The labels
                // below are then left out entirely.
                var summaryCount = string.Empty;
                var summaryWeight = string.Empty;

                if (printSaleCount) {
                    // All four totals go through Math.Abs, so only positive magnitudes count as
                    // present.
                    var totalCount = Math.Abs(sale.TotalCount ?? 0);
                    var totalWeight = Math.Abs(sale.TotalWeight ?? 0);
                    var unpackTotalCount = Math.Abs(sale.UnpackTotalCount ?? 0);
                    var unpackTotalWeight = Math.Abs(sale.UnpackTotalWeight ?? 0);

                    // Regular and unpacked counts are combined as "total(unpacked)". For example,
                    // 5 and 2 give "5(2)", and 0 and 2 give "0(2)" because of the "0" filler
                    // below.
                    if (totalCount > 0) {
                        summaryCount += MathCalculateUtil.ToString(totalCount, "0.##");
                    }

                    if (unpackTotalCount > 0) {
                        if (string.IsNullOrWhiteSpace(summaryCount)) {
                            summaryCount += "0";
                        }

                        summaryCount += "(" + MathCalculateUtil.ToString(unpackTotalCount, "0.##") + ")";
                    }

                    // The weight is the sum of regular and unpacked weight. For example, 10 and
                    // 1.5 print as 11.5.
                    if (totalWeight > 0 || unpackTotalWeight > 0) {
                        summaryWeight += MathCalculateUtil.ToString(totalWeight + unpackTotalWeight, "0.##");
                    }
                } else {
                    // When printSaleCount is off, the "***" masks are never blank, so both labels
                    // always print.
                    summaryCount = "***";
                    summaryWeight = "***";
                }

                //商品金额
                var summaryMoney = "***";
                // Sale money is printed through Math.Abs when it is visible. It also decides the
                // large-font check below through the "***" comparison.
                if (printSaleMoney) {
                    summaryMoney = MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(sale.SaleMoney ?? 0), 2);
                }

                if (!string.IsNullOrWhiteSpace(summaryCount)) {
                    summaryInfo += "件数:" + summaryCount + " ";
                }

                if (!string.IsNullOrWhiteSpace(summaryWeight)) {
                    summaryInfo += "重量:" + summaryWeight;
                }

                // Only one money figure is enlarged. When HasOthers or MlMoney applies, the pay
                // block enlarges the total or the amount actually received instead, so the summary
                // amount stays plain. A masked "***" is never enlarged.
                if (sale.HasOthers || (sale.MlMoney ?? 0) != 0 || summaryMoney == "***") {
                    summaryInfo += "<LineBreak/>金额:" + summaryMoney;
                } else {
                    summaryInfo += "<LineBreak/>金额:" + PrintTemplate.WrapperByLargeFontSizeRun(summaryMoney);
                }

                // A non-zero PeelTotalCount adds gross (PeelTotalWeight plus TotalWeight) and tare
                // to the summary. printSaleCount masks both.
                if ((sale.PeelTotalCount ?? 0) != 0) {
                    //有皮总
                    summaryInfo += "<LineBreak/>毛重:";
                    summaryInfo += printSaleCount
                        ? MathCalculateUtil.ToString(Math.Abs((sale.PeelTotalWeight ?? 0) + (sale.TotalWeight ?? 0)), "0.##")
                        : "***";
                    summaryInfo += " 皮重:";
                    summaryInfo += printSaleCount
                        ? MathCalculateUtil.ToString(Math.Abs(sale.PeelTotalWeight ?? 0), "0.##")
                        : "***";
                }

                summaryInfo += "</Paragraph>";

                // Summary totals for extras, baskets and expenses appear only when the matching
                // detail block above was printed. Each total is joined to the previous one with a
                // line break.
                var extraSummaryInfo = "";
                if (!string.IsNullOrWhiteSpace(extraInfo)) {
                    // The extra total is printed with its sign, not through Math.Abs.
                    extraSummaryInfo += extraName + ":" +
                                        MathCalculateUtil.RoundAsStringWithDecimalExactly(sale.ExtraTotalMoney ?? 0, 2);
                }

                // basketInfo can be non-empty while both totals below are zero. In that case only
                // a line break may be added, and no basket text follows it.
                if (!string.IsNullOrWhiteSpace(basketInfo)) {
                    if (!string.IsNullOrWhiteSpace(extraSummaryInfo)) {
                        extraSummaryInfo += "<LineBreak/>";
                    }

                    var basketMoney = "";


                    // The product-basket count and money are printed through Math.Abs. The
                    // return-basket money below keeps its sign, and only its count goes through
                    // Math.Abs.
                    if ((sale.ProductBasketCount ?? 0) != 0) {
                        basketMoney += backName + ":" + Math.Abs(sale.ProductBasketCount ?? 0) +
                                       " 金额:" +
                                       MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(sale.ProductBasketMoney ?? 0), 2);
                    }

                    if ((sale.BackBasketMoney ?? 0) != 0) {
                        if (!string.IsNullOrWhiteSpace(basketMoney)) {
                            basketMoney += "<LineBreak/>";
                        }

                        basketMoney += "来筐:" + Math.Abs(sale.BackBasketCount ?? 0) +
                                       " 金额:" + MathCalculateUtil.RoundAsStringWithDecimalExactly(sale.BackBasketMoney ?? 0, 2);
                    }

                    extraSummaryInfo += basketMoney;
                }

                if (!string.IsNullOrWhiteSpace(zcInfo)) {
                    if (!string.IsNullOrWhiteSpace(extraSummaryInfo)) {
                        extraSummaryInfo += "<LineBreak/>";
                    }
                    extraSummaryInfo += "支出:" +
                                        MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(sale.SzTotalMoney ?? 0), 2);
                }

                // The extra summary follows a thin separator paragraph that uses #{HalfMargin}. It
                // has no top border of its own, so it reads as part of the summary block.
                if (!string.IsNullOrWhiteSpace(extraSummaryInfo)) {
                    extraSummaryInfo = "<Paragraph BorderBrush='#666' FontSize='1' BorderThickness='0 0 0 1' Padding='0 5 0 0' Margin='#{HalfMargin}'/>" +
                                       "<Paragraph BorderBrush='#666' BorderThickness='0 0 0 0' Padding='0 5 0 0' TextAlignment='Left'>" + extraSummaryInfo + "</Paragraph>";
                }

                // The main summary paragraph and the optional extra summary share one placeholder,
                // so their order is fixed here.
                template = template.Replace("#{Summary}", summaryInfo + extraSummaryInfo);

                // 支付信息
                {
                    // Null totals count as 0. For XT documents both totals are negated, but every
                    // place that prints them below passes them through Math.Abs.
                    var totalSaleMoney = sale.TotalSaleMoney ?? 0;
                    var totalRealMoney = sale.TotalRealMoney ?? 0;
                    if (sale.DocumentType == "XT") {
                        totalSaleMoney = -totalSaleMoney;
                        totalRealMoney = -totalRealMoney;
                    }

                    var payInfo = "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>";
                    // The total line appears only when HasOthers is set. It is enlarged only when
                    // there is no MlMoney, because the received-amount line takes the large font
                    // in that case.
                    if (sale.HasOthers) {
                        if((sale.MlMoney ?? 0) != 0) {
                            payInfo += "总额:" + (printSaleMoney ? (MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(totalSaleMoney), 2)).ToString() : "***") + "<LineBreak/>";
                        }
                        else {
                            payInfo += "总额:" + (printSaleMoney ? PrintTemplate.WrapperByLargeFontSizeRun(MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(totalSaleMoney), 2)) : "***") + "<LineBreak/>";

                        }
                    }

                    // A non-zero MlMoney adds the received amount in the large font and the
                    // MlMoney amount itself through Math.Abs. Both are masked when printSaleMoney
                    // is off.
                    if ((sale.MlMoney ?? 0) != 0) {
                        payInfo += "实收:" + (printSaleMoney ? PrintTemplate.WrapperByLargeFontSizeRun(MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(totalRealMoney), 2)) : "***") + "<LineBreak/>";
                        payInfo += "抹零:" + (!printSaleMoney ? "***" : MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(sale.MlMoney ?? 0), 2)) + "<LineBreak/>";
                    }

                    // The payment methods text is always added, even when no amounts above were
                    // shown. printSaleMoney is passed to MakeSaleZffs along with the pay list.
                    payInfo += "支付方式:" + MakeSaleZffs(sale.PayList, printSaleMoney);
                    payInfo += "</Paragraph>";

                    template = template.Replace("#{PayInfo}", payInfo);
                }

                // 会员信息
                if (haveVipInfo) {
                    // The balance is printed negated. For example, a vipAccountBalance of -150
                    // prints as 150 and a positive balance prints as negative. This amount ignores
                    // the printSaleMoney mask.
                    var vipInfo =
                        "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>应收欠款:" +
                        MathCalculateUtil.RoundAsStringWithDecimalExactly(-vipAccountBalance, 2);
                    vipInfo += "</Paragraph>";

                    template = template.Replace("#{VipInfo}", vipInfo);
                } else {
                    template = template.Replace("#{VipInfo}", "");
                }

                // 备注 作废
                var descStr = "";
                {
                    // The description is escaped before the blank check, and the paragraph is
                    // opened only when there is text.
                    var desc = EscapeText(sale.Description);
                    if (!string.IsNullOrWhiteSpace(desc)) {
                        descStr += "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>备注:" + desc;
                    }

                    // For a document type that IsZf accepts, a void note is added. It opens the
                    // paragraph if there was no description, and otherwise continues the open
                    // paragraph on a new line. A null RejectedTime prints as DateTime.MinValue in
                    // "MM-dd HH:mm" form.
                    if (IsZf(sale.DocumentType)) {
                        if (descStr == "") {
                            descStr += "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>作废:";
                        } else {
                            descStr += "<LineBreak/>作废:";
                        }
                        descStr += "(" + EscapeText(sale.RejectedEmployeeName) + " " +
                                   sale.RejectedTime.GetValueOrDefault().ToString("MM-dd HH:mm") + ")" + EscapeText(sale.RejectedDescription);
                    }

                    // The closing tag is added only when a paragraph was opened, so an empty
                    // descStr clears the placeholder without leaving stray markup.
                    if (descStr != "") {
                        descStr += "</Paragraph>";
                    }

                    template = template.Replace("#{Description}", descStr);
                }

                // Tenant info is applied only after every sale section is filled, so it works on
                // the complete template text.
                template = PrintTemplate.MakeTenantInfo(template, true);

                // The document type is passed again here, together with the finished template, to
                // build the flow document that DoPrint sends to the printer from CheckPrinter.
                DoPrint(printDialog, PrintTemplate.MakeFlowDocument(sale.DocumentType, template, true));
            } catch (Exception e) {
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
            }
        }
    }
}
