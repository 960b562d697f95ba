using System.Collections.Generic;
using BririRia.common.annotation;
using BririRia.common.cache;

namespace BririRia.print.model
{
    /// <summary>
    /// Printing settings kept as key/value rows in the t_print_config table. The string constants
    /// are the keys, and the ConstPrint* values are the stored values.
    /// </summary>
    [ByTable(Table = "t_print_config")]
    public class PrintConfig
    {
        /// <summary>
        /// 打印开关
        /// </summary>
        public const string DoPrint = "do_print";

        /// <summary>
        /// 打印次数
        /// </summary>
        public const string PrintTimes = "print_times";

        /// <summary>
        /// 打印规格(三联)
        /// </summary>
        public const string PrintSize = "print_size";

        /// <summary>
        /// 打印规格(A4/A5/连打)
        /// </summary>
        public const string PrintWideSize = "print_wide_size";

        /// <summary>
        /// 打印机名称
        /// </summary>
        public const string PrinterName = "printer_name";

        /// <summary>
        /// 打印字体
        /// </summary>
        public const string PrintFontSize = "print_font_size";

        /// <summary>
        /// 上次打印的订单单据类型
        /// </summary>
        public const string LastPrintDocumentType = "last_print_document_type";

        /// <summary>
        /// 上次打印的订单单号
        /// </summary>
        public const string LasePrintOrderId = "last_print_order_id";

        /// <summary>
        /// 店家电话
        /// </summary>
        public const string PrintTenantTelephone = "print_tenant_telephone";

        /// <summary>
        /// 店家手机号
        /// </summary>
        public const string PrintTenantMobilePhone = "print_tenant_mobile_phone";

        /// <summary>
        /// 店家地址
        /// </summary>
        public const string PrintTenantAddress = "print_tenant_address";

        /// <summary>
        /// Stored under its own key in the same table as the tenant phone and address entries. The
        /// value is a free-form string.
        /// </summary>
        public const string PrintTenantSkCode = "print_tenant_sk_code";

        /// <summary>
        /// Stored under its own key in the same table as the tenant phone and address entries. The
        /// value is a free-form string.
        /// </summary>
        public const string PrintTenantWmCode = "print_tenant_wm_code";

        /// <summary>
        /// 页面长度横坐标
        /// </summary>
        public const string PrintHorizontal = "print_horizontal";

        /// <summary>
        /// 页面高度纵坐标
        /// </summary>
        public const string PrintVertical = "print_vertical";

        /// <summary>
        /// 纸张规格后缀
        /// </summary>
        public const string PrintPageSizeSuffix = "_page_size";

        /// <summary>
        /// 小票宽度
        /// </summary>
        public const string PrintTicketMode = "print_ticket_mode";

        /// <summary>
        /// 商品销售打印配置：数量
        /// </summary>
        public const string PrintSaleCount = "print_sale_count";

        /// <summary>
        /// 商品销售打印配置：单价
        /// </summary>
        public const string PrintSalePrice = "print_sale_price";

        /// <summary>
        /// 商品销售打印配置：金额
        /// </summary>
        public const string PrintSaleMoney = "print_sale_money";

        /// <summary>
        /// 打印班次
        /// </summary>
        public const string PrintShift = "print_shift";

        /// <summary>
        /// 打印销售
        /// </summary>
        public const string PrintXs = "print_xs";

        /// <summary>
        /// 打印进货
        /// </summary>
        public const string PrintJh = "print_jh";

        /// <summary>
        /// 打印赊账
        /// </summary>
        public const string PrintSz = "print_sz";

        /// <summary>
        /// 打印挂单
        /// </summary>
        public const string PrintGd = "print_gd";

        /// <summary>
        /// 打印会员结算
        /// </summary>
        public const string PrintVipJs = "print_vip_js";

        /// <summary>
        /// 打印供应商结算
        /// </summary>
        public const string PrintSupplierJs = "print_supplier_js";

        /// <summary>
        /// 打印盘点
        /// </summary>
        public const string PrintPd = "print_pd";

        /// <summary>
        /// 打印购物篮
        /// </summary>
        public const string PrintBasket = "print_basket";

        /// <summary>
        /// 纸张宽内容
        /// </summary>
        public const string ConstPrintSize58 = "1";

        /// <summary>
        /// 纸张宽内容
        /// </summary>
        public const string ConstPrintSize76 = "2";

        /// <summary>
        /// 纸张宽内容
        /// </summary>
        public const string ConstPrintSize80 = "3";

        /// <summary>
        /// 纸张宽内容
        /// </summary>
        public const string ConstPrintSize148 = "17";

        /// <summary>
        /// 纸张宽内容
        /// </summary>
        public const string ConstPrintSize210 = "11";

        /// <summary>
        /// 纸张宽内容
        /// </summary>
        public const string ConstPrintSize241 = "12";

        /// <summary>
        /// 纸张宽内容
        /// </summary>
        public const string ConstPrintSize241280 = "13";

        /// <summary>
        /// 纸张宽内容
        /// </summary>
        public const string ConstPrintSize241140 = "14";

        /// <summary>
        /// 纸张宽内容
        /// </summary>
        public const string ConstPrintSize241093 = "15";

