using System.Windows;
using BririRia.sale.model;

namespace BririRia.sale.window
{
    /// <summary>
    /// SaleOrderWindow2 over the whole screen, as the member windows open one sale.
    /// </summary>
    public class SaleOrderWindowMaximized : SaleOrderWindow2
    {
        public SaleOrderWindowMaximized(Window owner, Sale sale) : base(owner, sale)
        {
            WindowStyle = WindowStyle.None;
            WindowState = WindowState.Maximized;
        }
    }
}
