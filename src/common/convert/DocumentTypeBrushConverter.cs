/*
 * Maps a document type code string bound from XAML to a display brush. Four groups of codes get
 * orange, gray, green (0,128,0) or an orange tone (255,152,46), and anything else falls back to
 * gray; conversion is one-way.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace BririRia.common.convert
{
    public class DocumentTypeBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast throws if the bound value is not a string, while null passes through to the
            // gray fallback.
            string documentType = (string)value;
            if (!string.IsNullOrWhiteSpace(documentType))
            {
                switch (documentType)
                {
                    case "XS":
                    case "JH":
                        return Brushes.Orange;
                    case "XT":
                    case "JT":
                        return Brushes.Gray;
                    case "ZC":
                    case "XTTY":
                    case "TY":
                        return _zcBrush;
                    case "SR":
                    case "XSSY":
                    case "SY":
                        return _srBrush;
                    default:
                        break;
                }
            }

            // Null, blank and unrecognised codes all end here with gray, the same brush the XT and
            // JT case returns.
            return System.Windows.Media.Brushes.Gray;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        /// <summary>
        /// Both brushes are created once per converter instance and reused on every call instead of
        /// being allocated per binding update.
        /// </summary>
        private Brush _srBrush = new SolidColorBrush(Color.FromRgb(255, 152, 46));
        private Brush _zcBrush = new SolidColorBrush(Color.FromRgb(0, 128, 0));
    }
}
