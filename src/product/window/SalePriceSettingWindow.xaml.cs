using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using BririRia.common;
using BririRia.confirm.window;
using BririRia.main.window;
using BririRia.product.model;

namespace BririRia.product.window
{
    /// <summary>
    /// 售价设置: chooses how a product sells (by weight or by package) and its price, saves it on
    /// the server and then on the product shown in the catalogue and in SQLite.
    /// </summary>
    public partial class SalePriceSettingWindow : Window
    {
        private readonly SalePriceModel _salePriceModel;

        private ShadeWindow _shadeWindow;

        private volatile bool _onSaving;

        public SalePriceSettingWindow(Window owner, Product product, bool showClose)
        {
            InitializeComponent();
            Owner = owner;

            var basicFontSize = (double)Application.Current.Resources["BasicFontSize"];
            Width = basicFontSize * 20;

            TitleTextBlock.Text = "售价设置:" + product.ProductName;
            CloseButton.Visibility = showClose ? Visibility.Visible : Visibility.Collapsed;
            DataContext = _salePriceModel = new SalePriceModel(product);

            // A product without a sale mode starts with the mode it is supplied in.
            var saleMode = product.SaleMode.GetValueOrDefault() != 0 ? product.SaleMode : product.SupplyMode;
            if (saleMode == 2)
            {
                PackageModeRadioButton.IsChecked = true;
                PackagePriceTextBox.Focus();
            }
            else
            {
                WeightModeRadioButton.IsChecked = true;
                WeightPriceTextBox.Focus();
            }
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            var byPackage = PackageModeRadioButton.IsChecked.GetValueOrDefault();
            var price = byPackage ? _salePriceModel.PackagePrice : _salePriceModel.WeightPrice;
            if (price <= 0)
            {
                new MessageWindow(byPackage ? "请填写按件价！" : "请填写称重价！", false, false, this).ShowDialog(false);
                (byPackage ? PackagePriceTextBox : WeightPriceTextBox).Focus();
                return;
            }

            // A price left blank is sent as null, so the server keeps the one it has.
            var postProduct = new PostProduct
            {
                Id = _salePriceModel.Product.Id,
                SaleMode = byPackage ? 2 : 1,
                PackagePrice = _salePriceModel.PackagePrice != 0 ? _salePriceModel.PackagePrice : null,
                WeightPrice = _salePriceModel.WeightPrice != 0 ? _salePriceModel.WeightPrice : null
            };
            DoSave(postProduct);
        }

        private async void DoSave(PostProduct postProduct)
        {
            if (_onSaving)
            {
                return;
            }
            _onSaving = true;
            try
            {
                LoadingWindow.Current.Show(this);
                var result = await Task.Run(() => ByHttpClient.Patch<int>("/tenant/products", postProduct));
                LoadingWindow.Current.Hide();

                if (result.Code != "1")
                {
                    ByHttpClient.HandleErrorMessage(result, this, false);
                    return;
                }

                // The product takes the new price at once (from the product dialog, the till reloads
                // it when the dialog returns); the push from the server brings the same values later.
                var product = _salePriceModel.Product;
                product.SaleMode = postProduct.SaleMode;
                product.PackagePrice = postProduct.PackagePrice ?? product.PackagePrice;
                product.WeightPrice = postProduct.WeightPrice ?? product.WeightPrice;
                SqliteHelper.Instance.Update(new Product
                {
                    Id = product.Id,
                    SaleMode = postProduct.SaleMode,
                    PackagePrice = postProduct.PackagePrice,
                    WeightPrice = postProduct.WeightPrice
                });

                new MessageWindow("设置成功！", false, false, this, MessageType.Success).ShowDialog(false);
                DoClose();
            }
            finally
            {
                LoadingWindow.Current.Hide();
                _onSaving = false;
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        private void HeaderGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Return))
            {
                Confirm_Click(null, null);
            }
            else if (Keyboard.IsKeyDown(Key.Escape))
            {
                DoClose();
            }
        }

        /// <summary>
        /// The shade becomes Owner, which DoClose relies on.
        /// </summary>
        public new void ShowDialog()
        {
            _shadeWindow = new ShadeWindow { Owner = Owner };
            _shadeWindow.Show();
            Owner = _shadeWindow;
            base.ShowDialog();
        }

        private void DoClose()
        {
            Owner.Owner?.Activate();
            Close();
            Owner.Close();
        }
    }
}
