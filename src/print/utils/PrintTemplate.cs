/*
 * Builds WPF FlowDocument XAML for printing by plain text substitution into string templates. The
 * wide templates are complete bordered layouts. The narrow templates are a single-column table
 * whose one cell holds slots for blocks made elsewhere. A caller passes a template through content
 * methods, which write TableRow markup into a row slot and usually finish with MakeBzWide for the
 * remark line. It also passes the template through a sizing pass (MakeFlowDocumentWide,
 * MakeFlowDocumentWideWithDz or MakeFlowDocument), which resolves widths and font sizes from
 * PrintConfig. Some builders emit tokens of their own, such as #{LargeFontSize}, #{FontSize} and
 * #{WmCodeWidth}, so the narrow sizing pass must come after them; TenantInfoCache, PrintConfig and
 * PrintSettingsModel are only read.
 */
using BririRia.common;
using BririRia.common.cache;
using BririRia.common.utils;
using BririRia.inventory.model;
using BririRia.noticeorder.model;
using BririRia.print.model;
using BririRia.settings.model;
using BririRia.sz.model;
using BririRia.tenant.model;
using System;
using System.Security;

namespace BririRia.print.utils
{
    /// <summary>
    /// A holder of template strings and the static methods that fill them, with no instance state.
    /// Every fill is a string.Replace of a #{Name} token. Replace is ordinal and case-sensitive and
    /// changes every occurrence. A token used twice, such as #{ColumnWidth} in both the
    /// FlowDocument attribute and the outer TableColumn, therefore gets one value in both places. A
    /// token that no step replaces stays in the output as literal text. Strings are immutable, so
    /// filling never alters the static templates themselves.
    /// </summary>
    public static class PrintTemplate
    {
        /// <summary>
        /// Signature strip with two cells labelled 负责人 (person in charge) and 客户签字 (customer
        /// signature), shared by every wide template. Static field initializers run in textual
        /// order, so this field and TenantInfoBottomWide must stay above the templates that
        /// concatenate them. If they were moved below, they would still be null when those
        /// templates are built. Concatenating null adds nothing, so the strip would silently
        /// disappear from every wide layout.
        /// </summary>
        private static string SigninAreaWide = "                    <Table Margin='0'>\n" +
                                                "                        <TableRowGroup>\n" +
                                                "                            <TableRow>\n" +
                                                "                                <TableCell>\n" +
                                                "                                    <Paragraph>负责人:</Paragraph>\n" +
                                                "                                </TableCell>\n" +
                                                "                                <TableCell>\n" +
                                                "                                    <Paragraph>客户签字:</Paragraph>\n" +
                                                "                                </TableCell>\n" +
                                                "                            </TableRow>\n" +
                                                "                        </TableRowGroup>\n" +
                                                "                    </Table>\n";

        /// <summary>
        /// Footer table with address and phone, appended after the outer bordered table of every
        /// wide template. MakeTenantInfoWide fills #{TenantAddress} and #{TenantPhone}. The wide
        /// sizing passes fill #{HeaderFontSize}, #{BottomColumn1Width} and #{BottomColumn2Width}.
        /// The field is public and writable, but the templates below copied its text when they were
        /// initialized, so assigning it later changes none of them.
        /// </summary>
        public static string TenantInfoBottomWide = "    <Table FontSize='#{HeaderFontSize}' Margin='0' Padding='0'>\n" +
                                                        "        <Table.Columns>\n" +
                                                        "            <TableColumn Width='#{BottomColumn1Width}' />\n" +
                                                        "            <TableColumn Width='#{BottomColumn2Width}' />\n" +
                                                        "        </Table.Columns>\n" +
                                                        "        <TableRowGroup>\n" +
                                                        "            <TableRow>\n" +
                                                        "                <TableCell>\n" +
                                                        "                    <Paragraph>地址:#{TenantAddress}</Paragraph>\n" +
                                                        "                </TableCell>\n" +
                                                        "                <TableCell>\n" +
                                                        "                    <Paragraph TextAlignment='Right'>电话:#{TenantPhone}</Paragraph>\n" +
                                                        "                </TableCell>\n" +
                                                        "            </TableRow>\n" +
                                                        "        </TableRowGroup>\n" +
                                                        "    </Table>\n";

        /// <summary>
        /// Wide layout for a notice order: an outer single-cell table styled BorderedTable1, a
        /// centred #{TenantName} title, a three-column header, and a product table headed 商品名称, 单价,
        /// 件数 (name, unit price, count). Thickness runs left, top, right, bottom. BorderedTable
        /// draws only left and top borders and BorderedCell only right and bottom, so neighbouring
        /// cells share one line instead of doubling it. Rows for #{ProductListRow} must therefore
        /// use BorderedCell and have three cells. MakeNoticeOrderTitle fills the header, and
        /// MakeNoticeOrderContentWide fills the rows, remark and #{ShippingAddressRow}.
        /// </summary>
        public static readonly string NoticeOrderTemplateWide = "<FlowDocument xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'\n" +
                "              ColumnWidth='#{ColumnWidth}' FontSize='#{FontSize}' FontFamily='宋体'\n" +
                "              xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' PagePadding='0'>\n" +
                "    <FlowDocument.Resources>\n" +
                "        <Style TargetType='Table' x:Key='BorderedTable1'>\n" +
                "            <Setter Property='CellSpacing' Value='0' />\n" +
                "            <Setter Property='BorderThickness' Value='1' />\n" +
                "            <Setter Property='BorderBrush' Value='#666' />\n" +
                "        </Style>\n" +
                "        <Style TargetType='Table' x:Key='BorderedTable'>\n" +
                "            <Setter Property='CellSpacing' Value='0' />\n" +
                "            <Setter Property='BorderThickness' Value='1 1 0 0' />\n" +
                "            <Setter Property='BorderBrush' Value='#000' />\n" +
                "        </Style>\n" +
                "        <Style TargetType='TableCell' x:Key='BorderedCell'>\n" +
                "            <Setter Property='BorderThickness' Value='0 0 1 1' />\n" +
                "            <Setter Property='BorderBrush' Value='#000' />\n" +
                "            <Setter Property='Padding' Value='3 6 3 6' />\n" +
                "        </Style>\n" +
                "    </FlowDocument.Resources>\n" +
                "    <Table Style='{StaticResource BorderedTable1}' Margin='0'>\n" +
                "        <Table.Columns>\n" +
                "            <TableColumn Width='#{ColumnWidth}' />\n" +
                "        </Table.Columns>\n" +
                "        <TableRowGroup>\n" +
                "            <TableRow>\n" +
                "                <TableCell Padding='#{Padding}'>\n" +
                "                    <Paragraph FontSize='#{TitleFontSize}' TextAlignment='Center'>\n" +
                "                        #{TenantName}\n" +
                "                    </Paragraph>\n" +
                " \n" +
                "                    <Table FontSize='#{HeaderFontSize}' Margin='0 5 0 5'>\n" +
                "                        <Table.Columns>\n" +
                "                            <TableColumn Width='#{HeaderColumn1Width}' />\n" +
                "                            <TableColumn Width='#{HeaderColumn2Width}' />\n" +
                "                            <TableColumn Width='Auto' />\n" +
                "                        </Table.Columns>\n" +
                "                        <TableRowGroup>\n" +
                "                            <TableRow>\n" +
                "                                <TableCell>\n" +
                "                                    <Paragraph xml:space='preserve'>#{VipName}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                                <TableCell>\n" +
                "                                    <Paragraph xml:space='preserve'>#{VipMobilePhone}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                                <TableCell>\n" +
                "                                    <Paragraph TextAlignment='Right'>#{CreatedTime}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                            </TableRow>\n" +
                "                            <TableRow>\n" +
                "                                <TableCell>\n" +
                "                                    <Paragraph>#{EmployeeInfo}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                                <TableCell>\n" +
                "                                    <Paragraph>#{OrderCode}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                                <TableCell>\n" +
                "                                    <Paragraph TextAlignment='Right'>#{PrintTime}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                            </TableRow>\n" +
                "                        </TableRowGroup>\n" +
                "                    </Table>\n" +
                "                    <Table Style='{StaticResource BorderedTable}' Margin='0 0 0 0'>\n" +
                "                        <TableRowGroup>\n" +
                "                            <TableRow FontWeight='Bold'>\n" +
                "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                "                                    <Paragraph TextAlignment='Center'>商品名称</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                "                                    <Paragraph TextAlignment='Center'>单价</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                "                                    <Paragraph TextAlignment='Center'>件数</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                            </TableRow>\n" +
                "                             #{ProductListRow}" +
                "                            <TableRow>\n" +
                "                                <TableCell Style='{StaticResource BorderedCell}' ColumnSpan='3'>\n" +
                "                                    <Paragraph>#{DescriptionRow}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                            </TableRow>\n" +
                "                            <TableRow>\n" +
                "                                <TableCell Style='{StaticResource BorderedCell}' ColumnSpan='3'>\n" +
                "                                    <Paragraph>#{ShippingAddressRow}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                            </TableRow>\n" +
                "                        </TableRowGroup>\n" +
                "                    </Table>\n" +
                 SigninAreaWide +
                "                </TableCell>\n" +
                "            </TableRow>\n" +
                "        </TableRowGroup>\n" +
                "    </Table>\n" +
                 TenantInfoBottomWide +
                "</FlowDocument>\n";

        /// <summary>
        /// Wide layout for an Sz document. Its header has two columns, the first sized by
        /// #{HeaderColumn3Width}, holding employee and created time over order code and print time.
        /// Its body has three columns (#{bodyColumn1Width}, #{bodyColumn2Width}, Auto) and no
        /// heading row. MakeSzOrderContentWide puts three rows into #{SzRow*}, each totalling three
        /// columns, and MakeBzWide fills the closing #{DescriptionRow}, which spans all three. The
        /// lower-case b in the body width tokens must match MakeFlowDocumentWide exactly, because
        /// Replace is case-sensitive.
        /// </summary>
        public static readonly string SzTemplateWide = "<FlowDocument xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'\n" +
                "             ColumnWidth='#{ColumnWidth}' FontSize='#{FontSize}' FontFamily='宋体'\n" +
                "              xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' PagePadding='0'>\n" +
                "    <FlowDocument.Resources>\n" +
                "        <Style TargetType='Table' x:Key='BorderedTable1'>\n" +
                "            <Setter Property='CellSpacing' Value='0' />\n" +
                "            <Setter Property='BorderThickness' Value='1' />\n" +
                "            <Setter Property='BorderBrush' Value='#666' />\n" +
                "        </Style>\n" +
                "        <Style TargetType='Table' x:Key='BorderedTable'>\n" +
                "            <Setter Property='CellSpacing' Value='0' />\n" +
                "            <Setter Property='BorderThickness' Value='1 1 0 0' />\n" +
                "            <Setter Property='BorderBrush' Value='#000' />\n" +
                "        </Style>\n" +
                "        <Style TargetType='TableCell' x:Key='BorderedCell'>\n" +
                "            <Setter Property='BorderThickness' Value='0 0 1 1' />\n" +
                "            <Setter Property='BorderBrush' Value='#000' />\n" +
                "            <Setter Property='Padding' Value='3 6 3 6' />\n" +
                "        </Style>\n" +
                "    </FlowDocument.Resources>\n" +
                "    <Table Style='{StaticResource BorderedTable1}' Margin='0'>\n" +
                "        <Table.Columns>\n" +
                "            <TableColumn Width='#{ColumnWidth}' />\n" +
                "        </Table.Columns>\n" +
                "        <TableRowGroup>\n" +
                "            <TableRow>\n" +
                "                <TableCell Padding='#{Padding}'>\n" +
                "                    <Paragraph FontSize='#{TitleFontSize}' TextAlignment='Center'>\n" +
                "                        #{TenantName}\n" +
                "                    </Paragraph>\n" +
                " \n" +
                "                    <Table FontSize='#{HeaderFontSize}' Margin='0 5 0 5'>\n" +
                "                        <Table.Columns>\n" +
                "                            <TableColumn Width='#{HeaderColumn3Width}' />\n" +
                "                            <TableColumn Width='Auto' />\n" +
                "                        </Table.Columns>\n" +
                "                        <TableRowGroup>\n" +
                "                            <TableRow>\n" +
                "                                <TableCell>\n" +
                "                                    <Paragraph xml:space='preserve'>#{EmployeeInfo}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                                <TableCell>\n" +
                "                                    <Paragraph TextAlignment='Right'>#{CreatedTime}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                            </TableRow>\n" +
                "                            <TableRow>\n" +
                "                                <TableCell>\n" +
                "                                    <Paragraph>#{OrderCode}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                                <TableCell>\n" +
                "                                    <Paragraph TextAlignment='Right'>#{PrintTime}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                            </TableRow>\n" +
                "                        </TableRowGroup>\n" +
                "                    </Table>\n" +
                "                    <Table Style='{StaticResource BorderedTable}' Margin='0 0 0 0'>\n" +
                "                        <Table.Columns>\n" +
                "                            <TableColumn Width='#{bodyColumn1Width}' />\n" +
                "                            <TableColumn Width='#{bodyColumn2Width}' />\n" +
                "                            <TableColumn Width='Auto' />\n" +
                "                        </Table.Columns>\n" +
                "                        <TableRowGroup>\n" +
                "                             #{SzRow}" +
                "                            <TableRow>\n" +
                "                                <TableCell Style='{StaticResource BorderedCell}' ColumnSpan='3'>\n" +
                "                                    <Paragraph>#{DescriptionRow}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                            </TableRow>\n" +
                "                        </TableRowGroup>\n" +
                "                    </Table>\n" +
                 SigninAreaWide +
                "                </TableCell>\n" +
                "            </TableRow>\n" +
                "        </TableRowGroup>\n" +
                "    </Table>\n" +
                 TenantInfoBottomWide +
                "</FlowDocument>\n";

