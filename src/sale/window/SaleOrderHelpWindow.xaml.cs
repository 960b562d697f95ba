/*
 * Help window over its owner that closes and reactivates the owner when a mouse button is released
 * on ShadowGrid.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace BririRia.sale.window
{
    /// <summary>
    /// SaleOrderHelpWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SaleOrderHelpWindow : Window
    {
        public SaleOrderHelpWindow(Window owner)
        {
            InitializeComponent();
            this.Owner = owner;
        }

        private void Window_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Releases on other elements carry a different Source and leave the window open.
            if (object.Equals(e.Source, ShadowGrid))
            {
                //启动父窗体
                this.Owner.Activate();
                this.Close();
            }
        }
    }
}