        /// <summary>
        /// 纸张宽内容
        /// </summary>
        public const string ConstPrintSize241000 = "16";

        /// <summary>
        /// 字体大小
        /// </summary>
        public const string ConstPrintFontSizeBig = "15";

        /// <summary>
        /// 字体大小
        /// </summary>
        public const string ConstPrintFontSizeNormal = "13.5";

        /// <summary>
        /// 字体大小
        /// </summary>
        public const string ConstPrintFontSizeSmall = "12";

        /// <summary>
        /// 小票打印规格
        /// </summary>
        public const string ConstPrintTicketModeNormal = "n";

        /// <summary>
        /// 小票打印规格
        /// </summary>
        public const string ConstPrintTicketModeWidely = "w";

        //型号列表
        public static readonly List<PrintConfigModel> PrintTimesSource = new List<PrintConfigModel>()
        {
            new PrintConfigModel() {Id = "1", Name = "1"},
            new PrintConfigModel() {Id = "2", Name = "2"},
            new PrintConfigModel() {Id = "3", Name = "3"},
        };

        //型号列表
        public static readonly List<PrintConfigModel> PrintWideSizeSource = new List<PrintConfigModel>()
        {
            new PrintConfigModel() {Id = ConstPrintSize241093, Name = "241mm*93mm(连续打印，三等分)"},
            new PrintConfigModel() {Id = ConstPrintSize241140, Name = "241mm*140mm(连续打印，二等分)"},
            new PrintConfigModel() {Id = ConstPrintSize241280, Name = "241mm*280mm(连续打印，一等分)"},
            new PrintConfigModel() {Id = ConstPrintSize241000, Name = "241mm(连续打印，打完即停)"},
            new PrintConfigModel() {Id = ConstPrintSize241, Name = "241mm(连续打印，打印机自定义)"},
            new PrintConfigModel() {Id = ConstPrintSize210, Name = "210mm(A4打印纸)"},
            new PrintConfigModel() {Id = ConstPrintSize148, Name = "148mm(A5打印纸)"}
        };

        //型号列表
        public static readonly List<PrintConfigModel> PrintSizeSource = new List<PrintConfigModel>()
        {
            new PrintConfigModel() {Id = ConstPrintSize58, Name = "58mm"},
            new PrintConfigModel() {Id = ConstPrintSize76, Name = "76mm"},
            new PrintConfigModel() {Id = ConstPrintSize80, Name = "80mm"}
        };

        //型号列表
        public static readonly List<PrintConfigModel> PrintFontSizeSource = new List<PrintConfigModel>()
        {
            new PrintConfigModel() {Id = ConstPrintFontSizeBig, Name = "大"},
            new PrintConfigModel() {Id = ConstPrintFontSizeNormal, Name = "中"},
            new PrintConfigModel() {Id = ConstPrintFontSizeSmall, Name = "小"}
        };

        /// <summary>
        /// The table's primary key. Each setting name has exactly one row, so setting a key again
        /// replaces its value instead of adding a second row.
        /// </summary>
        [ByTable(Column = "key", PrimaryKey = true)]
        public string Key { get; set; }

        /// <summary>
        /// Every setting is kept as text, including counts and font sizes such as "13.5". Callers
        /// must parse the value and cope when it is missing or malformed.
        /// </summary>
        [ByTable(Column = "value")]
        public string Value { get; set; }

        #region 配置方法

        /// <summary>
        /// 获取
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string Get(string key)
        {
            // All reads go through ParamCacheUtils, scoped to this table name. A key that was
            // never set yields whatever that utility returns for an absent entry.
            return ParamCacheUtils.Get(key, "t_print_config");
        }

        /// <summary>
        /// 设置值
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void Set(string key, string value)
        {
            // Writes also go through ParamCacheUtils with the same table name, so later calls to
            // Get see the value through the same path.
            ParamCacheUtils.Set(key, value, "t_print_config");
        }

        #endregion

        /// <summary>
        /// 判断sku的Item是否要打印
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static bool IsPrintItem(string item)
        {
            // The setting is read by the caller's key, so any key can be passed here, not only the
            // item keys declared above.
            var printItem = Get(item);
            // An empty or missing value counts as "print", so an item prints by default until a
            // value is stored. Besides that, only "1" enables printing; for example, "0" or "2"
            // disables it. "1" is the same string as ConstPrintSize58.
            return string.IsNullOrWhiteSpace(printItem) || printItem == ConstPrintSize58;
        }

        /// <summary>
        /// 判断sku的Item是否要打印
        /// </summary>
        /// <param name="func"></param>
        /// <returns></returns>
        public static bool IsPrintFunc(string func)
        {
            // This follows the same rule as IsPrintItem. The only difference is the parameter
            // name.
            var printItem = Get(func);
            // Blank or "1" means print; any other stored value means skip. This keeps a fresh
            // install printing for every function.
            return string.IsNullOrWhiteSpace(printItem) || printItem == ConstPrintSize58;
        }
    }

    /// <summary>
    /// One option in the size, font and copy-count lists above. Id is the value written to the
    /// settings table, and Name is the text shown to the user.
    /// </summary>
    public sealed class PrintConfigModel
    {
        /// <summary>
        /// This is what gets stored, so it must match one of the ConstPrint* values or a count
        /// string.
        /// </summary>
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
