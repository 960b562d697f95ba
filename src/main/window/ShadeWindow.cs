using System.Windows;
using System.Windows.Media;

namespace BririRia.main.window
{
    /// <summary>
    /// A dark see-through layer over the screen, shown under a dialog. The dialog makes it its
    /// Owner and closes it with itself; a caller may place it over its own window instead.
    /// </summary>
    public class ShadeWindow : Window
    {
        public ShadeWindow()
        {
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            Background = new SolidColorBrush(Color.FromArgb(0x66, 0, 0, 0));
            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = SystemParameters.VirtualScreenLeft;
            Top = SystemParameters.VirtualScreenTop;
            Width = SystemParameters.VirtualScreenWidth;
            Height = SystemParameters.VirtualScreenHeight;
        }
    }
}