        /// <summary>
        /// Wide layout shared by MakeJsOrderContentWide and MakeCzOrderContentWide, both of which
        /// write their rows into #{JsRow}. The first header row pairs #{VipOrSupplierInfo} with
        /// #{VipOrSupplierMobilePhone} and the created time. The second holds employee, order code
        /// and print time. The body reuses the three body column widths of SzTemplateWide, so every
        /// injected row must total three columns. Unlike the other wide layouts, the remark row
        /// here is explicitly left-aligned.
        /// </summary>
        public static readonly string JsTemplateWide = "<FlowDocument xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'\n" +
                "              ColumnWidth='#{ColumnWidth}' FontSize='#{FontSize}' FontFamily='宋体'\n" +
                "              xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' PagePadding='0'>\n" +
                "    <FlowDocument.Resources>\n" +
                "        <Style TargetType='Table' x:Key='BorderedTable1'>\n" +
                "            <Setter Property='CellSpacing' Value='0' />\n" +
                "            <Setter Property='BorderThickness' Value='1' />\n" +
                "            <Setter Property='BorderBrush' Value='#666' />\n" +
                "        </Style>\n" +
                "        <Style TargetType='Table' x:Key='BorderedTable'>\n" +
                "            <Setter Property='CellSpacing' Value='0' />\n" +
                "            <Setter Property='BorderThickness' Value='1 1 0 0' />\n" +
                "            <Setter Property='BorderBrush' Value='#000' />\n" +
                "        </Style>\n" +
                "        <Style TargetType='TableCell' x:Key='BorderedCell'>\n" +
                "            <Setter Property='BorderThickness' Value='0 0 1 1' />\n" +
                "            <Setter Property='BorderBrush' Value='#000' />\n" +
                "            <Setter Property='Padding' Value='3 6 3 6' />\n" +
                "        </Style>\n" +
                "    </FlowDocument.Resources>\n" +
                "    <Table Style='{StaticResource BorderedTable1}' Margin='0'>\n" +
                "        <Table.Columns>\n" +
                "            <TableColumn Width='#{ColumnWidth}' />\n" +
                "        </Table.Columns>\n" +
                "        <TableRowGroup>\n" +
                "            <TableRow>\n" +
                "                <TableCell Padding='#{Padding}'>\n" +
                "                    <Paragraph FontSize='#{TitleFontSize}' TextAlignment='Center'>\n" +
                "                        #{TenantName}\n" +
                "                    </Paragraph>\n" +
                " \n" +
                "                    <Table FontSize='#{HeaderFontSize}' Margin='0 5 0 5'>\n" +
                "                        <Table.Columns>\n" +
                "                            <TableColumn Width='#{HeaderColumn1Width}' />\n" +
                "                            <TableColumn Width='#{HeaderColumn2Width}' />\n" +
                "                            <TableColumn Width='Auto' />\n" +
                "                        </Table.Columns>\n" +
                "                        <TableRowGroup>\n" +
                "                            <TableRow>\n" +
                "                                <TableCell>\n" +
                "                                    <Paragraph>#{VipOrSupplierInfo}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                                <TableCell>\n" +
                "                                    <Paragraph xml:space='preserve'>#{VipOrSupplierMobilePhone}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                                <TableCell>\n" +
                "                                    <Paragraph TextAlignment='Right'>#{CreatedTime}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                            </TableRow>\n" +
                "                            <TableRow>\n" +
                "                                <TableCell>\n" +
                "                                    <Paragraph>#{EmployeeInfo}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                                <TableCell>\n" +
                "                                    <Paragraph>#{OrderCode}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                                <TableCell>\n" +
                "                                    <Paragraph TextAlignment='Right'>#{PrintTime}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                            </TableRow>\n" +
                "                        </TableRowGroup>\n" +
                "                    </Table>\n" +
                "                    <Table Style='{StaticResource BorderedTable}' Margin='0 0 0 0'>\n" +
                "                        <Table.Columns>\n" +
                "                            <TableColumn Width='#{bodyColumn1Width}' />\n" +
                "                            <TableColumn Width='#{bodyColumn2Width}' />\n" +
                "                            <TableColumn Width='Auto' />\n" +
                "                        </Table.Columns>\n" +
                "                        <TableRowGroup>\n" +
                "                             #{JsRow}" +
                "                        <TableRow>\n" +
                "                                <TableCell Style='{StaticResource BorderedCell}' ColumnSpan='3'>\n" +
                "                                    <Paragraph TextAlignment='Left'>#{DescriptionRow}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                        </TableRow>\n" +
                "                        </TableRowGroup>\n" +
                "                    </Table>\n" +
                 SigninAreaWide +
                "                </TableCell>\n" +
                "            </TableRow>\n" +
                "        </TableRowGroup>\n" +
                "    </Table>\n" +
                 TenantInfoBottomWide +
                "</FlowDocument>\n";

        /// <summary>
        /// Wide layout for a supply document, with #{SupplierInfo} and #{BatchNo} in the first
        /// header row. The bold heading of the product table has six cells: 商品编号, 商品名称, 件数, 重量, 单价,
        /// 金额 (code, name, count, weight, unit price, amount). The closing remark spans six, so
        /// rows for #{ProductListRow} must total six columns. Only the name column gets a width
        /// token, #{ProductNameColumnWidth}: Auto at 743 wide and a fixed figure at 509 wide.
        /// BorderedCell padding here is a uniform 3, tighter than in the notice-order and Sz
        /// layouts.
        /// </summary>
        public static readonly string SupplyTemplateWide = "<FlowDocument xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'\n" +
                "              ColumnWidth='#{ColumnWidth}' FontSize='#{FontSize}' FontFamily='宋体'\n" +
                "              xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' PagePadding='0' >\n" +
                "    <FlowDocument.Resources>\n" +
                "        <Style TargetType='Table' x:Key='BorderedTable1'>\n" +
                "            <Setter Property='CellSpacing' Value='0' />\n" +
                "            <Setter Property='BorderThickness' Value='1' />\n" +
                "            <Setter Property='BorderBrush' Value='#666' />\n" +
                "        </Style>\n" +
                "        <Style TargetType='Table' x:Key='BorderedTable'>\n" +
                "            <Setter Property='CellSpacing' Value='0' />\n" +
                "            <Setter Property='BorderThickness' Value='1 1 0 0' />\n" +
                "            <Setter Property='BorderBrush' Value='#000' />\n" +
                "        </Style>\n" +
                "        <Style TargetType='TableCell' x:Key='BorderedCell'>\n" +
                "            <Setter Property='BorderThickness' Value='0 0 1 1' />\n" +
                "            <Setter Property='BorderBrush' Value='#000' />\n" +
                "            <Setter Property='Padding' Value='3' />\n" +
                "        </Style>\n" +
                "    </FlowDocument.Resources>\n" +
                "    <Table Style='{StaticResource BorderedTable1}' Margin='0'>\n" +
                "        <Table.Columns>\n" +
                "            <TableColumn Width='#{ColumnWidth}' />\n" +
                "        </Table.Columns>\n" +
                "        <TableRowGroup>\n" +
                "            <TableRow>\n" +
                "                <TableCell Padding='#{Padding}'>\n" +
                "                    <Paragraph FontSize='#{TitleFontSize}' TextAlignment='Center'>\n" +
                "                        #{TenantName}\n" +
                "                    </Paragraph>\n" +
                " \n" +
                "                    <Table FontSize='#{HeaderFontSize}' Margin='0 5 0 5'>\n" +
                "                        <Table.Columns>\n" +
                "                            <TableColumn Width='#{HeaderColumn1Width}' />\n" +
                "                            <TableColumn Width='#{HeaderColumn2Width}' />\n" +
                "                            <TableColumn Width='Auto' />\n" +
                "                        </Table.Columns>\n" +
                "                        <TableRowGroup>\n" +
                "                            <TableRow>\n" +
                "                                <TableCell>\n" +
                "                                    <Paragraph>#{SupplierInfo}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                                <TableCell>\n" +
                "                                    <Paragraph xml:space='preserve'>#{BatchNo}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                                <TableCell>\n" +
                "                                    <Paragraph TextAlignment='Right'>#{CreatedTime}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                            </TableRow>\n" +
                "                            <TableRow>\n" +
                "                                <TableCell>\n" +
                "                                    <Paragraph>#{EmployeeInfo}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                                <TableCell>\n" +
                "                                    <Paragraph>#{OrderCode}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                                <TableCell>\n" +
                "                                    <Paragraph TextAlignment='Right'>#{PrintTime}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                            </TableRow>\n" +
                "                        </TableRowGroup>\n" +
                "                    </Table>\n" +
                "                    <Table Style='{StaticResource BorderedTable}' Margin='0 0 0 0'>\n" +
                "                        <Table.Columns>\n" +
                "                            <TableColumn/>\n" +
                "                            <TableColumn Width='#{ProductNameColumnWidth}'/>\n" +
                "                            <TableColumn/>\n" +
                "                            <TableColumn/>\n" +
                "                            <TableColumn/>\n" +
                "                            <TableColumn/>\n" +
                "                            <TableColumn/>\n" +
                "                        </Table.Columns>\n" +
                "                        <TableRowGroup>\n" +
                "                            <TableRow FontWeight='Bold'>\n" +
                "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                "                                    <Paragraph TextAlignment='Center'>商品编号</Paragraph>\n" +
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
                "                            </TableRow>\n" +
                "                             #{ProductListRow}" +
                "                            <TableRow>\n" +
                "                                <TableCell Style='{StaticResource BorderedCell}' ColumnSpan='6'>\n" +
                "                                    <Paragraph>#{DescriptionRow}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                            </TableRow>\n" +
                "                        </TableRowGroup>\n" +
                "                    </Table>\n" +
                 SigninAreaWide +
                "                </TableCell>\n" +
                "            </TableRow>\n" +
                "        </TableRowGroup>\n" +
                "    </Table>\n" +
                 TenantInfoBottomWide +
                "</FlowDocument>\n";

        /// <summary>
        /// Wide sales layout with the same six-cell product heading as SupplyTemplateWide, and
        /// #{VipInfo} and #{VipMobilePhone} in the first header row. MakeSaleProductListWide fills
        /// #{ProductListRow} with product, extra, basket and Zc rows plus subtotals. Every row it
        /// emits has either six BorderedCell cells or one cell spanning six, matching this heading.
        /// Only the name column takes a width token; the summary, extra and remark rows rely on the
        /// same six-column grid.
        /// </summary>
        public static readonly string SaleTemplateWide = "<FlowDocument xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'\n" +
                "              ColumnWidth='#{ColumnWidth}' FontSize='#{FontSize}' FontFamily='宋体'\n" +
                "              xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' PagePadding='0' >\n" +
                "    <FlowDocument.Resources>\n" +
                "        <Style TargetType='Table' x:Key='BorderedTable1'>\n" +
                "            <Setter Property='CellSpacing' Value='0' />\n" +
                "            <Setter Property='BorderThickness' Value='1' />\n" +
                "            <Setter Property='BorderBrush' Value='#666' />\n" +
                "        </Style>\n" +
                "        <Style TargetType='Table' x:Key='BorderedTable'>\n" +
                "            <Setter Property='CellSpacing' Value='0' />\n" +
                "            <Setter Property='BorderThickness' Value='1 1 0 0' />\n" +
                "            <Setter Property='BorderBrush' Value='#000' />\n" +
                "        </Style>\n" +
                "        <Style TargetType='TableCell' x:Key='BorderedCell'>\n" +
                "            <Setter Property='BorderThickness' Value='0 0 1 1' />\n" +
                "            <Setter Property='BorderBrush' Value='#000' />\n" +
                "            <Setter Property='Padding' Value='3' />\n" +
                "        </Style>\n" +
                "    </FlowDocument.Resources>\n" +
                "    <Table Style='{StaticResource BorderedTable1}' Margin='0'>\n" +
                "        <Table.Columns>\n" +
                "            <TableColumn Width='#{ColumnWidth}' />\n" +
                "        </Table.Columns>\n" +
                "        <TableRowGroup>\n" +
                "            <TableRow>\n" +
                "                <TableCell Padding='#{Padding}'>\n" +
                "                    <Paragraph FontSize='#{TitleFontSize}' TextAlignment='Center'>\n" +
                "                        #{TenantName}\n" +
                "                    </Paragraph>\n" +
                " \n" +
                "                    <Table FontSize='#{HeaderFontSize}' Margin='0 5 0 5'>\n" +
                "                        <Table.Columns>\n" +
                "                            <TableColumn Width='#{HeaderColumn1Width}' />\n" +
                "                            <TableColumn Width='#{HeaderColumn2Width}' />\n" +
                "                            <TableColumn Width='Auto' />\n" +
                "                        </Table.Columns>\n" +
                "                        <TableRowGroup>\n" +
                "                            <TableRow>\n" +
                "                                <TableCell>\n" +
                "                                    <Paragraph>#{VipInfo}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                                <TableCell>\n" +
                "                                    <Paragraph xml:space='preserve'>#{VipMobilePhone}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                                <TableCell>\n" +
                "                                    <Paragraph TextAlignment='Right'>#{CreatedTime}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                            </TableRow>\n" +
                "                            <TableRow>\n" +
                "                                <TableCell>\n" +
                "                                    <Paragraph>#{EmployeeInfo}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                                <TableCell>\n" +
                "                                    <Paragraph>#{OrderCode}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                                <TableCell>\n" +
                "                                    <Paragraph TextAlignment='Right'>#{PrintTime}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                            </TableRow>\n" +
                "                        </TableRowGroup>\n" +
                "                    </Table>\n" +
                "                    <Table Style='{StaticResource BorderedTable}' Margin='0 0 0 0'>\n" +
                "                        <Table.Columns>\n" +
                "                            <TableColumn/>\n" +
                "                            <TableColumn Width='#{ProductNameColumnWidth}'/>\n" +
                "                            <TableColumn/>\n" +
                "                            <TableColumn/>\n" +
                "                            <TableColumn/>\n" +
                "                            <TableColumn/>\n" +
                "                        </Table.Columns>\n" +
                "                        <TableRowGroup>\n" +
                "                            <TableRow FontWeight='Bold'>\n" +
                "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                "                                    <Paragraph TextAlignment='Center'>商品编号</Paragraph>\n" +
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
                "                            </TableRow>\n" +
                "                             #{ProductListRow}" +
                "                            <TableRow>\n" +
                "                                <TableCell Style='{StaticResource BorderedCell}' ColumnSpan='6'>\n" +
                "                                    <Paragraph>#{DescriptionRow}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                            </TableRow>\n" +
                "                        </TableRowGroup>\n" +
                "                    </Table>\n" +
                 SigninAreaWide +
                "                </TableCell>\n" +
                "            </TableRow>\n" +
                "        </TableRowGroup>\n" +
                "    </Table>\n" +
                 TenantInfoBottomWide +
                "</FlowDocument>\n";

