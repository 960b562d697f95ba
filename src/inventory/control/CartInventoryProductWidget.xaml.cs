/*
 * A row control for one product in the inventory cart. It holds the product in a dependency
 * property and turns clicks on its remove image into a bubbling Remove routed event for an
 * ancestor to handle. Before raising Remove, the click handler clears the product's
 * InventoryAfter, so a parent that handles the event already sees the counted value gone.
 */
using System.Windows;
using System.Windows.Controls;
using BririRia.inventory.model;

namespace BririRia.inventory.control {
    public partial class CartInventoryProductWidget : UserControl {
        public CartInventoryProductWidget() {
            InitializeComponent();
        }

        public static readonly RoutedEvent RemoveEvent=EventManager.RegisterRoutedEvent("Remove", RoutingStrategy.Bubble,typeof(RoutedEventHandler),typeof(CartInventoryProductWidget));

        public event RoutedEventHandler Remove {
            add { AddHandler(RemoveEvent, value); }
            remove { RemoveHandler(RemoveEvent, value);}
        }

        public static readonly RoutedEvent ChangeEvent=EventManager.RegisterRoutedEvent("Change", RoutingStrategy.Bubble,typeof(RoutedEventHandler),typeof(CartInventoryProductWidget));
        public event RoutedEventHandler Change {
            add { AddHandler(ChangeEvent, value); }
            remove { RemoveHandler(ChangeEvent, value);}
        }

        public static readonly DependencyProperty ProductProperty=DependencyProperty.Register("Product", typeof(InventoryProduct), typeof(CartInventoryProductWidget), new PropertyMetadata(null, OnProductChanged));
        public InventoryProduct Product {
            get { return (InventoryProduct)GetValue(ProductProperty); }
            set { SetValue(ProductProperty, value); }
        }

        private static void OnProductChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args) {
        }

        private void RemoveImage_Click(object sender, RoutedEventArgs e) {
            Product.InventoryAfter = null;
            // Raised after the clear, so handlers see InventoryAfter as null; if Product is unset,
            // the assignment above throws first and no event is raised.
            RaiseEvent(new RoutedEventArgs(RemoveEvent,this));
            e.Handled = true;
        }
    }
}
