/*
 * Runs a returns screen where the user picks products into a cart, optionally attaches a member,
 * and settles the return through a cashier dialog dated by _bdModel. Product lists, types and
 * packages live in _saleWindowModel and are loaded or refreshed through SaleWindow.Current, which
 * this window shares with the main sale screen. Product and cart widgets open modal editing
 * windows that report back through DoSaleProductWindowConfirmed and DoSaleProductWindowClosed,
 * which add or reselect the entry and recompute totals. MQTT and sync events refresh data only
 * while the cart is empty and no product window is open, so an edit in progress is not
 * overwritten. Window_Loaded subscribes to those events and DoClose unsubscribes and unbinds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.model;
using BririRia.confirm.window;
using BririRia.product.control;
using BririRia.product.model;
using BririRia.product.window;
using BririRia.sale.model;
using BririRia.tenant.model;
using BririRia.vip.model;
using BririRia.vip.window;
using BririRia.common.utils;

namespace BririRia.sale.window
{
    /// <summary>
    /// BackSaleWindow.xaml 的交互逻辑
    /// </summary>
    public partial class BackSaleWindow
    {
        /// <summary>
        /// Holds all screen state: cart, product and type collections, search text, tenant sale
        /// flags and the selected member; cleared by Reset, ResetWithoutVip and DoClose.
        /// </summary>
        private readonly SaleWindowModel _saleWindowModel = new SaleWindowModel();
        /// <summary>
        /// Carries the back-order date (BdTime), its allowed start, the current time and the
        /// continuous flag; bound to BdPanel and handed to the cashier window.
        /// </summary>
        private readonly BdModel _bdModel = new BdModel();
        /// <summary>
        /// Set just before a product or unpack window is shown and cleared in
        /// DoSaleProductWindowClosed; while set, MQTT and sync refreshes are skipped. It is
        /// volatile because those events may be read off the UI thread.
        /// </summary>
        private volatile bool _isProductWindowOpening;//判断是否有task在等待执行状态
        /// <summary>
        /// Re-read after the search delay in DoSearch; the search runs only if it is true at that
        /// point.
        /// </summary>
        private volatile bool _doSearch;

        public BackSaleWindow(Window owner, string selectedProductTypeId)
        {
            InitializeComponent();
            
            Owner = owner;

            // Stored before Loaded so the first RetrieveProductTypeAndRender can start on the type
            // the caller chose.
            _saleWindowModel.SelectedProductTypeId = selectedProductTypeId;

            SummaryGrid.DataContext = _saleWindowModel.CartModel;
            BdPanel.DataContext = _bdModel;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            CalculateLayoutSize();
            // Both handlers are static events and are detached in DoClose; without that this
            // window would keep receiving messages after closing.
            ByMqttClient.MessageDealer += MqttMsgReceived;
            BririRia.sync.service.SyncService.SyncComplete += SyncComplete;
            
            CartWrapPanel.ItemsSource = _saleWindowModel.CartModel.ObservedCartProducts;
            ProductWidgetWrapPanel.ItemsSource = _saleWindowModel.ObservedProducts;
            ProductTypeButtonPanel.ItemsSource = _saleWindowModel.ObservedProductTypes;

            // Items sources are bound first so the collections filled here show up immediately.
            SaleWindow.Current.RetrieveProductTypeAndRender(_saleWindowModel);

            _saleWindowModel.TryToResetTenantConfig();
        }

        /// <summary>
        /// Full reset used after clearing or emptying the cart: also drops the member, which
        /// through the Vip setter resets the back-order start time.
        /// </summary>
        public void Reset()
        {
            _saleWindowModel.ClearCollection();
            _saleWindowModel.TryToResetTenantConfig();

            Vip = null;

            SaleWindow.Current.RetrieveProductTypeAndRender(_saleWindowModel);

            CalcCartSale();
        }

        /// <summary>
        /// Same as Reset but keeps the selected member and also reloads product packages; used
        /// after a sync or when a product window closes on an empty cart.
        /// </summary>
        private void ResetWithoutVip()
        {
            _saleWindowModel.ClearCollection();
            _saleWindowModel.TryToResetTenantConfig();

            SaleWindow.Current.RetrieveProductPackage(_saleWindowModel);
            SaleWindow.Current.RetrieveProductTypeAndRender(_saleWindowModel);

            CalcCartSale();
        }

        public Vip Vip
        {
            get { return _saleWindowModel.Vip; }
            // Assigning a member checks that the back-order date still falls after the member's
            // last balance clear and then moves the allowed start time to that clear time;
            // clearing it resets the start time.
            set
            {
                // Skips the work when nothing changes from no member to no member, so repeated
                // Reset calls queue no dispatcher work.
                if (_saleWindowModel.Vip == null && value == null) return;

                _saleWindowModel.Vip = value;

                if (_saleWindowModel.Vip != null)
                {
                    // The check only runs when the formatted clear time differs from this literal;
                    // otherwise only the start time is updated below.
                    if (_saleWindowModel.Vip.LastBalanceClearTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss") != "1970-01-01 00:00:00")
                    {
                        //判断是否用户结平日志之后是否有其他消费
                        long startTime = DateTimeUtils.ConvertDateTimeToInt(_saleWindowModel.Vip.LastBalanceClearTime.GetValueOrDefault());
                        long endTime = DateTimeUtils.GetDateEndTimestamp(_bdModel.BdTime);
                        // Example: a clear time later on the same day as BdTime is still before
                        // that day's end and passes; a clear time on the next day is at or after
                        // it, so the user is told to adjust the date and BdTime goes back to
                        // CurrentTime.
                        if (startTime >= endTime)
                        {
                            // Queued through the dispatcher rather than shown inline, so the
                            // setter returns before the dialog appears; the start time update
                            // below is queued after it.
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                new MessageWindow("请调整补单日期！", false, false, this, MessageType.Info).ShowDialog();
                                _bdModel.BdTime = _bdModel.CurrentTime;
                            }));
                        }
                    }

                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _bdModel.InitStartTime(_saleWindowModel.Vip.LastBalanceClearTime.GetValueOrDefault());
                    }));
                }
                else
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _bdModel.InitStartTime(null);
                    }));
                }
            }
        }

        private void CalcCartSale()
        {
            // Totals are recomputed by the cart model itself; every cart change in this window
            // ends here.
            _saleWindowModel.CartModel.Reset();
        }

        private void ProductTypeButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;

            // The product type id travels in the button's Uid; buttons without one are ignored.
            if (button == null || string.IsNullOrWhiteSpace(button.Uid))
            {
                return;
            }

            SaleWindow.Current.ProductTypeClicked(button.Uid, _saleWindowModel);
        }

        private void VipButton_OnClick(object sender, RoutedEventArgs e)
        {
            var vipListPopupWindow = new VipListPopupWindow(this);

            // The popup calls back with the chosen member; DoSelectVip then brings this window to
            // the front again.
            vipListPopupWindow.DoSelectVip = DoSelectVip;

            vipListPopupWindow.ShowDialog();
        }

        private void DoSelectVip(Vip vip)
        {
            Vip = vip;
            Activate();
        }
        /// <summary>
        /// Validates the cart, builds a Sale from it and opens the cashier window modally; each
        /// failed check shows a message and returns without building anything.
        /// </summary>
        private void PayButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (!PermissionEnum.Check(PermissionEnum.Sale, this)) return;

            if (_saleWindowModel.CartModel.ObservedCartProducts.Count == 0)
            {
                var mw = new MessageWindow("请选择商品！", false, false, this, MessageType.Info);
                mw.ShowDialog();
                return;
            }

            // A return must carry a positive total; zero or negative totals are rejected.
            if (_saleWindowModel.CartModel.TotalMoney <= 0)
            {
                var mw = new MessageWindow("退货时商品总金额不能为0！", false, false, this, MessageType.Info);
                mw.ShowDialog();
                return;
            }

            // Totals above 9,999,999.99 are refused and the user is told to split the operation.
            if (_saleWindowModel.CartModel.TotalMoney > 9999999.99m)
            {
                var mw = new MessageWindow("金额过大  请分步操作！", false, false, this, MessageType.Info);
                mw.ShowDialog();
                return;
            }

            // Repeats the Vip setter's date check, but synchronously, and also resets StartTime to
            // the clear time before refusing, since the date may have changed after the member was
            // chosen.
            if (_saleWindowModel.Vip != null)
            {
                if (_saleWindowModel.Vip.LastBalanceClearTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss") != "1970-01-01 00:00:00")
                {
                    //判断是否用户结平日志之后是否有其他消费
                    long startTime = DateTimeUtils.ConvertDateTimeToInt(_saleWindowModel.Vip.LastBalanceClearTime.GetValueOrDefault());
                    long endTime = DateTimeUtils.GetDateEndTimestamp(_bdModel.BdTime);
                    if (startTime >= endTime)
                    {
                        new MessageWindow("请调整补单日期！", false, false, this, MessageType.Info).ShowDialog();
                        _bdModel.BdTime = _bdModel.CurrentTime;
                        _bdModel.StartTime = _saleWindowModel.Vip.LastBalanceClearTime.GetValueOrDefault();
                        return;
                    }
                }
            }

            // SaleMoney starts at 0 and is replaced by the cart's product total after the loop.
            Sale sale = new Sale
            {
                SaleMoney = 0,
                ProductList = new List<SaleProduct>()
            };

            int peelTotalCount = 0;
            decimal peelTotalWeight = 0;

            foreach (var cartProduct in _saleWindowModel.CartModel.ObservedCartProducts)
            {
                var product = cartProduct.Product;
                // Unpacked entries carry UnpackCount and UnpackFlag 1 and no money, weight, basket
                // or peel data; all other entries carry the full pricing detail.
                if (cartProduct.IsUnpack)
                {
                    SaleProduct saleProduct = new SaleProduct
                    {
                        ProductId = product.Id,
                        UnpackCount = cartProduct.Count,
                        ProductName = product.ProductName,
                        ProductPrice = cartProduct.Price,
                        ProductPackageName = product.ProductPackageName,
                        ProductSpec = product.ProductSpec,
                        UnpackFlag = 1,
                        UnpackMode = product.UnpackMode,
                        ProductCode = product.ProductCode
                    };
                    sale.ProductList.Add(saleProduct);
                }
                else
                {
                    SaleProduct saleProduct = new SaleProduct
                        {
                            ProductId = product.Id,
                            ProductCount = cartProduct.Count,
                            ProductCode = product.ProductCode,
                            ProductName = product.ProductName,
                            ProductPrice = cartProduct.Price,
                            ProductWeight = cartProduct.Weight,
                            ProductPackageName = product.ProductPackageName,
                            SaleMode = product.SaleMode,
                            ProductSpec = product.ProductSpec,
                            SaleMoney = cartProduct.TotalMoney,
                            BasketFlag = cartProduct.EnableBasket ? 1 : 0,
                            PeelFlag = cartProduct.EnablePeel ? 1 : 0
                        };

                    // Basket details are copied only when the basket flag is set, so entries
                    // without a basket leave those fields unset.
                    if (saleProduct.BasketFlag == 1)
                    {
                        saleProduct.BasketCount = cartProduct.BasketCount;
                        saleProduct.UnitBasketPrice = cartProduct.UnitBasketPrice;
                        saleProduct.BasketMoney = cartProduct.BasketMoney;
                    }

                    // Peel totals add up over peeled entries only. Example: two peeled entries
                    // with PeelCount 2 and 3 and PeelWeight 0.4 and 0.6 give PeelTotalCount 5 and
                    // PeelTotalWeight 1.0.
                    if (saleProduct.PeelFlag == 1)
                    {
                        saleProduct.PeelCount = cartProduct.PeelCount;
                        saleProduct.UnitPeelWeight = cartProduct.UnitPeelWeight;
                        saleProduct.PeelWeight = cartProduct.PeelWeight;

                        peelTotalCount += saleProduct.PeelCount.GetValueOrDefault();
                        peelTotalWeight += saleProduct.PeelWeight.GetValueOrDefault();
                    }
                    sale.ProductList.Add(saleProduct);
                }
            }

            // Sale totals come from the cart model's own figures, not from summing the built
            // lines.
            sale.SaleMoney = _saleWindowModel.CartModel.TotalProductMoney;
            sale.BasketTotalMoney = _saleWindowModel.CartModel.TotalBasketMoney;
            sale.PeelTotalCount = peelTotalCount;
            sale.PeelTotalWeight = peelTotalWeight;

            // The cashier window receives the member and _bdModel, so the chosen date and
            // continuous flag apply to the settlement.
            new BackSaleCashierWindow(this, sale, Vip, _bdModel).ShowDialog();
        }

        private void ClearButton_OnClick(object sender, RoutedEventArgs e)
        {
            Reset();
        }

        private void SyncComplete()
        {
            // A sync never resets the screen while the cart holds items or a product window is
            // open, so unfinished work is not lost.
            if (_saleWindowModel.CartModel.ObservedCartProducts.Count != 0 || _isProductWindowOpening) return;

            // Invoke runs the reset on the UI thread, since the sync event may be raised from
            // another thread and the bound collections belong to the UI.
            Dispatcher.Invoke(ResetWithoutVip);
        }

        private void MqttMsgReceived(string key, object o)
        {
            // Messages with a blank key or no payload are ignored.
            if (string.IsNullOrWhiteSpace(key) || o == null) return;

            // Member updates always pass; every other kind is dropped while the cart is non-empty
            // or a product window is open.
            if (key.ToLower() != "vip")
            {
                if (_saleWindowModel.CartModel.ObservedCartProducts.Count != 0 || _isProductWindowOpening)
                {
                    return;
                }
            }

            // Runs synchronously on the UI thread because the handlers change bound collections;
            // keys match without regard to case.
            Dispatcher.Invoke(delegate
            {
                switch (key.ToLower())
                {
                    case "product":
                        // The payload is cast with as, so a payload of another type reaches the
                        // handler as null.
                        SaleWindow.Current.DealProductMq(o as List<Product>, _saleWindowModel);
                        break;
                    case "productpackage":
                        SaleWindow.Current.DealProductPackageMq(o as List<ProductPackage>, _saleWindowModel);
                        break;
                    case "producttype":
                        SaleWindow.Current.DealProductTypeMq(o as List<ProductType>, _saleWindowModel);
                        break;
                    case "vip":
                        SaleWindow.Current.DealVipMq(o as List<Vip>, _saleWindowModel);
                        break;
                    case "tenantconfig":
                        var tenantConfigs = o as List<TenantConfig>;
                        if (tenantConfigs == null || tenantConfigs.Count == 0)
                        {
                            // This return leaves only the delegate; an empty or mismatched config
                            // list changes nothing.
                            return;
                        }
                        foreach (var tenantConfig in tenantConfigs)
                        {
                            // Each of the four known keys turns its flag on only when the value is
                            // exactly "1"; any other value turns it off, and unknown keys are
                            // ignored.
                            if (tenantConfig.Key == "ALLOW_FREE_PRICE")
                            {
                                _saleWindowModel.SaleConfig.AllowFreePrice = tenantConfig.Value == "1";
                            }
                            else if (tenantConfig.Key == "ALLOW_PEEL")
                            {
                                _saleWindowModel.SaleConfig.AllowPeel = tenantConfig.Value == "1";
                            }
                            else if (tenantConfig.Key == "ALLOW_EXTRA")
                            {
                                _saleWindowModel.SaleConfig.AllowExtra = tenantConfig.Value == "1";
                            }
                            else if (tenantConfig.Key == "ALLOW_BASKET")
                            {
                                _saleWindowModel.SaleConfig.AllowBasket = tenantConfig.Value == "1";
                            }
                        }
                        break;
                }
            });
        }

        /// <summary>
        /// Handles the unpack button on a product widget: products with no price set open the price
        /// window instead, and priced ones open the unpack editor for this product's unpack entry.
        /// </summary>
        private void ProductUnpack_Click(object sender, RoutedEventArgs e)
        {
            Product product = ((ProductWidget)sender).Product;

            // A SaleMode of 0 or null means no price; setting one is only allowed when the cart is
            // empty.
            if (product.SaleMode.GetValueOrDefault() == 0)
            {
                if (_saleWindowModel.CartModel.ObservedCartProducts.Count > 0)
                {
                    new MessageWindow("请先完成当前交易！", false, false, this, MessageType.Info).ShowDialog();
                    return;
                }

                new SalePriceSettingWindow(this, product, false).ShowDialog();

                return;
            }

            _saleWindowModel.TryToResetTenantConfig();

            CartProduct cartProduct = null;
            // Reuses the product's existing unpack entry so a second click edits it instead of
            // adding a duplicate; the regular entry of the same product is skipped.
            foreach (var e1 in _saleWindowModel.CartModel.ObservedCartProducts)
            {
                if (e1.Product.Id == product.Id && e1.IsUnpack)
                {
                    cartProduct = e1;
                    break;
                }
            }

            if (cartProduct == null)
            {
                cartProduct = new CartProduct(true, product, true);
            }

            // Set before the modal opens; DoSaleProductWindowClosed clears it when the window
            // closes.
            _isProductWindowOpening = true;
            var unpackSaleProductWindow = new UnpackSaleProductWindow(this, _saleWindowModel.Vip, cartProduct, false, true,
                DoSaleProductWindowConfirmed, DoSaleProductWindowClosed);
            unpackSaleProductWindow.ShowDialog();
            // Marks the event handled so the widget's outer click does not also fire.
            e.Handled = true;
        }

        /// <summary>
        /// Handles a click on the product widget body: refuses unpriced products, then opens the
        /// product editor on the product's regular cart entry or a new zero-count one.
        /// </summary>
        private void ProductWidget_Click(object sender, RoutedEventArgs e)
        {
            Product product = ((ProductWidget)sender).Product;

            if (product.SaleMode.GetValueOrDefault() == 0)
            {
                new MessageWindow("商品价格未设置  不能退货！", false, false, this, MessageType.Info).ShowDialog();
                return;
            }

            _saleWindowModel.TryToResetTenantConfig();

            CartProduct cartProduct = null;
            foreach (var e1 in _saleWindowModel.CartModel.ObservedCartProducts)
            {
                if (e1.Product.Id == product.Id && !e1.IsUnpack)
                {
                    cartProduct = e1;
                    break;
                }
            }

            if (cartProduct == null)
            {
                // A new entry starts at count 0 and takes the package price when the product sells
                // by package, otherwise the weight price; a missing price becomes 0.
                cartProduct = new CartProduct(true, product, false)
                {
                    Count = 0,
                    Price = product.IsSaleByPackage ?? false
                                ? product.PackagePrice.GetValueOrDefault()
                                : product.WeightPrice.GetValueOrDefault()
                };
            }

            _isProductWindowOpening = true;
            // Returns never allow negative quantities or price resets; the free price, peel,
            // basket and extra options follow the tenant flags.
            var productWindow = new SaleProductWindow(this, _saleWindowModel.Vip, cartProduct, new SaleConfig
                {
                    AllowNegative = false,
                    NegativePrompt = true,
                    AllowFreePrice = _saleWindowModel.SaleConfig.AllowFreePrice,
                    AllowResetPrice = false,
                    AllowPeel = _saleWindowModel.SaleConfig.AllowPeel,
                    AllowBasket = _saleWindowModel.SaleConfig.AllowBasket,
                    AllowExtra = _saleWindowModel.SaleConfig.AllowExtra
                }
                , DoSaleProductWindowConfirmed, DoSaleProductWindowClosed);
            productWindow.ShowDialog();
            e.Handled = true;
        }

        /// <summary>
        /// Handles the corner image click as a quick add: where possible it adds or increments a
        /// package entry without opening a dialog, and otherwise falls through to the product
        /// editor.
        /// </summary>
        private void ProductWidgetImage_Click(object sender, RoutedEventArgs e)
        {
            Product product = ((ProductWidget)sender).Product;

            if (product.SaleMode.GetValueOrDefault() == 0)
            {
                new MessageWindow("商品价格未设置  不能退货！", false, false, this, MessageType.Info).ShowDialog();
                return;
            }

            _saleWindowModel.TryToResetTenantConfig();

            #region 上右角图片

            CartProduct cartProduct = null;
            foreach (var e1 in _saleWindowModel.CartModel.ObservedCartProducts)
            {
                if (e1.Product.Id == product.Id && !e1.IsUnpack)
                {
                    cartProduct = e1;
                    break;
                }
            }

            if (cartProduct == null)
            {
                if (product.IsSaleByPackage ?? false)
                {
                    if (product.PackagePrice.GetValueOrDefault() != 0)
                    {
                        // Only when baskets are off for the tenant or for this product can one
                        // package be added directly; otherwise the editor must collect basket
                        // data.
                        if (!_saleWindowModel.SaleConfig.AllowBasket || product.EnableBasket.GetValueOrDefault() == 0)
                        {
                            // Quick-added entries have count 1 at the package price with extra and
                            // basket disabled.
                            var cp = new CartProduct(true, product, false)
                            {
                                Price = product.PackagePrice.GetValueOrDefault(),
                                Count = 1
                            };
                            cp.EnableExtra = false;
                            cp.EnableBasket = false;

                            DoAddProductToCart(cp);
                            return;
                        }
                    }
                  
                    // Package products that cannot be quick-added open the editor at count 0, as
                    // do products with a zero package price.
                    cartProduct = new CartProduct(true, product, false)
                        {
                            Count = 0,
                            Price = product.PackagePrice.GetValueOrDefault()
                        };

                }
                else
                {
                    cartProduct = new CartProduct(true, product, false)
                        {
                            Count = 0,
                            Price = product.WeightPrice.GetValueOrDefault()
                        };
                }
            }            
            else if ((product.IsSaleByPackage ?? false) && !cartProduct.EnableBasket)
            {
                cartProduct.Count += 1;
                cartProduct.Product.SelectedCount = -cartProduct.Count;

                DoSelectCartProductAndReCalcCartSale(cartProduct);
                return;
            }

            _isProductWindowOpening = true;
            var productWindow = new SaleProductWindow(this, _saleWindowModel.Vip, cartProduct, new SaleConfig
                {
                    AllowNegative = false,
                    NegativePrompt = true,
                    AllowFreePrice = _saleWindowModel.SaleConfig.AllowFreePrice,
                    AllowResetPrice = false,
                    AllowPeel = _saleWindowModel.SaleConfig.AllowPeel,
                    AllowBasket = _saleWindowModel.SaleConfig.AllowBasket,
                    AllowExtra = _saleWindowModel.SaleConfig.AllowExtra
                }
                , DoSaleProductWindowConfirmed, DoSaleProductWindowClosed);
            productWindow.ShowDialog();

            #endregion 上右角图片
        }

        /// <summary>
        /// Passed as the close callback of new-entry editors, so it runs whether or not the user
        /// confirmed.
        /// </summary>
        private void DoSaleProductWindowClosed()
        {
            _isProductWindowOpening = false;

            // Cancelling the first item leaves the cart empty, so the data is reloaded but the
            // selected member is kept.
            if (_saleWindowModel.CartModel.ObservedCartProducts.Count == 0)
            {
                ResetWithoutVip();
            }
        }

        /// <summary>
        /// A new entry is not in the cart yet and is added; an existing one was edited in place and
        /// only needs reselecting and totals.
        /// </summary>
        private void DoSaleProductWindowConfirmed(CartProduct cartProduct1)
        {
            if (!_saleWindowModel.CartModel.ObservedCartProducts.Contains(cartProduct1))
            {
                DoAddProductToCart(cartProduct1);
            }
            else
            {
                DoSelectCartProductAndReCalcCartSale(cartProduct1);
            }
        }

        /// <summary>
        /// Raised by a cart widget to remove its entry; removing the last one fully resets the
        /// screen, member included.
        /// </summary>
        private void CartProductWidget_OnChange(object sender, RoutedEventArgs e)
        {
            _saleWindowModel.CartModel.ObservedCartProducts.Remove(((CartProductWidget)sender).CartProduct);

            if (_saleWindowModel.CartModel.ObservedCartProducts.Count == 0)
            {
                Reset();
                return;
            }

            CalcCartSale();
        }

        /// <summary>
        /// Edits the selected cart entry in the matching editor; only a confirm callback is passed,
        /// and the result is reselected and totalled.
        /// </summary>
        private void CartProductWidget_Click(object sender, MouseButtonEventArgs e)
        {
            if (CartWrapPanel.SelectedItem == null) return;

            CartProduct cartProduct = (CartProduct)CartWrapPanel.SelectedItem;

            if (cartProduct.IsUnpack)
            {

                var unpackSaleProductWindow = new UnpackSaleProductWindow(this, _saleWindowModel.Vip, cartProduct, false
                    , true, DoSelectCartProductAndReCalcCartSale);
                unpackSaleProductWindow.ShowDialog();
            }
            else
            {

                var productWindow = new SaleProductWindow(this, _saleWindowModel.Vip,
                                                         (CartProduct)CartWrapPanel.SelectedItem, new SaleConfig
                                                        {
                                                            AllowNegative = false,
                                                            NegativePrompt = true,
                                                            AllowFreePrice = _saleWindowModel.SaleConfig.AllowFreePrice,
                                                            AllowResetPrice = false,
                                                            AllowPeel = _saleWindowModel.SaleConfig.AllowPeel,
                                                            AllowExtra = _saleWindowModel.SaleConfig.AllowExtra,
                                                            AllowBasket = _saleWindowModel.SaleConfig.AllowBasket
                                                        }
                                                       , DoSelectCartProductAndReCalcCartSale);
                productWindow.ShowDialog();
            }
            e.Handled = true;
        }



        /// <summary>
        /// Selects and scrolls to the entry, then recomputes totals; every add or edit path
        /// finishes here.
        /// </summary>
        private void DoSelectCartProductAndReCalcCartSale(CartProduct cartProduct)
        {
            CartWrapPanel.SelectedItem = cartProduct;
            CartWrapPanel.ScrollIntoView(cartProduct);
            CalcCartSale();
        }

        /// <summary>
        /// Adds an entry next to any entry of the same product. Unpacked entries go right after the
        /// first match and regular ones right before it, so the regular entry stays ahead of the
        /// unpacked one.
        /// </summary>
        private void DoAddProductToCart(CartProduct cartProduct)
        {
            if (cartProduct.IsUnpack)
            {
                int cartProductIndex = 0;
                bool hasInserted = false;

                foreach (var e1 in _saleWindowModel.CartModel.ObservedCartProducts)
                {
                    if (e1.Product.Id == cartProduct.Product.Id)
                    {
                        // Example: cart [A, B] and an unpacked B matches at index 1, so it goes in
                        // at 2, giving [A, B, unpacked B]. The break stops enumeration right after
                        // the insert, since continuing an enumerator after the collection changes
                        // throws.
                        _saleWindowModel.CartModel.ObservedCartProducts.Insert(cartProductIndex + 1, cartProduct);
                        hasInserted = true;
                        break;
                    }
                    cartProductIndex++;
                }

                if (!hasInserted)
                {
                    _saleWindowModel.CartModel.ObservedCartProducts.Add(cartProduct);
                }
                DoSelectCartProductAndReCalcCartSale(cartProduct);
                return;
            }

            // For regular entries the product's SelectedCount is set to the negated weight or
            // count, matching how it is shown for a return.
            if (cartProduct.Product.IsSupplyByWeight ?? false)
            {
                if (cartProduct.Product.SelectedCount != -cartProduct.Weight)
                {
                    cartProduct.Product.SelectedCount = -cartProduct.Weight;
                }
            }
            else if (cartProduct.Product.IsSupplyByPackage ?? false)
            {
                if (cartProduct.Product.SelectedCount != -cartProduct.Count)
                {
                    cartProduct.Product.SelectedCount = -cartProduct.Count;
                }
            }

            int cartProductIndex1 = 0;
            bool hasInserted1 = false;

            foreach (var e1 in _saleWindowModel.CartModel.ObservedCartProducts)
            {
                if (e1.Product.Id == cartProduct.Product.Id)
                {
                    // Inserting at the match index places the new entry before the existing one of
                    // the same product.
                    _saleWindowModel.CartModel.ObservedCartProducts.Insert(cartProductIndex1, cartProduct);
                    hasInserted1 = true;
                    break;
                }
                cartProductIndex1++;
            }

            if (!hasInserted1)
            {
                _saleWindowModel.CartModel.ObservedCartProducts.Add(cartProduct);
            }
            DoSelectCartProductAndReCalcCartSale(cartProduct);
        }


        private void CalculateLayoutSize()
        {
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // Leaving is blocked while the cart holds items.
            if (_saleWindowModel.CartModel.ObservedCartProducts.Count > 0)
            {
                var mw = new MessageWindow("当前交易未完成！", false, false, this, MessageType.Info);
                mw.ShowDialog();
                return;
            }
            DoClose();
        }

        /// <summary>
        /// Unbinds and clears everything before closing so the shared collections stop driving this
        /// window's controls; the owner is activated first so focus returns to it.
        /// </summary>
        public void DoClose()
        {
            Owner.Activate();

            SummaryGrid.DataContext = null;
            CartWrapPanel.ItemsSource = null;
            ProductWidgetWrapPanel.ItemsSource = null;
            ProductTypeButtonPanel.ItemsSource = null;

            _saleWindowModel.ClearCollection();

            // Clearing the member here also queues the start-time reset through the Vip setter.
            Vip = null;

            ByMqttClient.MessageDealer -= MqttMsgReceived;
            BririRia.sync.service.SyncService.SyncComplete -= SyncComplete;

            Close();
        }

        /// <summary>
        /// Reads the live keyboard state instead of e.Key; Escape behaves like the back button,
        /// whose handler ignores its arguments, so passing null is harmless.
        /// </summary>
        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Esc键按下
            if (Keyboard.IsKeyDown(Key.Escape))
            {
                BackButton_Click(null, null);
            }
        }

        private void Help_OnClick(object sender, RoutedEventArgs e)
        {
            // Opened with Show, not ShowDialog, so the help stays open while the user keeps
            // working.
            new BackSaleHelpWindow(this).Show();
        }

        private void ContinuousButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Toggles continuous mode on _bdModel; the cashier window receives the same model.
            _bdModel.IsBdContinuous = !_bdModel.IsBdContinuous;
        }

        /// <summary>
        /// Each keystroke stores the text and starts a new delayed search.
        /// </summary>
        private void SearchTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            _doSearch = false;
            _saleWindowModel.SearchText = ((TextBox)sender).Text;
            _doSearch = true;
            DoSearch();
        }

        private async void DoSearch()
        {
            // Waits 800 ms on a pool thread; the rest of the method resumes on the UI thread,
            // where the bound collections can be changed.
            await Task.Run(delegate { Thread.Sleep(800); });

            if (_doSearch)
            {
                SaleWindow.Current.RetrieveProductAndRender(_saleWindowModel);
            }
        }

        private void RemoveSearchText_Click(object sender, RoutedEventArgs e)
        {
            // The handler is detached so clearing the box does not start a delayed search on top
            // of the immediate one below, then reattached.
            SearchTextBox.TextChanged -= SearchTextBox_OnTextChanged;
            _saleWindowModel.SearchText = "";
            SearchTextBox.Text = "";
            SaleWindow.Current.RetrieveProductAndRender(_saleWindowModel);
            SearchTextBox.TextChanged += SearchTextBox_OnTextChanged;
        }
        private void RemoveVip_OnClick(object sender, RoutedEventArgs e)
        {
            // Marked handled first so the click does not bubble on to handlers of the parent
            // elements.
            e.Handled = true;
            Vip = null;
        }
    }
}