        /// <summary>
        /// Wide basket layout whose body table declares no columns and has no fixed heading.
        /// #{ProductListHeaderRow} is a slot for heading markup, and no method here replaces it, so
        /// it prints as text unless it is filled. The item rows from MakeBasketItemListWide have
        /// three cells (count, unit price, total). The #{ProductListSummary} row spans three and is
        /// right-aligned, and the remark row follows it.
        /// </summary>
        public static readonly string BasketTemplateWide = "<FlowDocument xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'\n" +
                "              ColumnWidth='#{ColumnWidth}' FontSize='#{FontSize}' FontFamily='宋体'\n" +
                "              xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' PagePadding='0' >\n" +
                "    <FlowDocument.Resources>\n" +
                "        <Style TargetType='Table' x:Key='BorderedTable1'>\n" +
                "            <Setter Property='CellSpacing' Value='0' />\n" +
                "            <Setter Property='BorderThickness' Value='1' />\n" +
                "            <Setter Property='BorderBrush' Value='#666' />\n" +
                "        </Style>\n" +
                "        <Style TargetType='Table' x:Key='BorderedTable'>\n" +
                "            <Setter Property='CellSpacing' Value='0' />\n" +
                "            <Setter Property='BorderThickness' Value='1 1 0 0' />\n" +
                "            <Setter Property='BorderBrush' Value='#000' />\n" +
                "        </Style>\n" +
                "        <Style TargetType='TableCell' x:Key='BorderedCell'>\n" +
                "            <Setter Property='BorderThickness' Value='0 0 1 1' />\n" +
                "            <Setter Property='BorderBrush' Value='#000' />\n" +
                "            <Setter Property='Padding' Value='3' />\n" +
                "        </Style>\n" +
                "    </FlowDocument.Resources>\n" +
                "    <Table Style='{StaticResource BorderedTable1}' Margin='0'>\n" +
                "        <Table.Columns>\n" +
                "            <TableColumn Width='#{ColumnWidth}' />\n" +
                "        </Table.Columns>\n" +
                "        <TableRowGroup>\n" +
                "            <TableRow>\n" +
                "                <TableCell Padding='#{Padding}'>\n" +
                "                    <Paragraph FontSize='#{TitleFontSize}' TextAlignment='Center'>\n" +
                "                        #{TenantName}\n" +
                "                    </Paragraph>\n" +
                " \n" +
                "                    <Table FontSize='#{HeaderFontSize}' Margin='0 5 0 5'>\n" +
                "                        <Table.Columns>\n" +
                "                            <TableColumn Width='#{HeaderColumn1Width}' />\n" +
                "                            <TableColumn Width='#{HeaderColumn2Width}' />\n" +
                "                            <TableColumn Width='Auto' />\n" +
                "                        </Table.Columns>\n" +
                "                        <TableRowGroup>\n" +
                "                            <TableRow>\n" +
                "                                <TableCell>\n" +
                "                                    <Paragraph>#{VipInfo}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                                <TableCell>\n" +
                "                                    <Paragraph xml:space='preserve'>#{VipMobilePhone}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                                <TableCell>\n" +
                "                                    <Paragraph TextAlignment='Right'>#{CreatedTime}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                            </TableRow>\n" +
                "                            <TableRow>\n" +
                "                                <TableCell>\n" +
                "                                    <Paragraph>#{EmployeeInfo}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                                <TableCell>\n" +
                "                                    <Paragraph>#{OrderCode}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                                <TableCell>\n" +
                "                                    <Paragraph TextAlignment='Right'>#{PrintTime}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                            </TableRow>\n" +
                "                        </TableRowGroup>\n" +
                "                    </Table>\n" +
                "                    <Table Style='{StaticResource BorderedTable}' Margin='0 0 0 0'>\n" +
                "                        <TableRowGroup>\n" +
                "                             #{ProductListHeaderRow} " +
                "                             #{ProductListRow}" +
                "                            <TableRow>\n" +
                "                                <TableCell Style='{StaticResource BorderedCell}' ColumnSpan='3'>\n" +
                "                                    <Paragraph TextAlignment='Right'>#{ProductListSummary}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                            </TableRow>\n" +
                "                            <TableRow>\n" +
                "                                <TableCell Style='{StaticResource BorderedCell}' ColumnSpan='3'>\n" +
                "                                    <Paragraph>#{DescriptionRow}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                            </TableRow>\n" +
                "                        </TableRowGroup>\n" +
                "                    </Table>\n" +
                 SigninAreaWide +
                "                </TableCell>\n" +
                "            </TableRow>\n" +
                "        </TableRowGroup>\n" +
                "    </Table>\n" +
                 TenantInfoBottomWide +
                "</FlowDocument>\n";

        /// <summary>
        /// Wide stock-count layout. Its six heading cells are 商品编号, 商品名称, 盘点前, 盘点后, 盘点正负差, 正负金额
        /// (code, name, count before, count after, plus/minus difference, plus/minus amount).
        /// MakeInventoryContentWide emits six-cell rows and pads the list to at least four rows. It
        /// also writes the gain and loss totals into the right-aligned #{InventorySummary} row
        /// spanning six columns. MakeInventoryTitle fills the two-column header of employee,
        /// created time, order code and print time.
        /// </summary>
        public static readonly string InventoryTemplateWide = "<FlowDocument xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'\n" +
                "              ColumnWidth='#{ColumnWidth}' FontSize='#{FontSize}' FontFamily='宋体'\n" +
                "              xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' PagePadding='0'>\n" +
                "    <FlowDocument.Resources>\n" +
                "        <Style TargetType='Table' x:Key='BorderedTable1'>\n" +
                "            <Setter Property='CellSpacing' Value='0' />\n" +
                "            <Setter Property='BorderThickness' Value='1' />\n" +
                "            <Setter Property='BorderBrush' Value='#666' />\n" +
                "        </Style>\n" +
                "        <Style TargetType='Table' x:Key='BorderedTable'>\n" +
                "            <Setter Property='CellSpacing' Value='0' />\n" +
                "            <Setter Property='BorderThickness' Value='1 1 0 0' />\n" +
                "            <Setter Property='BorderBrush' Value='#000' />\n" +
                "        </Style>\n" +
                "        <Style TargetType='TableCell' x:Key='BorderedCell'>\n" +
                "            <Setter Property='BorderThickness' Value='0 0 1 1' />\n" +
                "            <Setter Property='BorderBrush' Value='#000' />\n" +
                "            <Setter Property='Padding' Value='3' />\n" +
                "        </Style>\n" +
                "    </FlowDocument.Resources>\n" +
                "    <Table Style='{StaticResource BorderedTable1}' Margin='0'>\n" +
                "        <Table.Columns>\n" +
                "            <TableColumn Width='#{ColumnWidth}' />\n" +
                "        </Table.Columns>\n" +
                "        <TableRowGroup>\n" +
                "            <TableRow>\n" +
                "                <TableCell Padding='#{Padding}'>\n" +
                "                    <Paragraph FontSize='#{TitleFontSize}' TextAlignment='Center'>\n" +
                "                        #{TenantName}\n" +
                "                    </Paragraph>\n" +
                " \n" +
                "                    <Table FontSize='#{HeaderFontSize}' Margin='0 5 0 5'>\n" +
                "                        <Table.Columns>\n" +
                "                            <TableColumn Width='#{HeaderColumn3Width}' />\n" +
                "                            <TableColumn Width='Auto' />\n" +
                "                        </Table.Columns>\n" +
                "                        <TableRowGroup>\n" +
                "                            <TableRow>\n" +
                "                                <TableCell>\n" +
                "                                    <Paragraph>#{EmployeeInfo}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                                <TableCell>\n" +
                "                                    <Paragraph TextAlignment='Right'>#{CreatedTime}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                            </TableRow>\n" +
                "                            <TableRow>\n" +
                "                                <TableCell>\n" +
                "                                    <Paragraph>#{OrderCode}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                                <TableCell>\n" +
                "                                    <Paragraph TextAlignment='Right'>#{PrintTime}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                            </TableRow>\n" +
                "                        </TableRowGroup>\n" +
                "                    </Table>\n" +
                "                    <Table Style='{StaticResource BorderedTable}' Margin='0 0 0 0'>\n" +
                "                        <Table.Columns>\n" +
                "                            <TableColumn/>\n" +
                "                            <TableColumn Width='#{ProductNameColumnWidth}'/>\n" +
                "                            <TableColumn/>\n" +
                "                            <TableColumn/>\n" +
                "                            <TableColumn/>\n" +
                "                            <TableColumn/>\n" +
                "                        </Table.Columns>\n" +
                "                        <TableRowGroup>\n" +
                "                            <TableRow FontWeight='Bold'>\n" +
                "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                "                                    <Paragraph TextAlignment='Center'>商品编号</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                "                                    <Paragraph TextAlignment='Center'>商品名称</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                "                                    <Paragraph TextAlignment='Center'>盘点前</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                "                                    <Paragraph TextAlignment='Center'>盘点后</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                "                                    <Paragraph TextAlignment='Center'>盘点正负差</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                "                                    <Paragraph TextAlignment='Center'>正负金额</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                            </TableRow>\n" +
                "                             #{ProductListRow}" +
                "                            <TableRow>\n" +
                "                                <TableCell Style='{StaticResource BorderedCell}' ColumnSpan='6'>\n" +
                "                                    <Paragraph TextAlignment='Right'>#{InventorySummary}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                            </TableRow>\n" +
                "                            <TableRow>\n" +
                "                                <TableCell Style='{StaticResource BorderedCell}' ColumnSpan='6'>\n" +
                "                                    <Paragraph>#{DescriptionRow}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                            </TableRow>\n" +
                "                        </TableRowGroup>\n" +
                "                    </Table>\n" +
                 SigninAreaWide +
                "                </TableCell>\n" +
                "            </TableRow>\n" +
                "        </TableRowGroup>\n" +
                "    </Table>\n" +
                 TenantInfoBottomWide +
                "</FlowDocument>\n";

        /// <summary>
        /// Shift layout with its sizes written in directly: 743 wide, font 15, title 20, header
        /// font 12, header columns 232 and 200. Its own body therefore ignores print_wide_size. The
        /// eight heading cells are 项目名称 (item name), 现金 (cash), 微支付, 支付宝, 银联卡, 赊账 (credit), 充值卡 and
        /// 合计 (total), and #{ShiftSummary} spans all eight. The footer appended from
        /// TenantInfoBottomWide still carries #{HeaderFontSize} and the bottom width tokens, so a
        /// wide sizing pass is needed to give the footer real values.
        /// </summary>
        public static readonly string ShiftTemplateWide = "<FlowDocument xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'\n" +
                "              ColumnWidth='743' FontSize='15' FontFamily='宋体'\n" +
                "              xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' PagePadding='0'>\n" +
                "    <FlowDocument.Resources>\n" +
                "        <Style TargetType='Table' x:Key='BorderedTable1'>\n" +
                "            <Setter Property='CellSpacing' Value='0' />\n" +
                "            <Setter Property='BorderThickness' Value='1' />\n" +
                "            <Setter Property='BorderBrush' Value='#666' />\n" +
                "        </Style>\n" +
                "        <Style TargetType='Table' x:Key='BorderedTable'>\n" +
                "            <Setter Property='CellSpacing' Value='0' />\n" +
                "            <Setter Property='BorderThickness' Value='1 1 0 0' />\n" +
                "            <Setter Property='BorderBrush' Value='#000' />\n" +
                "        </Style>\n" +
                "        <Style TargetType='TableCell' x:Key='BorderedCell'>\n" +
                "            <Setter Property='BorderThickness' Value='0 0 1 1' />\n" +
                "            <Setter Property='BorderBrush' Value='#000' />\n" +
                "            <Setter Property='Padding' Value='3' />\n" +
                "        </Style>\n" +
                "    </FlowDocument.Resources>\n" +
                "    <Table Style='{StaticResource BorderedTable1}' Margin='0'>\n" +
                "        <Table.Columns>\n" +
                "            <TableColumn Width='743' />\n" +
                "        </Table.Columns>\n" +
                "        <TableRowGroup>\n" +
                "            <TableRow>\n" +
                "                <TableCell Padding='10 5 25 10'>\n" +
                "                    <Paragraph FontSize='20' TextAlignment='Center'>\n" +
                "                        #{TenantName}\n" +
                "                    </Paragraph>\n" +
                " \n" +
                "                    <Table FontSize='12' Margin='0 5 0 5'>\n" +
                "                        <Table.Columns>\n" +
                "                            <TableColumn Width='232' />\n" +
                "                            <TableColumn Width='200' />\n" +
                "                            <TableColumn Width='Auto' />\n" +
                "                        </Table.Columns>\n" +
                "                        <TableRowGroup>\n" +
                "                            <TableRow>\n" +
                "                                <TableCell>\n" +
                "                                    <Paragraph>#{EmployeeInfo}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                                <TableCell>\n" +
                "                                    <Paragraph>#{OnTime}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                                <TableCell>\n" +
                "                                    <Paragraph TextAlignment='Right'>#{OffTime}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                            </TableRow>\n" +
                "                        </TableRowGroup>\n" +
                "                    </Table>\n" +
                "                    <Table Style='{StaticResource BorderedTable}' Margin='0 0 0 0'>\n" +
                "                        <TableRowGroup>\n" +
                "                            <TableRow FontWeight='Bold'>\n" +
                "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                "                                    <Paragraph TextAlignment='Center'>项目名称</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                "                                    <Paragraph TextAlignment='Center'>现金</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                "                                    <Paragraph TextAlignment='Center'>微支付</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                "                                    <Paragraph TextAlignment='Center'>支付宝</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                "                                    <Paragraph TextAlignment='Center'>银联卡</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                "                                    <Paragraph TextAlignment='Center'>赊账</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                "                                    <Paragraph TextAlignment='Center'>充值卡</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                "                                    <Paragraph TextAlignment='Center'>合计</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                            </TableRow>\n" +
                "                             #{ShiftListRow}" +
                "                            <TableRow>\n" +
                "                                <TableCell Style='{StaticResource BorderedCell}' ColumnSpan='8'>\n" +
                "                                    <Paragraph>#{ShiftSummary}</Paragraph>\n" +
                "                                </TableCell>\n" +
                "                            </TableRow>\n" +
                "                        </TableRowGroup>\n" +
                "                    </Table>\n" +
                 SigninAreaWide +
                "                </TableCell>\n" +
                "            </TableRow>\n" +
                "        </TableRowGroup>\n" +
                "    </Table>\n" +
                 TenantInfoBottomWide +
                "</FlowDocument>\n";

