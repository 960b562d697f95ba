/*
 * Help window owned by another window, closed by releasing a mouse button on its shadow grid.
 */
using System.Windows;
using System.Windows.Input;

namespace BririRia.supply.window
{
    public partial class SupplyHelpWindow
    {
        public SupplyHelpWindow(Window owner)
        {
            InitializeComponent();
            Owner = owner;
        }


        private void Window_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Only releases whose source is the grid itself qualify, not those on its child
            // content.
            if (Equals(e.Source, ShadowGrid))
            {
                Owner.Activate();
                Close();
            }
        }
    }
}
