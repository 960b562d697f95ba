using System.Windows.Media;

namespace BririRia.common
{
    /// <summary>
    /// Values shared by several windows.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Colour of a value the user has changed from its default, such as a chosen customer. It
        /// is the colour OrderBaseModel gives an amended document.
        /// </summary>
        public static readonly Brush ModifyColor = new SolidColorBrush(Color.FromArgb(0xBB, 0xFF, 0x00, 0x00));
    }
}