        /// <summary>
        /// Narrow sales layout: one table with one column, whose single cell holds slots in this
        /// order: title, header, products, extras, baskets, Zc, summary, payment, VIP, remark and
        /// tenant info. The keyless styles apply to every TableCell, Table and Paragraph in the
        /// document and zero their padding, margin and cell spacing, so spacing comes only from the
        /// inserted blocks. MakeFlowDocument sets #{ColumnWidth} to 176, 240 or 272 and also sets
        /// #{FontSize}; MakeTenantInfo fills #{TenantInfoRow}.
        /// </summary>
        public static string SaleTemplate = "<FlowDocument xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'\n" +
                "              FontFamily='宋体' FontSize='#{FontSize}' ColumnWidth='#{ColumnWidth}'\n" +
                "              PagePadding='0 0 0 0'>\n" +
                "    <FlowDocument.Resources>\n" +
                "        <Style TargetType='TableCell'>\n" +
                "            <Setter Property='Padding' Value='0'/>\n" +
                "        </Style>\n" +
                "        <Style TargetType='Table'>\n" +
                "            <Setter Property='Margin' Value='0'/>\n" +
                "            <Setter Property='Padding' Value='0'/>\n" +
                "            <Setter Property='CellSpacing' Value='0'/>\n" +
                "        </Style>\n" +
                "        <Style TargetType='Paragraph'>\n" +
                "            <Setter Property='Margin' Value='0'/>\n" +
                "            <Setter Property='Padding' Value='0'/>\n" +
                "        </Style>\n" +
                "    </FlowDocument.Resources>\n" +
                "    <Table>\n" +
                "        <Table.Columns>\n" +
                "            <TableColumn Width='#{ColumnWidth}'></TableColumn>\n" +
                "        </Table.Columns>\n" +
                "        <TableRowGroup>\n" +
                "            <TableRow>\n" +
                "                <TableCell>\n" +
                "                    #{TenantName}\n" +
                "                    #{Header}\n" +
                "                    #{Product}\n" +
                "                    #{ExtraInfo}\n" +
                "                    #{BasketInfo}\n" +
                "                    #{ZcInfo}\n" +
                "                    #{Summary}\n" +
                "                    #{PayInfo}\n" +
                "                    #{VipInfo}\n" +
                "                    #{Description}\n" +
                "                    #{TenantInfoRow}\n" +
                "                </TableCell>\n" +
                "            </TableRow>\n" +
                "        </TableRowGroup>\n" +
                "    </Table>\n" +
                "</FlowDocument>";

        /// <summary>
        /// Narrow supply layout with the same zero-spacing styles as SaleTemplate. Its cell holds
        /// slots for title, header, products, summary, #{SupplierInfo}, remark and tenant info.
        /// This class fills only #{TenantInfoRow} (through MakeTenantInfo) and the size tokens
        /// (through MakeFlowDocument).
        /// </summary>
        public static string SupplyTemplate = "<FlowDocument xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'\n" +
                "              FontFamily='宋体' FontSize='#{FontSize}' ColumnWidth='#{ColumnWidth}'\n" +
                "              PagePadding='0 0 0 0'>\n" +
                "    <FlowDocument.Resources>\n" +
                "        <Style TargetType='TableCell'>\n" +
                "            <Setter Property='Padding' Value='0'/>\n" +
                "        </Style>\n" +
                "        <Style TargetType='Table'>\n" +
                "            <Setter Property='Margin' Value='0'/>\n" +
                "            <Setter Property='Padding' Value='0'/>\n" +
                "            <Setter Property='CellSpacing' Value='0'/>\n" +
                "        </Style>\n" +
                "        <Style TargetType='Paragraph'>\n" +
                "            <Setter Property='Margin' Value='0'/>\n" +
                "            <Setter Property='Padding' Value='0'/>\n" +
                "        </Style>\n" +
                "    </FlowDocument.Resources>\n" +
                "    <Table>\n" +
                "        <Table.Columns>\n" +
                "            <TableColumn Width='#{ColumnWidth}'></TableColumn>\n" +
                "        </Table.Columns>\n" +
                "        <TableRowGroup>\n" +
                "            <TableRow>\n" +
                "                <TableCell>\n" +
                "                    #{TenantName}\n" +
                "                    #{Header}\n" +
                "                    #{Product}\n" +
                "                    #{Summary}\n" +
                "                    #{SupplierInfo}\n" +
                "                    #{Description}\n" +
                "                    #{TenantInfoRow}\n" +
                "                </TableCell>\n" +
                "            </TableRow>\n" +
                "        </TableRowGroup>\n" +
                "    </Table>\n" +
                "</FlowDocument>";

        /// <summary>
        /// Narrow stock-count layout with title, header, products, summary, remark and tenant-info
        /// slots and the same zero-spacing styles. MakeFlowDocument gives document type "PD" its
        /// own set of #{Cw1} to #{Cw4} widths for any inserted blocks that use those tokens.
        /// </summary>
        public static string InventoryTemplate = "<FlowDocument xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'\n" +
                "              FontFamily='宋体' FontSize='#{FontSize}' ColumnWidth='#{ColumnWidth}'\n" +
                "              PagePadding='0 0 0 0'>\n" +
                "    <FlowDocument.Resources>\n" +
                "        <Style TargetType='TableCell'>\n" +
                "            <Setter Property='Padding' Value='0'/>\n" +
                "        </Style>\n" +
                "        <Style TargetType='Table'>\n" +
                "            <Setter Property='Margin' Value='0'/>\n" +
                "            <Setter Property='Padding' Value='0'/>\n" +
                "            <Setter Property='CellSpacing' Value='0'/>\n" +
                "        </Style>\n" +
                "        <Style TargetType='Paragraph'>\n" +
                "            <Setter Property='Margin' Value='0'/>\n" +
                "            <Setter Property='Padding' Value='0'/>\n" +
                "        </Style>\n" +
                "    </FlowDocument.Resources>\n" +
                "    <Table>\n" +
                "        <Table.Columns>\n" +
                "            <TableColumn Width='#{ColumnWidth}'></TableColumn>\n" +
                "        </Table.Columns>\n" +
                "        <TableRowGroup>\n" +
                "            <TableRow>\n" +
                "                <TableCell>\n" +
                "                    #{TenantName}\n" +
                "                    #{Header}\n" +
                "                    #{Product}\n" +
                "                    #{Summary}\n" +
                "                    #{Description}\n" +
                "                    #{TenantInfoRow}\n" +
                "                </TableCell>\n" +
                "            </TableRow>\n" +
                "        </TableRowGroup>\n" +
                "    </Table>\n" +
                "</FlowDocument>";

        /// <summary>
        /// Narrow order layout with title, header, products and remark only. It has no
        /// #{TenantInfoRow} slot, so MakeTenantInfo finds nothing to replace and returns the text
        /// unchanged. No contact lines or QR images can appear on this layout.
        /// </summary>
        public static string OrderTemplate = "<FlowDocument xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'\n" +
                "              FontFamily='宋体' FontSize='#{FontSize}' ColumnWidth='#{ColumnWidth}'\n" +
                "              PagePadding='0 0 0 0'>\n" +
                "    <FlowDocument.Resources>\n" +
                "        <Style TargetType='TableCell'>\n" +
                "            <Setter Property='Padding' Value='0'/>\n" +
                "        </Style>\n" +
                "        <Style TargetType='Table'>\n" +
                "            <Setter Property='Margin' Value='0'/>\n" +
                "            <Setter Property='Padding' Value='0'/>\n" +
                "            <Setter Property='CellSpacing' Value='0'/>\n" +
                "        </Style>\n" +
                "        <Style TargetType='Paragraph'>\n" +
                "            <Setter Property='Margin' Value='0'/>\n" +
                "            <Setter Property='Padding' Value='0'/>\n" +
                "        </Style>\n" +
                "    </FlowDocument.Resources>\n" +
                "    <Table>\n" +
                "        <Table.Columns>\n" +
                "            <TableColumn Width='#{ColumnWidth}'></TableColumn>\n" +
                "        </Table.Columns>\n" +
                "        <TableRowGroup>\n" +
                "            <TableRow>\n" +
                "                <TableCell>\n" +
                "                    #{TenantName}\n" +
                "                    #{Header}\n" +
                "                    #{Product}\n" +
                "                    #{Description}\n" +
                "                </TableCell>\n" +
                "            </TableRow>\n" +
                "        </TableRowGroup>\n" +
                "    </Table>\n" +
                "</FlowDocument>";

        /// <summary>
        /// Narrow Js layout with the slots #{JsInfo} and #{BalanceInfo} between the header and the
        /// remark, plus the tenant-info slot, under the same zero-spacing styles as the other
        /// narrow templates.
        /// </summary>
        public static string JsTemplate = "<FlowDocument xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'\n" +
                "              FontFamily='宋体' FontSize='#{FontSize}' ColumnWidth='#{ColumnWidth}'\n" +
                "              PagePadding='0 0 0 0'>\n" +
                "    <FlowDocument.Resources>\n" +
                "        <Style TargetType='TableCell'>\n" +
                "            <Setter Property='Padding' Value='0'/>\n" +
                "        </Style>\n" +
                "        <Style TargetType='Table'>\n" +
                "            <Setter Property='Margin' Value='0'/>\n" +
                "            <Setter Property='Padding' Value='0'/>\n" +
                "            <Setter Property='CellSpacing' Value='0'/>\n" +
                "        </Style>\n" +
                "        <Style TargetType='Paragraph'>\n" +
                "            <Setter Property='Margin' Value='0'/>\n" +
                "            <Setter Property='Padding' Value='0'/>\n" +
                "        </Style>\n" +
                "    </FlowDocument.Resources>\n" +
                "    <Table>\n" +
                "        <Table.Columns>\n" +
                "            <TableColumn Width='#{ColumnWidth}'></TableColumn>\n" +
                "        </Table.Columns>\n" +
                "        <TableRowGroup>\n" +
                "            <TableRow>\n" +
                "                <TableCell>\n" +
                "                    #{TenantName}\n" +
                "                    #{Header}\n" +
                "                    #{JsInfo}\n" +
                "                    #{BalanceInfo}\n" +
                "                    #{Description}\n" +
                "                    #{TenantInfoRow}\n" +
                "                </TableCell>\n" +
                "            </TableRow>\n" +
                "        </TableRowGroup>\n" +
                "    </Table>\n" +
                "</FlowDocument>";

        public const double TableRowHeight = 24.11;
        public const double SaleBaseHeight = 176.21;
        public const double InventoryBaseHeight = 200.31333333;

        /// <summary>
        /// Wraps a text fragment in an inline Run sized by #{LargeFontSize}, so one value can stand
        /// out inside a narrow-layout paragraph. Null, empty or whitespace input is returned
        /// unchanged (null stays null), which avoids an empty Run. The text is not escaped, so it
        /// must already be valid XAML content. MakeFlowDocument resolves the token later. With
        /// print_font_size "13.5" and isLargeFontSize true, "12.50" becomes &lt;Run
        /// FontSize='18'&gt;12.50&lt;/Run&gt;. With isLargeFontSize false, the Run gets 13, the
        /// same as the base font.
        /// </summary>
        public static string WrapperByLargeFontSizeRun(string p)
        {
            if (string.IsNullOrWhiteSpace(p))
            {
                return p;
            }

            // A Run is an inline element, so the returned fragment must be placed inside a
            // Paragraph or another inline container, never directly in a TableCell.
            return "<Run FontSize='#{LargeFontSize}'>" + p + "</Run>";
        }

        /// <summary>
        /// Fills the two content tokens of the TenantInfoBottomWide footer, so it has an effect
        /// only on wide templates. SecurityElement.Escape returns null for a null field, and
        /// Replace with a null value removes the token. A missing address therefore prints only the
        /// 地址: label. The footer's size tokens are left for MakeFlowDocumentWide or
        /// MakeFlowDocumentWideWithDz.
        /// </summary>
        public static string MakeTenantInfoWide(string template, double width)
        {
            // The width parameter is not used. Address and phone are inserted escaped, directly
            // from the cached store info.
            template = template.Replace("#{TenantAddress}", SecurityElement.Escape(TenantInfoCache.TenantInfo.Address));
            // The footer shows TelPhone. MobilePhone, which the narrow MakeTenantInfo can also
            // print, does not appear on the wide footer.
            template = template.Replace("#{TenantPhone}", SecurityElement.Escape(TenantInfoCache.TenantInfo.TelPhone));
            return template;
        }

