/*
 * Shows one Product, supplied through the Product dependency property, and turns three separate
 * click handlers into three routed events: ImageClick, Click and UnpackClick. Each handler raises
 * its event with this widget as the source and then marks the original click handled. Ancestors
 * therefore listen for the widget's events rather than raw clicks, and they can reach the clicked
 * product through the event source.
 */
using System.Windows;
using System.Windows.Controls;
using BririRia.product.model;

namespace BririRia.product.control
{
    /// <summary>
    /// ProductWidget.xaml 的交互逻辑
    /// </summary>
    public partial class ProductWidget : UserControl
    {
        /// <summary>
        /// All three events bubble and carry plain RoutedEventArgs, so one handler on an ancestor
        /// serves every ProductWidget it contains.
        /// </summary>
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("Click",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ProductWidget));

        public static readonly RoutedEvent ImageClickEvent = EventManager.RegisterRoutedEvent("ImageClick",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ProductWidget));

        public static readonly RoutedEvent UnpackClickEvent = EventManager.RegisterRoutedEvent("UnpackClick",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ProductWidget));

        public event RoutedEventHandler Click
        {
            add => AddHandler(ClickEvent, value);
            remove => RemoveHandler(ClickEvent, value);
        }

        public event RoutedEventHandler ImageClick
        {
            add => AddHandler(ImageClickEvent, value);
            remove => RemoveHandler(ImageClickEvent, value);
        }

        public event RoutedEventHandler UnpackClick
        {
            add => AddHandler(UnpackClickEvent, value);
            remove => RemoveHandler(UnpackClickEvent, value);
        }

        public ProductWidget()
        {
            InitializeComponent();
        }

        public Product Product
        {
            get => (Product)GetValue(ProductProperty);
            set => SetValue(ProductProperty, value);
        }

        /// <summary>
        /// Null by default; the GetValue and SetValue calls in the wrapper above leave bindings and
        /// the property system in charge of the value.
        /// </summary>
        public static readonly DependencyProperty ProductProperty = DependencyProperty.Register(nameof(Product),
            typeof(Product), typeof(ProductWidget), new PropertyMetadata(null, OnProductChanged));


        private static void OnProductChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
        }

        /// <summary>
        /// The new event starts its own route before the underlying click is marked handled and
        /// stops here.
        /// </summary>
        private void Image_OnClick(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(ImageClickEvent, this));
            e.Handled = true;
        }

        private void Button_OnClick(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(ClickEvent, this));
            e.Handled = true;
        }

        private void Unpack_OnClick(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(UnpackClickEvent, this));
            e.Handled = true;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
