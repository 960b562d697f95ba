/*
 * Shows a sample receipt in a borderless dialog so the user can see how the current print settings
 * will look. The constructor sizes and centres the window from the shared "BasicWidth" resource,
 * then fills fixed TextBlocks with two sample products. Figures whose print flag is off are
 * replaced by "***". The dialog sits above a shade window: ShowDialog creates the shade and
 * re-parents this window under it, and DoClose relies on that chain to close both and return
 * focus.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BririRia.main.window;
using BririRia.settings.model;

namespace BririRia.settings.window
{
    /// <summary>
    /// PrintPreviewHorizontal.xaml 的交互逻辑
    /// </summary>
    public partial class PrintPreviewHorizontal : Window
    {
        /// <summary>
        /// Created in ShowDialog and made this window's Owner there; the original owner then sits
        /// one level up, as Owner.Owner.
        /// </summary>
        private ShadeWindow _shadeWindow;
        private readonly PrintSummaryModel _printSummaryModel = new PrintSummaryModel();

        /// <summary>
        /// Size scales with BasicWidth: at 20 the window is 600 wide and the screen height minus
        /// 100 tall. Height is capped at twice the width, and the window is then centred on the
        /// primary screen.
        /// </summary>
        public PrintPreviewHorizontal(Window owner, PrintSettingsModel printSettingsModel)
        {
            Owner = owner;
            InitializeComponent();
            var width = (double)Application.Current.Resources["BasicWidth"];
            Width = width * 30.0;
            Height = SystemParameters.PrimaryScreenHeight - width * 5.0;
            if (Height > Width * 2)
            {
                Height = Width * 2;
            }
            Top = (SystemParameters.PrimaryScreenHeight - Height) / 2; ;
            Left = (SystemParameters.PrimaryScreenWidth - Width) / 2;
            ContentStackPanel.Width = Width * 0.6;
            Resources["PrintFontSizeLarge"] = width * 1.3;
            // Both resources get half the content panel's width (Width * 0.3), so a 600-wide
            // window gives 180.
            Resources["PrintWmCodeWidth"] = Resources["PrintPageHalfWidth"] = Width * 0.6 * 0.5;
            InitProductList(printSettingsModel);
            PrintSummaryGrid.DataContext = _printSummaryModel;
            DataContext = printSettingsModel;
        }

        /// <summary>
        /// The totals agree with the rows: 2/20 at 6.00 gives 120.00 and 3 at 50.00 gives 150.00,
        /// so the total is 270.00 for 5 items. PrintSaleCount governs counts and weight,
        /// PrintSalePrice unit prices and PrintSaleMoney amounts.
        /// </summary>
        private void InitProductList(PrintSettingsModel printSettingsModel)
        {
            _printSummaryModel.ProductCount = printSettingsModel.PrintSaleCount ? "5" : "***";
            _printSummaryModel.ProductWeight = printSettingsModel.PrintSaleCount ? "20" : "***";
            _printSummaryModel.RealMoney = printSettingsModel.PrintSaleMoney ? "270.00" : "***";
            _printSummaryModel.ReceivedMoney = printSettingsModel.PrintSaleMoney ? "270.00" : "***";
            _printSummaryModel.ReturnedMoney = printSettingsModel.PrintSaleMoney ? "0.00" : "***";

            if (printSettingsModel.PrintSaleCount)
            {
                Product1Count.Text = "2/20";
                Product2Count.Text = "3件";
            }
            else
            {
                Product1Count.Text = "***";
                Product2Count.Text = "***";
            }
            if (printSettingsModel.PrintSalePrice)
            {
                Product1Price.Text = "6.00";
                Product2Price.Text = "50.00";
            }
            else
            {
                Product1Price.Text = "***";
                Product2Price.Text = "***";
            }
            if (printSettingsModel.PrintSaleMoney)
            {
                Product1Money.Text = "120.00";
                Product2Money.Text = "150.00";
            }
            else
            {
                Product1Money.Text = "***";
                Product2Money.Text = "***";
            }
        }

        /// <summary>
        /// Hides Window.ShowDialog rather than overriding it, so the shade only appears when the
        /// call is made through this class's type. The shade is shown before the modal loop starts,
        /// and clicking it closes the dialog.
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
        /// Works only after ShowDialog has re-parented the window. It activates the original owner,
        /// then closes this dialog, then the shade.
        /// </summary>
        private void DoClose()
        {
            Owner.Owner.Activate();
            Close();
            Owner.Close();
        }

        /// <summary>
        /// Reads the live keyboard state, not e.Key, so any key-down while Escape is held closes
        /// the dialog.
        /// </summary>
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
