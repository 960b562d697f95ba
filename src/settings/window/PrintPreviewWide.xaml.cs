/*
 * Shows a wide, table-style sample receipt with code, count and weight columns, using the same
 * shade-window modality as the other previews. Width comes from BasicWidth but is capped for small
 * screens, and the height is fixed from BasicWidth. InitProductList builds two product rows and a
 * closing subtotal row, each tagged with a SaleMode. It also fills a summary that includes a
 * change example. Flags on the PrintSettingsModel decide which figures are shown or masked.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using BririRia.main.window;
using BririRia.settings.model;
using BririRia.tenant.model;

namespace BririRia.settings.window
{
    public partial class PrintPreviewWide
    {
        private ShadeWindow _shadeWindow;
        private readonly ObservableCollection<SettingsPrintProduct> _observablePrintProduct = new ObservableCollection<SettingsPrintProduct>();
        private readonly PrintSummaryModel _printSummaryModel = new PrintSummaryModel();

        public PrintPreviewWide(Window owner, PrintSettingsModel printSettingsModel)
        {
            Owner = owner;
            InitializeComponent();
            var width = (double)Application.Current.Resources["BasicWidth"];
            Width = width * 55.0;
            // With BasicWidth 40 the window would be 2200 wide. On a 1920-pixel screen it falls
            // back to 80%, which is 1536.
            if (Width > SystemParameters.PrimaryScreenWidth)
            {
                Width = SystemParameters.PrimaryScreenWidth * 0.8;
            }
            // Height does not depend on screen size, so it is the same on every display for a
            // given BasicWidth.
            Height = width * 25;
            Top = (SystemParameters.PrimaryScreenHeight - Height) / 2;
            Left = (SystemParameters.PrimaryScreenWidth - Width) / 2;
            Resources["PrintFontSizeLarge"] = width * 1.3;
            // Uses the width after the cap, so on a 1536-wide window both resources become 460.8.
            Resources["PrintWmCodeWidth"] = Resources["PrintPageHalfWidth"] = Width * 0.6 * 0.5;
            InitProductList(printSettingsModel);
            ProductListBox.ItemsSource = _observablePrintProduct;
            PrintSummaryGrid.DataContext = _printSummaryModel;
            DataContext = printSettingsModel;
        }

        private void InitProductList(PrintSettingsModel printSettingsModel)
        {
            _observablePrintProduct.Clear();
            _printSummaryModel.ProductCount = printSettingsModel.PrintSaleCount ? "5" : "***";
            _printSummaryModel.ProductWeight = printSettingsModel.PrintSaleCount ? "20" : "***";
            _printSummaryModel.RealMoney = printSettingsModel.PrintSaleMoney ? "270.00" : "***";
            // This sample shows change: 300.00 received against 270.00 due leaves 30.00 returned.
            _printSummaryModel.ReceivedMoney = printSettingsModel.PrintSaleMoney ? "300.00" : "***";
            _printSummaryModel.ReturnedMoney = printSettingsModel.PrintSaleMoney ? "30.00" : "***";
            // Sold by count and weight, so count (2) and weight (20) are both set along with the
            // combined "2件/20" text and the tenant weight unit.
            _observablePrintProduct.Add(new SettingsPrintProduct
            {
                SaleMode = (int)SaleMode.WeightProductCountAndWeight,
                ProductCode = "1001",
                ProductName = "苹果",
                ProductCount = printSettingsModel.PrintSaleCount ? "2" : "***",
                ProductWeight = printSettingsModel.PrintSaleCount ? "20" : "***",
                ProductPrice = printSettingsModel.PrintSalePrice ? "6.00" : "***",
                RealMoney = printSettingsModel.PrintSaleMoney ? "120.00" : "***",
                ProductCountWithWeight = printSettingsModel.PrintSaleCount ? "2件/20" + TenantConfig.GetProductWeightUnit() : "***",
                ShowHalfBorder = true
            });
            // Sold by count only (SaleMode.ProductCount), so it has no ProductWeight.
            _observablePrintProduct.Add(new SettingsPrintProduct
            {
                ProductCode = "1002",
                ProductName = "柚子",
                ProductCount = printSettingsModel.PrintSaleCount ? "3" : "***",
                SaleMode = (int)SaleMode.ProductCount,
                ProductPrice = printSettingsModel.PrintSalePrice ? "50.00" : "",
                RealMoney = printSettingsModel.PrintSaleMoney ? "150.00" : "",
                ProductCountWithWeight = printSettingsModel.PrintSaleCount ? "3件" : ""
            });
            // A closing row whose code column carries a label and whose name and price are empty.
            // Its count 5, weight 20 and amount 270.00 are the sums of the two rows above.
            _observablePrintProduct.Add(new SettingsPrintProduct
            {
                ProductCode = "小计",
                ProductName = "",
                ProductCount = printSettingsModel.PrintSaleCount ? "5" : "***",
                ProductWeight = printSettingsModel.PrintSaleCount ? "20" : "***",
                ProductPrice = "",
                RealMoney = printSettingsModel.PrintSaleMoney ? "270.00" : "***"
            });
        }

        /// <summary>
        /// Hides Window.ShowDialog. It opens the shade owned by the caller's window, re-parents
        /// this dialog under the shade and then enters the modal loop.
        /// </summary>
        public new void ShowDialog()
        {
            _shadeWindow = new ShadeWindow { Owner = Owner };
            _shadeWindow.MouseLeftButtonUp += (sender, args) => DoClose();
            _shadeWindow.Show();
            Owner = _shadeWindow;
            base.ShowDialog();
        }

        /// <summary>
        /// Shared by the Escape key, the close button and a shade click. It activates the original
        /// owner, then closes the dialog and the shade.
        /// </summary>
        private void DoClose()
        {
            Owner.Owner.Activate();
            Close();
            Owner.Close();
        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Escape))
            {
                DoClose();
            }
        }

        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DoClose();
        }
    }
}
