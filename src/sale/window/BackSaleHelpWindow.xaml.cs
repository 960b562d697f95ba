/*
 * Help window bound to its owner; releasing the mouse on the shadow backdrop closes it and returns
 * focus to the owner.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BririRia.sale.window
{
    /// <summary>
    /// BackSaleHelpWindow.xaml 的交互逻辑
    /// </summary>
    public partial class BackSaleHelpWindow : Window
    {
        public BackSaleHelpWindow(Window owner)
        {
            InitializeComponent();
            Owner = owner;
        }

        private void PrintHelpWindow_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clicks on child content inside report another source, so they leave the window open.
            if (!Equals(e.Source, ShadowGrid)) return;
            Owner.Activate();
            this.Close();
        }
    }
}
