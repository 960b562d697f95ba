/*
 * Runs the till of the sale window. It loads packages, product types and enabled products into a
 * SaleWindowModel, shows either the selected type's tiles or the search matches, and builds cart
 * lines from tile clicks and the product dialogs. The cart then goes to the cashier, becomes a
 * held order, or is refilled from a voided sale. MQTT pushes and sync completion update the same
 * model on the window's dispatcher. While the cart has lines or a product dialog is open, every
 * push except member pushes is dropped, and ResetWithoutVip later catches up by reloading from
 * storage. InitTill must run before use, and StopTill must pair with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.cache;
using BririRia.common.model;
using BririRia.common.utils;
using BririRia.confirm.window;
using BririRia.pending.model;
using BririRia.pending.service;
using BririRia.print.utils;
using BririRia.product.control;
using BririRia.product.model;
using BririRia.product.service;
using BririRia.product.window;
using BririRia.sale.model;
using BririRia.sync.service;
using BririRia.sz.service;
using BririRia.vip.model;
using BririRia.vip.service;
using BririRia.vip.window;

namespace BririRia.sale.window
{
    /// <summary>
    /// 销售: the till of SaleWindow. The catalogue methods work on the SaleWindowModel they are
    /// given, so BackSaleWindow renders its own catalogue through them as well.
    /// </summary>
    public partial class SaleWindow
    {
        /// <summary>
        /// The one model behind this till. InitTill binds the controls to its cart, catalogue
        /// collections and config.
        /// </summary>
        private readonly SaleWindowModel _saleWindowModel = new SaleWindowModel();

        /// <summary>
        /// Set while a product or unpack dialog is open; sync and catalogue pushes then wait for
        /// the next reset.
        /// </summary>
        private volatile bool _isProductWindowOpening;

        /// <summary>
        /// DoSearch reads this after its delay. ClearSearchTextBox sets it false, so searches still
        /// waiting render nothing. Each keystroke sets it true again, so every search still waiting
        /// renders, and all of them use the current SearchText.
        /// </summary>
        private volatile bool _doSearch;

        private void InitTill()
        {
            // The bindings point at the model's observable collections. Later loads clear and
            // refill those collections in place rather than replacing them, so these bindings stay
            // valid for the window's lifetime.
            CartGrid.DataContext = _saleWindowModel.CartModel;
            ExtraNameTextBlock.Text = GetExtraName() + "：";

            CartWrapPanel.ItemsSource = _saleWindowModel.CartModel.ObservedCartProducts;
            ProductWidgetWrapPanel.ItemsSource = _saleWindowModel.ObservedProducts;
            ProductTypeButtonPanel.ItemsSource = _saleWindowModel.ObservedProductTypes;

            // Packages load before the types and products. The pending-order count is read once
            // here and again after each held order.
            RetrieveProductPackage(_saleWindowModel);
            RetrieveProductTypeAndRender(_saleWindowModel);
            _saleWindowModel.TryToResetTenantConfig();
            RetrievePendingOrders();

            // Removed again in StopTill: the events are static.
            ByMqttClient.MessageDealer += MqttMsgReceived;
            // These handlers can fire while the window is open, so both test the cart and
            // _isProductWindowOpening before touching the catalogue.
            SyncService.SyncComplete += SyncComplete;
        }

        private void StopTill()
        {
            // Without this the static events would keep the window reachable and keep calling into
            // it after it closes.
            ByMqttClient.MessageDealer -= MqttMsgReceived;
            SyncService.SyncComplete -= SyncComplete;
        }

        #region 商品目录

        /// <summary>
        /// 读取全部包装
        /// </summary>
        public void RetrieveProductPackage(SaleWindowModel model)
        {
            // Clearing first drops packages that are gone from storage. A null result from the
            // service leaves the map empty instead of throwing.
            model.ProductPackageByIdMap.Clear();
            foreach (var productPackage in ProductService.SelectAllProductPackages() ?? new List<ProductPackage>())
            {
                // Assigning through the indexer means a duplicate Id keeps the last package rather
                // than throwing.
                model.ProductPackageByIdMap[productPackage.Id] = productPackage;
            }
        }

        /// <summary>
        /// Loads the product types and the enabled products, keeps the selected type while it
        /// still exists (else the first type is selected) and renders its products.
        /// </summary>
        public void RetrieveProductTypeAndRender(SaleWindowModel model)
        {
            // All four collections are emptied together so the maps and the type buttons always
            // describe the same load.
            model.ProductTypeByIdMap.Clear();
            model.ObservedProductTypes.Clear();
            model.ProductByIdMap.Clear();
            model.ProductsByTypeIdMap.Clear();

            foreach (var productType in ProductService.SelectAllProductTypes() ?? new List<ProductType>())
            {
                model.ProductTypeByIdMap[productType.Id] = productType;
                // Each type gets its empty list before any product is read, because AddProduct
                // files a product under a type only if that type's list already exists.
                model.ProductsByTypeIdMap[productType.Id] = new List<Product>();
                model.ObservedProductTypes.Add(productType);
            }

            // A product whose type is unknown still lands in ProductByIdMap. It can be found by
            // search but sits on no type page.
            foreach (var product in ProductService.SelectAllProducts() ?? new List<Product>())
            {
                AddProduct(product, model);
            }

            // Example: type "A" was selected and has since been deleted, so the first loaded type
            // is selected instead. With no types at all the selection becomes null, and the tile
            // panel is left empty.
            if (model.SelectedProductTypeId == null || !model.ProductTypeByIdMap.ContainsKey(model.SelectedProductTypeId))
            {
                model.SelectedProductTypeId = model.ObservedProductTypes.FirstOrDefault()?.Id;
            }
            SelectProductType(model);
            // Runs after SelectProductType, so the highlighted button and the tiles shown agree.
            RetrieveProductAndRender(model);
        }

        /// <summary>
        /// Shows the products of the selected type, or, while a search text is set, every product
        /// that matches it (Product.Like: name, code or pinyin).
        /// </summary>
        public void RetrieveProductAndRender(SaleWindowModel model)
        {
            // Cleared before the branch, so when no search and no valid type apply, the panel
            // shows nothing.
            model.ObservedProducts.Clear();
            IEnumerable<Product> products;
            if (!string.IsNullOrWhiteSpace(model.SearchText))
            {
                // The key is trimmed, and whitespace-only text counts as no search, so the type
                // page shows instead.
                var key = model.SearchText.Trim();
                // A search covers all enabled products of every type, ordered by Px. A type page
                // keeps the order its list was filled in.
                products = model.ProductByIdMap.Values.Where(p => p.Like(key)).OrderBy(p => p.Px);
            }
            else if (model.SelectedProductTypeId != null && model.ProductsByTypeIdMap.ContainsKey(model.SelectedProductTypeId))
            {
                products = model.ProductsByTypeIdMap[model.SelectedProductTypeId];
            }
            else
            {
                // Reached when the selected type is null or no longer in the map.
                return;
            }

            foreach (var product in products)
            {
                model.ObservedProducts.Add(product);
            }
        }

        /// <summary>
        /// 选择商品类型: the search is dropped so the type's products show.
        /// </summary>
        public void ProductTypeClicked(string productTypeId, SaleWindowModel model)
        {
            // An unknown id changes nothing, not even the search text.
            if (!model.ProductTypeByIdMap.ContainsKey(productTypeId))
            {
                return;
            }
            model.SelectedProductTypeId = productTypeId;
            // Only the model's text is cleared here. ProductTypeButton_Click clears the text box
            // itself, before calling in.
            model.SearchText = "";
            SelectProductType(model);
            RetrieveProductAndRender(model);
        }

        private static void SelectProductType(SaleWindowModel model)
        {
            foreach (var productType in model.ObservedProductTypes)
            {
                // Exactly one type, or none when the selection is null, ends up with Selected set.
                productType.Selected = productType.Id == model.SelectedProductTypeId;
            }
        }

        /// <summary>
        /// Disabled products stay out of the catalogue.
        /// </summary>
        private static void AddProduct(Product product, SaleWindowModel model)
        {
            // EnableFlag 0 keeps the product out of ProductByIdMap as well as the type lists. A
            // push that disables a product therefore removes it, because DealProductMq removes
            // first and then re-adds through here.
            if (product.EnableFlag == 0)
            {
                return;
            }
            // This happens before the type check, so a product with a null or unknown type stays
            // searchable.
            model.ProductByIdMap[product.Id] = product;
            if (product.ProductTypeId != null && model.ProductsByTypeIdMap.ContainsKey(product.ProductTypeId))
            {
                model.ProductsByTypeIdMap[product.ProductTypeId].Add(product);
            }
        }

        private static void RemoveProduct(Product product, SaleWindowModel model)
        {
            // Removes the instance from every type list rather than only its current type's list.
            // A product whose type changed is therefore taken off its old page too.
            model.ProductByIdMap.Remove(product.Id);
            foreach (var products in model.ProductsByTypeIdMap.Values)
            {
                products.Remove(product);
            }
        }

        /// <summary>
        /// Pushed products were already written to SQLite, so each one is read back from there
        /// (with its package name) and merged into the product the catalogue holds, which keeps
        /// the tiles bound to the same object.
        /// </summary>
        public void DealProductMq(List<Product> products, SaleWindowModel model)
        {
            if (products == null || products.Count == 0)
            {
                return;
            }

            // A single read covers all pushed ids. A pushed product missing from storage is
            // treated below like a deleted one.
            var stored = ProductService.SelectByIds(products.Select(p => p.Id).ToList()) ?? new List<Product>();
            foreach (var product in products)
            {
                model.ProductByIdMap.TryGetValue(product.Id, out var cached);
                if (cached != null)
                {
                    // The cached product always comes out first. It goes back in below only if it
                    // is still live, which also moves it to a new type page when its type changed.
                    RemoveProduct(cached, model);
                }

                var fresh = stored.FirstOrDefault(p => p.Id == product.Id);
                // Deleted, missing from storage, or marked Delete: the product stays removed from
                // the catalogue.
                if (fresh == null || product.DelFlag == 1 || product.MqttOptType == MqttOptTypeEnum.Delete)
                {
                    continue;
                }
                if (cached != null)
                {
                    // Copying into the cached instance keeps the tiles and any cart lines pointing
                    // at one object. The package name is set explicitly as well.
                    cached.CopyFrom(fresh);
                    cached.ProductPackageName = fresh.ProductPackageName;
                    fresh = cached;
                }
                // The product is appended to the end of its type list. An updated product
                // therefore moves to the end of its page until the next full reload.
                AddProduct(fresh, model);
            }
            // Renders again so changed, added or removed products show at once on the current page
            // or search.
            RetrieveProductAndRender(model);
        }

        public void DealProductPackageMq(List<ProductPackage> productPackages, SaleWindowModel model)
        {
            if (productPackages == null || productPackages.Count == 0)
            {
                return;
            }

            foreach (var productPackage in productPackages)
            {
                // A package counts as deleted either by DelFlag or by the push's operation type.
                var deleted = productPackage.DelFlag == 1 || productPackage.MqttOptType == MqttOptTypeEnum.Delete;
                if (deleted)
                {
                    model.ProductPackageByIdMap.Remove(productPackage.Id);
                }
                else
                {
                    model.ProductPackageByIdMap[productPackage.Id] = productPackage;
                }

                // Only products already in the catalogue are updated. A deleted package leaves its
                // products with a null package name.
                foreach (var product in model.ProductByIdMap.Values.Where(p => p.ProductPackageId == productPackage.Id))
                {
                    product.ProductPackageName = deleted ? null : productPackage.ProductPackageName;
                }
            }
        }

        public void DealProductTypeMq(List<ProductType> productTypes, SaleWindowModel model)
        {
            if (productTypes == null || productTypes.Count == 0)
            {
                return;
            }

            foreach (var productType in productTypes)
            {
                // The type's products stay in ProductByIdMap, so they can still be found by search
                // but have no page.
                if (productType.DelFlag == 1 || productType.MqttOptType == MqttOptTypeEnum.Delete)
                {
                    model.ProductTypeByIdMap.Remove(productType.Id);
                    model.ProductsByTypeIdMap.Remove(productType.Id);
                }
                else if (model.ProductTypeByIdMap.ContainsKey(productType.Id))
                {
                    // An existing type is updated in place, so its button stays bound to the same
                    // object.
                    model.ProductTypeByIdMap[productType.Id].CopyFrom(productType);
                }
                else
                {
                    model.ProductTypeByIdMap[productType.Id] = productType;
                    // A new type collects the loaded products that already carry its id, ordered
                    // by Px. Without this, products pushed before their type would never appear on
                    // its page.
                    model.ProductsByTypeIdMap[productType.Id] = model.ProductByIdMap.Values
                        .Where(p => p.ProductTypeId == productType.Id).OrderBy(p => p.Px).ToList();
                }
            }

            // The buttons follow px again, as the types were loaded.
            model.ObservedProductTypes.Clear();
            // The buttons are rebuilt ordered by Px. The full load in RetrieveProductTypeAndRender
            // keeps the order the service returns instead.
            foreach (var productType in model.ProductTypeByIdMap.Values.OrderBy(t => t.Px))
            {
                model.ObservedProductTypes.Add(productType);
            }
            // Same fallback as the full load. If the selected type was deleted, the first
            // remaining type is selected.
            if (model.SelectedProductTypeId == null || !model.ProductTypeByIdMap.ContainsKey(model.SelectedProductTypeId))
            {
                model.SelectedProductTypeId = model.ObservedProductTypes.FirstOrDefault()?.Id;
            }
            SelectProductType(model);
            RetrieveProductAndRender(model);
        }

        /// <summary>
        /// Only the member of the sale is updated; a deleted member leaves the sale.
        /// </summary>
        public void DealVipMq(List<Vip> vips, SaleWindowModel model)
        {
            // With no member on the sale, member pushes have nothing to update.
            if (vips == null || model.Vip == null)
            {
                return;
            }

            foreach (var vip in vips.Where(v => v.Id == model.Vip.Id))
            {
                // The return ends the loop as soon as the member is removed from the sale.
                if (vip.DelFlag == 1 || vip.MqttOptType == MqttOptTypeEnum.Delete)
                {
                    model.Vip = null;
                    return;
                }
                // The member object is updated in place, so everything holding it sees the new
                // values.
                model.Vip.CopyFrom(vip);
                // Assigned again so the cart shows the new name.
                model.Vip = model.Vip;
            }
        }

        private void MqttMsgReceived(string key, object o)
        {
            // An empty key or a null payload is ignored.
            if (string.IsNullOrWhiteSpace(key) || o == null) return;

            // As in BackSaleWindow: only member updates reach a sale in progress.
            if (key.ToLower() != "vip")
            {
                // Skipped pushes are not queued. The catalogue catches up only when
                // ResetWithoutVip reloads everything from storage.
                if (_saleWindowModel.CartModel.ObservedCartProducts.Count != 0 || _isProductWindowOpening)
                {
                    return;
                }
            }

            // The model's collections are bound to controls, so all changes run on the window's
            // dispatcher thread.
            Dispatcher.Invoke(delegate
            {
                // The key is compared in lower case, and unknown keys do nothing. If the payload
                // is not the expected list type, `as` yields null and each Deal method returns
                // early.
                switch (key.ToLower())
                {
                    case "product":
                        DealProductMq(o as List<Product>, _saleWindowModel);
                        break;
                    case "productpackage":
                        DealProductPackageMq(o as List<ProductPackage>, _saleWindowModel);
                        break;
                    case "producttype":
                        DealProductTypeMq(o as List<ProductType>, _saleWindowModel);
                        break;
                    case "vip":
                        DealVipMq(o as List<Vip>, _saleWindowModel);
                        break;
                    case "tenantconfig":
                        // The pushed values are already in the cache; the cart is empty here.
                        _saleWindowModel.TryToResetTenantConfig();
                        // The label is rebuilt from GetExtraName, which may have changed with the
                        // tenant settings.
                        ExtraNameTextBlock.Text = GetExtraName() + "：";
                        break;
                }
            });
        }

        private void SyncComplete()
        {
            // Same guard as for catalogue pushes. A sync that finishes during a sale changes
            // nothing until the next reset.
            if (_saleWindowModel.CartModel.ObservedCartProducts.Count != 0 || _isProductWindowOpening) return;

            // Reloads everything but keeps the member chosen for the next sale.
            Dispatcher.Invoke(ResetWithoutVip);
        }

        private void ProductTypeButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            // The button's Uid carries the product type id. A button without one is ignored.
            if (button == null || string.IsNullOrWhiteSpace(button.Uid))
            {
                return;
            }

            // The box is emptied without a delayed search, so that search cannot render over the
            // type page.
            ClearSearchTextBox();
            ProductTypeClicked(button.Uid, _saleWindowModel);
        }

        private void SearchTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // The text is stored in the model before the flag is set again, so a waiting DoSearch
            // never reads the old text.
            _doSearch = false;
            _saleWindowModel.SearchText = ((TextBox)sender).Text;
            _doSearch = true;
            DoSearch();
        }

        /// <summary>
        /// Renders 800 ms after the last keystroke, with the text as it is then.
        /// </summary>
        private async void DoSearch()
        {
            // The wait runs on a pool thread, so typing stays responsive. The await then resumes
            // on the window's thread, where rendering is allowed.
            await Task.Run(delegate { Thread.Sleep(800); });

            if (_doSearch)
            {
                RetrieveProductAndRender(_saleWindowModel);
            }
        }

        private void RemoveSearchText_Click(object sender, RoutedEventArgs e)
        {
            // Unlike a keystroke, this renders at once rather than after the delay.
            ClearSearchTextBox();
            _saleWindowModel.SearchText = "";
            RetrieveProductAndRender(_saleWindowModel);
        }

        /// <summary>
        /// Empties the box without starting a delayed search.
        /// </summary>
        private void ClearSearchTextBox()
        {
            // While unsubscribed, setting Text cannot call the handler, which would set _doSearch
            // back to true and start another delayed search.
            SearchTextBox.TextChanged -= SearchTextBox_OnTextChanged;
            _doSearch = false;
            SearchTextBox.Text = "";
            SearchTextBox.TextChanged += SearchTextBox_OnTextChanged;
        }

        #endregion

        #region 购物车

        /// <summary>
        /// Full reset: catalogue, cart and member.
        /// </summary>
        public void Reset()
        {
            // The member is cleared first, so the reload below starts a sale with no member.
            Vip = null;
            ResetWithoutVip();
        }

        private void ResetWithoutVip()
        {
            // Tenant config, packages and the catalogue are read again from storage. This is how
            // pushes skipped during a sale are caught up.
            _saleWindowModel.ClearCollection();
            _saleWindowModel.TryToResetTenantConfig();

            RetrieveProductPackage(_saleWindowModel);
            RetrieveProductTypeAndRender(_saleWindowModel);

            CalcCartSale();
        }

        private void CalcCartSale()
        {
            // Every change to the cart lines in this window ends here, so the totals come from
            // CartModel.Reset.
            _saleWindowModel.CartModel.Reset();
        }

        /// <summary>
        /// The dialogs get the tenant's rules; the price may only be reset on an empty cart.
        /// </summary>
        private SaleConfig MakeSaleConfig()
        {
            var saleConfig = _saleWindowModel.SaleConfig;
            // A new object is built, so AllowResetPrice can follow the cart without changing the
            // model's own config.
            return new SaleConfig
            {
                AllowNegative = saleConfig.AllowNegative,
                NegativePrompt = saleConfig.NegativePrompt,
                AllowFreePrice = saleConfig.AllowFreePrice,
                AllowResetPrice = _saleWindowModel.CartModel.ObservedCartProducts.Count == 0,
                AllowPeel = saleConfig.AllowPeel,
                AllowBasket = saleConfig.AllowBasket,
                AllowExtra = saleConfig.AllowExtra
            };
        }

        private CartProduct FindCartProduct(Product product, bool isUnpack)
        {
            // Matches on both product id and unpack flag, so a product can have a whole line and
            // an unpack line at once. The first match is returned.
            return _saleWindowModel.CartModel.ObservedCartProducts.FirstOrDefault(c => c.Product.Id == product.Id && c.IsUnpack == isUnpack);
        }

        /// <summary>
        /// A product without a sale price gets one first, on an empty cart only.
        /// </summary>
        private void OpenSalePriceSetting(Product product)
        {
            // The message is shown and nothing else happens while any line is in the cart.
            if (_saleWindowModel.CartModel.ObservedCartProducts.Count > 0)
            {
                new MessageWindow("请先完成当前交易！", false, false, this, MessageType.Info).ShowDialog();
                return;
            }
            // Without the price-edit permission the dialog does not open.
            if (!PermissionEnum.Check(PermissionEnum.ProductPriceEdit, this)) return;

            new SalePriceSettingWindow(this, product, false).ShowDialog();
        }

        private void OpenSaleProductWindow(CartProduct cartProduct)
        {
            // Set before ShowDialog, so pushes and syncs that arrive while the dialog is open are
            // skipped.
            _isProductWindowOpening = true;
            new SaleProductWindow(this, Vip, cartProduct, MakeSaleConfig(), DoSaleProductWindowConfirmed).ShowDialog();
            // Runs once the dialog returns rather than as its close callback: 售价设置 in the dialog
            // sets the price only after the dialog has closed, and the reload must come after it.
            DoSaleProductWindowClosed();
        }

        /// <summary>
        /// Refuses a count the stock cannot cover when negative stock is off, and asks once per
        /// line when it is on with the prompt.
        /// </summary>
        private bool CheckInventory(CartProduct cartProduct, decimal count)
        {
            var saleConfig = _saleWindowModel.SaleConfig;
            // With AllowNegative off, a count beyond stock is refused outright.
            if (!SaleCartModel.CanSell(cartProduct, count, saleConfig.AllowNegative))
            {
                new MessageWindow("账面库存已不足！", false, false, this, MessageType.Info).ShowDialog();
                return false;
            }
            // The second CanSell, with negatives disallowed, tests the real stock.
            // IsNegativeConfirmed on the line keeps later changes to that line from asking again.
            if (saleConfig.NegativePrompt && !cartProduct.IsNegativeConfirmed && !SaleCartModel.CanSell(cartProduct, count, false))
            {
                var isConfirmed = false;
                var messageWindow = new MessageWindow("账面库存不足 是否继续？", true, false, this, MessageType.Choice);
                // Only the confirm button sets the flag. Closing the window in any other way
                // counts as a refusal.
                messageWindow.ConfirmButtonClick += () => isConfirmed = true;
                messageWindow.ShowDialog();
                // On refusal the count is rejected and the line is left unconfirmed.
                if (!isConfirmed) return false;
                cartProduct.IsNegativeConfirmed = true;
            }
            return true;
        }

        private void ProductWidget_Click(object sender, RoutedEventArgs e)
        {
            var product = ((ProductWidget)sender).Product;
            // Marked handled so the click does not bubble to handlers further up the tree.
            e.Handled = true;

            // A null SaleMode counts as 0, meaning no sale price is set. The price dialog opens
            // instead of a sale.
            if (product.SaleMode.GetValueOrDefault() == 0)
            {
                OpenSalePriceSetting(product);
                return;
            }

            // Tenant config is refreshed before the line is made, so the dialog gets the current
            // rules.
            _saleWindowModel.TryToResetTenantConfig();

            // An existing whole line is reused and the dialog edits it. A new line starts at count
            // 0 and is not in the cart; DoSaleProductWindowConfirmed adds it only if the dialog is
            // confirmed.
            var cartProduct = FindCartProduct(product, false) ?? new CartProduct(false, product, false)
            {
                Count = 0,
                Price = product.IsSaleByPackage ?? false
                    ? product.PackagePrice.GetValueOrDefault()
                    : product.WeightPrice.GetValueOrDefault()
            };
            OpenSaleProductWindow(cartProduct);
        }

        /// <summary>
        /// 上右角图片: adds one piece without the dialog where it can (a package price and no
        /// crates), else opens the dialog as a tile click does.
        /// </summary>
        private void ProductWidgetImage_Click(object sender, RoutedEventArgs e)
        {
            var product = ((ProductWidget)sender).Product;

            if (product.SaleMode.GetValueOrDefault() == 0)
            {
                OpenSalePriceSetting(product);
                return;
            }

            _saleWindowModel.TryToResetTenantConfig();

            var cartProduct = FindCartProduct(product, false);
            if (cartProduct == null)
            {
                // Example: a product sold by package at price 12 with baskets off becomes a line
                // of one piece at 12, with no dialog. If the tenant allows baskets and the product
                // enables them, the dialog opens instead.
                if ((product.IsSaleByPackage ?? false) && product.PackagePrice.GetValueOrDefault() != 0
                    && (!_saleWindowModel.SaleConfig.AllowBasket || product.EnableBasket.GetValueOrDefault() == 0))
                {
                    var cp = new CartProduct(false, product, false)
                    {
                        Price = product.PackagePrice.GetValueOrDefault(),
                        Count = 1,
                        EnableExtra = false,
                        EnableBasket = false
                    };
                    // A refused stock check adds nothing, and no dialog opens.
                    if (CheckInventory(cp, 1))
                    {
                        DoAddProductToCart(cp);
                    }
                    return;
                }

                cartProduct = new CartProduct(false, product, false)
                {
                    Count = 0,
                    Price = product.IsSaleByPackage ?? false
                        ? product.PackagePrice.GetValueOrDefault()
                        : product.WeightPrice.GetValueOrDefault()
                };
            }
            else if ((product.IsSaleByPackage ?? false) && !cartProduct.EnableBasket)
            {
                // Example: a line of 3 checks the stock for 4 before adding the piece.
                if (!CheckInventory(cartProduct, cartProduct.Count + 1)) return;

                cartProduct.Count += 1;
                if (product.IsSupplyByPackage == true)
                {
                    // For package-supplied products, SelectedCount follows the line count, as
                    // DoAddProductToCart sets it.
                    product.SelectedCount = cartProduct.Count;
                }
                DoSelectCartProductAndReCalcCartSale(cartProduct);
                return;
            }

            // Reached for a new line that cannot be added directly, and for an existing line that
            // is weighed or has baskets.
            OpenSaleProductWindow(cartProduct);
        }

        private void ProductUnpack_Click(object sender, RoutedEventArgs e)
        {
            var product = ((ProductWidget)sender).Product;
            e.Handled = true;

            if (product.SaleMode.GetValueOrDefault() == 0)
            {
                OpenSalePriceSetting(product);
                return;
            }

            _saleWindowModel.TryToResetTenantConfig();

            // The unpack line is separate from the product's whole line and is reused if it
            // already exists.
            var cartProduct = FindCartProduct(product, true) ?? new CartProduct(false, product, true);

            _isProductWindowOpening = true;
            // Here the close callback goes to the dialog itself, unlike OpenSaleProductWindow,
            // which calls it after ShowDialog returns.
            new UnpackSaleProductWindow(this, Vip, cartProduct, _saleWindowModel.SaleConfig.AllowNegative,
                _saleWindowModel.SaleConfig.NegativePrompt, DoSaleProductWindowConfirmed, DoSaleProductWindowClosed).ShowDialog();
        }

        /// <summary>
        /// A dialog cancelled on an empty cart catches up on the pushes skipped meanwhile.
        /// </summary>
        private void DoSaleProductWindowClosed()
        {
            // Pushes are accepted again. Only an empty cart triggers the catch-up reload, because
            // a reload would rebuild the catalogue under a sale in progress.
            _isProductWindowOpening = false;

            if (_saleWindowModel.CartModel.ObservedCartProducts.Count == 0)
            {
                ResetWithoutVip();
            }
        }

        private void DoSaleProductWindowConfirmed(CartProduct cartProduct)
        {
            // Contains compares lines by reference. A line first built for the dialog is added,
            // and a line already in the cart is only selected and recalculated.
            if (!_saleWindowModel.CartModel.ObservedCartProducts.Contains(cartProduct))
            {
                DoAddProductToCart(cartProduct);
            }
            else
            {
                DoSelectCartProductAndReCalcCartSale(cartProduct);
            }
        }

        private void CartProductWidget_OnChange(object sender, RoutedEventArgs e)
        {
            // The widget's change event removes its own line from the cart.
            _saleWindowModel.CartModel.ObservedCartProducts.Remove(((CartProductWidget)sender).CartProduct);

            if (_saleWindowModel.CartModel.ObservedCartProducts.Count == 0)
            {
                // Emptying the cart this way also catches up on skipped pushes, and the member
                // stays.
                ResetWithoutVip();
                return;
            }

            CalcCartSale();
        }

        private void CartProductWidget_Click(object sender, MouseButtonEventArgs e)
        {
            // Nothing happens unless a cart line is selected.
            if (!(CartWrapPanel.SelectedItem is CartProduct cartProduct)) return;

            if (cartProduct.IsUnpack)
            {
                // Editing an existing line sets no dialog flag and passes no close callback, so
                // pushes are not held back while this dialog is open.
                new UnpackSaleProductWindow(this, Vip, cartProduct, _saleWindowModel.SaleConfig.AllowNegative,
                    _saleWindowModel.SaleConfig.NegativePrompt, DoSelectCartProductAndReCalcCartSale).ShowDialog();
            }
            else
            {
                new SaleProductWindow(this, Vip, cartProduct, MakeSaleConfig(), DoSelectCartProductAndReCalcCartSale).ShowDialog();
            }
            // Marked handled only after the dialog has closed.
            e.Handled = true;
        }

        private void DoSelectCartProductAndReCalcCartSale(CartProduct cartProduct)
        {
            CartWrapPanel.SelectedItem = cartProduct;
            // Scrolling brings a line added or changed far down the cart into view.
            CartWrapPanel.ScrollIntoView(cartProduct);
            CalcCartSale();
        }

        /// <summary>
        /// Keeps a product's lines together: an unpack line goes after the product's first line,
        /// a whole line before it.
        /// </summary>
        private void DoAddProductToCart(CartProduct cartProduct)
        {
            var cartProducts = _saleWindowModel.CartModel.ObservedCartProducts;
            var product = cartProduct.Product;

            // Unpack lines leave SelectedCount alone, so it reflects only the whole line.
            if (!cartProduct.IsUnpack)
            {
                // SelectedCount is the weight for weight-supplied products and the count for
                // package-supplied ones.
                if (product.IsSupplyByWeight ?? false)
                {
                    // Example: 2.5 weighed on a weight-supplied product makes SelectedCount 2.5.
                    product.SelectedCount = cartProduct.Weight;
                }
                else if (product.IsSupplyByPackage ?? false)
                {
                    product.SelectedCount = cartProduct.Count;
                }
            }

            // Finds the product's first line in the cart, whether whole or unpack.
            var sameProduct = cartProducts.FirstOrDefault(c => c.Product.Id == product.Id);
            if (sameProduct == null)
            {
                cartProducts.Add(cartProduct);
            }
            else
            {
                var index = cartProducts.IndexOf(sameProduct);
                // Example: with cart [A whole, B], adding an A unpack line inserts it at index 1,
                // giving [A whole, A unpack, B]. With cart [A unpack, B], adding an A whole line
                // inserts it at index 0.
                cartProducts.Insert(cartProduct.IsUnpack ? index + 1 : index, cartProduct);
            }
            DoSelectCartProductAndReCalcCartSale(cartProduct);
        }

        private void ClearButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Empties the cart and the member and reloads the catalogue.
            Reset();
        }

        #endregion

        #region 会员

        private void VipButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The popup calls DoSelectVip when a member is picked.
            var vipListPopupWindow = new VipListPopupWindow(this)
            {
                DoSelectVip = DoSelectVip
            };
            vipListPopupWindow.ShowDialog();
        }

        private void DoSelectVip(Vip vip)
        {
            Vip = vip;
            // Activate brings the till back to the front after the popup.
            Activate();
        }

        private void RemoveVip_OnClick(object sender, RoutedEventArgs e)
        {
            // Marked handled so the click does not bubble to handlers further up the tree.
            e.Handled = true;
            Vip = null;
        }

        #endregion

        #region 收银

        /// <summary>
        /// Builds the sale from the cart and opens the cashier, which empties the till once the
        /// sale is posted.
        /// </summary>
        private void PayButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Without the sale permission nothing happens.
            if (!PermissionEnum.Check(PermissionEnum.Sale, this)) return;

            var cartModel = _saleWindowModel.CartModel;
            // An empty cart cannot be paid.
            if (cartModel.ObservedCartProducts.Count == 0)
            {
                new MessageWindow("请选择商品！", false, false, this, MessageType.Info).ShowDialog();
                return;
            }

            // The limit is inclusive: 9,999,999.99 passes.
            if (cartModel.TotalMoney > 9999999.99m)
            {
                new MessageWindow("金额过大  请分步操作！", false, false, this, MessageType.Info).ShowDialog();
                return;
            }

            // MakeSale builds the sale from the cart, after both checks have passed.
            var sale = cartModel.MakeSale();

            // The member's default expenses are offered again on every checkout.
            _saleWindowModel.ObservedVipSzItems.Clear();
            // A null result from the service leaves the list empty.
            foreach (var vipSzItem in SzService.SelectVipSzItems() ?? new List<VipSzItem>())
            {
                _saleWindowModel.ObservedVipSzItems.Add(vipSzItem);
            }
            // No items are offered in advance for this list.
            _saleWindowModel.ObservedTyItems.Clear();

            new SaleCashierWindow(this, MakeSaleConfig(), sale, Vip, _saleWindowModel.ObservedVipSzItems,
                _saleWindowModel.ObservedTyItems, null, false).ShowDialog();
        }

        #endregion

        #region 挂单

        /// <summary>
        /// 挂单数
        /// </summary>
        public void RetrievePendingOrders()
        {
            // The count covers only outstanding held orders.
            var count = PendingSaleService.SelectOutstandingPendingSalesCount();
            // With no held orders the label is empty rather than showing zero.
            PendingCountTextBlock.Text = count > 0 ? "挂单:" + count : "";
        }

        private void PendingButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (!PermissionEnum.Check(PermissionEnum.Sale, this)) return;

            // An empty cart cannot be held.
            if (_saleWindowModel.CartModel.ObservedCartProducts.Count == 0)
            {
                new MessageWindow("请选择商品！", false, false, this, MessageType.Info).ShowDialog();
                return;
            }

            // The confirm window calls DoPendingSale with the order code, description and print
            // choice.
            var pendingSaleOrderConfirmWindow = new PendingSaleOrderConfirmWindow(this)
            {
                ConfirmButtonClick = DoPendingSale
            };
            pendingSaleOrderConfirmWindow.ShowDialog();
        }

        /// <summary>
        /// Writes the cart as a held order into t_pending_sale and t_pending_sale_product and
        /// empties the till. A sale without member is held under the default member (code 0000).
        /// </summary>
        private void DoPendingSale(string orderCode, string description, bool isPrint)
        {
            var cartModel = _saleWindowModel.CartModel;
            // If the default member is missing too, the null-conditionals leave all member fields
            // null.
            var vip = Vip ?? VipService.SelectVipByCode("0000");
            var now = TimeInterval.GetInstance().CurrentTime();
            // Id uses the "N" Guid format: 32 hex digits without hyphens.
            var pendingSale = new PendingSale
            {
                Id = Guid.NewGuid().ToString("N"),
                SaleCode = orderCode,
                VipId = vip?.Id,
                VipCode = vip?.VipCode,
                VipName = vip?.VipName,
                VipMobilePhone = vip?.MobilePhone,
                State = 1,
                DocumentType = DocumentTypeEnum.GD.Code,
                Description = description.GetNullIfNullOrWhiteSpaceAndTrim(),
                CreatedTime = now,
                CreatedTimestamp = DateTimeUtils.ConvertDateTimeToInt(now),
                CreatedUser = TenantInfoCache.Employee.Id,
                EmployeeCode = TenantInfoCache.Employee.EmployeeCode,
                EmployeeName = TenantInfoCache.Employee.EmployeeName,
                SaleMoney = cartModel.TotalProductMoney,
                BasketTotalMoney = cartModel.TotalBasketMoney,
                ExtraTotalMoney = cartModel.TotalExtraMoney,
                ProductList = new List<PendingSaleProduct>()
            };

            // Only whole lines add to these sums. Unpack lines are counted afterwards by
            // CalculateUnpackCount.
            decimal productCount = 0, productWeight = 0, peelTotalWeight = 0;
            int peelTotalCount = 0, basketTotalCount = 0, extraTotalCount = 0;
            foreach (var cartProduct in cartModel.ObservedCartProducts)
            {
                var product = cartProduct.Product;
                // Px is the line's one-based position in cart order. Example: the third line gets
                // 3.
                var pendingSaleProduct = new PendingSaleProduct
                {
                    Id = Guid.NewGuid().ToString("N"),
                    Px = pendingSale.ProductList.Count + 1,
                    SaleId = pendingSale.Id,
                    State = 1,
                    ProductId = product.Id,
                    ProductCode = product.ProductCode,
                    ProductName = product.ProductName,
                    ProductPackageName = product.ProductPackageName,
                    ProductSpec = product.ProductSpec,
                    ProductPrice = cartProduct.Price,
                    SaleMoney = cartProduct.TotalMoney,
                    SaleMode = product.SaleMode,
                    SupplyMode = product.SupplyMode,
                    UnpackFlag = cartProduct.IsUnpack ? 1 : 0
                };

                if (cartProduct.IsUnpack)
                {
                    // Unpack lines store their pieces in UnpackCount and leave ProductCount and
                    // ProductWeight unset.
                    pendingSaleProduct.UnpackCount = cartProduct.Count;
                    pendingSaleProduct.UnpackMode = product.UnpackMode;
                }
                else
                {
                    pendingSaleProduct.ProductCount = cartProduct.Count;
                    pendingSaleProduct.ProductWeight = cartProduct.Weight;
                    productCount += cartProduct.Count;
                    productWeight += cartProduct.Weight;

                    pendingSaleProduct.BasketFlag = cartProduct.EnableBasket ? 1 : 0;
                    // Basket details are stored only when baskets are on. Otherwise only
                    // BasketFlag 0 is written.
                    if (cartProduct.EnableBasket)
                    {
                        pendingSaleProduct.BasketCount = cartProduct.BasketCount;
                        pendingSaleProduct.UnitBasketPrice = cartProduct.UnitBasketPrice;
                        pendingSaleProduct.BasketMoney = cartProduct.BasketMoney;
                        basketTotalCount += cartProduct.BasketCount;
                    }

                    pendingSaleProduct.PeelFlag = cartProduct.EnablePeel ? 1 : 0;
                    // Peel details and their totals follow the same rule as baskets.
                    if (cartProduct.EnablePeel)
                    {
                        pendingSaleProduct.PeelCount = cartProduct.PeelCount;
                        pendingSaleProduct.UnitPeelWeight = cartProduct.UnitPeelWeight;
                        pendingSaleProduct.PeelWeight = cartProduct.PeelWeight;
                        peelTotalCount += cartProduct.PeelCount;
                        peelTotalWeight += cartProduct.PeelWeight;
                    }

                    pendingSaleProduct.ExtraFlag = cartProduct.EnableExtra ? 1 : 0;
                    // Extra details and their totals follow the same rule as baskets.
                    if (cartProduct.EnableExtra)
                    {
                        pendingSaleProduct.ExtraCount = cartProduct.ExtraCount;
                        pendingSaleProduct.ExtraPrice = cartProduct.ExtraPrice;
                        pendingSaleProduct.ExtraMoney = cartProduct.ExtraMoney;
                        extraTotalCount += cartProduct.ExtraCount;
                    }
                }
                pendingSale.ProductList.Add(pendingSaleProduct);
            }

            pendingSale.ProductCount = productCount;
            pendingSale.ProductWeight = productWeight;
            pendingSale.PeelTotalCount = peelTotalCount;
            pendingSale.PeelTotalWeight = peelTotalWeight;
            pendingSale.BasketTotalCount = basketTotalCount;
            pendingSale.ExtraTotalCount = extraTotalCount;
            // Runs after all lines are in ProductList, so it sees the whole order.
            pendingSale.CalculateUnpackCount();

            // A header insert that returns 0 shows the error and keeps the cart. The lines are
            // written only after the header succeeds.
            if (SqliteHelper.Instance.Insert(pendingSale) == 0)
            {
                new MessageWindow("挂单失败！", false, false, this, MessageType.Error).ShowDialog();
                return;
            }
            SqliteHelper.Instance.Insert(pendingSale.ProductList);

            if (isPrint)
            {
                // Printing happens after the order is stored.
                PrintUtils.PrintPendingSale(pendingSale, true);
            }

            // Reset also clears the member, and the held-order count then shows the new order.
            Reset();
            RetrievePendingOrders();
        }

        /// <summary>
        /// 作废后重用: the lines of a voided sale go back into an empty cart with its member. Lines
        /// of products no longer in the catalogue are left out.
        /// </summary>
        public void SetProductAndVipAfterOrderRejected(Sale sale)
        {
            // A null sale changes nothing.
            if (sale == null) return;

            // The lines are never merged into a sale in progress.
            if (_saleWindowModel.CartModel.ObservedCartProducts.Count > 0)
            {
                new MessageWindow("请先完成当前交易！", false, false, this, MessageType.Info).ShowDialog();
                return;
            }

            _saleWindowModel.TryToResetTenantConfig();
            // The default member (code 0000), or a member that can no longer be found, becomes no
            // member.
            var vip = VipService.SelectVipById(sale.VipId);
            Vip = vip == null || vip.VipCode == "0000" ? null : vip;

            foreach (var saleProduct in sale.ProductList ?? new List<SaleProduct>())
            {
                // TryGetValue yields the catalogue's instance, so the restored line shares the
                // object behind the tile.
                if (!saleProduct.IsProduct || saleProduct.IsTy || saleProduct.IsSz || saleProduct.ProductId == null
                    || !_saleWindowModel.ProductByIdMap.TryGetValue(saleProduct.ProductId, out var product))
                {
                    continue;
                }

                // Every restored line starts at the voided sale's price; null becomes 0.
                var cartProduct = new CartProduct(false, product, saleProduct.IsUnpack)
                {
                    Price = saleProduct.ProductPrice.GetValueOrDefault()
                };
                if (saleProduct.IsUnpack)
                {
                    // Example: UnpackCount 10 with 4 loose pieces in stock and UnpackSpec 6 gives
                    // mustPack 6 and CurrentUnpackCount 1. UnpackCount 11 gives 7/6, rounded up to
                    // 2.
                    cartProduct.Count = saleProduct.UnpackCount.GetValueOrDefault();
                    // Packs opened for the pieces beyond the loose stock, as the unpack dialog
                    // counts them.
                    var mustPack = cartProduct.Count - product.UnpackInventory.GetValueOrDefault();
                    if (mustPack > 0 && product.UnpackSpec.GetValueOrDefault() > 0)
                    {
                        product.CurrentUnpackCount = Math.Ceiling(mustPack / product.UnpackSpec.GetValueOrDefault());
                    }
                }
                else
                {
                    // Whole lines restore count, weight and the basket, peel and extra details
                    // exactly as the voided sale stored them.
                    cartProduct.Count = saleProduct.ProductCount.GetValueOrDefault();
                    cartProduct.Weight = saleProduct.ProductWeight.GetValueOrDefault();

                    cartProduct.EnableBasket = saleProduct.BasketFlag == 1;
                    cartProduct.BasketCount = saleProduct.BasketCount.GetValueOrDefault();
                    cartProduct.UnitBasketPrice = saleProduct.UnitBasketPrice;
                    cartProduct.BasketMoney = saleProduct.BasketMoney.GetValueOrDefault();

                    cartProduct.EnablePeel = saleProduct.PeelFlag == 1;
                    cartProduct.PeelCount = saleProduct.PeelCount.GetValueOrDefault();
                    cartProduct.UnitPeelWeight = saleProduct.UnitPeelWeight.GetValueOrDefault();
                    cartProduct.PeelWeight = saleProduct.PeelWeight.GetValueOrDefault();

                    cartProduct.EnableExtra = saleProduct.ExtraFlag == 1;
                    cartProduct.ExtraCount = saleProduct.ExtraCount.GetValueOrDefault();
                    cartProduct.ExtraPrice = saleProduct.ExtraPrice.GetValueOrDefault();
                    cartProduct.ExtraMoney = saleProduct.ExtraMoney.GetValueOrDefault();
                }
                // Goes through the same path as a tap, so lines are grouped by product and
                // SelectedCount is set.
                DoAddProductToCart(cartProduct);
            }
            // The totals are recalculated once more at the end. With no restorable lines this
            // still runs on the empty cart.
            CalcCartSale();
        }

        #endregion
    }
}
