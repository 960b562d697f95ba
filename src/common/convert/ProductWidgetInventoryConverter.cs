/*
 * Formats a product's remaining stock for display from a multi-binding, with the layout chosen by
 * the wholesale flag in the fourth value. Flag 1 shows quantity minus reserved quantity in the
 * tenant weight unit. Flag 2 shows unit quantity minus reserved quantity and unit precision in 件,
 * optionally followed by the bulk remainder. Any other flag yields an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using BririRia.common.utils;
using BririRia.tenant.model;

namespace BririRia.common.convert
{
    public class ProductWidgetInventoryConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Null entries become 0, but a non-null entry that is not a boxed decimal makes the
            // cast throw; the int flags instead fall back to 0 for any non-int value.
            decimal invbl_unit_qty = (decimal?)values[0] ?? 0;
            decimal invbl_qty = (decimal?)values[1] ?? 0; //实际库存数量（酒类单位维度）
             decimal pt_qty = (decimal?)values[2] ?? 0; //预订数量
            int is_sell_wholesale = values[3] as int? ?? 0;
            decimal unit_precision = (decimal?)values[4] ?? 0;

            if (is_sell_wholesale == 1)
            {
                // Example: 10.5 in stock with 2 reserved gives "8.5" plus the weight unit, since
                // "0.##" drops trailing zeros.
                var result_1 = MathCalculateUtil.ToString(invbl_qty - pt_qty, "0.##") + TenantConfig.GetProductWeightUnit();
                return result_1;
            }
            else if (is_sell_wholesale == 2)
            {
                string param = parameter as string;

                var result_2 = MathCalculateUtil.ToString(invbl_unit_qty - pt_qty - unit_precision, "0.##") + "件";
                // Parameter "1" requires the binding to supply at least seven values, because
                // indices 5 and 6 are read only in this branch.
                if (param == "1")
                {
                    //批发酒类+论斤
                    decimal bulk_invbl_qty = (decimal?)values[5] ?? 0; //散装剩余数量
                    int is_broken_sale = values[6] as int? ?? 0; //是否支持论斤销售

                    // A broken-sale flag of 22 labels the bulk remainder 小件, and any other value
                    // uses the tenant weight unit, for example "3件(1.5小件)".
                    result_2 = result_2 + "(" + MathCalculateUtil.ToString(bulk_invbl_qty, "0.##") + (is_broken_sale == 22 ? "小件" : TenantConfig.GetProductWeightUnit()) + ")";
                }

                return result_2;
            }
            return "";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
