/*
 * Turns an image path bound from XAML into a frozen BitmapImage loaded from the Resources/images
 * folder under the application base directory. It falls back to a packaged default image when the
 * path is blank or the file is missing. Decoded images are kept in a per-instance dictionary keyed
 * by the resolved path, so repeated bindings to the same file share one bitmap. Any exception is
 * logged and yields null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using BririRia.app;

namespace BririRia.common.convert
{
    public class ImageConverter : IValueConverter
    {
        private readonly Dictionary<string, BitmapImage> _dictionary;

        public ImageConverter()
        {
            try
            {
                _dictionary = new Dictionary<string, BitmapImage>();
            }
            catch (Exception ex)
            {
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                string path = (string)value;

                BitmapImage image = new BitmapImage();
                BitmapImage _bitmapImage = null;

                // Example: with BasicWidth 1.5 the decode width is 15 pixels, or 30 for
                // cashier_code; the resource must be a boxed double or the unboxing cast throws.
                int width = System.Convert.ToInt32((double)Application.Current.Resources["BasicWidth"] * 10);
                if (parameter != null && ((string)parameter) == "cashier_code")
                {
                    width = System.Convert.ToInt32((double)Application.Current.Resources["BasicWidth"] * 20);
                }

                bool is_default = false;
                if (String.IsNullOrWhiteSpace(path))
                {
                    // For cashier_code a blank path shows nothing instead of the default image.
                    if (parameter != null && ((string)parameter) == "cashier_code")
                    {
                        return null;
                    }

                    path = "pack://application:,,,/Resources/images/default.png";
                    is_default = true;
                }
                else
                {
                    // Only the file name after the last slash is kept, so "a/b/logo.png" becomes
                    // Resources/images/logo.png; a path without a slash is used whole because
                    // LastIndexOf returns -1.
                    path = "Resources/images/" + path.Substring(path.LastIndexOf("/") + 1);
                    path = AppDomain.CurrentDomain.BaseDirectory + path;

                    if (!File.Exists(path))
                    {
                        path = "pack://application:,,,/Resources/images/default.png";
                        is_default = true;
                    }
                }

                // The cache key is the resolved path alone, so the width used when a path is first
                // decoded stays in effect for every later call on that path.
                if (_dictionary.ContainsKey(path))
                {
                    _bitmapImage = _dictionary[path];
                }
                else
                {
                    image.BeginInit();
                    if (!is_default)
                    {
                        image.UriSource = new Uri(path);
                        image.DecodePixelWidth = width; //缩放，减少内存占用
                    }
                    else
                    {
                        // The default image gets no DecodePixelWidth and is decoded at full size.
                        image.UriSource = new Uri(path);
                    }

                    image.EndInit();
                    // Freezing makes the cached bitmap unmodifiable, so the one instance can be
                    // handed to many bindings and used across threads.
                    image.Freeze();

                    _dictionary[path] = image;

                    _bitmapImage = image;
                }

                return _bitmapImage;
            }
            catch (Exception ex)
            {
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
