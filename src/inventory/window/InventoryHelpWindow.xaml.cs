/*
 * Help window shown over an owner window; clicking its shadow grid closes it and hands focus back
 * to the owner.
 */
using System.Windows;
using System.Windows.Input;

namespace BririRia.inventory.window
{
    public partial class InventoryHelpWindow : Window
    {
        public InventoryHelpWindow(Window owner)
        {
            InitializeComponent();
            Owner = owner;
        }

        private void Window_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Only clicks on the backdrop close the window.
            if (Equals(e.Source, ShadowGrid))
            {
                Close();
                Owner.Activate();
            }
        }
    }
}
