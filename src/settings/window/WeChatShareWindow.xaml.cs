/*
 * Shows the tenant's mini-program code image when PrintSettingsModel reports it exists; otherwise
 * it hides the image and asks for a data sync. The close button and Escape both reactivate the
 * owner and then close.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using BririRia.settings.model;

namespace BririRia.settings.window
{
    /// <summary>
    /// Shows the tenant's mini-program code, the file that sync downloads into Resources/wxacode,
    /// for customers to scan.
    /// </summary>
    public partial class WeChatShareWindow : Window
    {
        public WeChatShareWindow(Window owner)
        {
            InitializeComponent();
            Owner = owner;
            if (PrintSettingsModel.IsWmCodeExist)
            {
                // WmImageSource is read as an absolute URI, and only when IsWmCodeExist is true.
                WxacodeImage.Source = new BitmapImage(new Uri(PrintSettingsModel.WmImageSource));
            }
            else
            {
                WxacodeImage.Visibility = Visibility.Collapsed;
                HintTextBlock.Text = "暂无小程序码  请先同步数据！";
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Owner.Activate();
            Close();
        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Escape))
            {
                // Passing nulls works because CloseButton_Click does not use its arguments.
                CloseButton_Click(null, null);
            }
        }
    }
}
