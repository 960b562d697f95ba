/*
 * Shows a help window tied to an owner window, closing it when a click lands on its shadow area
 * and then reactivating the owner.
 */
using System.Windows;
using System.Windows.Input;

namespace BririRia.vip.window
{
    /// <summary>
    /// ViplistHelpwindow.xaml 的交互逻辑
    /// </summary>
    public partial class VipListWindowHelp
    {
        public VipListWindowHelp(Window owner)
        {
            InitializeComponent();
            Owner = owner;
        }

        private void Window_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clicks on inner content have a different source, so they leave the window open.
            if (Equals(e.Source, ShadowGrid))
            {
                Close();
                Owner.Activate();
            }
        }
    }
}
