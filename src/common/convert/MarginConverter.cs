/*
 * Builds a Thickness from a space-separated ConverterParameter of numbers, each multiplied by the
 * application's BasicFontSize resource so margins scale with the font. It accepts one to four
 * values, and the bound value itself is ignored.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BririRia.common.convert
{
    public class MarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // FW is static and starts at -1, so the resource is read on the first call and that
            // value is used by every instance afterwards.
            if (FW < 0)
            {
                FW = (double)Application.Current.Resources["BasicFontSize"];
            }

            if (parameter == null)
                return new Thickness(0);
            string[] margins = ((string)parameter).Split(' ');
            if (margins.Length == 1)
            {
                // Example: with BasicFontSize 12, "0.5" gives 6 on all sides, and "1 2" gives left
                // and right 12, top and bottom 24.
                return new Thickness(System.Convert.ToDouble(margins[0]) * FW);
            }
            else if (margins.Length == 2)
            {
                //上下一致， 左右一致
                double a = System.Convert.ToDouble(margins[0]) * FW; //左右
                double b = System.Convert.ToDouble(margins[1]) * FW; //上下
                return new Thickness(a, b, a, b);
            }
            else if (margins.Length == 3)
            {
                //上下一致
                double b = System.Convert.ToDouble(margins[1]) * FW;
                // With three values the middle one sets top and bottom, and the outer ones set
                // left and right.
                return new Thickness(System.Convert.ToDouble(margins[0]) * FW, b, System.Convert.ToDouble(margins[2]) * FW, b);
            }
            else if (margins.Length == 4)
            {
                //左上右下
                return new Thickness(System.Convert.ToDouble(margins[0]) * FW, System.Convert.ToDouble(margins[1]) * FW, System.Convert.ToDouble(margins[2]) * FW, System.Convert.ToDouble(margins[3]) * FW);
            }
            // Five or more values give a zero Thickness.
            return new Thickness(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        private static double FW = -1;
    }
}
