/*
 * Code-behind for the cart header user control; it only loads its XAML layout and adds no
 * behaviour.
 */
using System.Windows.Controls;

namespace BririRia.product.control
{
    /// <summary>
    /// CartProductHeaderControl.xaml 的交互逻辑
    /// </summary>
    public partial class CartProductHeaderControl : UserControl
    {
        public CartProductHeaderControl()
        {
            InitializeComponent();

        }
    }
}
