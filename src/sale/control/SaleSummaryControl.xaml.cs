/*
 * A WPF user control that shows one sale's summary. Setting Sale binds it as the main grid's data
 * context and picks a caption from the document type. Clicks on the ZF, print and XG buttons are
 * re-raised as bubbling routed events for parent elements to handle, and are dropped while no sale
 * is set. On load, another caption is taken from the current sale window, and ShowHideButtons
 * toggles all three buttons together.
 */
using System.Windows;
using System.Windows.Controls;

namespace BririRia.sale.control
{
    /// <summary>
    /// SaleSummaryControl.xaml 
    /// </summary>
    public partial class SaleSummaryControl : UserControl
    {
        /// <summary>
        /// Backing field for Sale. While it is null, every button click handler returns without
        /// raising its routed event.
        /// </summary>
        private model.Sale _sale;

        // 定义相应的路由事件
        public static readonly RoutedEvent ZFClickEvent = EventManager.RegisterRoutedEvent("ZFClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SaleSummaryControl));
        /// <summary>
        /// Registered like ZFClickEvent: bubbling, so a handler on any ancestor element receives
        /// it.
        /// </summary>
        public static readonly RoutedEvent PrintClickEvent = EventManager.RegisterRoutedEvent("PrintClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SaleSummaryControl));
        public static readonly RoutedEvent XGClickEvent = EventManager.RegisterRoutedEvent("XGClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SaleSummaryControl));

        public SaleSummaryControl()
        {
            InitializeComponent();
        }

        public model.Sale Sale
        {
            get { return this._sale; }
            set
            {
                this._sale = value;
                MainGrid.DataContext = this._sale;

                // A null sale takes the same branch as "XS". Any type other than "XS" or "XT"
                // leaves the caption set earlier in place.
                if (this._sale == null || this._sale.DocumentType == "XS")
                {
                    SyTyTitle.Text = "押筐:";
                }
                else if (this._sale.DocumentType == "XT")
                {
                    SyTyTitle.Text = "来筐:";
                }

            }
        }

        // 提供C#事件包装器
        public event RoutedEventHandler ZFClick
        {
            // Routes through AddHandler, so plain C# event syntax attaches a handler to the routed
            // event.
            add { AddHandler(ZFClickEvent, value); }
            remove { RemoveHandler(ZFClickEvent, value); }
        }

        private void ZFButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (Sale == null)
            {
                return;
            }

            // The control itself is the source, so a handler can read Sale from it.
            RaiseEvent(new RoutedEventArgs(ZFClickEvent, this));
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

        private void SaleSummaryControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Read once at load, from the sale window's Current instance, so later changes there
            // do not update this caption.
            ExtraNameTitle.Text = sale.window.SaleWindow.Current.GetExtraName() + ":";
        }

        private void PrintButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (Sale == null)
            {
                return;
            }
            RaiseEvent(new RoutedEventArgs(PrintClickEvent, this));
        }

        private void XGButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (Sale == null)
            {
                return;
            }
            RaiseEvent(new RoutedEventArgs(XGClickEvent, this));
        }

        public void ShowHideButtons(bool show)
        {
            if (show)
            {
                PrintButton.Visibility = Visibility.Visible;
                ZfButton.Visibility = Visibility.Visible;
                ModifyButton.Visibility = Visibility.Visible;
            }
            else
            {
                // Hidden rather than Collapsed keeps the buttons' layout space, so nearby elements
                // do not shift when they are toggled.
                PrintButton.Visibility = Visibility.Hidden;
                ZfButton.Visibility = Visibility.Hidden;
                ModifyButton.Visibility = Visibility.Hidden;
            }
        }

    }
}
