/*
 * A modal WPF dialog for entering the price, count, weight and optional extra, peel and basket
 * charges for one cart line, seeded from a SaleProductModel that is bound to MainPanel.
 * Confirm_OnClick checks the entries in a fixed order and stops at the first failure. It then
 * applies the minimum-inventory and negative-stock prompts, copies the model values into the
 * CartProduct, and passes that CartProduct to the confirm callback. The overridden ShowDialog puts
 * a ShadeWindow between the caller's window and this dialog. DoClose relies on that chain to close
 * the shade and reactivate the original window. _bottomCount is shared by the constructor and the
 * checkbox handlers, and the window height follows it.
 */
using BririRia.common.byenum;
using BririRia.common.utils;
using BririRia.confirm.window;
using BririRia.main.window;
using BririRia.product.model;
using BririRia.product.window;
using BririRia.sale.model;
using BririRia.vip.model;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BririRia.sale.window
{
    /// <summary>
    /// SaleProductWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SaleProductWindow
    {
        public delegate void ConfirmClickEvent(CartProduct cartProduct);
        public delegate void CloseClickEvent();

        /// <summary>
        /// Set once in the constructor. It receives the same CartProduct that was passed in, after
        /// the confirmed values have been written into it.
        /// </summary>
        private readonly ConfirmClickEvent _confirmClick;
        private readonly CloseClickEvent _closeClick;
        /// <summary>
        /// View model bound to MainPanel. Every validation and write-back step reads the user's
        /// entries from it, not from the text boxes.
        /// </summary>
        private readonly SaleProductModel _saleProductModel;
        private readonly CartProduct _cartProduct;
        private readonly SaleConfig _saleConfig;

        /// <summary>
        /// Value of the application resource "BasicFontSize", used as the unit for every size in
        /// this window. For example, 14 gives a width of 630 and a base height of 308.
        /// </summary>
        private readonly double _basicFontWidth;

        /// <summary>
        /// Count of the extra, peel and basket sections currently enabled, from 0 to 3. BottomPanel
        /// gets one row of height 4 × font unit for 1 or 2 sections and two rows for 3, since each
        /// section grid is half the window width.
        /// </summary>
        private int _bottomCount;
        /// <summary>
        /// Height without the bottom panel. It is kept so the window can be resized each time a
        /// section is toggled.
        /// </summary>
        private readonly double _baseHeight;

        /// <summary>
        /// Created in ShowDialog. After that call it becomes this window's Owner, so DoClose closes
        /// it together with the dialog.
        /// </summary>
        private ShadeWindow _shadeWindow;

        /// <summary>
        /// Throws if owner, cartProduct or confirmClickEvent is null. vip may be null, and the
        /// customer label then shows a placeholder name.
        /// </summary>
        public SaleProductWindow(Window owner, Vip vip, CartProduct cartProduct, SaleConfig saleConfig, ConfirmClickEvent confirmClickEvent, CloseClickEvent closeClickEvent = null)
        {
            if (confirmClickEvent == null || owner == null || cartProduct == null)
            {
                throw new Exception("缺少必要的参数！");
            }
            InitializeComponent();

            Owner = owner;
            
            _basicFontWidth = (double)Application.Current.Resources["BasicFontSize"];

            Width = _basicFontWidth * 45;
            Height = _baseHeight = _basicFontWidth * 22;
            // Centers the window horizontally within the left 78% of the primary screen. A
            // 1920-wide screen and a 630-wide window give Left = (1497.6 − 630) / 2 = 433.8.
            Left = ((SystemParameters.PrimaryScreenWidth * 0.78) - Width) / 2;
            Top = (SystemParameters.PrimaryScreenHeight - Height) / 2;

            _confirmClick += confirmClickEvent;
            if (closeClickEvent != null) _closeClick += closeClickEvent;
            _cartProduct = cartProduct;
            _saleConfig = saleConfig;

            // The model is built from the cart product and the config, so any sections already
            // enabled on this line show up as true flags. The counting below depends on that.
            MainPanel.DataContext = _saleProductModel = new SaleProductModel(cartProduct, saleConfig);

            VipNameTextBlock.Text = "客户:" + (vip == null ? "临时客户" : vip.VipName);

            if (cartProduct.Product.IsSaleByPackage == true)
            {
                // Products sold by package move the price caption and box to grid row 3.
                PriceTitle.SetValue(Grid.RowProperty, 3);
                ProductPriceTextBox.SetValue(Grid.RowProperty, 3);
            }
            
            // Each optional section takes half the width minus a margin, so two of them fit on one
            // row of BottomPanel.
            PeelGrid.Width = BasketGrid.Width = ExtraGrid.Width = (Width - 40) / 2 ;

            // Counts only the sections that start enabled. The checkbox handlers are attached
            // later, in Window_OnLoaded, so these initial states are not counted a second time.
            if (_saleProductModel.BasketFlag) _bottomCount++;
            if (_saleProductModel.ExtraFlag) _bottomCount++;
            if (_saleProductModel.PeelFlag) _bottomCount++;
            BottomPanel.Height = _basicFontWidth * (_bottomCount == 3 ? 2 : (_bottomCount > 0 ? 1 : 0)) * 4;
            Height = _baseHeight + BottomPanel.Height;

            // For a cart line with IsXsTh set, the basket section and the related captions are
            // relabelled. Otherwise the extra section takes its display name from
            // SaleWindow.Current.GetExtraName().
            if (cartProduct.IsXsTh)
            {
                BasketCheckBox.Content = "来筐";
                SyTyMoneyTitle.Text = "退押";
                SyTyMoneyTitle2.Text = "来筐";
                SyTyMoneyTitle3.Text = "填写来筐个数";
                SyTyMoneyTitle4.Text = "填写来筐单价";
            }
            else
            {
                var eName = SaleWindow.Current.GetExtraName();
                ExtraCheckBox.Content = eName;
                ExtraTextBlock.Text = eName + ":";
                ExtraCountTitle.Text = eName + "个数";
                ExtraPriceTitle.Text = eName + "单价";
            }
        }

        /// <summary>
        /// Validates in this order: price, package count, sale weight, extra, peel, basket, weight
        /// against tare, then the inventory prompts. Each failure shows an info message, focuses
        /// the offending box and returns before anything is written to the cart product. Both the
        /// Enter key and the price box's Enter lead here.
        /// </summary>
        private void Confirm_OnClick(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(_saleProductModel.ProductPriceAsString))
            {
                new MessageWindow("请填写价格！", false, false, this, MessageType.Info).ShowDialog(false, true);
                ProductPriceTextBox.Focus();
                return;
            }
            if (_saleProductModel.ProductPrice <= 0)
            {
                new MessageWindow("价格不能为0！", false, false, this, MessageType.Info).ShowDialog(false, true);
                ProductPriceTextBox.Focus();
                return;
            }
            // A count is required only for package-supplied products, and a weight only for
            // products sold by weight.
            if (_cartProduct.Product.IsSupplyByPackage == true)
            {
                if (string.IsNullOrWhiteSpace(_saleProductModel.ProductCountAsString))
                {
                    new MessageWindow("请填写件数！", false, false, this, MessageType.Info).ShowDialog(false, true);
                    ProductCountTextBox.Focus();
                    return;
                }
                if (_saleProductModel.ProductCount == 0)
                {
                    new MessageWindow("件数不能为0！", false, false, this, MessageType.Info).ShowDialog(false, true);
                    ProductCountTextBox.Focus();
                    return;
                }
            }
            if (_cartProduct.Product.IsSaleByWeight == true)
            {
                if (string.IsNullOrWhiteSpace(_saleProductModel.ProductWeightAsString))
                {
                    new MessageWindow("请填写过称重量！", false, false, this, MessageType.Info).ShowDialog(false, true);
                    ProductWeightTextBox.Focus();
                    return;
                }
                if (_saleProductModel.ProductWeight == 0)
                {
                    new MessageWindow("过称重量不能为0！", false, false, this, MessageType.Info).ShowDialog(false, true);
                    ProductWeightTextBox.Focus();
                    return;
                }
            }
            if (_saleProductModel.ExtraFlag)
            {
                if (string.IsNullOrWhiteSpace(_saleProductModel.ExtraCountAsString))
                {
                    new MessageWindow("请填写" + ExtraCheckBox.Content + "个数！", false, false, this, MessageType.Info).ShowDialog(false, true);
                    ExtraCountTextBox.Focus();
                    return;
                }
                if (_saleProductModel.ExtraCount == 0)
                {
                    new MessageWindow(ExtraCheckBox.Content + "个数不能为0！", false, false, this, MessageType.Info).ShowDialog(false, true);
                    ExtraCountTextBox.Focus();
                    return;
                }
                // Extra and peel require a non-zero unit value. The basket check further down only
                // requires its unit price to be filled in, so a zero basket price is accepted.
                if (string.IsNullOrWhiteSpace(_saleProductModel.ExtraPriceAsString))
                {
                    new MessageWindow("请填写" + ExtraCheckBox.Content + "单价！", false, false, this, MessageType.Info).ShowDialog(false, true);
                    ExtraPriceTextBox.Focus();
                    return;
                }
                if (_saleProductModel.ExtraPrice == 0)
                {
                    new MessageWindow(ExtraCheckBox.Content + "单价不能为0！", false, false, this, MessageType.Info).ShowDialog(false, true);
                    ExtraPriceTextBox.Focus();
                    return;
                }
            }
            if (_saleProductModel.PeelFlag)
            {
                if (string.IsNullOrWhiteSpace(_saleProductModel.PeelCountAsString))
                {
                    new MessageWindow("请填写去皮个数！", false, false, this, MessageType.Info).ShowDialog(false, true);
                    PeelCountTextBox.Focus();
                    return;
                }
                if (_saleProductModel.PeelCount == 0)
                {
                    new MessageWindow("去皮个数不能为0！", false, false, this, MessageType.Info).ShowDialog(false, true);
                    PeelCountTextBox.Focus();
                    return;
                }
                if (string.IsNullOrWhiteSpace(_saleProductModel.UnitPeelWeightAsString))
                {
                    new MessageWindow("请填写单个皮重！", false, false, this, MessageType.Info).ShowDialog(false, true);
                    UnitPeelWeightTextBox.Focus();
                    return;
                }
                if (_saleProductModel.UnitPeelWeight == 0)
                {
                    new MessageWindow("单个皮重不能为0！", false, false, this, MessageType.Info).ShowDialog(false, true);
                    UnitPeelWeightTextBox.Focus();
                    return;
                }
            }
            if (_saleProductModel.BasketFlag)
            {
                if (string.IsNullOrWhiteSpace(_saleProductModel.BasketCountAsString))
                {
                    new MessageWindow("请填写押筐个数！", false, false, this, MessageType.Info).ShowDialog(false, true);
                    BasketCountTextBox.Focus();
                    return;
                }
                if (_saleProductModel.BasketCount == 0)
                {
                    new MessageWindow("押筐个数不能为0！", false, false, this, MessageType.Info).ShowDialog(false, true);
                    BasketCountTextBox.Focus();
                    return;
                }
                if (string.IsNullOrWhiteSpace(_saleProductModel.UnitBasketPriceAsString))
                {
                    new MessageWindow("请填写押筐单价！", false, false, this, MessageType.Info).ShowDialog(false, true);
                    UnitBasketPriceTextBox.Focus();
                    return;
                }
            }
            // With peel enabled, the gross weight must exceed the peel weight so that the net
            // weight written at the end stays positive. For example, 50 gross with 4 peel stores
            // 46.
            if (_saleProductModel.PeelFlag && _saleProductModel.PeelWeight >= _saleProductModel.ProductWeight)
            {
                new MessageWindow("商品过称重量必须大于皮重！", false, false, this, MessageType.Info).ShowDialog(false, true);
                ProductWeightTextBox.Focus();
                return;
            }
            // Inventory checks are skipped entirely for IsXsTh lines. The minimum-stock prompt
            // runs unless negative stock is allowed without a prompt, and only when the product
            // has a non-zero minimum.
            if (!_cartProduct.IsXsTh)
            {
                if (!_saleConfig.AllowNegative || _saleConfig.NegativePrompt)
                {
                    if (_cartProduct.Product.MinInventoryCount != null && _cartProduct.Product.MinInventoryCount != 0)
                    {
                        var isContinue = true;
                        var minccount = _cartProduct.Product.MinInventoryCount.GetValueOrDefault();
                        if (_cartProduct.Product.IsSupplyByPackage != null && _cartProduct.Product.IsSupplyByPackage.GetValueOrDefault())
                        {
                            // Prompts only when this entry crosses the minimum. If stock was
                            // already below the minimum with the count previously selected on this
                            // line, there is no second prompt. Example: inventory 10, nothing
                            // selected, unpack 0, minimum 3 and a new count of 8 gives 10 − 8 − 0
                            // = 2 < 3, so the prompt appears.
                            if (!(_cartProduct.Product.InventoryCount -
                                  _cartProduct.Product.SelectedCount -
                                  _cartProduct.Product.CurrentUnpackCount < minccount) ||
                                _cartProduct.Product.SelectedCount +
                                _cartProduct.Product.CurrentUnpackCount == 0)
                            {
                                if (_cartProduct.Product.InventoryCount -
                                    _saleProductModel.ProductCount -
                                    _cartProduct.Product.CurrentUnpackCount < minccount)
                                {
                                    var messageWindow = new MessageWindow("商品[" + _cartProduct.Product.ProductName + "]小于库存设置下限" + _cartProduct.Product.MinInventoryCount + "  是否继续？", true, false, this, MessageType.Choice);
                                    // Only Cancel clears isContinue, so closing the choice dialog
                                    // any other way continues the sale.
                                    messageWindow.CancelButtonClick += () =>
                                    {
                                        isContinue = false;
                                    };
                                    messageWindow.ShowDialog(false, true);
                                }
                            }
                            if (!isContinue)
                            {
                                ProductCountTextBox.Focus();
                                return;
                            }
                        }
                        else if (_cartProduct.Product.IsSupplyByWeight != null && _cartProduct.Product.IsSupplyByWeight.GetValueOrDefault())
                        {
                            // Same crossing rule for weight-supplied products. For these,
                            // SelectedCount holds the weight stored by an earlier confirm (see the
                            // write-back below), which is why it is subtracted from
                            // InventoryWeight.
                            if (!(_cartProduct.Product.InventoryWeight -
                                  _cartProduct.Product.SelectedCount < minccount) ||
                                _cartProduct.Product.SelectedCount == 0)
                            {
                                if (_cartProduct.Product.InventoryWeight -
                                    _saleProductModel.ProductWeight < minccount)
                                {
                                    var messageWindow = new MessageWindow("商品[" + _cartProduct.Product.ProductName + "]小于库存设置下限" + _cartProduct.Product.MinInventoryCount + "  是否继续？", true, false, this, MessageType.Choice);
                                    messageWindow.CancelButtonClick += () =>
                                    {
                                        isContinue = false;
                                    };
                                    messageWindow.ShowDialog(false, true);
                                }
                            }
                            if (!isContinue)
                            {
                                ProductWeightTextBox.Focus();
                                return;
                            }
                        }
                    }
                }
                // When negative stock is allowed but prompted, the user is asked once per cart
                // line. IsNegativeConfirmed is stored on the cart product, so later edits to the
                // same line skip the question.
                if (_saleConfig.AllowNegative && _saleConfig.NegativePrompt)
                {
                    if (_cartProduct.Product.IsSupplyByPackage != null && _cartProduct.Product.IsSupplyByPackage.GetValueOrDefault())
                    {
                        if (!_cartProduct.IsNegativeConfirmed)
                        {
                            // Available package stock is inventory minus the unpacked count.
                            // Inventory 5, unpack 1 and count 7 compares 7 > 4 and asks.
                            if (_saleProductModel.ProductCount > (_cartProduct.Product.InventoryCount.GetValueOrDefault() - _cartProduct.Product.CurrentUnpackCount))
                            {
                                var isConfirmed = false;
                                var messageWindow = new MessageWindow("账面库存不足 是否继续？", true, false, this, MessageType.Choice);
                                // Unlike the minimum-stock prompt, this one continues only on an
                                // explicit Confirm. Any other way of closing it returns to the
                                // count box.
                                messageWindow.ConfirmButtonClick += () =>
                                {
                                    isConfirmed = true;
                                };
                                messageWindow.ShowDialog(false, true);
                                if (!isConfirmed)
                                {
                                    // The caret is moved to the end of the text before focusing,
                                    // so the user can edit the count directly.
                                    ProductCountTextBox.SelectionStart = ProductCountTextBox.Text.Length;
                                    ProductCountTextBox.Focus();
                                    return;
                                }
                                _cartProduct.IsNegativeConfirmed = true;
                            }
                        }
                    }
                    else
                    {
                        if (!_cartProduct.IsNegativeConfirmed)
                        {
                            if (_saleProductModel.ProductWeight > _cartProduct.Product.InventoryWeight.GetValueOrDefault())
                            {
                                var isConfirmed = false;
                                var messageWindow = new MessageWindow("账面库存不足 是否继续？", true, false, this, MessageType.Choice);
                                messageWindow.ConfirmButtonClick += () =>
                                {
                                    isConfirmed = true;
                                };
                                messageWindow.ShowDialog(false, true);
                                if (!isConfirmed)
                                {
                                    ProductWeightTextBox.SelectionStart = ProductWeightTextBox.Text.Length;
                                    ProductWeightTextBox.Focus();
                                    return;
                                }
                                _cartProduct.IsNegativeConfirmed = true;
                            }
                        }
                    }
                }
            }
            _cartProduct.Price = _saleProductModel.ProductPrice;
            _cartProduct.Count = _saleProductModel.ProductCount;
            // The cart stores the net weight, which is the scale weight minus the peel weight.
            _cartProduct.Weight = _saleProductModel.ProductWeight - _saleProductModel.PeelWeight;

            _cartProduct.EnableBasket = _saleProductModel.BasketFlag;
            // Disabled sections keep their unit price or weight but get zero count and money, so
            // they add nothing to the line.
            _cartProduct.BasketCount = _cartProduct.EnableBasket ? _saleProductModel.BasketCount : 0;
            _cartProduct.UnitBasketPrice = _saleProductModel.UnitBasketPrice;
            _cartProduct.BasketMoney = _cartProduct.EnableBasket ? _saleProductModel.BasketMoney : 0;

            _cartProduct.EnableExtra = _saleProductModel.ExtraFlag;
            _cartProduct.ExtraCount = _saleProductModel.ExtraFlag ? _saleProductModel.ExtraCount : 0;
            _cartProduct.ExtraPrice = _saleProductModel.ExtraPrice;
            _cartProduct.ExtraMoney = _saleProductModel.ExtraFlag ? _saleProductModel.ExtraMoney : 0;

            _cartProduct.EnablePeel = _saleProductModel.PeelFlag;
            _cartProduct.PeelCount = _cartProduct.EnablePeel ? _saleProductModel.PeelCount : 0;
            _cartProduct.UnitPeelWeight = _saleProductModel.UnitPeelWeight;
            _cartProduct.PeelWeight = _cartProduct.EnablePeel ? _saleProductModel.PeelWeight : 0;

            // SelectedCount records what this line takes from stock: a count for package supply
            // and a weight for weight supply. It is negated for IsXsTh lines. The inventory checks
            // above read it on the next edit.
            if (_cartProduct.Product.IsSupplyByPackage == true)
            {
                _cartProduct.Product.SelectedCount = _cartProduct.IsXsTh ? -_saleProductModel.ProductCount : _saleProductModel.ProductCount;
            }
            else if (_cartProduct.Product.IsSupplyByWeight == true)
            {
                _cartProduct.Product.SelectedCount = _cartProduct.IsXsTh ? -_saleProductModel.ProductWeight : _saleProductModel.ProductWeight;
            }
            
            if (_confirmClick != null)
            {
                _confirmClick(_cartProduct);
            }
            
            // Called only after the callback has run, so the callback sees the window still open
            // and its shade still in place.
            DoClose();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        /// <summary>
        /// Assumes the chain set up by ShowDialog, where Owner is the shade window and Owner.Owner
        /// is the original window. That window is activated first, then this dialog and the shade
        /// are closed, and the optional close callback runs last.
        /// </summary>
        private void DoClose()
        {
            if (Owner.Owner != null) Owner.Owner.Activate();
            Close();
            Owner.Close();
            if (_closeClick != null) _closeClick();
        }

        /// <summary>
        /// Hides the base ShowDialog. The shade is shown over the caller's window and becomes this
        /// dialog's owner, so that DoClose and SalePriceSettingWindow can reach the original window
        /// through Owner.Owner.
        /// </summary>
        public new void ShowDialog()
        {
            _shadeWindow = new ShadeWindow
            {
                Owner = Owner
            };
            _shadeWindow.Show();
            Owner = _shadeWindow;
            base.ShowDialog();
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {

        }

        /// <summary>
        /// Marks the query handled while CanExecute keeps its default of false, so the bound
        /// command reports that it cannot run.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Lets the user move the borderless dialog by dragging its header.
        /// </summary>
        private void HeaderGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Reads the live key state through Keyboard.IsKeyDown, not e.Key. Enter confirms and
        /// Escape closes without saving.
        /// </summary>
        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Return))
            {
                Confirm_OnClick(null, null);
            }
            else if (Keyboard.IsKeyDown(Key.Escape))
            {
                DoClose();
            }
        }

        /// <summary>
        /// Attaches the checkbox handlers only after the constructor has counted the sections that
        /// start enabled, which keeps _bottomCount in step.
        /// </summary>
        private void Window_OnLoaded(object sender, RoutedEventArgs e)
        {
            ProductCountTextBox.Focus();


            PeelCheckBox.Checked += EnableFunc_OnChecked;
            PeelCheckBox.Unchecked += EnableFunc_OnUnChecked;

            BasketCheckBox.Checked += EnableFunc_OnChecked;
            BasketCheckBox.Unchecked += EnableFunc_OnUnChecked;

            ExtraCheckBox.Checked += EnableFunc_OnChecked;
            ExtraCheckBox.Unchecked += EnableFunc_OnUnChecked;

            // Live stock clamping runs only when negative stock is forbidden and the line is not
            // IsXsTh. Package-supplied products watch the count box and all others watch the
            // weight box.
            if (!_saleConfig.AllowNegative && !_cartProduct.IsXsTh)
            {
                if (_cartProduct.Product.IsSupplyByPackage == true)
                {
                    ProductCountTextBox.TextChanged += ProductCountTextBox_OnTextChanged;
                }
                else
                {
                    ProductWeightTextBox.TextChanged += ProductWeightTextBox_OnTextChanged;
                }
            }
        }

        /// <summary>
        /// Enter moves focus from count to weight (when visible), from weight to price, and from
        /// price to confirm. Setting Handled keeps the bubbling key event from also reaching
        /// Window_OnKeyDown, which would otherwise confirm right away.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Return))
            {
                if (Equals(sender, ProductCountTextBox))
                {
                    if (ProductWeightTextBox.IsVisible) ProductWeightTextBox.Focus();
                    else
                    {
                        ProductPriceTextBox.Focus();
                    }
                }
                else if (Equals(sender, ProductWeightTextBox))
                {
                    ProductPriceTextBox.Focus();
                }
                else if (Equals(sender, ProductPriceTextBox))
                {
                    Confirm_OnClick(null, null);
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// Refused for IsXsTh lines, when the config disallows price resets, and without the
        /// ProductPriceEdit permission. The settings window is created with the original window as
        /// its owner before DoClose runs, because DoClose closes the shade that currently owns this
        /// dialog.
        /// </summary>
        private void SalePriceSetting_OnClick(object sender, RoutedEventArgs e)
        {
            if (_cartProduct.IsXsTh)
            {
                new MessageWindow("请至销售模式操作！", false, false, this, MessageType.Info).ShowDialog(false, true);
                return;
            }
            if (!_saleConfig.AllowResetPrice)
            {
                new MessageWindow("请先完成当前销售操作！", false, false, this, MessageType.Info).ShowDialog(false, true);
                return;
            }
            if (!PermissionEnum.Check(PermissionEnum.ProductPriceEdit, this, true)) return;

            var salePriceSettingWindow = new SalePriceSettingWindow(Owner.Owner, _cartProduct.Product, false);
            DoClose();
            salePriceSettingWindow.ShowDialog();
        }

        private void ProductCountTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            CheckInventory();
        }

        private void ProductWeightTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            CheckInventory();
        }

        /// <summary>
        /// Clamps an over-large entry to the available stock and shows a message. Returns false
        /// when a value was clamped and true otherwise, including for IsXsTh lines.
        /// </summary>
        private bool CheckInventory()
        {
            if (_cartProduct.IsXsTh) return true;

            if (!_saleConfig.AllowNegative && _saleProductModel.ProductCount > 0)
            {
                if (_cartProduct.Product.IsSupplyByPackage == true)
                {
                    if (_saleProductModel.ProductCount > (_cartProduct.Product.InventoryCount.GetValueOrDefault() - _cartProduct.Product.CurrentUnpackCount))
                    {
                        // The handler is detached while the message is shown and the value is
                        // reset. This way any TextChanged raised by the reset does not run this
                        // check again, and it is reattached afterwards.
                        ProductCountTextBox.TextChanged -= ProductCountTextBox_OnTextChanged;
                        new MessageWindow("账面库存已不足！", false, false, this, MessageType.Info).ShowDialog(false, true);
                        // When available stock is already negative, the count is reset to 0
                        // instead. Otherwise it is set to the stock formatted with up to two
                        // decimals. With inventory 5 and unpack 1, an entry of 7 becomes "4".
                        if ((_cartProduct.Product.InventoryCount.GetValueOrDefault() - _cartProduct.Product.CurrentUnpackCount) < 0)
                        {
                            _saleProductModel.ProductCountAsString = "0";
                        }
                        else
                        {

                            _saleProductModel.ProductCountAsString = MathCalculateUtil.ToString(
                                _cartProduct.Product.InventoryCount.GetValueOrDefault() - _cartProduct.Product.CurrentUnpackCount, "0.##"
                                );
                        }
                        ProductCountTextBox.Focus();
                        ProductCountTextBox.SelectionStart = ProductCountTextBox.Text.Length;
                        ProductCountTextBox.TextChanged += ProductCountTextBox_OnTextChanged;
                        return false;
                    }
                }
            }
            if (!_saleConfig.AllowNegative && _saleProductModel.ProductWeight > 0)
            {
                if (_cartProduct.Product.IsSupplyByWeight == true)
                {
                    // The weight case compares against InventoryWeight alone, with no unpack
                    // adjustment, and also clamps at 0 when inventory is negative.
                    if (_saleProductModel.ProductWeight > _cartProduct.Product.InventoryWeight.GetValueOrDefault())
                    {
                        ProductWeightTextBox.TextChanged -= ProductWeightTextBox_OnTextChanged;
                        new MessageWindow("账面库存已不足！", false, false, this, MessageType.Info).ShowDialog(false, true);
                        if (_cartProduct.Product.InventoryWeight.GetValueOrDefault() < 0)
                        {
                            _saleProductModel.ProductWeightAsString = "0";
                        }
                        else
                        {
                            _saleProductModel.ProductWeightAsString = MathCalculateUtil.ToString(
                                _cartProduct.Product.InventoryWeight.GetValueOrDefault(), "0.##"
                                );
                        }
                        ProductWeightTextBox.Focus();
                        ProductWeightTextBox.SelectionStart = ProductWeightTextBox.Text.Length;
                        ProductWeightTextBox.TextChanged += ProductWeightTextBox_OnTextChanged;
                        return false;
                    }
                }
            }
            return true;
        }

        private void UnpackBtn_OnClick(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// The checkbox Tag selects the section: "1" is extra, "2" is peel and "3" is basket. When
        /// a product count has been entered, the section's count is set to that count converted
        /// with Convert.ToInt32, so 3 products give 3 extras, peels or baskets.
        /// </summary>
        private void EnableFunc_OnChecked(object sender, RoutedEventArgs e)
        {
            var checkBox = sender as CheckBox;
            if (checkBox == null) return;

            var type = checkBox.Tag.ToString();
            if (type == "1")
            {
                _saleProductModel.ExtraFlag = true;
                if (string.IsNullOrWhiteSpace(_saleProductModel.ProductCountAsString))
                {
                    if (string.IsNullOrWhiteSpace(_saleProductModel.ExtraCountAsString))
                    {
                        _saleProductModel.ExtraCountAsString = "";
                    }
                }
                else
                {
                    var pCount = Convert.ToInt32(_saleProductModel.ProductCount);
                    if (_saleProductModel.ExtraCount != pCount)
                    {
                        _saleProductModel.ExtraCountAsString = Convert.ToString(pCount);
                    }
                }
            }
            else if (type == "2")
            {
                _saleProductModel.PeelFlag = true;
                if (string.IsNullOrWhiteSpace(_saleProductModel.ProductCountAsString))
                {
                    if (string.IsNullOrWhiteSpace(_saleProductModel.PeelCountAsString))
                    {
                        _saleProductModel.PeelCountAsString = "";
                    }
                }
                else
                {
                    var pCount = Convert.ToInt32(_saleProductModel.ProductCount);
                    if (_saleProductModel.PeelCount != pCount)
                    {
                        _saleProductModel.PeelCountAsString = Convert.ToString(pCount);
                    }
                }
            }
            else if (type == "3")
            {
                _saleProductModel.BasketFlag = true;
                if (string.IsNullOrWhiteSpace(_saleProductModel.ProductCountAsString))
                {
                    if (string.IsNullOrWhiteSpace(_saleProductModel.BasketCountAsString))
                    {
                        _saleProductModel.BasketCountAsString = "";
                    }
                }
                else
                {
                    var pCount = Convert.ToInt32(_saleProductModel.ProductCount);
                    if (_saleProductModel.BasketCount != pCount)
                    {
                        _saleProductModel.BasketCountAsString = Convert.ToString(pCount);
                    }
                }
            }

            // Adding a section changes the bottom layout. For example, going from 2 to 3 sections
            // with a font unit of 14 grows the panel from 56 to 112, and the window from 364 to
            // 420.
            _bottomCount++;
            BottomPanel.Height = _basicFontWidth * (_bottomCount == 3 ? 2 : (_bottomCount > 0 ? 1 : 0)) * 4;
            Height = _baseHeight + BottomPanel.Height;
        }

        /// <summary>
        /// Clears the matching flag. Peel also resets its count to "0", while extra and basket keep
        /// their counts. Those counts are zeroed only in the cart when the dialog is confirmed.
        /// </summary>
        private void EnableFunc_OnUnChecked(object sender, RoutedEventArgs e)
        {
            var checkBox = sender as CheckBox;
            if (checkBox == null) return;
            var type = checkBox.Tag.ToString();
            if (type == "1")
            {
                _saleProductModel.ExtraFlag = false;
            }
            else if (type == "2")
            {
                _saleProductModel.PeelFlag = false;
                _saleProductModel.PeelCountAsString = "0";
            }
            else if (type == "3")
            {
                _saleProductModel.BasketFlag = false;
            }

            // This mirrors the increment in EnableFunc_OnChecked. Because both handlers are
            // attached only in Window_OnLoaded, every decrement pairs with a section that was
            // already counted.
            _bottomCount--;
            BottomPanel.Height = _basicFontWidth * (_bottomCount == 3 ? 2 : (_bottomCount > 0 ? 1 : 0)) * 4;
            Height = _baseHeight + BottomPanel.Height;
        }

        /// <summary>
        /// Skips the model's doubling call when no weight has been entered.
        /// </summary>
        private void Double_OnClick(object sender, RoutedEventArgs e)
        {
            if (_saleProductModel.ProductWeight != 0) _saleProductModel.ProductWeightMulti2();
        }
    }
}
