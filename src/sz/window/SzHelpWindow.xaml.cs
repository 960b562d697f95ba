/*
 * Help window that closes when its backdrop is clicked and then hands focus back to its owner.
 */
using System.Windows;
using System.Windows.Input;

namespace BririRia.sz.window
{
    /// <summary>
    /// SzHelpWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SzHelpWindow : Window
    {
        public SzHelpWindow(Window owner)
        {
            InitializeComponent();
            this.Owner = owner;
        }

        private void Window_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Checks the event source, so clicks inside the help content do not close the window.
            if (Equals(e.Source, this.ShadowGrid))
            {
                this.Close();
                this.Owner.Activate();
            }
        }
    }
}