        /// <summary>
        /// Builds every row of a wide sales or supply product table into one string and places it
        /// in #{ProductListRow}. The order is fixed: product rows, product subtotal, extra rows,
        /// both basket lists, Zc rows, basket subtotal, extra-and-Zc subtotal, and the final
        /// summary. Each row is either six BorderedCell cells or one cell spanning six, matching
        /// SaleTemplateWide and SupplyTemplateWide. PrintProductList, PrintExtraList,
        /// PrintBasketList, PrintBasketList2, PrintZcList and ZfBzInfo are all read without null
        /// checks, so they must be non-null. The remark is filled last, through MakeBzWide.
        /// </summary>
        public static string MakeSaleProductListWide(string template, ProductInfo productInfo, double width)
        {
            string row = "";
            foreach (PrintProduct pro in productInfo.PrintProductList)
            {
                // A product with a non-blank GrossWeight is printed as one right-aligned row
                // spanning six columns, showing gross and tare weight (毛重, 皮重), instead of its
                // usual six-cell row. Its code, name and price therefore do not appear. For
                // GrossWeight "12.5" and PeelWeight "0.5", the row reads 毛重:12.5 皮重:0.5. A null
                // PeelWeight still prints its label, because concatenating null adds nothing.
                if (!string.IsNullOrWhiteSpace(pro.GrossWeight))
                {
                    row += "<TableRow>\n" +
                              "                                <TableCell Style='{StaticResource BorderedCell}' ColumnSpan='6'>\n" +
                              "                                    <Paragraph TextAlignment='Right'>毛重:" + pro.GrossWeight + " 皮重:" + pro.PeelWeight + "</Paragraph>\n" +
                              "                                </TableCell>\n" +
                              "                            </TableRow>\n";
                }
                else
                {
                    // Regular product row. Only ProductName goes through SecurityElement.Escape.
                    // Code, count, weight, price and money are inserted as given, so they must be
                    // plain text without XAML-special characters such as < or &.
                    row += "<TableRow>\n" +
                             "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                             "                                    <Paragraph TextAlignment='Center'>" + pro.ProductCode + "</Paragraph>\n" +
                             "                                </TableCell>\n" +
                             "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                             "                                    <Paragraph TextAlignment='Center'>" + SecurityElement.Escape(pro.ProductName) + "</Paragraph>\n" +
                             "                                </TableCell>\n" +
                             "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                             "                                    <Paragraph TextAlignment='Right'>" + pro.ProductCount + "</Paragraph>\n" +
                             "                                </TableCell>\n" +
                             "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                             "                                    <Paragraph TextAlignment='Right'>" + pro.ProductWeight + "</Paragraph>\n" +
                             "                                </TableCell>\n" +
                             "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                             "                                    <Paragraph TextAlignment='Right'>" + pro.UnitPrice + "</Paragraph>\n" +
                             "                                </TableCell>\n" +
                             "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                             "                                    <Paragraph TextAlignment='Right'>" + pro.TotalMoney + "</Paragraph>\n" +
                             "                                </TableCell>\n" +
                             "                            </TableRow>\n";
                }
            }

            // Product subtotal row: a centred 小计 (subtotal) cell plus a right-aligned cell
            // spanning five, six columns in all. It is skipped when ProductSummary is null, empty
            // or whitespace.
            if (!string.IsNullOrWhiteSpace(productInfo.ProductSummary))
            {
                row += "<TableRow>\n" +
                        "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                        "                                    <Paragraph TextAlignment='Center'>小计</Paragraph>\n" +
                        "                                </TableCell>\n" +
                        "                                <TableCell Style='{StaticResource BorderedCell}' ColumnSpan='5'>\n" +
                        "                                    <Paragraph TextAlignment='Right'>" + productInfo.ProductSummary + "</Paragraph>\n" +
                        "                                </TableCell>\n" +
                        "                            </TableRow>\n";
            }

            // Extra items reuse the product row shape but leave the weight cell empty. An empty
            // list adds no rows. The list itself must not be null, because Count is read before
            // the loop.
            if (productInfo.PrintExtraList.Count > 0)
            {
                foreach (PrintProduct pro in productInfo.PrintExtraList)
                {
                    row += "<TableRow>\n" +
                              "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                              "                                    <Paragraph TextAlignment='Center'>" + pro.ProductCode + "</Paragraph>\n" +
                              "                                </TableCell>\n" +
                              "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                              "                                    <Paragraph TextAlignment='Center'>" + SecurityElement.Escape(pro.ProductName) + "</Paragraph>\n" +
                              "                                </TableCell>\n" +
                              "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                              "                                    <Paragraph TextAlignment='Right'>" + pro.ProductCount + "</Paragraph>\n" +
                              "                                </TableCell>\n" +
                              "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                              "                                    <Paragraph TextAlignment='Right'></Paragraph>\n" +
                              "                                </TableCell>\n" +
                              "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                              "                                    <Paragraph TextAlignment='Right'>" + pro.UnitPrice + "</Paragraph>\n" +
                              "                                </TableCell>\n" +
                              "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                              "                                    <Paragraph TextAlignment='Right'>" + pro.TotalMoney + "</Paragraph>\n" +
                              "                                </TableCell>\n" +
                              "                            </TableRow>\n";
                }
            }

            // First basket list, printed with the same six cells as the extras, with the weight
            // cell blank.
            if (productInfo.PrintBasketList.Count > 0)
            {
                foreach (PrintProduct pro in productInfo.PrintBasketList)
                {
                    row += "<TableRow>\n" +
                              "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                              "                                    <Paragraph TextAlignment='Center'>" + pro.ProductCode + "</Paragraph>\n" +
                              "                                </TableCell>\n" +
                              "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                              "                                    <Paragraph TextAlignment='Center'>" + SecurityElement.Escape(pro.ProductName) + "</Paragraph>\n" +
                              "                                </TableCell>\n" +
                              "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                              "                                    <Paragraph TextAlignment='Right'>" + pro.ProductCount + "</Paragraph>\n" +
                              "                                </TableCell>\n" +
                              "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                              "                                    <Paragraph TextAlignment='Right'></Paragraph>\n" +
                              "                                </TableCell>\n" +
                              "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                              "                                    <Paragraph TextAlignment='Right'>" + pro.UnitPrice + "</Paragraph>\n" +
                              "                                </TableCell>\n" +
                              "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                              "                                    <Paragraph TextAlignment='Right'>" + pro.TotalMoney + "</Paragraph>\n" +
                              "                                </TableCell>\n" +
                              "                            </TableRow>\n";
                }
            }

            // Second basket list, in the same shape. Its rows follow those of the first basket
            // list in the output.
            if (productInfo.PrintBasketList2.Count > 0)
            {
                foreach (PrintProduct pro in productInfo.PrintBasketList2)
                {
                    row += "<TableRow>\n" +
                              "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                              "                                    <Paragraph TextAlignment='Center'>" + pro.ProductCode + "</Paragraph>\n" +
                              "                                </TableCell>\n" +
                              "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                              "                                    <Paragraph TextAlignment='Center'>" + SecurityElement.Escape(pro.ProductName) + "</Paragraph>\n" +
                              "                                </TableCell>\n" +
                              "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                              "                                    <Paragraph TextAlignment='Right'>" + pro.ProductCount + "</Paragraph>\n" +
                              "                                </TableCell>\n" +
                              "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                              "                                    <Paragraph TextAlignment='Right'></Paragraph>\n" +
                              "                                </TableCell>\n" +
                              "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                              "                                    <Paragraph TextAlignment='Right'>" + pro.UnitPrice + "</Paragraph>\n" +
                              "                                </TableCell>\n" +
                              "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                              "                                    <Paragraph TextAlignment='Right'>" + pro.TotalMoney + "</Paragraph>\n" +
                              "                                </TableCell>\n" +
                              "                            </TableRow>\n";
                }
            }

            // Zc rows keep only code, name and total money. The count, weight and unit-price cells
            // are left blank so that each row still fills six columns.
            if (productInfo.PrintZcList.Count > 0)
            {
                foreach (PrintProduct pro in productInfo.PrintZcList)
                {
                    row += "<TableRow>\n" +
                              "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                              "                                    <Paragraph TextAlignment='Center'>" + pro.ProductCode + "</Paragraph>\n" +
                              "                                </TableCell>\n" +
                              "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                              "                                    <Paragraph TextAlignment='Center'>" + SecurityElement.Escape(pro.ProductName) + "</Paragraph>\n" +
                              "                                </TableCell>\n" +
                              "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                              "                                    <Paragraph TextAlignment='Right'></Paragraph>\n" +
                              "                                </TableCell>\n" +
                              "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                              "                                    <Paragraph TextAlignment='Right'></Paragraph>\n" +
                              "                                </TableCell>\n" +
                              "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                              "                                    <Paragraph TextAlignment='Right'></Paragraph>\n" +
                              "                                </TableCell>\n" +
                              "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                              "                                    <Paragraph TextAlignment='Right'>" + pro.TotalMoney + "</Paragraph>\n" +
                              "                                </TableCell>\n" +
                              "                            </TableRow>\n";
                }
            }

            // Basket subtotal, placed after all basket and Zc rows and only when BasketSummary has
            // visible text. Its text is inserted without escaping.
            if (!string.IsNullOrWhiteSpace(productInfo.BasketSummary))
            {
                row += "<TableRow>\n" +
                        "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                        "                                    <Paragraph TextAlignment='Center'>小计</Paragraph>\n" +
                        "                                </TableCell>\n" +
                        "                                <TableCell Style='{StaticResource BorderedCell}' ColumnSpan='5'>\n" +
                        "                                    <Paragraph TextAlignment='Right'>" + productInfo.BasketSummary + "</Paragraph>\n" +
                        "                                </TableCell>\n" +
                        "                            </TableRow>\n";
            }

            // Subtotal for extras and Zc, shown under the same 小计 label. It is the only subtotal
            // text passed through SecurityElement.Escape.
            if (!string.IsNullOrWhiteSpace(productInfo.ExtraAndZcInfo))
            {
                row += "<TableRow>\n" +
                        "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                        "                                    <Paragraph TextAlignment='Center'>小计</Paragraph>\n" +
                        "                                </TableCell>\n" +
                        "                                <TableCell Style='{StaticResource BorderedCell}' ColumnSpan='5'>\n" +
                        "                                    <Paragraph TextAlignment='Right'>" + SecurityElement.Escape(productInfo.ExtraAndZcInfo) + "</Paragraph>\n" +
                        "                                </TableCell>\n" +
                        "                            </TableRow>\n";
            }

            // A closing full-width row with SummaryInfo is appended whichever way IsGd is set.
            // Even an empty product list therefore yields one summary row, and a null SummaryInfo
            // gives an empty paragraph.
            if (productInfo.IsGd)
            {
                row += "<TableRow>\n" +
                 "                                <TableCell Style='{StaticResource BorderedCell}' ColumnSpan='6'>\n" +
                 "                                    <Paragraph TextAlignment='Right'>" + productInfo.SummaryInfo + "</Paragraph>\n" +
                 "                                </TableCell>\n" +
                 "                            </TableRow>\n";
            }
            else
            {
                row += "<TableRow>\n" +
                      "                                <TableCell Style='{StaticResource BorderedCell}' ColumnSpan='6'>\n" +
                      "                                    <Paragraph TextAlignment='Right'>" + productInfo.SummaryInfo + "</Paragraph>\n" +
                      "                                </TableCell>\n" +
                      "                            </TableRow>\n";
            }

            // The row markup contains no #{DescriptionRow}, so filling the row slot first and the
            // remark second gives the same result as the reverse order.
            template = template.Replace("#{ProductListRow}", row);
            return MakeBzWide(template, productInfo.ZfBzInfo.Bz, productInfo.ZfBzInfo.ZfBz);
        }

        /// <summary>
        /// Fills a basket table with one three-cell row per item: count, unit price and total, all
        /// right-aligned and unescaped. It then fills #{ProductListSummary} from ProductSummary and
        /// the remark through MakeBzWide. Three cells match the three-column spans of the summary
        /// and remark rows in BasketTemplateWide. A null ProductSummary removes the token and
        /// leaves the summary paragraph empty. #{ProductListHeaderRow} is left as it is.
        /// </summary>
        public static string MakeBasketItemListWide(string template, ProductInfo productInfo, double width)
        {
            string row = "";
            foreach (PrintProduct pro in productInfo.PrintProductList)
            {
                row += "<TableRow>\n" +
                          "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                          "                                    <Paragraph TextAlignment='Right'>" + pro.ProductCount + "</Paragraph>\n" +
                          "                                </TableCell>\n" +
                          "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                          "                                    <Paragraph TextAlignment='Right'>" + pro.UnitPrice + "</Paragraph>\n" +
                          "                                </TableCell>\n" +
                          "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                          "                                    <Paragraph TextAlignment='Right'>" + pro.TotalMoney + "</Paragraph>\n" +
                          "                                </TableCell>\n" +
                          "                            </TableRow>\n";
            }

            // With an empty list the row string stays empty and the slot disappears, leaving only
            // the summary and remark rows in the body.
            template = template.Replace("#{ProductListRow}", row);
            template = template.Replace("#{ProductListSummary}", productInfo.ProductSummary);
            return MakeBzWide(template, productInfo.ZfBzInfo.Bz, productInfo.ZfBzInfo.ZfBz);
        }

        /// <summary>
        /// Fills a supply product table with six-cell rows. The count and weight cells are centred
        /// when their value is exactly "/" and right-aligned otherwise. For example, ProductWeight
        /// "/" prints a centred slash and "3.20" prints right-aligned. Only the product name is
        /// escaped. One summary row spanning six columns is always added after the items, even for
        /// an empty list, before MakeBzWide fills the remark.
        /// </summary>
        public static string MakeSupplyProductListWide(string template, ProductInfo productInfo, double width)
        {
            string row = "";
            foreach (PrintProduct pro in productInfo.PrintProductList)
            {
                row += "<TableRow>\n" +
                          "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                          "                                    <Paragraph TextAlignment='Center'>" + pro.ProductCode + "</Paragraph>\n" +
                          "                                </TableCell>\n" +
                          "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                          "                                    <Paragraph TextAlignment='Center'>" + SecurityElement.Escape(pro.ProductName) + "</Paragraph>\n" +
                          "                                </TableCell>\n" +
                          "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                          (pro.ProductCount == "/" ? "<Paragraph TextAlignment='Center'>" + pro.ProductCount + "</Paragraph>\n" : "<Paragraph TextAlignment='Right'>" + pro.ProductCount + "</Paragraph>\n") +
                          "                                </TableCell>\n" +
                          "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                          (pro.ProductWeight == "/" ? "<Paragraph TextAlignment='Center'>" + pro.ProductWeight + "</Paragraph>\n" : "<Paragraph TextAlignment='Right'>" + pro.ProductWeight + "</Paragraph>\n") +
                          "                                </TableCell>\n" +
                          "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                          "                                    <Paragraph TextAlignment='Right'>" + pro.UnitPrice + "</Paragraph>\n" +
                          "                                </TableCell>\n" +
                          "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                          "                                    <Paragraph TextAlignment='Right'>" + pro.TotalMoney + "</Paragraph>\n" +
                          "                                </TableCell>\n" +
                          "                            </TableRow>\n";
            }

            row += "<TableRow>\n" +
                      "                                <TableCell Style='{StaticResource BorderedCell}' ColumnSpan='6'>\n" +
                      "                                    <Paragraph TextAlignment='Right'>" + productInfo.SummaryInfo + "</Paragraph>\n" +
                      "                                </TableCell>\n" +
                      "                            </TableRow>\n";

            template = template.Replace("#{ProductListRow}", row);
            return MakeBzWide(template, productInfo.ZfBzInfo.Bz, productInfo.ZfBzInfo.ZfBz);
        }

        /// <summary>
        /// Fills #{DescriptionRow} with the 备注: (remark) label and the escaped remark, and appends
        /// the ZfBz text after 作废: (void) when that text is visible. For bz "A" and zfbz "B" the
        /// row reads 备注:A 作废:B; with zfbz blank it reads 备注:A. Escaping happens after the join, so
        /// the void text is escaped too. MakeSaleProductListWide, MakeBasketItemListWide,
        /// MakeSupplyProductListWide and the Js, Cz, Sz and inventory content methods all end here.
        /// </summary>
        private static string MakeBzWide(string template, string bz, string zfbz)
        {
            // IsNullOrWhiteSpace ignores a void note of only spaces, just like a null one. A null
            // bz joined with a real note gives " 作废:B", because null concatenates as nothing.
            if (!string.IsNullOrWhiteSpace(zfbz))
            {
                bz = bz + " 作废:" + zfbz;
            }

            // A null bz with no note is escaped to null, and Replace treats a null value as
            // removal, so the row prints only 备注:.
            template = template.Replace("#{DescriptionRow}", "备注:" + SecurityElement.Escape(bz));
            return template;
        }

