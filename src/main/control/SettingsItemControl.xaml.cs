using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BririRia.main.control
{
    /// <summary>
    /// One entry of the settings menu (twin of settings/model/SettingsItem: Uid, Text and the
    /// selected state). The owner tells entries apart by Uid and marks the current one with
    /// SetSelected.
    /// </summary>
    public partial class SettingsItemControl : UserControl
    {
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("Click",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SettingsItemControl));

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text",
            typeof(string), typeof(SettingsItemControl), new PropertyMetadata(null));

        public SettingsItemControl()
        {
            InitializeComponent();
        }

        public string Text
        {
            get { return (string) GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        /// <summary>
        /// The selected entry is drawn red with white text, the others plain.
        /// </summary>
        public void SetSelected(bool isSelected)
        {
            ItemBorder.Background = isSelected
                ? new SolidColorBrush(Color.FromRgb(0x8C, 0x23, 0x32))
                : Brushes.Transparent;
            ItemTextBlock.Foreground = isSelected
                ? Brushes.White
                : new SolidColorBrush(Color.FromRgb(0x33, 0x33, 0x33));
        }

        private void SettingsItemControl_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(ClickEvent, this));
        }
    }
}
