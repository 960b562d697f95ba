/*
 * Shows the license dialog, attached to the owner window passed in.
 */
using System.Windows;


namespace BririRia.login.window
{
    /// <summary>
    /// LicenseWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LicenseWindow : Window
    {
        public LicenseWindow(Window owner)
        {
            InitializeComponent();
            this.Owner = owner;
        }
    }
}