        /// <summary>
        /// Fills #{JsRow} of JsTemplateWide with three rows, each totalling the body's three
        /// columns. The first row shows 结算金额 (settled amount) with ￥ and Je, and
        /// Dx.MoneyToUpper(Je) in the third cell. The second row shows Yh the same way, labelled
        /// 优惠金额 (discount) when isVipJs is true and 抹零金额 otherwise. The third row puts ZfTitle
        /// beside Zffs, which spans two columns. None of these values is escaped, and zfBzInfo must
        /// be non-null.
        /// </summary>
        public static string MakeJsOrderContentWide(string template, ZfBzInfo zfBzInfo, double width, bool isVipJs)
        {
            string row = "<TableRow>\n" +
                        "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                        "                                    <Paragraph TextAlignment='Center'>结算金额</Paragraph>\n" +
                        "                                </TableCell>\n" +
                        "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                        "                                    <Paragraph TextAlignment='Center'>￥" + zfBzInfo.Je + "</Paragraph>\n" +
                        "                                </TableCell>\n" +
                        "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                        "                                    <Paragraph TextAlignment='Center'>" + Dx.MoneyToUpper(zfBzInfo.Je) + "</Paragraph>\n" +
                        "                                </TableCell>\n" +
                        "                            </TableRow>\n" +
                        "<TableRow>\n" +
                        "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                        "                                    <Paragraph TextAlignment='Center'>" + (isVipJs ? "优惠金额" : "抹零金额") + "</Paragraph>\n" +
                        "                                </TableCell>\n" +
                        "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                        "                                    <Paragraph TextAlignment='Center'>￥" + zfBzInfo.Yh + "</Paragraph>\n" +
                        "                                </TableCell>\n" +
                        "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                        "                                    <Paragraph TextAlignment='Center'>" + Dx.MoneyToUpper(zfBzInfo.Yh) + "</Paragraph>\n" +
                        "                                </TableCell>\n" +
                        "                            </TableRow>\n" +
                        "<TableRow>\n" +
                        "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                        "                                    <Paragraph TextAlignment='Center'>" + zfBzInfo.ZfTitle + "</Paragraph>\n" +
                        "                                </TableCell>\n" +
                        "                                <TableCell Style='{StaticResource BorderedCell}' ColumnSpan='2'>\n" +
                        "                                    <Paragraph TextAlignment='Center'>" + zfBzInfo.Zffs + "</Paragraph>\n" +
                        "                                </TableCell>\n" +
                        "                            </TableRow>\n";
            // Only the #{JsRow} slot is filled here. The remark then comes from Bz and ZfBz
            // through MakeBzWide, while the header tokens of JsTemplateWide are left as they are.
            template = template.Replace("#{JsRow}", row);
            return MakeBzWide(template, zfBzInfo.Bz, zfBzInfo.ZfBz);
        }

        // 下单宽版
        public static string MakeNoticeOrderTitle(string template, NoticeOrder noticeOrder, bool isDirectly)
        {
            // Fills the header tokens of NoticeOrderTemplateWide. The employee comes from
            // TenantInfoCache.Employee rather than from the order. The print time comes from
            // PrintUtils.MakePrintTime, given isDirectly and the created time. A null CreatedTime
            // becomes DateTime.MinValue through GetValueOrDefault and is printed as that minimum
            // value for both the received time and the print-time arguments.
            string nick;
            // A blank VipCode or the code "0000" selects the 微信: form, using AliasName, or
            // NickName when the alias is blank; any other code selects 客户: with VipName. For
            // example, VipCode "0000", AliasName "" and NickName "abc" give 微信:abc, while VipCode
            // "V01" with VipName "xyz" gives 客户:xyz.
            if (string.IsNullOrWhiteSpace(noticeOrder.VipCode) || noticeOrder.VipCode == "0000")
            {
                nick = "微信:" + (string.IsNullOrWhiteSpace(noticeOrder.AliasName) ? noticeOrder.NickName : noticeOrder.AliasName);
            }
            else
            {
                nick = "客户:" + noticeOrder.VipName;
            }

            // Customer-supplied fields and the employee name go through SecurityElement.Escape so
            // that characters like "<" or "&" do not break the XAML parse. The order code is
            // inserted as it is.
            template = template.Replace("#{VipName}", SecurityElement.Escape(nick))
                .Replace("#{EmployeeInfo}", "职员:" + SecurityElement.Escape(TenantInfoCache.Employee.EmployeeName))
                .Replace("#{VipMobilePhone}", "手机:" + SecurityElement.Escape(noticeOrder.VipMobilePhone))
                .Replace("#{OrderCode}", "单号:" + noticeOrder.OrderCode)
                .Replace("#{CreatedTime}", "接收:" + noticeOrder.CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss"))
                .Replace("#{PrintTime}", "打印:" + PrintUtils.MakePrintTime(isDirectly, noticeOrder.CreatedTime.GetValueOrDefault(), false, noticeOrder.CreatedTime.GetValueOrDefault()));

            return template;
        }

        /// <summary>
        /// Fills the product rows, order note and shipping address of NoticeOrderTemplateWide. Each
        /// row has three cells: the escaped product name, the price and the count.
        /// #{DescriptionRow} is filled here under the 下单备注: (order note) label instead of through
        /// MakeBzWide, so no void note is ever added. A null Description or Address leaves only its
        /// label. An empty ProductList gives no product rows and, unlike the inventory table, no
        /// padding rows.
        /// </summary>
        public static string MakeNoticeOrderContentWide(string template, NoticeOrder noticeOrder, double width)
        {
            string row = string.Empty;
            // Both print settings are read once per call, not once per row. When print_sale_price
            // or print_sale_count is off, the matching cell shows *** instead of the value, so
            // every row keeps its three cells.
            bool isPrintSalePrice = PrintConfig.IsPrintItem("print_sale_price");
            bool isPrintSaleCount = PrintConfig.IsPrintItem("print_sale_count");
            foreach (NoticeOrderDetail orderDetail in noticeOrder.ProductList)
            {
                row += "<TableRow>\n" +
                         "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                         "                                    <Paragraph TextAlignment='Center'>" + SecurityElement.Escape(orderDetail.ProductName) + "</Paragraph>\n" +
                         "                                </TableCell>\n" +
                         "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                         "                                    <Paragraph TextAlignment='Right'>" + (isPrintSalePrice ? orderDetail.ProductPriceAsString : "***") + "</Paragraph>\n" +
                         "                                </TableCell>\n" +
                         "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                         "                                    <Paragraph TextAlignment='Right'>" + (isPrintSaleCount ? MathCalculateUtil.ToString(orderDetail.ProductCount, "0.##") : "***") + "</Paragraph>\n" +
                         "                                </TableCell>\n" +
                         "                            </TableRow>\n";
            }

            template = template.Replace("#{ProductListRow}", row);
            template = template.Replace("#{DescriptionRow}", "下单备注:" + SecurityElement.Escape(noticeOrder.Description));
            // #{ShippingAddressRow} appears only in NoticeOrderTemplateWide; the address is
            // escaped and printed after the 收货地址: (shipping address) label.
            template = template.Replace("#{ShippingAddressRow}", "收货地址:" + SecurityElement.Escape(noticeOrder.Address));
            return template;
        }

        /// <summary>
        /// Fills #{JsRow} for a Cz document with three rows. Each row is a label cell plus a value
        /// cell spanning two columns, which fits the three-column body of JsTemplateWide. The rows
        /// are 金额小写 with ￥Je, 金额大写 with Dx.MoneyToUpper(Je), and ZfTitle with Zffs. The values are
        /// inserted unescaped, and MakeBzWide then fills the remark from Bz and ZfBz.
        /// </summary>
        public static string MakeCzOrderContentWide(string template, ZfBzInfo zfBzInfo, double width)
        {
            string row = "<TableRow>\n" +
                        "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                        "                                    <Paragraph TextAlignment='Center'>金额小写</Paragraph>\n" +
                        "                                </TableCell>\n" +
                        "                                <TableCell Style='{StaticResource BorderedCell}' ColumnSpan='2'>\n" +
                        "                                    <Paragraph TextAlignment='Center'>￥" + zfBzInfo.Je + "</Paragraph>\n" +
                        "                                </TableCell>\n" +
                        "                            </TableRow>\n" +
                        "<TableRow>\n" +
                        "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                        "                                    <Paragraph TextAlignment='Center'>金额大写</Paragraph>\n" +
                        "                                </TableCell>\n" +
                        "                                <TableCell Style='{StaticResource BorderedCell}' ColumnSpan='2'>\n" +
                        "                                    <Paragraph TextAlignment='Center'>" + Dx.MoneyToUpper(zfBzInfo.Je) + "</Paragraph>\n" +
                        "                                </TableCell>\n" +
                        "                            </TableRow>\n" +
                        "<TableRow>\n" +
                        "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                        "                                    <Paragraph TextAlignment='Center'>" + zfBzInfo.ZfTitle + "</Paragraph>\n" +
                        "                                </TableCell>\n" +
                        "                                <TableCell Style='{StaticResource BorderedCell}' ColumnSpan='2'>\n" +
                        "                                    <Paragraph TextAlignment='Center'>" + zfBzInfo.Zffs + "</Paragraph>\n" +
                        "                                </TableCell>\n" +
                        "                            </TableRow>\n";
            template = template.Replace("#{JsRow}", row);
            return MakeBzWide(template, zfBzInfo.Bz, zfBzInfo.ZfBz);
        }

        // Sz宽版
        public static string MakeSzOrderContentWide(string template, SzOrder szOrderOrder, double width)
        {
            // Fills #{SzRow} of SzTemplateWide with three rows. The first puts SzTypeName under a
            // label chosen by DocumentType. The second gives the amount in figures and through
            // Dx.MoneyToUpper. The third puts ZFFS under 支付方式 (payment method). The remark then
            // joins an optional (补:MM-dd) prefix with Description. A void note is added only for
            // document types that PrintUtils.IsZf accepts.
            string szRow;
            // A null PayMoney counts as 0, so the amount row still prints.
            decimal sum = szOrderOrder.PayMoney.GetValueOrDefault();

            // Math.Abs drops the sign, so PayMoney -120.5 and 120.5 produce the same amount text,
            // and the direction is shown only by the label. The same two-decimal string feeds both
            // the ￥ cell and Dx.MoneyToUpper, so the two cannot disagree.
            string je = MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(sum), 2);
            // The label is 收入名称 (income name) for DocumentType "SR" or "SRFJ" and 支出名称 (expense
            // name) for every other value, including null. SzTypeName is escaped, but ZFFS and the
            // amount are not.
            szRow = "<TableRow>\n" +
                       "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                       "                                    <Paragraph TextAlignment='Center'>" + (szOrderOrder.DocumentType == "SR" || szOrderOrder.DocumentType == "SRFJ" ? "收入名称" : "支出名称") + "</Paragraph>\n" +
                       "                                </TableCell>\n" +
                       "                                <TableCell Style='{StaticResource BorderedCell}' ColumnSpan='2'>\n" +
                       "                                    <Paragraph TextAlignment='Center'>" + SecurityElement.Escape(szOrderOrder.SzTypeName) + "</Paragraph>\n" +
                       "                                </TableCell>\n" +
                       "                            </TableRow>\n" +
                       "<TableRow>\n" +
                       "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                       "                                    <Paragraph TextAlignment='Center'>金额</Paragraph>\n" +
                       "                                </TableCell>\n" +
                       "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                       "                                    <Paragraph TextAlignment='Center'>￥" + je + "</Paragraph>\n" +
                       "                                </TableCell>\n" +
                       "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                       "                                    <Paragraph TextAlignment='Center'>" + Dx.MoneyToUpper(je) + "</Paragraph>\n" +
                       "                                </TableCell>\n" +
                       "                            </TableRow>\n" +
                       "<TableRow>\n" +
                       "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                       "                                    <Paragraph TextAlignment='Center'>支付方式</Paragraph>\n" +
                       "                                </TableCell>\n" +
                       "                                <TableCell Style='{StaticResource BorderedCell}' ColumnSpan='2'>\n" +
                       "                                    <Paragraph TextAlignment='Center'>" + szOrderOrder.ZFFS + "</Paragraph>\n" +
                       "                                </TableCell>\n" +
                       "                            </TableRow>\n";

            template = template.Replace("#{SzRow}", szRow);

            // When IsBd is true, the remark begins with 补: and the month and day of CreatedTime in
            // parentheses, directly followed by Description with no separator. When IsBd is false,
            // it is just Description.
            string bz = (szOrderOrder.IsBd ? "(补:" + szOrderOrder.CreatedTime.GetValueOrDefault().ToString("MM-dd") + ")" : "") + szOrderOrder.Description;
            // The void note is built by PrintUtils.MakeZfBz from the rejected employee, time and
            // description only when PrintUtils.IsZf(DocumentType) is true. Otherwise null is
            // passed, and MakeBzWide adds no 作废: part.
            return MakeBzWide(template, bz, (PrintUtils.IsZf(szOrderOrder.DocumentType) ? PrintUtils.MakeZfBz(szOrderOrder.RejectedEmployeeName, szOrderOrder.RejectedTime.GetValueOrDefault(), szOrderOrder.RejectedDescription) : null));
        }

