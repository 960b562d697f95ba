/*
 * Displays help over its owner window and closes, reactivating the owner, when a mouse button is
 * released on the shadow grid.
 */
#region

using System.Windows;
using System.Windows.Input;

#endregion

namespace BririRia.sale.window
{
    /// <summary>
    ///     BdSaleHelpWindow.xaml 的交互逻辑
    /// </summary>
    public partial class BdSaleHelpWindow
    {
        public BdSaleHelpWindow(Window owner)
        {
            InitializeComponent();
            Owner = owner;
        }

        private void PrintHelpWindow_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Releases on child controls report a different source, so only a release on the bare
            // shadow grid closes the window.
            if (Equals(e.Source, ShadowGrid))
            {
                Owner.Activate();
                Close();
            }
        }
    }
}
