/*
 * A WPF user control that shows one Supply order by making it the DataContext of its grid, and
 * turns three button clicks into bubbling routed events (ZFClick, XGClick, PrintClick) raised from
 * the control itself. Each click handler does nothing while SupplyOrder is null, so handlers
 * higher in the tree only hear clicks once an order is set. ShowHideButtons switches the
 * visibility of all three buttons together.
 */
using System.Windows;
using System.Windows.Controls;
using BririRia.supply.model;

namespace BririRia.supply.control
{
    /// <summary>
    /// SupplySummaryControl.xaml 的交互逻辑
    /// </summary>
    public partial class SupplySummaryControl : UserControl
    {
        public SupplySummaryControl()
        {
            InitializeComponent();
        }

        private Supply _supplyOrder;

        public Supply SupplyOrder
        {
            get { return _supplyOrder; }
            set { _supplyOrder = value;
                // Setting the DataContext lets the XAML bindings inside MainGrid read the order's
                // properties, and assigning null clears them and makes the click handlers below
                // return early.
                MainGrid.DataContext = _supplyOrder;
            }
        }


        /// <summary>
        /// Bubble routing sends the event upward from this control through its parent elements, so
        /// one handler on a containing element can receive it.
        /// </summary>
        public static readonly RoutedEvent ZFClickEvent =
            EventManager.RegisterRoutedEvent("ZFClick", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(SupplySummaryControl));

        public event RoutedEventHandler ZFClick
        {
            add { this.AddHandler(ZFClickEvent, value); }
            remove { this.RemoveHandler(ZFClickEvent, value); }
        }

        public static readonly RoutedEvent XGClickEvent =
            EventManager.RegisterRoutedEvent("XGClick", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(SupplySummaryControl));

        public event RoutedEventHandler XGClick
        {
            add { AddHandler(XGClickEvent, value); }
            remove { RemoveHandler(XGClickEvent, value); }
        }

        public static readonly RoutedEvent PrintClickEvent =
            EventManager.RegisterRoutedEvent("PrintClick", RoutingStrategy.Bubble, typeof (RoutedEventHandler),
                typeof (SupplySummaryControl));
        public event RoutedEventHandler PrintClick
        {
            add { AddHandler(PrintClickEvent, value); }
            remove { RemoveHandler(PrintClickEvent, value); }
        }

        private void ZFButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (SupplyOrder==null)return;
            // The source is this control rather than the inner button, so handlers see the summary
            // control as e.Source.
            RaiseEvent(new RoutedEventArgs(ZFClickEvent,this));
        }

        private void PrintButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (SupplyOrder == null) return;
            RaiseEvent(new RoutedEventArgs(PrintClickEvent, this));
        }

        private void SupplySummaryControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            
        }

        private void XGButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (SupplyOrder == null) return;
            RaiseEvent(new RoutedEventArgs(XGClickEvent, this));
        }

        /// <summary>
        /// The buttons are hidden while the order is being modified. Hidden keeps their space.
        /// </summary>
        public void ShowHideButtons(bool show)
        {
            // All three buttons take this one value, so a single call never leaves them in
            // different states.
            var visibility = show ? Visibility.Visible : Visibility.Hidden;
            PrintButton.Visibility = visibility;
            ModifyButton.Visibility = visibility;
            ZfButton.Visibility = visibility;
        }
    }
}