        // 盘点 宽版
        public static string MakeInventoryTitle(string template, Inventory inventory, bool isDirectly)
        {
            // Fills the header tokens of InventoryTemplateWide: the escaped employee name from the
            // inventory, the 录入: created time, the inventory code and the 打印: print time. With
            // isDirectly true, the print time repeats the created time; otherwise it is the
            // current time from TimeInterval. A null CreatedTime is printed as DateTime.MinValue
            // in both places it is used.
            template = template.Replace("#{EmployeeInfo}", "职员:" + SecurityElement.Escape(inventory.EmployeeName))
                .Replace("#{CreatedTime}", "录入:" + inventory.CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss"))
                .Replace("#{OrderCode}", "单号:" + inventory.InventoryCode)
                .Replace("#{PrintTime}", "打印:" + (isDirectly ? inventory.CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss") : TimeInterval.GetInstance().CurrentTime().ToString("yyyy-MM-dd HH:mm:ss")));

            return template;
        }

        /// <summary>
        /// Builds the stock-count rows and the summary line. Each item is sorted by the sign of
        /// ChangedCount and by SupplyMode. Mode 2 is totalled in pieces (件) and mode 1 in the
        /// tenant weight unit; other modes appear in the table but in neither count total.
        /// ProfitLoss is summed separately for items with a positive change and for the rest. The
        /// table is padded to four rows, #{InventorySummary} is written, and MakeBzWide fills the
        /// remark. ProductList must be non-null.
        /// </summary>
        public static string MakeInventoryContentWide(string template, Inventory inventory, double width)
        {
            // The profit sums use decimal. Items with a positive change add to inventoryZsfj; all
            // others, with zero, negative or null change, add to inventoryFj.
            decimal inventoryZsfj = 0;
            decimal inventoryFj = 0;

            string row = "";
            // The four count totals stay null until an item of their kind appears, so null means
            // none. The summary prints the 盘盈 or 盘亏 part only when one of its two totals is
            // non-null. A real item with a zero total therefore still shows up.
            decimal? countZsyk = null;
            decimal? countZsyj = null;
            decimal? countWsyk = null;
            decimal? countWsyj = null;
            foreach (InventoryItem item in inventory.ProductList)
            {
                string sign = "";
                // A null ChangedCount compares as false under lifted comparison and falls into the
                // else branch with zero and negative changes. A change of exactly 0 on a mode-2
                // item therefore makes countZsyj 0, and 盘亏:0件 appears in the summary.
                if (item.ChangedCount > 0)
                {
                    if (item.SupplyMode == 2)
                    {
                        countZsyk = countZsyk.GetValueOrDefault() + item.ChangedCount;
                    }
                    else if (item.SupplyMode == 1)
                    {
                        countWsyk = countWsyk.GetValueOrDefault() + item.ChangedCount;
                    }

                    // Only positive changes get an explicit + sign. A zero or negative change is
                    // shown as formatted, without one.
                    sign = "+";
                }
                else
                {
                    if (item.SupplyMode == 2)
                    {
                        countZsyj = countZsyj.GetValueOrDefault() + item.ChangedCount;
                    }
                    else if (item.SupplyMode == 1)
                    {
                        countWsyj = countWsyj.GetValueOrDefault() + item.ChangedCount;
                    }
                }

                if (item.ChangedCount > 0 && item.ChangedCount != null)
                {
                    inventoryZsfj += item.ProfitLoss.GetValueOrDefault();
                }
                else
                {
                    inventoryFj += item.ProfitLoss.GetValueOrDefault();
                }

                // Each row shows code, escaped name, count before, count after and the change,
                // each followed by the item's Unit, then ProfitLoss rounded to two decimals. A
                // null ProfitLoss is rounded and printed as zero.
                row += "<TableRow>\n" +
                            "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                            "                                    <Paragraph TextAlignment='Center'>" + item.ProductCode + "</Paragraph>\n" +
                            "                                </TableCell>\n" +
                            "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                            "                                    <Paragraph TextAlignment='Center'>" + SecurityElement.Escape(item.ProductName) + "</Paragraph>\n" +
                            "                                </TableCell>\n" +
                            "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                            "                                    <Paragraph TextAlignment='Right'>" + MathCalculateUtil.ToString(item.InventoryBefore, "0.##") + item.Unit + "</Paragraph>\n" +
                            "                                </TableCell>\n" +
                            "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                            "                                    <Paragraph TextAlignment='Right'>" + MathCalculateUtil.ToString(item.InventoryAfter, "0.##") + item.Unit + "</Paragraph>\n" +
                            "                                </TableCell>\n" +
                            "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                            "                                    <Paragraph TextAlignment='Right'>" + sign + MathCalculateUtil.ToString(item.ChangedCount, "0.##") + item.Unit + "</Paragraph>\n" +
                            "                                </TableCell>\n" +
                            "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                            "                                    <Paragraph TextAlignment='Right'>" + MathCalculateUtil.RoundAsStringWithDecimalExactly(item.ProfitLoss.GetValueOrDefault(), 2) + "</Paragraph>\n" +
                            "                                </TableCell>\n" +
                            "                            </TableRow>\n";
            }

            // Pads the table to at least four rows with blank six-cell rows, so a short count
            // still leaves room to write on. One item gives three blank rows. Four or more items
            // give none, because notReachNum is then zero or negative.
            int notReachNum = 4 - inventory.ProductList.Count;
            if (notReachNum > 0)
            {
                for (int i = 0; i < notReachNum; i++)
                {
                    row += "<TableRow>\n" +
                               "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                               "                                </TableCell>\n" +
                               "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                               "                                </TableCell>\n" +
                               "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                               "                                </TableCell>\n" +
                               "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                               "                                </TableCell>\n" +
                               "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                               "                                </TableCell>\n" +
                               "                                <TableCell Style='{StaticResource BorderedCell}'>\n" +
                               "                                </TableCell>\n" +
                               "                            </TableRow>\n";
                }
            }

            template = template.Replace("#{ProductListRow}", row);

            // Gain part, headed 盘盈:. With both totals present it shows pieces, then "/" and the
            // weight, for example 盘盈:3件/2.5 plus the weight unit. With only a weight total it
            // shows the weight alone, and with only pieces it shows the pieces alone. Math.Abs
            // keeps both figures non-negative, and the positive-change profit sum follows after
            // 金额:.
            string inventorySyh = "";
            if (countZsyk != null || countWsyk != null)
            {
                inventorySyh = "盘盈:";
                if (countZsyk != null)
                {
                    inventorySyh += Math.Abs(countZsyk.GetValueOrDefault()) + "件";
                    if (countWsyk != null)
                    {
                        // The weight total is formatted with the "0.##" pattern through
                        // MathCalculateUtil. The piece total is concatenated with the decimal's
                        // own ToString, so it keeps whatever scale the summed values carry.
                        inventorySyh += "/" + MathCalculateUtil.ToString(Math.Abs(countWsyk.GetValueOrDefault()), "0.##") + TenantConfig.GetProductWeightUnit();
                    }
                }
                else
                {
                    inventorySyh += MathCalculateUtil.ToString(Math.Abs(countWsyk.GetValueOrDefault()), "0.##") + TenantConfig.GetProductWeightUnit();
                }

                inventorySyh += " 金额:" + MathCalculateUtil.RoundAsStringWithDecimalExactly(inventoryZsfj, 2);
            }

            // Loss part, headed 盘亏:, built the same way from the totals for non-positive changes.
            // It is preceded by a space when a gain part exists.
            string inventorySyk = "";
            if (countZsyj != null || countWsyj != null)
            {
                if (inventorySyh != "")
                {
                    inventorySyk += " ";
                }

                inventorySyk += "盘亏:";
                if (countZsyj != null)
                {
                    inventorySyk += Math.Abs(countZsyj.GetValueOrDefault()) + "件";
                    if (countWsyj != null)
                    {
                        inventorySyk += "/" + MathCalculateUtil.ToString(Math.Abs(countWsyj.GetValueOrDefault()), "0.##") + TenantConfig.GetProductWeightUnit();
                    }
                }
                else
                {
                    inventorySyk += MathCalculateUtil.ToString(Math.Abs(countWsyj.GetValueOrDefault()), "0.##") + TenantConfig.GetProductWeightUnit();
                }

                // The amount printed is -inventoryFj, so a summed loss of -12.3 appears as 12.3
                // rounded to two decimals.
                inventorySyk += " 金额:" + MathCalculateUtil.RoundAsStringWithDecimalExactly(-inventoryFj, 2);
            }

            // The final 盈亏金额: (profit and loss) figure comes from inventory.ProfitLoss and is not
            // recomputed from the two sums above. With no items, both parts are empty and the
            // summary text begins with a space before 盈亏金额:.
            template = template.Replace("#{InventorySummary}", inventorySyh + inventorySyk + " 盈亏金额:" + MathCalculateUtil.RoundAsStringWithDecimalExactly(inventory.ProfitLoss.GetValueOrDefault(), 2));
            // Inventory remarks never carry a void note, because null is passed as zfbz.
            return MakeBzWide(template, inventory.Description, null);
        }


        //热敏窄版
        public static string MakeTenantInfo(string template, bool printQrCode)
        {
            // Fills #{TenantInfoRow} of the narrow templates with a top-bordered paragraph of the
            // tenant's mobile phone, telephone and address, each included only when its print
            // setting is on. It is followed by the 店铺小程序 (shop mini-program) and 店铺收款码 (shop
            // payment) QR images when printQrCode is true and the image sources are present. The
            // emitted markup contains #{FontSize} and #{WmCodeWidth}. This method must therefore
            // run before MakeFlowDocument, or those tokens stay unresolved in the output.
            bool isPrintTenantAddress = PrintConfig.IsPrintItem("print_tenant_address");
            bool isPrintTenantMobilePhone = PrintConfig.IsPrintItem("print_tenant_mobile_phone");
            bool isPrintTenantTelephone = PrintConfig.IsPrintItem("print_tenant_telephone");
            // With printQrCode false, neither image source is looked up. Both stay null and the
            // image paragraphs are skipped.
            string skImageSource = printQrCode ? SkImageSource() : null;
            string wmImageSource = printQrCode ? WmImageSource() : null;

            // When nothing would be printed, the slot is removed entirely, so no border line or
            // empty paragraph appears.
            if (!isPrintTenantAddress && !isPrintTenantMobilePhone && !isPrintTenantTelephone && skImageSource == null && wmImageSource == null)
            {
                return template.Replace("#{TenantInfoRow}", "");
            }

            // TenantInfoCache.TenantInfo is read only after the early return. A null field escapes
            // to null and prints as its label alone.
            TenantInfo tenantInfo = TenantInfoCache.TenantInfo;
            string tenantInfoText = "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0' TextAlignment='Left'>";
            // The phone and telephone lines each end with a LineBreak, but the address does not.
            // With the address turned off, the paragraph therefore ends in a trailing line break.
            if (isPrintTenantMobilePhone)
            {
                tenantInfoText += "手机:" + SecurityElement.Escape(tenantInfo.MobilePhone) + "<LineBreak/>";
            }

            if (isPrintTenantTelephone)
            {
                tenantInfoText += "电话:" + SecurityElement.Escape(tenantInfo.TelPhone) + "<LineBreak/>";
            }

            if (isPrintTenantAddress)
            {
                tenantInfoText += "地址:" + SecurityElement.Escape(tenantInfo.Address);
            }

            tenantInfoText += "</Paragraph>";

            // The mini-program code comes before the payment code. Each gets a caption paragraph
            // at #{FontSize} and a centred square image #{WmCodeWidth} on a side, which is 150 in
            // every print size. The source string is placed unchanged inside a single-quoted
            // attribute.
            if (wmImageSource != null)
            {
                tenantInfoText += "<Paragraph Padding='0 5 0 0' FontSize='#{FontSize}'>店铺小程序</Paragraph>" +
                                    "<Paragraph Padding='0 5 0 0' TextAlignment='Center'>" +
                                    "<Image Height='#{WmCodeWidth}' Width='#{WmCodeWidth}' Stretch='Fill' Source='" + wmImageSource + "'/>" +
                                    "</Paragraph>";
            }

            if (skImageSource != null)
            {
                tenantInfoText += "<Paragraph Padding='0 5 0 0' FontSize='#{FontSize}'>店铺收款码</Paragraph>" +
                                    "<Paragraph Padding='0 5 0 0' TextAlignment='Center'>" +
                                    "<Image Height='#{WmCodeWidth}' Width='#{WmCodeWidth}' Stretch='Fill' Source='" + skImageSource + "'/>" +
                                    "</Paragraph>";
            }

            return template.Replace("#{TenantInfoRow}", tenantInfoText);
        }

        /// <summary>
        /// Preview form of MakeTenantInfo. The same three settings and the two image lookups decide
        /// what appears, but the contact lines are fixed, partly masked sample strings and
        /// TenantInfoCache is not read. There is no printQrCode switch, so both QR sources are
        /// always looked up. The first paragraph also omits the TextAlignment='Left' that
        /// MakeTenantInfo sets.
        /// </summary>
        public static string MakeTenantInfoForTest(string template)
        {
            bool isPrintTenantAddress = PrintConfig.IsPrintItem("print_tenant_address");
            bool isPrintTenantMobilePhone = PrintConfig.IsPrintItem("print_tenant_mobile_phone");
            bool isPrintTenantTelephone = PrintConfig.IsPrintItem("print_tenant_telephone");
            string skImageSource = SkImageSource();
            string wmImageSource = WmImageSource();

            if (!isPrintTenantAddress && !isPrintTenantMobilePhone && !isPrintTenantTelephone && skImageSource == null && wmImageSource == null)
            {
                return template.Replace("#{TenantInfoRow}", "");
            }

            string tenantInfoText = "<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0'>";
            if (isPrintTenantMobilePhone)
            {
                tenantInfoText += "手机:158*****666<LineBreak/>";
            }

            if (isPrintTenantTelephone)
            {
                tenantInfoText += "电话:010-*****999<LineBreak/>";
            }

            if (isPrintTenantAddress)
            {
                tenantInfoText += "地址:北京市丰台区新发地批发市场";
            }

            tenantInfoText += "</Paragraph>";

            if (wmImageSource != null)
            {
                tenantInfoText += "<Paragraph Padding='0 5 0 0' FontSize='#{FontSize}'>店铺小程序</Paragraph>" +
                                    "<Paragraph Padding='0 5 0 0' TextAlignment='Center'>" +
                                    "<Image Height='#{WmCodeWidth}' Width='#{WmCodeWidth}' Stretch='Fill' Source='" + wmImageSource + "'/>" +
                                    "</Paragraph>";
            }

            if (skImageSource != null)
            {
                tenantInfoText += "<Paragraph Padding='0 5 0 0' FontSize='#{FontSize}'>店铺收款码</Paragraph>" +
                                    "<Paragraph Padding='0 5 0 0' TextAlignment='Center'>" +
                                    "<Image Height='#{WmCodeWidth}' Width='#{WmCodeWidth}' Stretch='Fill' Source='" + skImageSource + "'/>" +
                                    "</Paragraph>";
            }

            return template.Replace("#{TenantInfoRow}", tenantInfoText);
        }

        /// <summary>
        /// Sizing pass for the narrow templates. print_font_size selects base, title and large
        /// sizes: "15" gives 15/19/20, "13.5" gives 13/17/18 and "12" gives 11/15/16. Any other
        /// value, including null, falls back to the "15" set. Without isLargeFontSize, the large
        /// size equals the base size. print_size then selects the column width: "1" gives 176, "2"
        /// gives 240 and anything else 272. #{HalfColumnWidth}, and the right margin in
        /// #{HalfMargin}, are half of that width. Matches are exact string comparisons, so "13.50"
        /// takes the default.
        /// </summary>
        public static string MakeFlowDocument(string documentType, string template, bool isLargeFontSize)
        {
            string printSize = PrintConfig.Get("print_size");
            string printFontSize = PrintConfig.Get("print_font_size");

            switch (printFontSize)
            {
                case "15":
                    // The narrow templates use #{FontSizeTitle}, while the wide ones use
                    // #{TitleFontSize}, which this method does not replace. #{LargeFontSize}
                    // appears only where WrapperByLargeFontSizeRun was used.
                    template = template.Replace("#{FontSize}", "15");
                    template = template.Replace("#{FontSizeTitle}", "19");
                    if (isLargeFontSize)
                    {
                        template = template.Replace("#{LargeFontSize}", "20");
                    }
                    else
                    {
                        template = template.Replace("#{LargeFontSize}", "15");
                    }

                    break;
                case "13.5":
                    template = template.Replace("#{FontSize}", "13");
                    template = template.Replace("#{FontSizeTitle}", "17");
                    if (isLargeFontSize)
                    {
                        template = template.Replace("#{LargeFontSize}", "18");
                    }
                    else
                    {
                        template = template.Replace("#{LargeFontSize}", "13");
                    }

                    break;
                case "12":
                    template = template.Replace("#{FontSize}", "11");
                    template = template.Replace("#{FontSizeTitle}", "15");
                    if (isLargeFontSize)
                    {
                        template = template.Replace("#{LargeFontSize}", "16");
                    }
                    else
                    {
                        template = template.Replace("#{LargeFontSize}", "11");
                    }

                    break;
                default:
                    template = template.Replace("#{FontSize}", "15");
                    template = template.Replace("#{FontSizeTitle}", "19");
                    if (isLargeFontSize)
                    {
                        template = template.Replace("#{LargeFontSize}", "20");
                    }
                    else
                    {
                        template = template.Replace("#{LargeFontSize}", "15");
                    }

                    break;
            }

            // #{WmCodeWidth} is 150 in all three sizes, so the QR images keep the same size on
            // every paper width.
            if (printSize == "1")
            {
                template = template.Replace("#{ColumnWidth}", "176").Replace("#{HalfColumnWidth}", "88");
                template = template.Replace("#{WmCodeWidth}", "150").Replace("#{HalfMargin}", "0 0 88 0");
                // The #{Cw1} to #{Cw4} widths follow document-type groups. "XS", "XT", "XSFJ",
                // "XTFJ", "GD" and "GDFJ" share one set, "PD" has its own, the JH and JT codes
                // share a third, and "DD" fills only three columns. Any other document type leaves
                // the #{Cw} tokens unreplaced.
                if (documentType == "XS" || documentType == "XT" || documentType == "XSFJ" || documentType == "XTFJ" || documentType == "GD" || documentType == "GDFJ")
                {
                    template = template.Replace("#{Cw1}", "45").Replace("#{Cw2}", "48").Replace("#{Cw3}", "37").Replace("#{Cw4}", "44");
                }
                else if (documentType == "PD")
                {
                    template = template.Replace("#{Cw1}", "48").Replace("#{Cw2}", "42").Replace("#{Cw3}", "43").Replace("#{Cw4}", "42");
                }
                else if (documentType == "JH" || documentType == "JT" || documentType == "JHFJ" || documentType == "JTFJ")
                {
                    template = template.Replace("#{Cw1}", "44").Replace("#{Cw2}", "33").Replace("#{Cw3}", "40").Replace("#{Cw4}", "58");
                }
                else if (documentType == "DD")
                {
                    // For "DD" at print_size "1", the three columns are 79+63+34 = 176, the full
                    // column width.
                    template = template.Replace("#{Cw1}", "79").Replace("#{Cw2}", "63").Replace("#{Cw3}", "34");
                }
            }
            else if (printSize == "2")
            {
                // print_size "2": width 240 and half width 120. For "XS", the four columns are
                // 55+70+52+63 = 240.
                template = template.Replace("#{ColumnWidth}", "240").Replace("#{HalfColumnWidth}", "120");
                template = template.Replace("#{WmCodeWidth}", "150").Replace("#{HalfMargin}", "0 0 120 0");
                if (documentType == "XS" || documentType == "XT" || documentType == "XSFJ" || documentType == "XTFJ" || documentType == "GD" || documentType == "GDFJ")
                {
                    template = template.Replace("#{Cw1}", "55").Replace("#{Cw2}", "70").Replace("#{Cw3}", "52").Replace("#{Cw4}", "63");
                }
                else if (documentType == "PD")
                {
                    template = template.Replace("#{Cw1}", "59").Replace("#{Cw2}", "60").Replace("#{Cw3}", "60").Replace("#{Cw4}", "60");
                }
                else if (documentType == "JH" || documentType == "JT" || documentType == "JHFJ" || documentType == "JTFJ")
                {
                    template = template.Replace("#{Cw1}", "62").Replace("#{Cw2}", "40").Replace("#{Cw3}", "59").Replace("#{Cw4}", "79");
                }
                else if (documentType == "DD")
                {
                    template = template.Replace("#{Cw1}", "106").Replace("#{Cw2}", "87").Replace("#{Cw3}", "47");
                }
            }
            else
            {
                // Default size, 272 wide. For "JH", the columns are 70+45+67+90 = 272, and for
                // "DD" they are 120+99+53 = 272.
                template = template.Replace("#{ColumnWidth}", "272").Replace("#{HalfColumnWidth}", "136");
                template = template.Replace("#{WmCodeWidth}", "150").Replace("#{HalfMargin}", "0 0 136 0");
                if (documentType == "XS" || documentType == "XT" || documentType == "XSFJ" || documentType == "XTFJ" || documentType == "GD" || documentType == "GDFJ")
                {
                    template = template.Replace("#{Cw1}", "64").Replace("#{Cw2}", "77").Replace("#{Cw3}", "58").Replace("#{Cw4}", "73");
                }
                else if (documentType == "PD")
                {
                    template = template.Replace("#{Cw1}", "70").Replace("#{Cw2}", "70").Replace("#{Cw3}", "70").Replace("#{Cw4}", "62");
                }
                else if (documentType == "JH" || documentType == "JT" || documentType == "JHFJ" || documentType == "JTFJ")
                {
                    template = template.Replace("#{Cw1}", "70").Replace("#{Cw2}", "45").Replace("#{Cw3}", "67").Replace("#{Cw4}", "90");
                }
                else if (documentType == "DD")
                {
                    template = template.Replace("#{Cw1}", "120").Replace("#{Cw2}", "99").Replace("#{Cw3}", "53");
                }
            }

            return template;
        }

        /// <summary>
        /// Chooses the name shown as the creating user. When isDirectly is false and
        /// PrintUtils.IsZf(documentType) is false, the passed employeeInfo is returned unchanged.
        /// In every other case the method returns TenantInfoCache.EmployeeNameWithCode, the cached
        /// name of the current employee.
        /// </summary>
        public static string MakeCreatedUser(string documentType, bool isDirectly, string employeeInfo)
        {
            if (!isDirectly && !PrintUtils.IsZf(documentType))
            {
                return employeeInfo;
            }

            return TenantInfoCache.EmployeeNameWithCode;
        }

        /// <summary>
        /// Returns the mini-program QR image source only when the print_tenant_wm_code setting is
        /// on and PrintSettingsModel.IsWmCodeExist is true. Otherwise it returns null, which
        /// MakeTenantInfo treats as no image.
        /// </summary>
        public static string WmImageSource()
        {
            bool isPrint = PrintConfig.IsPrintItem("print_tenant_wm_code");
            if (isPrint && PrintSettingsModel.IsWmCodeExist)
            {
                return PrintSettingsModel.WmImageSource;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Payment-code counterpart of WmImageSource, gated by print_tenant_sk_code and
        /// PrintSettingsModel.IsSkCodeExist. A null result means no image.
        /// </summary>
        public static string SkImageSource()
        {
            bool isPrint = PrintConfig.IsPrintItem("print_tenant_sk_code");
            if (isPrint && PrintSettingsModel.IsSkCodeExist)
            {
                return PrintSettingsModel.SkImageSource;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Sizing pass for the wide templates. print_wide_size "17" switches from the 743-wide
        /// defaults to a 509-wide set. All tokens are replaced in one chain, and a token absent
        /// from a template costs nothing. The row fragments from the content methods carry none of
        /// these tokens, so this pass can run before or after them. The footer tokens must be
        /// resolved, though, because every wide template includes TenantInfoBottomWide.
        /// </summary>
        public static string MakeFlowDocumentWide(string documentType, string template)
        {
            string columnWidth = "743";
            string fontSize = "15";
            string padding = "25 5 25 5";
            string titleFontSize = "20";
            string headerFontSize = "12";
            string headerColumn1Width = "232";
            string headerColumn2Width = "200";
            // headerColumn3Width sizes the first column of the two-column header in the Sz and
            // inventory layouts; the second column there is Auto.
            string headerColumn3Width = "346";
            // The bottom widths size the address and phone cells of the TenantInfoBottomWide
            // footer.
            string bottomColumn1Width = "400";
            string bottomColumn2Width = "340";
            // The body widths apply to the three-column Sz and Js bodies; the third column there
            // is Auto.
            string bodyColumn1Width = "150";
            string bodyColumn2Width = "260";
            string productNameColumnWidth = "Auto";

            // Document type "ZC" widens the second body column from 260 to 271.
            if (documentType == "ZC")
            {
                bodyColumn2Width = "271";
            }

            // Any value other than exactly "17", including null, keeps the 743-wide defaults.
            string printWideSize = PrintConfig.Get("print_wide_size");
            if (printWideSize == "17")
            {
                columnWidth = "509";
                fontSize = "13";
                padding = "15 5 15 5";
                titleFontSize = "17";
                headerFontSize = "11";
                headerColumn1Width = "160";
                headerColumn2Width = "160";
                headerColumn3Width = "237";
                bottomColumn1Width = "286";
                bottomColumn2Width = "220";
                bodyColumn1Width = "80";
                bodyColumn2Width = "150";

                // The ZC check is repeated here because the block above has just reset
                // bodyColumn2Width to 150. For ZC it becomes 161, again 11 wider.
                if (documentType == "ZC")
                {
                    bodyColumn2Width = "161";
                }

                // Only at 509 wide does the product-name column get a fixed 95 instead of Auto.
                productNameColumnWidth = "95";
            }

            // The token spellings must match the templates exactly, including the lower-case b in
            // #{bodyColumn1Width} and #{bodyColumn2Width}, because Replace is case-sensitive.
            template = template.Replace("#{ColumnWidth}", columnWidth)
                .Replace("#{FontSize}", fontSize)
                .Replace("#{Padding}", padding)
                .Replace("#{TitleFontSize}", titleFontSize)
                .Replace("#{HeaderFontSize}", headerFontSize)
                .Replace("#{HeaderColumn1Width}", headerColumn1Width)
                .Replace("#{HeaderColumn2Width}", headerColumn2Width)
                .Replace("#{HeaderColumn3Width}", headerColumn3Width)
                .Replace("#{BottomColumn1Width}", bottomColumn1Width)
                .Replace("#{BottomColumn2Width}", bottomColumn2Width)
                .Replace("#{bodyColumn1Width}", bodyColumn1Width)
                .Replace("#{bodyColumn2Width}", bodyColumn2Width)
                .Replace("#{ProductNameColumnWidth}", productNameColumnWidth);

            return template;
        }

        /// <summary>
        /// Same as MakeFlowDocumentWide except under print_wide_size "17". There the base font is
        /// 11 instead of 13, and the product-name column is 90 instead of 95; the 743-wide defaults
        /// are identical. A change to any shared size has to be made in both methods to keep them
        /// in step.
        /// </summary>
        public static string MakeFlowDocumentWideWithDz(string documentType, string template)
        {
            string columnWidth = "743";
            string fontSize = "15";
            string padding = "25 5 25 5";
            string titleFontSize = "20";
            string headerFontSize = "12";
            string headerColumn1Width = "232";
            string headerColumn2Width = "200";
            string headerColumn3Width = "346";
            string bottomColumn1Width = "400";
            string bottomColumn2Width = "340";
            string bodyColumn1Width = "150";
            string bodyColumn2Width = "260";
            string productNameColumnWidth = "Auto";

            // Same ZC widening as in MakeFlowDocumentWide, 260 to 271.
            if (documentType == "ZC")
            {
                bodyColumn2Width = "271";
            }

            string printWideSize = PrintConfig.Get("print_wide_size");
            if (printWideSize == "17")
            {
                columnWidth = "509";
                // Base font 11 here, against 13 in MakeFlowDocumentWide.
                fontSize = "11";
                padding = "15 5 15 5";
                titleFontSize = "17";
                headerFontSize = "11";
                headerColumn1Width = "160";
                headerColumn2Width = "160";
                headerColumn3Width = "237";
                bottomColumn1Width = "286";
                bottomColumn2Width = "220";
                bodyColumn1Width = "80";
                bodyColumn2Width = "150";

                // Repeated for the same reason as in MakeFlowDocumentWide: the block above has
                // just reset bodyColumn2Width.
                if (documentType == "ZC")
                {
                    bodyColumn2Width = "161";
                }

                // Product-name column 90 here, against 95 in MakeFlowDocumentWide.
                productNameColumnWidth = "90";
            }

            template = template.Replace("#{ColumnWidth}", columnWidth)
                .Replace("#{FontSize}", fontSize)
                .Replace("#{Padding}", padding)
                .Replace("#{TitleFontSize}", titleFontSize)
                .Replace("#{HeaderFontSize}", headerFontSize)
                .Replace("#{HeaderColumn1Width}", headerColumn1Width)
                .Replace("#{HeaderColumn2Width}", headerColumn2Width)
                .Replace("#{HeaderColumn3Width}", headerColumn3Width)
                .Replace("#{BottomColumn1Width}", bottomColumn1Width)
                .Replace("#{BottomColumn2Width}", bottomColumn2Width)
                .Replace("#{bodyColumn1Width}", bodyColumn1Width)
                .Replace("#{bodyColumn2Width}", bodyColumn2Width)
                .Replace("#{ProductNameColumnWidth}", productNameColumnWidth);

            return template;
        }
    }
}
