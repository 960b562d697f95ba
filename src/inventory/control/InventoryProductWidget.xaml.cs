/*
 * A tile control for one product that holds the product in a dependency property and turns its
 * inner button's click into a bubbling Click routed event owned by this control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BririRia.inventory.model;

namespace BririRia.inventory.control {
    public partial class InventoryProductWidget : UserControl {
        public InventoryProductWidget() {
            InitializeComponent();
        }

        public static readonly RoutedEvent ClickEvent=EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble,typeof(RoutedEventHandler),typeof(InventoryProductWidget));

        public event RoutedEventHandler Click {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value);}
        }

        public static readonly DependencyProperty ProductProperty=DependencyProperty.Register("Product", typeof(InventoryProduct), typeof(InventoryProductWidget), new PropertyMetadata(null, OnProductChanged));
        public InventoryProduct Product {
            get { return (InventoryProduct)GetValue(ProductProperty); }
            set { SetValue(ProductProperty, value); }
        }
        private SolidColorBrush _gray = new SolidColorBrush(Color.FromRgb(241, 241, 241));
        private static void OnProductChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args) {
        }

        private void Button_OnClick(object sender, RoutedEventArgs e) {
            RaiseEvent(new RoutedEventArgs(ClickEvent,this));
            // Marking the button click handled stops it from travelling further up the tree, so
            // ancestors see only this control's Click, whose source is the widget rather than the
            // inner button.
            e.Handled = true;
        }
    }
}
