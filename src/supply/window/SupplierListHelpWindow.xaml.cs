/*
 * Shows a help window over its owner that closes and reactivates the owner when a mouse button is
 * released directly on the shadow grid.
 */
using System.Windows;
using System.Windows.Input;

namespace BririRia.supply.window
{
    /// <summary>
    /// SupplierListHelpWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SupplierListHelpWindow
    {
        public SupplierListHelpWindow(Window owner)
        {
            InitializeComponent();
            this.Owner = owner;
        }

        private void Window_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Source must be the shadow grid itself, so releases on elements inside it leave the
            // window open.
            if (ReferenceEquals(e.Source, ShadowGrid))
            {
                Owner.Activate();
                this.Close();
            }
        }
    }
}
