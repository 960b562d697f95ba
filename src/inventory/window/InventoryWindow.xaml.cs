/*
 * Runs a stock count screen. On load it fills one observable list with every inventory product for
 * the tiles and binds a second, initially empty list for the counted products. Clicking a tile
 * opens a modal popup that is handed DoInventoryProductConfirmed, which adds a product to the
 * counted list. Submitting maps that list to a PostInventory, posts it off the UI thread,
 * optionally prints the result, then writes the counted amounts back and empties the list. The
 * _isOnPost flag blocks a second submit, and leaving, while a post is under way.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using BririRia.app;
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.cache;
using BririRia.common.utils;
using BririRia.confirm.window;
using BririRia.inventory.control;
using BririRia.inventory.model;
using BririRia.print.model;
using BririRia.print.utils;
using BririRia.product.service;

namespace BririRia.inventory.window
{
    /// <summary>
    /// 盘点: every product as a tile; a tile takes its counted amount, the counted products are
    /// listed on the right, and 提交 posts them as one stock count.
    /// </summary>
    public partial class InventoryWindow
    {
        /// <summary>
        /// Tiles bind to _observedProducts and the counted list binds to _observedCartProducts;
        /// both are bound in Window_Loaded and unbound in DoClose.
        /// </summary>
        private readonly ObservableCollection<InventoryProduct> _observedProducts = new ObservableCollection<InventoryProduct>();
        private readonly ObservableCollection<InventoryProduct> _observedCartProducts = new ObservableCollection<InventoryProduct>();
        /// <summary>
        /// Set while the count is being posted; a second submit returns at once.
        /// </summary>
        private volatile bool _isOnPost;

        public InventoryWindow(Window owner)
        {
            InitializeComponent();

            Owner = owner;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ProductWidgetWrapPanel.ItemsSource = _observedProducts;
            CartWrapPanel.ItemsSource = _observedCartProducts;

            foreach (var product in ProductService.SelectAllInventoryProducts())
            {
                _observedProducts.Add(product);
            }

            InitPrint();
        }

        private void InitPrint()
        {
            // The box takes the saved setting before the handlers are attached, so loading the
            // setting does not write it back.
            PrintCheckBox.IsChecked = PrintConfig.IsPrintFunc(PrintConfig.PrintPd);
            PrintCheckBox.Checked += PrintCheckBox_OnChecked;
            PrintCheckBox.Unchecked += PrintCheckBox_OnUnchecked;
        }

        private void PrintCheckBox_OnChecked(object sender, RoutedEventArgs e)
        {
            PrintConfig.Set(PrintConfig.PrintPd, "1");
        }

        private void PrintCheckBox_OnUnchecked(object sender, RoutedEventArgs e)
        {
            PrintConfig.Set(PrintConfig.PrintPd, "0");
        }

        private void InventoryProductWidget_Click(object sender, RoutedEventArgs e)
        {
            var product = ((InventoryProductWidget)sender).Product;
            new InventoryProductPopupWindow(product, this, DoInventoryProductConfirmed, null).ShowDialog();
        }

        private void DoInventoryProductConfirmed(InventoryProduct product)
        {
            // A product counted again keeps its row; only the new amount shows.
            if (!_observedCartProducts.Contains(product))
            {
                _observedCartProducts.Add(product);
            }
            // Selecting the row and scrolling to it brings a re-counted product into view as well,
            // not only a newly added one.
            CartWrapPanel.SelectedItem = product;
            CartWrapPanel.ScrollIntoView(product);
        }

        private void CartInventoryProductWidget_OnRemove(object sender, RoutedEventArgs e)
        {
            // The widget has already cleared the counted amount.
            _observedCartProducts.Remove(((CartInventoryProductWidget)sender).Product);
        }

        private async void SubmitButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The empty check comes before the flag, so an empty submit shows its message without
            // touching _isOnPost.
            if (_observedCartProducts.Count == 0)
            {
                new MessageWindow("请选择盘点商品！", false, false, this, MessageType.Info).ShowDialog();
                return;
            }
            // The await below yields to the UI thread, so a second click can arrive during the
            // post; the flag makes that click return at once.
            if (_isOnPost) return;
            _isOnPost = true;

            try
            {
                // The recorded stock is the count for package items and the weight otherwise, as
                // the popup shows it.
                var postInventory = new PostInventory
                {
                    Description = StringUtils.GetNullIfNullOrWhiteSpaceAndTrim(DescriptionTextBox.Text),
                    ProductList = _observedCartProducts.Select(p => new PostInventoryItem
                    {
                        ProductId = p.Id,
                        InventoryBefore = p.IsSupplyByPackage == true ? p.InventoryCount.GetValueOrDefault() : p.InventoryWeight.GetValueOrDefault(),
                        InventoryAfter = p.InventoryAfter
                    }).ToList()
                };

                LoadingWindow.Current.Show(this);
                // Task.Run keeps the window responsive while the request runs. If the request
                // throws, the Hide below is skipped, so the finally block hides the loading window
                // again.
                var result = await Task.Run(() => ByHttpClient.Post<Inventory>("/tenant/inventories", postInventory));
                LoadingWindow.Current.Hide();

                // Only Code "1" counts as success. A null result also goes to HandleErrorMessage,
                // and the finally block clears the flag.
                if (result == null || result.Code != "1")
                {
                    ByHttpClient.HandleErrorMessage(result, this);
                    return;
                }

                var inventory = result.Data;
                // Printing depends on the box's state at the moment the post returns, not at the
                // moment submit was clicked.
                if (inventory != null && PrintCheckBox.IsChecked == true)
                {
                    try
                    {
                        // The returned inventory is filled in with the document type, the
                        // description and the signed-in employee before it is printed.
                        inventory.DocumentType = DocumentTypeEnum.PD.Code;
                        inventory.Description = postInventory.Description;
                        inventory.EmployeeCode = TenantInfoCache.Employee.EmployeeCode;
                        inventory.EmployeeName = TenantInfoCache.Employee.EmployeeName;
                        PrintUtils.PrintInventory(inventory, true);
                    }
                    catch (Exception ex)
                    {
                        // A print failure is only logged; the count is already posted, so the
                        // products are still updated below.
                        App.log.Error("InventoryWindow -> SubmitButton_OnClick");
                        App.log.Error(ex.Message);
                        App.log.Error(ex.StackTrace);
                    }
                }

                // The counted amounts become the recorded stock on the tiles; the local table
                // follows with the next sync.
                foreach (var product in _observedCartProducts)
                {
                    if (product.IsSupplyByPackage == true)
                    {
                        product.InventoryCount = product.InventoryAfter;
                    }
                    else
                    {
                        product.InventoryWeight = product.InventoryAfter;
                    }
                    // Clearing InventoryAfter resets the product, so a later count starts empty.
                    product.InventoryAfter = null;
                }
                _observedCartProducts.Clear();
                DescriptionTextBox.Text = "";

                new MessageWindow("盘点成功！", false, false, this, MessageType.Success).ShowDialog(false, true);
            }
            finally
            {
                LoadingWindow.Current.Hide();
                _isOnPost = false;
            }
        }

        private void Help_OnClick(object sender, RoutedEventArgs e)
        {
            new InventoryHelpWindow(this).Show();
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // Back does nothing while a post runs, so the window cannot close under the pending
            // await.
            if (_isOnPost) return;
            if (_observedCartProducts.Count == 0)
            {
                DoClose();
                return;
            }
            var messageWindow = new MessageWindow("盘点尚未提交，确定要退出吗？", true, true, this, MessageType.Choice);
            messageWindow.ConfirmButtonClick += delegate { DoClose(); };
            messageWindow.ShowDialog();
        }

        private void DoClose()
        {
            // The owner is activated before Close, so focus returns to it.
            Owner.Activate();
            ProductWidgetWrapPanel.ItemsSource = null;
            CartWrapPanel.ItemsSource = null;
            Close();
        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Keyboard.IsKeyDown reads the live key state, and BackButton_Click ignores its null
            // arguments.
            if (Keyboard.IsKeyDown(Key.Escape))
            {
                BackButton_Click(null, null);
            }
        }
    }
}
