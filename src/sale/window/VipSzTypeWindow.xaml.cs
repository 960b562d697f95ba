/*
 * Lists the HYXSZC expense types as numbered buttons and hands the clicked one to the
 * SaleOrderPage given through InitSaleOrderPage. The list fills when the window loads. Choosing a
 * type, the close button and Escape all leave through DoClose, which reactivates the owner.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using BririRia.customize;
using BririRia.sale.model;
using BririRia.sale.page;
using BririRia.sz.service;

namespace BririRia.sale.window
{
    /// <summary>
    /// Picks an expense type (售卡 expenses, HYXSZC) to add as an expense line to a sale being
    /// edited.
    /// </summary>
    public partial class VipSzTypeWindow
    {
        private readonly ObservableCollection<WrapperSzType> _observedSzTypes = new ObservableCollection<WrapperSzType>();
        private SaleOrderPage _saleOrderPage;

        public VipSzTypeWindow(Window owner)
        {
            InitializeComponent();
            Owner = owner;
            var fontSize = (double) Application.Current.Resources["BasicFontSize"];
            // Sized from the shared font size; for example, 14 gives 420 by 280.
            Width = fontSize * 30;
            Height = fontSize * 20;
            SzTypeList.ItemsSource = _observedSzTypes;
        }

        /// <summary>
        /// The page that receives the chosen type.
        /// </summary>
        public void InitSaleOrderPage(SaleOrderPage saleOrderPage)
        {
            _saleOrderPage = saleOrderPage;
        }

        private void Window_OnLoaded(object sender, RoutedEventArgs e)
        {
            var szTypes = SzService.SelectSzTypesByType("HYXSZC");
            // With no types, only the empty hint shows and the list stays empty.
            if (szTypes == null || szTypes.Count == 0)
            {
                EmptyTextBlock.Visibility = Visibility.Visible;
                return;
            }

            // Rows are numbered from 1 in the order SelectSzTypesByType returns them.
            var index = 1;
            foreach (var szType in szTypes)
            {
                _observedSzTypes.Add(new WrapperSzType(szType) {Index = index});
                index++;
            }
        }

        private void SzType_Click(object sender, RoutedEventArgs e)
        {
            var wrapperSzType = (WrapperSzType) ((ByButton) sender).Tag;
            // The window closes and the owner is reactivated before the page handles the choice;
            // without a page from InitSaleOrderPage, the choice is dropped.
            DoClose();
            _saleOrderPage?.DealSzType(wrapperSzType);
        }

        private void Header_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the window without passing on a choice.
            if (Keyboard.IsKeyDown(Key.Escape))
            {
                DoClose();
            }
        }

        private void DoClose()
        {
            Owner?.Activate();
            Close();
        }
    }
}
