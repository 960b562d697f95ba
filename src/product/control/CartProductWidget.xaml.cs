/*
 * Shows one cart line, supplied through the CartProduct dependency property, and lets the user
 * remove it. The remove handler zeroes the count that matches the line's mode and then raises the
 * bubbling Change event, so any ancestor can react without holding a reference to this widget.
 */
using System.Windows;
using System.Windows.Controls;
using BririRia.product.model;

namespace BririRia.product.control
{
    /// <summary>
    /// CartProductWidget.xaml 的交互逻辑
    /// </summary>
    public partial class CartProductWidget : UserControl
    {
        /// <summary>
        /// Both events bubble up the element tree with plain RoutedEventArgs whose source is this
        /// widget.
        /// </summary>
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("Click",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CartProductWidget));

        public static readonly RoutedEvent ChangeEvent = EventManager.RegisterRoutedEvent("Change",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CartProductWidget));

        public event RoutedEventHandler Click
        {
            add => AddHandler(ClickEvent, value);
            remove => RemoveHandler(ClickEvent, value);
        }

        public event RoutedEventHandler Change
        {
            add => AddHandler(ChangeEvent, value);
            remove => RemoveHandler(ChangeEvent, value);
        }

        public CartProductWidget()
        {
            InitializeComponent();
        }

        public CartProduct CartProduct
        {
            get => (CartProduct)GetValue(CartProductProperty);
            set => SetValue(CartProductProperty, value);
        }

        /// <summary>
        /// Defaults to null, so the widget holds no cart line until one is bound or assigned.
        /// </summary>
        public static readonly DependencyProperty CartProductProperty = DependencyProperty.Register(
            nameof(CartProduct), typeof(CartProduct), typeof(CartProductWidget),
            new PropertyMetadata(null, OnProductChanged));


        private static void OnProductChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
        }

        /// <summary>
        /// Expects CartProduct to be set. IsUnpack decides which product-side counter is cleared:
        /// CurrentUnpackCount for unpacked lines, SelectedCount otherwise. Setting Count to 0 goes
        /// through the CartProduct.Count setter, which recomputes TotalMoney for unpacked and
        /// package-sold lines.
        /// </summary>
        private void RemoveImage_Click(object sender, RoutedEventArgs e)
        {
            if (CartProduct.IsUnpack)
            {
                CartProduct.Count = 0;
                CartProduct.Product.CurrentUnpackCount = 0;
            }
            else
            {
                CartProduct.Product.SelectedCount = 0;
                CartProduct.Count = 0;
            }

            // Change is raised first, and the original click is then marked handled so it stops
            // here instead of bubbling on as a second event.
            RaiseEvent(new RoutedEventArgs(ChangeEvent, this));
            e.Handled = true;
        }

        private void CartProductWidget_OnLoaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
