/*
 * Builds a purchase document. The enabled products from ProductService are filtered by the search
 * box into ProductListBox, and a click turns a product into an editable line in LineListBox. Each
 * change to the lines recomputes the totals and the pay model. The supplier arrives from outside
 * through SelectedSupplier. Submit_Click checks the supplier and the lines, then DoSave snapshots
 * them, posts them on a worker thread, may print, and resets the window for the next purchase. The
 * _onSaving flag, shared by DoSave and BackButton_Click, allows one save at a time and stops the
 * window closing while a save runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BririRia.app;
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.cache;
using BririRia.common.utils;
using BririRia.confirm.window;
using BririRia.print.model;
using BririRia.print.utils;
using BririRia.product.model;
using BririRia.product.service;
using BririRia.supply.model;
using BririRia.supply.service;
using BririRia.system.model;
using BririRia.tenant.model;

namespace BririRia.supply.window
{
    /// <summary>
    /// 进货: the supplier is picked in SupplierListWindow (FromModeJh), the lines come from the
    /// products in SQLite, and the document goes to POST /tenant/supplies.
    /// </summary>
    public partial class SupplyWindow
    {
        /// <summary>
        /// _observedProducts is the filtered view bound to ProductListBox; FilterProducts rebuilds
        /// it from _products, which holds the enabled products loaded when the window opens.
        /// </summary>
        private readonly ObservableCollection<Product> _observedProducts = new ObservableCollection<Product>();
        /// <summary>
        /// Holds one line per product id: ProductListBox_OnMouseLeftButtonUp selects an existing
        /// line rather than adding a second one.
        /// </summary>
        private readonly ObservableCollection<ModifiableSupplyProduct> _observedLines =
            new ObservableCollection<ModifiableSupplyProduct>();
        /// <summary>
        /// Bound to PayPanel. ResetTotalInfo sets its Bcyf from the total money, and DoSave hands
        /// it to PostSupply.FromLines.
        /// </summary>
        private readonly ModifyPayModel _payModel = new ModifyPayModel();
        private List<Product> _products = new List<Product>();
        private Supplier _selectedSupplier;

        /// <summary>
        /// Set for the whole of DoSave; while it is set, a second save and Back or Escape are
        /// ignored.
        /// </summary>
        private volatile bool _onSaving;

        public SupplyWindow(Window owner)
        {
            InitializeComponent();
            Owner = owner;
            ProductListBox.ItemsSource = _observedProducts;
            LineListBox.ItemsSource = _observedLines;
            PayPanel.DataContext = _payModel;
            // These are the pay modes offered, in this order. DoSave casts the selected item to
            // PayModeEnum and sends its Code.
            PayModeComboBox.ItemsSource = new List<PayModeEnum> { PayModeEnum.XJ, PayModeEnum.WZF, PayModeEnum.ZFB, PayModeEnum.YLK };
        }

        /// <summary>
        /// Set by SupplierListWindow when a supplier is picked there.
        /// </summary>
        public Supplier SelectedSupplier
        {
            get { return _selectedSupplier; }
            set
            {
                _selectedSupplier = value;
                // Assigning null clears the balance text and puts the pick prompt back on the
                // button.
                if (value == null)
                {
                    SupplierButton.Content = "选择供商";
                    SupplierAbTextBlock.Text = "";
                }
                else
                {
                    SupplierButton.Content = "供商: " + value.SupplierName;
                    SupplierAbTextBlock.Text = "应付欠款: " + value.Yfqk;
                }
            }
        }

        private void SupplyWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The last province used is kept in t_system_param.
            var defaultProvince = SystemParam.Get(SystemParam.DefaultProvince);
            // Every item is compared, so if two sources share the saved name the later one ends up
            // selected. When nothing matches, the selection stays null and the first item is
            // chosen below.
            foreach (Source source in ProvinceComboBox.Items)
            {
                if (source.Name == defaultProvince)
                {
                    ProvinceComboBox.SelectedItem = source;
                }
            }
            if (ProvinceComboBox.SelectedItem == null)
            {
                ProvinceComboBox.SelectedIndex = 0;
            }
            // The saved setting is read before the handlers are attached, so setting IsChecked
            // here does not write it back. After that, each toggle stores "1" or "0" under
            // "print_jh".
            PrintCheckBox.IsChecked = PrintConfig.IsPrintFunc("print_jh");
            PrintCheckBox.Checked += (o, args) => PrintConfig.Set("print_jh", "1");
            PrintCheckBox.Unchecked += (o, args) => PrintConfig.Set("print_jh", "0");

            // A null from the service becomes an empty list. Products with EnableFlag 0 are
            // removed from _products, so no search text can bring them back.
            _products = ProductService.SelectAllProducts() ?? new List<Product>();
            _products.RemoveAll(p => p.EnableFlag == 0);
            FilterProducts();
            ResetTotalInfo();
        }

        private void FilterProducts()
        {
            // The view is rebuilt from scratch on each change and keeps the order of _products;
            // lines already added stay even when their product drops out of the filter.
            _observedProducts.Clear();
            foreach (var product in _products)
            {
                if (product.Like(SearchTextBox.Text))
                {
                    _observedProducts.Add(product);
                }
            }
        }

        private void SearchTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            FilterProducts();
        }

        private void ProvinceComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var source = ProvinceComboBox.SelectedItem as Source;
            // Each new choice is saved at once, so the next window starts with it.
            if (source != null)
            {
                SystemParam.Set(SystemParam.DefaultProvince, source.Name);
            }
        }

        /// <summary>
        /// A product already on the list is only selected again. A new line is priced at the last
        /// supply price, when there is one.
        /// </summary>
        private void ProductListBox_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var product = ProductListBox.SelectedItem as Product;
            if (product == null)
            {
                return;
            }
            // Lines are matched by ProductId, so a second click on the same product only selects
            // and scrolls to its line and leaves the totals unchanged.
            foreach (var line in _observedLines)
            {
                if (line.SupplyProduct.ProductId == product.Id)
                {
                    LineListBox.SelectedItem = line;
                    LineListBox.ScrollIntoView(line);
                    return;
                }
            }
            var newLine = new ModifiableSupplyProduct(new SupplyProduct
            {
                ProductId = product.Id,
                ProductName = product.ProductName,
                SupplyMode = product.SupplyMode
            });
            // The count starts blank so that Submit_Click asks for it. The price is the product's
            // last supply price; when that is blank, Submit_Click asks for a price as well.
            newLine.ProductCountAsString = "";
            newLine.ProductPriceAsString = product.LastSupplyPriceAsString;
            _observedLines.Add(newLine);
            LineListBox.ScrollIntoView(newLine);
            ResetTotalInfo();
        }

        private void DeleteProduct_Click(object sender, RoutedEventArgs e)
        {
            // The delete button's Tag carries its line; a Tag that is not a
            // ModifiableSupplyProduct is ignored.
            var line = ((FrameworkElement)sender).Tag as ModifiableSupplyProduct;
            if (line == null)
            {
                return;
            }
            _observedLines.Remove(line);
            ResetTotalInfo();
        }

        private void Count_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Totals are recomputed on every text change in any count box.
            ResetTotalInfo();
        }

        /// <summary>
        /// Pieces count only on lines by package; a line by weight carries its weight in the count
        /// box. A new total resets the payment to 0.00 (ModifyPayModel.Bcyf).
        /// </summary>
        private void ResetTotalInfo()
        {
            decimal totalCount = 0;
            decimal totalWeight = 0;
            decimal totalMoney = 0;
            foreach (var line in _observedLines)
            {
                // A null IsSupplyByPackage counts as a weight line. Example: a package line with
                // count 3 and weight 45 plus a weight line with count 12.5 give a count of 3 and a
                // weight of 57.5, shown as "3" and "57.5" followed by the tenant's weight unit.
                if (line.SupplyProduct.IsSupplyByPackage.GetValueOrDefault())
                {
                    totalCount += line.ProductCount;
                    totalWeight += line.ProductWeight;
                }
                else
                {
                    totalWeight += line.ProductCount;
                }
                totalMoney += line.TotalMoney;
            }
            TotalCountTextBlock.Text = MathCalculateUtil.ToString(totalCount, "0.##");
            TotalWeightTextBlock.Text = MathCalculateUtil.ToString(totalWeight, "0.##") + TenantConfig.GetProductWeightUnit();
            TotalMoneyTextBlock.Text = MathCalculateUtil.RoundAsStringWithDecimalExactly(totalMoney, 2);
            // Bcyf is assigned only when the total has changed or FkjeAsString is still null; an
            // unchanged total with FkjeAsString set leaves the pay model untouched.
            if (_payModel.Bcyf != totalMoney || _payModel.FkjeAsString == null)
            {
                _payModel.Bcyf = totalMoney;
            }
        }

        private void SupplierButton_Click(object sender, RoutedEventArgs e)
        {
            // Opened with Show rather than ShowDialog, so this window stays usable while the
            // supplier list is open.
            new SupplierListWindow(this, SupplierListWindow.FromModeJh).Show();
        }

        private void Help_OnClick(object sender, RoutedEventArgs e)
        {
            new SupplyHelpWindow(this).Show();
        }

        /// <summary>
        /// Checks the supplier, then each line: a count above 0 and a price.
        /// </summary>
        private void Submit_Click(object sender, RoutedEventArgs e)
        {
            string message = null;
            // Only the first problem is reported, checked in this order: the supplier, an empty
            // list, then each line in list order.
            if (SelectedSupplier == null)
            {
                message = "请选择供商！";
            }
            else if (_observedLines.Count == 0)
            {
                message = "请选择商品！";
            }
            foreach (var line in _observedLines)
            {
                // Also ends the loop at once when the supplier or empty-list check has already set
                // a message.
                if (message != null)
                {
                    break;
                }
                if (string.IsNullOrWhiteSpace(line.ProductCountAsString))
                {
                    message = "请填写" + line.SupplyProduct.ProductName + "的数量！";
                }
                else if (line.ProductCount <= 0)
                {
                    message = line.SupplyProduct.ProductName + "的数量不能为0！";
                }
                else if (string.IsNullOrWhiteSpace(line.ProductPriceAsString))
                {
                    // Only a blank price is refused; a price of 0 passes.
                    message = "请填写" + line.SupplyProduct.ProductName + "的单价！";
                }
            }
            if (message != null)
            {
                new MessageWindow(message, false, false, this, MessageType.Info).ShowDialog(false, true);
                return;
            }
            DoSave();
        }

        private async void DoSave()
        {
            // A second call while a post is running returns at once; only finally clears the flag.
            if (_onSaving)
            {
                return;
            }
            _onSaving = true;
            var supplier = SelectedSupplier;
            // The supplier and a copy of the lines are taken now, so the post, FillSupply and the
            // printout all use the same lines.
            var lines = new List<ModifiableSupplyProduct>(_observedLines);
            try
            {
                var postSupply = PostSupply.FromLines(lines, _payModel, ((PayModeEnum)PayModeComboBox.SelectedItem).Code);
                postSupply.SupplierId = supplier.Id;
                postSupply.Description = DescriptionTextBox.Text.GetNullIfNullOrWhiteSpaceAndTrim();
                // A plate is sent only when the helper returns text. It joins the selected
                // province name, the selected CarNoComboBox name and the typed text in upper case,
                // so names "P" and "A" with typed "b12" give "PAB12".
                var carNo = CarNoTextBox.Text.GetNullIfNullOrWhiteSpaceAndTrim();
                if (carNo != null)
                {
                    postSupply.CarNo = ((Source)ProvinceComboBox.SelectedItem).Name + ((Source)CarNoComboBox.SelectedItem).Name + carNo.ToUpper();
                }

                LoadingWindow.Current.Show(this);
                // The HTTP post runs on a worker thread so the window keeps painting while the
                // loading window is shown; the code after await resumes on the UI thread.
                var result = await Task.Run(() => ByHttpClient.Post<Supply>("/tenant/supplies", postSupply));
                LoadingWindow.Current.Hide();
                // Any code other than "1" shows the server's error and keeps the lines so they can
                // be corrected and submitted again; finally still hides the loading window and
                // clears the flag.
                if (result.Code != "1")
                {
                    ByHttpClient.HandleErrorMessage(result, this);
                    return;
                }

                // Starts from the supplier's cached balance. When the response carries
                // "accountBalance", that value replaces it and is also stored on the supplier for
                // the next purchase.
                var accountBalance = supplier.AccountBalance.GetValueOrDefault();
                if (result.Others != null && result.Others.ContainsKey("accountBalance"))
                {
                    accountBalance = Convert.ToDecimal(result.Others["accountBalance"]);
                    supplier.AccountBalance = accountBalance;
                }
                if (PrintCheckBox.IsChecked.GetValueOrDefault() && result.Data != null)
                {
                    var supply = result.Data;
                    postSupply.FillSupply(supply, lines);
                    supply.SupplierId = supplier.Id;
                    supply.SupplierCode = supplier.SupplierCode;
                    supply.SupplierName = supplier.SupplierName;
                    supply.SupplierMobilePhone = supplier.MobilePhone;
                    supply.EmployeeCode = TenantInfoCache.Employee.EmployeeCode;
                    supply.EmployeeName = TenantInfoCache.Employee.EmployeeName;
                    PrintUtils.PrintSupply(supply, accountBalance, true);
                }

                // The supplier stays for the next purchase; lines, note and plate are cleared.
                _observedLines.Clear();
                DescriptionTextBox.Text = "";
                CarNoTextBox.Text = "";
                // Assigning the same supplier runs the setter again, so the button and
                // SupplierAbTextBlock are rewritten from that supplier object.
                SelectedSupplier = supplier;
                // With the lines cleared, this shows every total as 0 and sets Bcyf to 0 if it was
                // not 0 already.
                ResetTotalInfo();
                new MessageWindow("进货成功！", false, false, this, MessageType.Success).ShowDialog(false, true);
            }
            catch (Exception exception)
            {
                // Exceptions are only logged; the window stays open with its lines and shows no
                // message.
                App.log.Error(exception.Message);
                App.log.Error(exception.StackTrace);
            }
            finally
            {
                // Hidden here as well because an exception after Show skips the Hide inside the
                // try.
                LoadingWindow.Current.Hide();
                _onSaving = false;
            }
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (_onSaving)
            {
                return;
            }
            if (_observedLines.Count > 0)
            {
                // When lines are on the list the user must confirm, and DoClose runs only from the
                // confirm button.
                new MessageWindow("是否放弃本次进货？", true, false, this, MessageType.Info)
                {
                    ConfirmButtonClick = DoClose
                }.ShowDialog(false, true);
                return;
            }
            DoClose();
        }

        private void DoClose()
        {
            _observedLines.Clear();
            _observedProducts.Clear();
            // The owner is activated before Close so that focus returns to it.
            Owner.Activate();
            Close();
        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Keyboard.IsKeyDown reads the live key state rather than e.Key. Escape acts like the
            // back button, including its confirmation.
            if (Keyboard.IsKeyDown(Key.Escape))
            {
                BackButton_Click(null, null);
            }
        }
    }
}
