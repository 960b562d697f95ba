using System.Windows;
using BririRia.basket.model;

namespace BririRia.basket.window
{
    /// <summary>
    /// BasketOrderWindow over the whole screen, as the member windows open one crate document.
    /// </summary>
    public class BasketOrderWindowMaximized : BasketOrderWindow
    {
        public BasketOrderWindowMaximized(Window owner, Basket basket) : base(owner, basket)
        {
            WindowStyle = WindowStyle.None;
            WindowState = WindowState.Maximized;
        }
    }
}
