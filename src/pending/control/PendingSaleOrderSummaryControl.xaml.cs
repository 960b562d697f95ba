using System.Windows;
using System.Windows.Controls;
using BririRia.pending.model;

namespace BririRia.pending.control
{
    /// <summary>
    /// Head of a held order in PendingSaleOrderWindow: its code, customer, totals and the buttons
    /// that check it out, print, edit or void it.
    /// </summary>
    public partial class PendingSaleOrderSummaryControl : UserControl
    {
        private PendingSale _pendingSale;

        public static readonly RoutedEvent CashierClickEvent = EventManager.RegisterRoutedEvent("CashierClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PendingSaleOrderSummaryControl));
        public static readonly RoutedEvent PrintClickEvent = EventManager.RegisterRoutedEvent("PrintClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PendingSaleOrderSummaryControl));
        public static readonly RoutedEvent XGClickEvent = EventManager.RegisterRoutedEvent("XGClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PendingSaleOrderSummaryControl));
        public static readonly RoutedEvent ZFClickEvent = EventManager.RegisterRoutedEvent("ZFClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PendingSaleOrderSummaryControl));

        public PendingSaleOrderSummaryControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The fields are read once per assignment (PendingSale has no change notices), so the
        /// window sets null and then the order again after an edit.
        /// </summary>
        public PendingSale PendingSale
        {
            get { return _pendingSale; }
            set
            {
                _pendingSale = value;
                MainGrid.DataContext = _pendingSale;
            }
        }

        public event RoutedEventHandler CashierClick
        {
            add { AddHandler(CashierClickEvent, value); }
            remove { RemoveHandler(CashierClickEvent, value); }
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

        public event RoutedEventHandler ZFClick
        {
            add { AddHandler(ZFClickEvent, value); }
            remove { RemoveHandler(ZFClickEvent, value); }
        }

        private void PendingSaleOrderSummaryControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            ExtraNameTitle.Text = sale.window.SaleWindow.Current.GetExtraName() + ":";
        }

        /// <summary>
        /// With no order shown the buttons raise nothing.
        /// </summary>
        private void RaiseIfLoaded(RoutedEvent routedEvent)
        {
            if (PendingSale == null)
            {
                return;
            }

            RaiseEvent(new RoutedEventArgs(routedEvent, this));
        }

        private void CashierButton_OnClick(object sender, RoutedEventArgs e)
        {
            RaiseIfLoaded(CashierClickEvent);
        }

        private void PrintButton_OnClick(object sender, RoutedEventArgs e)
        {
            RaiseIfLoaded(PrintClickEvent);
        }

        private void XGButton_OnClick(object sender, RoutedEventArgs e)
        {
            RaiseIfLoaded(XGClickEvent);
        }

        private void ZFButton_OnClick(object sender, RoutedEventArgs e)
        {
            RaiseIfLoaded(ZFClickEvent);
        }

        /// <summary>
        /// Hidden rather than Collapsed keeps the buttons' row, so the head does not shift while
        /// an order is edited.
        /// </summary>
        public void ShowHideButtons(bool show)
        {
            var visibility = show ? Visibility.Visible : Visibility.Hidden;
            PrintButton.Visibility = visibility;
            ModifyButton.Visibility = visibility;
            ZfButton.Visibility = visibility;
            CashierButton.Visibility = visibility;
        }
    }
}
