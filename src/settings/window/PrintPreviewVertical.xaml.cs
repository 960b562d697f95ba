/*
 * Shows a portrait-format sample receipt with the same sizing, shade-window modality and close
 * path as the horizontal preview. Here the two sample products are rows in an ObservableCollection
 * bound to a ListBox instead of fixed TextBlocks. The summary grid binds to its own
 * PrintSummaryModel, and the window binds to the PrintSettingsModel passed in. Any figure whose
 * print flag is off becomes "***".
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using BririRia.main.window;
using BririRia.settings.model;
using BririRia.tenant.model;

namespace BririRia.settings.window
{
    public partial class PrintPreviewVertical
    {
        private ShadeWindow _shadeWindow;
        /// <summary>
        /// Row source for ProductListBoxAsXp. It is rebuilt on each InitProductList call and
        /// assigned as ItemsSource only after it has been filled.
        /// </summary>
        private readonly ObservableCollection<SettingsPrintProduct> _observablePrintProduct = new ObservableCollection<SettingsPrintProduct>();
        private readonly PrintSummaryModel _printSummaryModel = new PrintSummaryModel();

        public PrintPreviewVertical(Window owner, PrintSettingsModel printSettingsModel)
        {
            Owner = owner;
            InitializeComponent();
            var width = (double)Application.Current.Resources["BasicWidth"];
            Width = width * 30.0;
            Height = SystemParameters.PrimaryScreenHeight - width * 5.0;
            // Keeps the height at most twice the width. With BasicWidth 40 the width is 1200, so
            // the screen height minus 200 stays under the 2400 cap.
            if (Height > Width * 2)
            {
                Height = Width * 2;
            }
            Top = (SystemParameters.PrimaryScreenHeight - Height) / 2; ;
            Left = (SystemParameters.PrimaryScreenWidth - Width) / 2;
            ContentStackPanel.Width = Width * 0.6;
            Resources["PrintFontSizeLarge"] = width * 1.3;
            Resources["PrintWmCodeWidth"] = Resources["PrintPageHalfWidth"] = Width * 0.6 * 0.5;
            // The list and summary are filled before they are bound, so the bindings see complete
            // data at once.
            InitProductList(printSettingsModel);
            ProductListBoxAsXp.ItemsSource = _observablePrintProduct;
            PrintSummaryGrid.DataContext = _printSummaryModel;
            DataContext = printSettingsModel;
        }

        private void InitProductList(PrintSettingsModel printSettingsModel)
        {
            // Clearing first makes a repeated call replace the two rows instead of adding two
            // more.
            _observablePrintProduct.Clear();
            _printSummaryModel.ProductCount = printSettingsModel.PrintSaleCount ? "5" : "***";
            _printSummaryModel.ProductWeight = printSettingsModel.PrintSaleCount ? "20" : "***";
            _printSummaryModel.RealMoney = printSettingsModel.PrintSaleMoney ? "270.00" : "***";
            _printSummaryModel.ReceivedMoney = printSettingsModel.PrintSaleMoney ? "270.00" : "***";
            _printSummaryModel.ReturnedMoney = printSettingsModel.PrintSaleMoney ? "0.00" : "***";
            // Only this row adds the tenant's weight unit from TenantConfig to "2件/20". It is also
            // the only row with ShowHalfBorder set, which separates it from the row below.
            _observablePrintProduct.Add(new SettingsPrintProduct
            {
                ProductName = "苹果",
                ProductPrice = printSettingsModel.PrintSalePrice ? "6.00" : "***",
                RealMoney = printSettingsModel.PrintSaleMoney ? "120.00" : "***",
                ProductCountWithWeight = printSettingsModel.PrintSaleCount ? "2件/20" + TenantConfig.GetProductWeightUnit() : "***",
                ShowHalfBorder = true
            });
            // 3 at 50.00 gives 150.00; with the first row's 120.00 this makes the 270.00 summary
            // total.
            _observablePrintProduct.Add(new SettingsPrintProduct
            {
                ProductName = "柚子",
                ProductPrice = printSettingsModel.PrintSalePrice ? "50.00" : "***",
                RealMoney = printSettingsModel.PrintSaleMoney ? "150.00" : "***",
                ProductCountWithWeight = printSettingsModel.PrintSaleCount ? "3件" : "***"
            });
        }

        /// <summary>
        /// The new modifier hides the base method, so callers must hold this type for the shade to
        /// appear. The original owner is kept as the shade's Owner.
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
        /// Owner is the shade by now, so Owner.Owner is the original parent window and gets focus
        /// back before both windows close.
        /// </summary>
        private void DoClose()
        {
            Owner.Owner.Activate();
            Close();
            Owner.Close();
        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Any key-down while Escape is held triggers the same close path as the close button
            // and a shade click.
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
