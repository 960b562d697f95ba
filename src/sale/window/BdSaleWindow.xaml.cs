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
using BririRia.common.model;
using BririRia.common.utils;
using BririRia.confirm.window;
using BririRia.product.control;
using BririRia.product.model;
using BririRia.product.window;
using BririRia.sale.model;
using BririRia.sync.service;
using BririRia.sz.service;
using BririRia.vip.model;
using BririRia.vip.window;

namespace BririRia.sale.window
{
    /// <summary>
    /// 补单: a sale booked on a past day. It sells from its own catalogue and cart as the till
    /// does, rendered through SaleWindow.Current, and pays through SaleCashierWindow, which books
    /// the sale on the day of its BdModel. The member is picked as on the till; VipListWindow in
    /// pick mode sets Vip as well.
    /// </summary>
    public partial class BdSaleWindow
    {
        private readonly SaleWindowModel _saleWindowModel = new SaleWindowModel();
        private readonly BdModel _bdModel = new BdModel();

        /// <summary>
        /// Set while a product or unpack dialog is open; sync and catalogue pushes then wait for
        /// the next reset.
        /// </summary>
        private volatile bool _isProductWindowOpening;

        private volatile bool _doSearch;

        public BdSaleWindow(Window owner, string selectedProductTypeId)
        {
            InitializeComponent();
            Owner = owner;

            _saleWindowModel.SelectedProductTypeId = selectedProductTypeId;

            CartGrid.DataContext = _saleWindowModel.CartModel;
            BdPanel.DataContext = _bdModel;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ExtraNameTextBlock.Text = SaleWindow.Current.GetExtraName() + "：";

            CartWrapPanel.ItemsSource = _saleWindowModel.CartModel.ObservedCartProducts;
            ProductWidgetWrapPanel.ItemsSource = _saleWindowModel.ObservedProducts;
            ProductTypeButtonPanel.ItemsSource = _saleWindowModel.ObservedProductTypes;

            SaleWindow.Current.RetrieveProductPackage(_saleWindowModel);
            SaleWindow.Current.RetrieveProductTypeAndRender(_saleWindowModel);
            _saleWindowModel.TryToResetTenantConfig();

            // Removed again in DoClose: the events are static.
            ByMqttClient.MessageDealer += MqttMsgReceived;
            SyncService.SyncComplete += SyncComplete;
        }

