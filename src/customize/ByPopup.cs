using System.Windows.Controls.Primitives;

namespace BririRia.customize
{
    /// <summary>
    /// A popup that closes when the mouse is pressed outside it.
    /// </summary>
    public class ByPopup : Popup
    {
        public ByPopup()
        {
            StaysOpen = false;
        }
    }
}
