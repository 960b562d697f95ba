/*
 * Shows a crate document's head: setting Basket binds it to MainGrid and picks the count label
 * from its document type. The PrintButton, ZfButton and ModifyButton clicks do not act themselves;
 * each raises a bubbling routed event (PrintClick, ZFClick, XGClick) from this control for an
 * enclosing element to handle, and only once a Basket is set. ShowHideButtons switches all three
 * together.
 */
using System.Windows;
using System.Windows.Controls;

namespace BririRia.basket.control
{
    /// <summary>
    /// BasketSummaryControl.xaml: the head of a crate document with its print, edit and void
    /// buttons.
    /// </summary>
    public partial class BasketSummaryControl : UserControl
    {
        private model.Basket _basket;

        /// <summary>
        /// Bubble routing lets any ancestor attach a handler for these events without holding a
        /// reference to this control.
        /// </summary>
        public static readonly RoutedEvent ZFClickEvent = EventManager.RegisterRoutedEvent("ZFClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BasketSummaryControl));
        public static readonly RoutedEvent PrintClickEvent = EventManager.RegisterRoutedEvent("PrintClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BasketSummaryControl));
        public static readonly RoutedEvent XGClickEvent = EventManager.RegisterRoutedEvent("XGClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BasketSummaryControl));

        public BasketSummaryControl()
        {
            InitializeComponent();
        }

        public model.Basket Basket
        {
            get { return _basket; }
            set
            {
                _basket = value;
                // A null value clears the grid's bindings as well.
                MainGrid.DataContext = _basket;

                // Return documents (TY, XTTY) count returned crates; every other type, and no
                // document, counts deposited ones.
                if (_basket != null && (_basket.DocumentType == "TY" || _basket.DocumentType == "XTTY"))
                {
                    SyTyTitle.Text = "来筐:";
                }
                else
                {
                    SyTyTitle.Text = "押筐:";
                }
            }
        }

        /// <summary>
        /// The add/remove pair exposes the routed event as a CLR event, so XAML can attach a
        /// ZFClick handler like an ordinary event; PrintClick and XGClick work the same way.
        /// </summary>
        public event RoutedEventHandler ZFClick
        {
            add { AddHandler(ZFClickEvent, value); }
            remove { RemoveHandler(ZFClickEvent, value); }
        }

        public event RoutedEventHandler PrintClick
        {
            add { AddHandler(PrintClickEvent, value); }
            remove { RemoveHandler(PrintClickEvent, value); }
        }

        public event RoutedEventHandler XGClick
        {
            add { AddHandler(XGClickEvent, value); }
            remove { RemoveHandler(XGClickEvent, value); }
        }

        private void ZFButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Without a document there is nothing to act on, so no event is raised.
            if (Basket == null)
            {
                return;
            }
            // The source is this control, so a handler can read the document through e.Source cast
            // to BasketSummaryControl.
            RaiseEvent(new RoutedEventArgs(ZFClickEvent, this));
        }

        private void PrintButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (Basket == null)
            {
                return;
            }
            RaiseEvent(new RoutedEventArgs(PrintClickEvent, this));
        }

        private void XGButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (Basket == null)
            {
                return;
            }
            RaiseEvent(new RoutedEventArgs(XGClickEvent, this));
        }

        public void ShowHideButtons(bool show)
        {
            // Hidden rather than Collapsed keeps the row the same height while editing.
            var visibility = show ? Visibility.Visible : Visibility.Hidden;
            PrintButton.Visibility = visibility;
            ZfButton.Visibility = visibility;
            ModifyButton.Visibility = visibility;
        }
    }
}
