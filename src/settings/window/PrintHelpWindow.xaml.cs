/*
 * Shows a window tied to an owner and closes it, returning focus to the owner, when a mouse button
 * is released on ShadowGrid.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using Point = System.Windows.Point;

namespace BririRia.settings.window
{
    /// <summary>
    /// PrintHelpWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PrintHelpWindow : Window
    {
        public PrintHelpWindow(Window owner)
        {
            InitializeComponent();
            Owner = owner;
        }

        private void PrintHelpWindow_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // A release over another element reports that element as Source, so those releases
            // leave the window open.
            if (Equals(e.Source, ShadowGrid))
            {
                Owner.Activate();
                Close();
            }
        }
    }
}