        /// <summary>
        /// 当前选择的会员. As in BackSaleWindow, the back date must end after the member's last
        /// balance clear, and the earliest date offered moves up to that clear.
        /// </summary>
        public Vip Vip
        {
            get { return _saleWindowModel.Vip; }
            set
            {
                if (_saleWindowModel.Vip == null && value == null) return;

                _saleWindowModel.Vip = value;

                if (value == null)
                {
                    Dispatcher.BeginInvoke(new Action(() => _bdModel.InitStartTime(null)));
                    return;
                }

                if (!IsBdTimeAfterBalanceClear())
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        new MessageWindow("请调整补单日期！", false, false, this, MessageType.Info).ShowDialog();
                        _bdModel.BdTime = _bdModel.CurrentTime;
                    }));
                }

                Dispatcher.BeginInvoke(new Action(() => _bdModel.InitStartTime(value.LastBalanceClearTime.GetValueOrDefault())));
            }
        }

        /// <summary>
        /// A clear time that formats as the epoch start counts as never cleared.
        /// </summary>
        private bool IsBdTimeAfterBalanceClear()
        {
            var clearTime = _saleWindowModel.Vip.LastBalanceClearTime.GetValueOrDefault();
            if (clearTime.ToString("yyyy-MM-dd HH:mm:ss") == "1970-01-01 00:00:00") return true;

            return DateTimeUtils.ConvertDateTimeToInt(clearTime) < DateTimeUtils.GetDateEndTimestamp(_bdModel.BdTime);
        }

        #region 商品目录

        private void ProductTypeButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button == null || string.IsNullOrWhiteSpace(button.Uid))
            {
                return;
            }

            ClearSearchTextBox();
            SaleWindow.Current.ProductTypeClicked(button.Uid, _saleWindowModel);
        }

        private void SearchTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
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
            await Task.Run(delegate { Thread.Sleep(800); });

            if (_doSearch)
            {
                SaleWindow.Current.RetrieveProductAndRender(_saleWindowModel);
            }
        }

        private void RemoveSearchText_Click(object sender, RoutedEventArgs e)
        {
            ClearSearchTextBox();
            _saleWindowModel.SearchText = "";
            SaleWindow.Current.RetrieveProductAndRender(_saleWindowModel);
        }

        private void ClearSearchTextBox()
        {
            SearchTextBox.TextChanged -= SearchTextBox_OnTextChanged;
            _doSearch = false;
            SearchTextBox.Text = "";
            SearchTextBox.TextChanged += SearchTextBox_OnTextChanged;
        }

        /// <summary>
        /// As on the till: only member updates reach a sale in progress.
        /// </summary>
        private void MqttMsgReceived(string key, object o)
        {
            if (string.IsNullOrWhiteSpace(key) || o == null) return;

            if (key.ToLower() != "vip")
            {
                if (_saleWindowModel.CartModel.ObservedCartProducts.Count != 0 || _isProductWindowOpening)
                {
                    return;
                }
            }

            Dispatcher.Invoke(delegate
            {
                switch (key.ToLower())
                {
                    case "product":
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
                        _saleWindowModel.TryToResetTenantConfig();
                        ExtraNameTextBlock.Text = SaleWindow.Current.GetExtraName() + "：";
                        break;
                }
            });
        }

        private void SyncComplete()
        {
            if (_saleWindowModel.CartModel.ObservedCartProducts.Count != 0 || _isProductWindowOpening) return;

            Dispatcher.Invoke(ResetWithoutVip);
        }

        #endregion

        #region 购物车

        /// <summary>
        /// Full reset after a paid sale or 清空: catalogue, cart and member. The back date goes
        /// back to today unless 连续补单 is on.
        /// </summary>
        public void Reset()
        {
            if (!_bdModel.IsBdContinuous)
            {
                _bdModel.BdTime = _bdModel.CurrentTime;
            }
            Vip = null;
            ResetWithoutVip();
        }

        private void ResetWithoutVip()
        {
            _saleWindowModel.ClearCollection();
            _saleWindowModel.TryToResetTenantConfig();

            SaleWindow.Current.RetrieveProductPackage(_saleWindowModel);
            SaleWindow.Current.RetrieveProductTypeAndRender(_saleWindowModel);

            _saleWindowModel.CartModel.Reset();
        }

        /// <summary>
        /// The dialogs get the tenant's rules; the price may only be reset on an empty cart.
        /// </summary>
        private SaleConfig MakeSaleConfig()
        {
            var saleConfig = _saleWindowModel.SaleConfig;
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
            return _saleWindowModel.CartModel.ObservedCartProducts.FirstOrDefault(c => c.Product.Id == product.Id && c.IsUnpack == isUnpack);
        }

        /// <summary>
        /// A product without a sale price gets one first, on an empty cart only.
        /// </summary>
        private void OpenSalePriceSetting(Product product)
        {
            if (_saleWindowModel.CartModel.ObservedCartProducts.Count > 0)
            {
                new MessageWindow("请先完成当前交易！", false, false, this, MessageType.Info).ShowDialog();
                return;
            }
            if (!PermissionEnum.Check(PermissionEnum.ProductPriceEdit, this)) return;

            new SalePriceSettingWindow(this, product, false).ShowDialog();
        }

        private CartProduct NewCartProduct(Product product)
        {
            return new CartProduct(false, product, false)
            {
                Count = 0,
                Price = product.IsSaleByPackage ?? false
                    ? product.PackagePrice.GetValueOrDefault()
                    : product.WeightPrice.GetValueOrDefault()
            };
        }

        private void OpenSaleProductWindow(CartProduct cartProduct)
        {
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
            if (!SaleCartModel.CanSell(cartProduct, count, saleConfig.AllowNegative))
            {
                new MessageWindow("账面库存已不足！", false, false, this, MessageType.Info).ShowDialog();
                return false;
            }
            if (saleConfig.NegativePrompt && !cartProduct.IsNegativeConfirmed && !SaleCartModel.CanSell(cartProduct, count, false))
            {
                var isConfirmed = false;
                var messageWindow = new MessageWindow("账面库存不足 是否继续？", true, false, this, MessageType.Choice);
                messageWindow.ConfirmButtonClick += () => isConfirmed = true;
                messageWindow.ShowDialog();
                if (!isConfirmed) return false;
                cartProduct.IsNegativeConfirmed = true;
            }
            return true;
        }

        private void ProductWidget_Click(object sender, RoutedEventArgs e)
        {
            var product = ((ProductWidget)sender).Product;
            e.Handled = true;

            if (product.SaleMode.GetValueOrDefault() == 0)
            {
                OpenSalePriceSetting(product);
                return;
            }

            _saleWindowModel.TryToResetTenantConfig();
            OpenSaleProductWindow(FindCartProduct(product, false) ?? NewCartProduct(product));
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
                    if (CheckInventory(cp, 1))
                    {
                        DoAddProductToCart(cp);
                    }
                    return;
                }

                cartProduct = NewCartProduct(product);
            }
            else if ((product.IsSaleByPackage ?? false) && !cartProduct.EnableBasket)
            {
                if (!CheckInventory(cartProduct, cartProduct.Count + 1)) return;

                cartProduct.Count += 1;
                if (product.IsSupplyByPackage == true)
                {
                    product.SelectedCount = cartProduct.Count;
                }
                DoSelectCartProductAndReCalcCartSale(cartProduct);
                return;
            }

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

            var cartProduct = FindCartProduct(product, true) ?? new CartProduct(false, product, true);

            _isProductWindowOpening = true;
            new UnpackSaleProductWindow(this, Vip, cartProduct, _saleWindowModel.SaleConfig.AllowNegative,
                _saleWindowModel.SaleConfig.NegativePrompt, DoSaleProductWindowConfirmed, DoSaleProductWindowClosed).ShowDialog();
        }

        /// <summary>
        /// A dialog cancelled on an empty cart catches up on the pushes skipped meanwhile.
        /// </summary>
        private void DoSaleProductWindowClosed()
        {
            _isProductWindowOpening = false;

            if (_saleWindowModel.CartModel.ObservedCartProducts.Count == 0)
            {
                ResetWithoutVip();
            }
        }

        private void DoSaleProductWindowConfirmed(CartProduct cartProduct)
        {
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
            _saleWindowModel.CartModel.ObservedCartProducts.Remove(((CartProductWidget)sender).CartProduct);

            if (_saleWindowModel.CartModel.ObservedCartProducts.Count == 0)
            {
                ResetWithoutVip();
                return;
            }

            _saleWindowModel.CartModel.Reset();
        }

        private void CartProductWidget_Click(object sender, MouseButtonEventArgs e)
        {
            if (!(CartWrapPanel.SelectedItem is CartProduct cartProduct)) return;

            if (cartProduct.IsUnpack)
            {
                new UnpackSaleProductWindow(this, Vip, cartProduct, _saleWindowModel.SaleConfig.AllowNegative,
                    _saleWindowModel.SaleConfig.NegativePrompt, DoSelectCartProductAndReCalcCartSale).ShowDialog();
            }
            else
            {
                new SaleProductWindow(this, Vip, cartProduct, MakeSaleConfig(), DoSelectCartProductAndReCalcCartSale).ShowDialog();
            }
            e.Handled = true;
        }

        private void DoSelectCartProductAndReCalcCartSale(CartProduct cartProduct)
        {
            CartWrapPanel.SelectedItem = cartProduct;
            CartWrapPanel.ScrollIntoView(cartProduct);
            _saleWindowModel.CartModel.Reset();
        }

        /// <summary>
        /// Keeps a product's lines together: an unpack line goes after the product's first line,
        /// a whole line before it.
        /// </summary>
        private void DoAddProductToCart(CartProduct cartProduct)
        {
            var cartProducts = _saleWindowModel.CartModel.ObservedCartProducts;
            var product = cartProduct.Product;

            if (!cartProduct.IsUnpack)
            {
                if (product.IsSupplyByWeight ?? false)
                {
                    product.SelectedCount = cartProduct.Weight;
                }
                else if (product.IsSupplyByPackage ?? false)
                {
                    product.SelectedCount = cartProduct.Count;
                }
            }

            var sameProduct = cartProducts.FirstOrDefault(c => c.Product.Id == product.Id);
            if (sameProduct == null)
            {
                cartProducts.Add(cartProduct);
            }
            else
            {
                var index = cartProducts.IndexOf(sameProduct);
                cartProducts.Insert(cartProduct.IsUnpack ? index + 1 : index, cartProduct);
            }
            DoSelectCartProductAndReCalcCartSale(cartProduct);
        }

        private void ClearButton_OnClick(object sender, RoutedEventArgs e)
        {
            Reset();
        }

        #endregion

        #region 会员

        private void VipButton_OnClick(object sender, RoutedEventArgs e)
        {
            // VipListWindow in pick mode sets Vip on this window and closes.
            new VipListWindow(this, VipListWindow.FromModeXs).ShowDialog();
        }

        private void RemoveVip_OnClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            Vip = null;
        }

        #endregion

        #region 收银

        /// <summary>
        /// Builds the sale from the cart, as the till does, and opens the cashier with this
        /// window's BdModel; the cashier resets this window once the sale is posted.
        /// </summary>
        private void PayButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (!PermissionEnum.Check(PermissionEnum.Sale, this)) return;

            var cartModel = _saleWindowModel.CartModel;
            if (cartModel.ObservedCartProducts.Count == 0)
            {
                new MessageWindow("请选择商品！", false, false, this, MessageType.Info).ShowDialog();
                return;
            }

            if (cartModel.TotalMoney > 9999999.99m)
            {
                new MessageWindow("金额过大  请分步操作！", false, false, this, MessageType.Info).ShowDialog();
                return;
            }

            // The date may have changed since the member was picked.
            if (Vip != null && !IsBdTimeAfterBalanceClear())
            {
                new MessageWindow("请调整补单日期！", false, false, this, MessageType.Info).ShowDialog();
                _bdModel.BdTime = _bdModel.CurrentTime;
                return;
            }

            var sale = cartModel.MakeSale();

            _saleWindowModel.ObservedVipSzItems.Clear();
            foreach (var vipSzItem in SzService.SelectVipSzItems() ?? new List<VipSzItem>())
            {
                _saleWindowModel.ObservedVipSzItems.Add(vipSzItem);
            }
            _saleWindowModel.ObservedTyItems.Clear();

            new SaleCashierWindow(this, MakeSaleConfig(), sale, Vip, _saleWindowModel.ObservedVipSzItems,
                _saleWindowModel.ObservedTyItems, _bdModel, false).ShowDialog();
        }

        #endregion

        private void Help_OnClick(object sender, RoutedEventArgs e)
        {
            new BdSaleHelpWindow(this).Show();
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (_saleWindowModel.CartModel.ObservedCartProducts.Count > 0)
            {
                new MessageWindow("当前交易未完成！", false, false, this, MessageType.Info).ShowDialog();
                return;
            }
            DoClose();
        }

        private void DoClose()
        {
            Owner.Activate();

            CartGrid.DataContext = null;
            CartWrapPanel.ItemsSource = null;
            ProductWidgetWrapPanel.ItemsSource = null;
            ProductTypeButtonPanel.ItemsSource = null;

            _saleWindowModel.ClearCollection();

            ByMqttClient.MessageDealer -= MqttMsgReceived;
            SyncService.SyncComplete -= SyncComplete;

            Close();
        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Esc goes the way of 返回, so it cannot close the window on a sale in progress.
            if (Keyboard.IsKeyDown(Key.Escape))
            {
                BackButton_Click(null, null);
            }
        }
    }
}
