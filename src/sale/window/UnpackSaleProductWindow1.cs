/*
 * Edits the price and the small-unit count or weight of a cart product sold by opening packs, and
 * keeps a live label of whole pieces and loose stock left. The constructor caches the product's
 * inventory figures through SetCount. Each change to the count box runs CheckInventory, which
 * works out how many packs must be opened, rewrites the label, and clamps the count when negative
 * stock is not allowed. Confirming validates the entries and may ask about the stock floor or
 * going below book stock. It then writes the results back onto the cart product, invokes the
 * confirm callback and closes. Opening through the custom ShowDialog puts a shade window between
 * the owner and this window, and closing removes both.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using BririRia.common.utils;
using BririRia.confirm.window;
using BririRia.customize;
using BririRia.main.window;
using BririRia.product.model;
using BririRia.sale.model;
using BririRia.tenant.model;

namespace BririRia.sale.window
{
    public partial class UnpackSaleProductWindow1
    {
        //确认订金金额
        private readonly SaleProductWindow.ConfirmClickEvent _confirmClick;
        /// <summary>
        /// Optional callback run after every close, whether the entry was confirmed or cancelled.
        /// </summary>
        private readonly SaleProductWindow.CloseClickEvent _closeClick;

        /// <summary>
        /// Bound model holding the price and count text; it is the DataContext of MainGrid.
        /// </summary>
        private readonly UnpackSaleProductModel _saleProductModel;

        /// <summary>
        /// Cart line edited in place; Confirm writes price, count and unpack figures straight onto
        /// it and its Product.
        /// </summary>
        private readonly CartProduct _cartProduct;

        public bool AllowNegative { get; private set; }

        private readonly bool _negativePrompt;

        private ShadeWindow _shadeWindow;

        /// <summary>
        /// Snapshot values filled by SetCount and updated by CheckInventory; _currentUnpackCount is
        /// the number of whole pieces this entry opens.
        /// </summary>
        private decimal _selectedCount;
        private decimal _currentUnpackCount;
        /// <summary>
        /// Label text for whole pieces left after selected and opened pieces are taken out.
        /// </summary>
        private string _displayCount = "0";
        /// <summary>
        /// Loose units left after this sale, kept as formatted text and parsed back to decimal in
        /// Confirm.
        /// </summary>
        private string _remainUnpackInventory = "0";
        private decimal _inventoryCount;
        private decimal _unpackInventory;

        public UnpackSaleProductWindow1(Window owner, CartProduct cartProduct, bool allowSaleWhenNegative,
            bool negativePrompt,
            SaleProductWindow.ConfirmClickEvent confirmClickEvent, SaleProductWindow.CloseClickEvent closeClickEvent)
        {
            // The confirm callback, owner and cart product are required; the close callback may be
            // null.
            if (confirmClickEvent == null || owner == null || cartProduct == null)
            {
                throw new Exception("缺少必要的参数！");
            }
            InitializeComponent();
            Owner = owner;
            // The window is sized in multiples of the app's base font size, and Left centres it
            // within the left 78% of the primary screen width.
            double baseSize = (double)Application.Current.Resources["BasicFontSize"];
            Width = baseSize * 45;
            Height = baseSize * 22;
            Left = (SystemParameters.PrimaryScreenWidth * 0.78 - Width) / 2;
            Top = (SystemParameters.PrimaryScreenHeight - Height) / 2;
            _confirmClick += confirmClickEvent;
            if (closeClickEvent != null)
            {
                _closeClick += closeClickEvent;
            }
            _cartProduct = cartProduct;
            _negativePrompt = negativePrompt;
            AllowNegative = allowSaleWhenNegative;
            // SetCount runs after _cartProduct is assigned because it reads that field.
            MainGrid.DataContext = _saleProductModel = new UnpackSaleProductModel(cartProduct);
            SetCount(cartProduct);
        }

        private void Confirm_OnClick(object sender, RoutedEventArgs e)
        {
            // Checks run in order, and each failure shows a message, focuses the offending box and
            // returns without saving: empty price, non-positive price, empty count, zero count.
            if (string.IsNullOrWhiteSpace(_saleProductModel.ProductPriceAsString))
            {
                new MessageWindow("请填写价格！", false, false, this, MessageType.Info).ShowDialog(
                    showWaiting: false, selfAsOwner: true);
                ProductPriceTextBox.Focus();
                return;
            }
            if (_saleProductModel.ProductPrice <= 0)
            {
                new MessageWindow("价格不能为0！", false, false, this, MessageType.Info).ShowDialog(
                    showWaiting: false, selfAsOwner: true);
                ProductPriceTextBox.Focus();
                return;
            }
            if (string.IsNullOrWhiteSpace(_saleProductModel.ProductCountAsString))
            {
                string msg = "请填写小件件数！";
                // In CX unpack mode the count box holds a weight, so the messages say weight
                // instead of small pieces.
                if (_cartProduct.Product.UnpackMode == (int)ProductUnpackModeEnum.CX)
                {
                    msg = "请填写重量！";
                }
                new MessageWindow(msg, false, false, this, MessageType.Info).ShowDialog(
                    showWaiting: false, selfAsOwner: true);
                ProductCountTextBox.Focus();
                return;
            }
            if (_saleProductModel.ProductCount == 0)
            {
                string msg = "小件件数不能为0！";
                if (_cartProduct.Product.UnpackMode == (int)ProductUnpackModeEnum.CX)
                {
                    msg = "重量不能为0！";
                }
                new MessageWindow(msg, false, false, this, MessageType.Info).ShowDialog(
                    showWaiting: false, selfAsOwner: true);
                ProductCountTextBox.Focus();
                return;
            }
            // When IsXsTh is set, every stock check is skipped and no pieces are recorded as
            // opened.
            if (!_cartProduct.IsXsTh)
            {
                // The stock-floor check runs when negative stock is forbidden or when the user
                // wants to be prompted.
                if (!AllowNegative || _negativePrompt)
                {
                    #region 提交后实际可开包数小于0 判断
                    {
                        // A floor of 0, or none set, skips the check entirely.
                        int minInventory = _cartProduct.Product.MinInventoryCount ?? 0;
                        bool isContinue = true;
                        if (minInventory != 0)
                        {
                            // The prompt is skipped only when stock left after the product's
                            // stored selection and unpack count is already under the floor while
                            // something is selected or unpacked; otherwise the inner test uses
                            // this window's pending pack count.
                            if (!(((_cartProduct.Product.InventoryCount - _cartProduct.Product.SelectedCount) -
                                  (_cartProduct.Product.CurrentUnpackCount) < minInventory) &&
                                 (_cartProduct.Product.SelectedCount +
                                  _cartProduct.Product.CurrentUnpackCount != 0)))
                            {
                                if (((_cartProduct.Product.InventoryCount - _cartProduct.Product.SelectedCount) -
                                     (_currentUnpackCount) < minInventory))
                                {
                                    var message =
                                        new MessageWindow(
                                            $"商品[{_cartProduct.Product.ProductName}]小于库存设置下限{minInventory}  是否继续？",
                                            true, false, this,
                                            MessageType.Choice);
                                    // A cancel click clears isContinue, which returns focus to the
                                    // count box instead of saving.
                                    message.CancelButtonClick += () =>
                                    {
                                        isContinue = false;
                                    };//取消按钮点击事件，这里是返回继续
                                    message.ShowDialog(showWaiting: false, selfAsOwner: true);
                                }
                            }
                            if (!isContinue)
                            {
                                ProductCountTextBox.Focus();
                                return;
                            }
                        }
                    }
                    #endregion
                }
                if (AllowNegative)
                {
                    if (_negativePrompt)
                    {
                        // Largest quantity available without going negative: pack size times the
                        // whole pieces not yet selected, plus loose stock. For example, pack size
                        // 10, inventory 5, selected 2 and loose 4 give 34.
                        decimal maxCount = (_cartProduct.Product.UnpackSpec ?? 0) * (_inventoryCount - _selectedCount) + _unpackInventory;
                        //账面为负 且用户设置提示
                        if (!_cartProduct.IsNegativeConfirmed && _saleProductModel.ProductCount > maxCount)
                        {
                            // isConfirmed starts false, so only the confirm button's handler lets
                            // saving go on; the answer is kept on the cart line so later edits of
                            // it do not ask again.
                            bool isConfirmed = false;
                            var message = new MessageWindow("账面库存不足 是否继续？", true, false, this, MessageType.Choice);
                            message.ConfirmButtonClick += () =>
                            {
                                isConfirmed = true;
                            };
                            message.ShowDialog(showWaiting: false, selfAsOwner: true);
                            if (!isConfirmed)
                            {
                                ProductCountTextBox.SelectionStart = ProductCountTextBox.Text.Length;
                                ProductCountTextBox.Focus();
                                return;
                            }
                            _cartProduct.IsNegativeConfirmed = true;
                        }
                    }
                }
            }
            //设置价格数量
            _cartProduct.Price = _saleProductModel.ProductPrice;
            _cartProduct.Count = _saleProductModel.ProductCount;
            // Pieces opened by this entry come from the last CheckInventory run.
            _cartProduct.Product.CurrentUnpackCount = _cartProduct.IsXsTh ? 0 : _currentUnpackCount;
            _cartProduct.Product.RemainUnpackInventory = Convert.ToDecimal(_remainUnpackInventory);

            _cartProduct.IsUnpack = true;//这里设置确认开包单 直接返回true 防止显示的剩余开包库存为负 也可以直接可开包库存剩余0
            //因为可能会出现剩余开包数小于0的情况(根绝使用情况 1允许无库存情况下销售且有开包库存时候 2 第一次购买需要开包时进入到开包界面)
            _confirmClick?.Invoke(_cartProduct);

            // The callback runs before closing, while the cart product still holds the new values.
            DoClose();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        private void DoClose()
        {
            // After the custom ShowDialog, Owner is the shade window and its owner is the original
            // window, which is activated before both are closed.
            var widow = Owner.Owner;
            widow?.Activate();
            Close();
            Owner.Close();
            _closeClick?.Invoke();
        }

        /// <summary>
        /// The shade window is owned by the original owner, and this window is re-owned by the
        /// shade, so the shade sits between them while the dialog is open.
        /// </summary>
        public void ShowDialog()
        {
            _shadeWindow = new ShadeWindow { Owner = Owner };
            _shadeWindow.Show();
            Owner = _shadeWindow;
            base.ShowDialog();
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {

        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Handles the query without setting CanExecute, which defaults to false.
            e.Handled = true;
        }

        private void HeaderGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Enter))
            {
                // Enter confirms and Escape closes from anywhere in the window; the click handler
                // ignores its arguments, so nulls are passed.
                Confirm_OnClick(null,null);
            }
            else if (Keyboard.IsKeyDown(Key.Escape))
            {
                DoClose();
            }
        }

        private void Window_OnLoaded(object sender, RoutedEventArgs e)
        {
            ProductCountTextBox.Focus();
            // The count handler is attached here rather than in the constructor, so stock checking
            // starts only once the window has loaded.
            ProductCountTextBox.TextChanged += ProductCountTextBox_OnTextChanged;
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Enter))
            {
                if (Equals(sender, ProductPriceTextBox))
                {
                    // Enter in the price box tries to confirm; Enter in the count box moves to the
                    // price box.
                    Confirm_OnClick(null, null);
                    ProductCountTextBox.Focus();
                }
                else if (Equals(sender, ProductCountTextBox))
                {
                    ProductPriceTextBox.Focus();
                }
                // Marking the key handled stops it bubbling up to the window's key handler, which
                // would otherwise confirm a second time.
                e.Handled = true;
            }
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
        /// 设置库存显示
        /// </summary>
        /// <param name="cartProduct"></param>
        private void SetCount(CartProduct cartProduct)
        {
            // Inventory and loose stock default to 0 when the product has none recorded; the label
            // starts at inventory minus selected minus opened pieces.
            _inventoryCount = _cartProduct.Product.InventoryCount ?? 0;
            _currentUnpackCount = cartProduct.Product.CurrentUnpackCount;
            _selectedCount = cartProduct.Product.SelectedCount;
            _displayCount = MathCalculateUtil.ToString(_inventoryCount - _selectedCount - _currentUnpackCount, "0.##");
            _unpackInventory = (cartProduct.Product.UnpackInventory ?? 0);
            _remainUnpackInventory = MathCalculateUtil.ToString(cartProduct.Product.RemainUnpackInventory, "0.##");
        }
        /// <summary>
        /// 检验库存合理性
        /// </summary>
        /// <returns></returns>
        private bool CheckInventory()
        {
            decimal maxCount;
            // When IsXsTh is set, the count is added to loose stock rather than taken from it, and
            // nothing is clamped.
            if (_cartProduct.IsXsTh)
            {
                _remainUnpackInventory = MathCalculateUtil.ToString(_unpackInventory + _saleProductModel.ProductCount, "0.##");
                // The unit shown is small pieces in KB mode and the tenant's weight unit
                // otherwise.
                ProductInventoryTextBox.Text = "库存:" + _displayCount + "件(" + _remainUnpackInventory + (_cartProduct.Product.UnpackMode == (int)ProductUnpackModeEnum.KB && _cartProduct.Product.UnpackMode != null ? "小件" : TenantConfig.GetProductWeightUnit()) + ")";
                return true;
            }
            //最大可开包数量！
            maxCount = (_cartProduct.Product.UnpackSpec ?? 0) * (_inventoryCount - _selectedCount) + _unpackInventory;
            // Past the limit with negative stock forbidden, the count is clamped. With the example
            // limit of 34, typing 40 becomes 34 and all 3 free pieces are opened.
            if (_saleProductModel.ProductCount > maxCount && !AllowNegative)
            {
                // The handler is detached while the count is rewritten, so the rewrite cannot
                // start another check and a second message.
                ProductCountTextBox.TextChanged -= ProductCountTextBox_OnTextChanged;
                new MessageWindow("账面库存已不足！", false, false, this, MessageType.Info).ShowDialog(
                    showWaiting: false, selfAsOwner: true);
                if (maxCount <= 0)
                {
                    // With nothing available, the count resets to 0 and SetCount restores the
                    // snapshot from the cart product, discarding values from earlier keystrokes.
                    _saleProductModel.ProductCountAsString = "0";
                    SetCount(_cartProduct);
                    ProductInventoryTextBox.Text = "库存:" + _displayCount + "件(" + _remainUnpackInventory + (_cartProduct.Product.UnpackMode == (int)ProductUnpackModeEnum.KB && _cartProduct.Product.UnpackMode != null ? "小件" : TenantConfig.GetProductWeightUnit()) + ")";
                }
                else
                {
                    _saleProductModel.ProductCountAsString = MathCalculateUtil.ToString(maxCount, "0.##");
                    // Clamping to the maximum opens every free whole piece and leaves no loose
                    // stock.
                    _currentUnpackCount = _inventoryCount - _selectedCount;
                    _displayCount = "0";
                    _remainUnpackInventory = "0";
                    ProductInventoryTextBox.Text = "库存:" + _displayCount + "件(" + _remainUnpackInventory + (_cartProduct.Product.UnpackMode == (int)ProductUnpackModeEnum.KB && _cartProduct.Product.UnpackMode != null ? "小件" : TenantConfig.GetProductWeightUnit()) + ")";
                }
                ProductCountTextBox.Focus();
                ProductCountTextBox.SelectionStart = ProductCountTextBox.Text.Length;
                ProductCountTextBox.TextChanged += ProductCountTextBox_OnTextChanged;
                return false;
            }
            //入库件数
            decimal mainCount = _saleProductModel.ProductCount - (_cartProduct.Product.UnpackInventory ?? 0);
            if (mainCount > 0)
            {
                // Packs are opened whole, so the shortfall is rounded up. With pack size 10, loose
                // 4 and a count of 15, the shortfall is 11 and 2 packs open, leaving 20 + 4 − 15 =
                // 9 loose.
                var count = Math.Ceiling(mainCount / (_cartProduct.Product.UnpackSpec ?? 0));
                _currentUnpackCount = count;
                _displayCount = MathCalculateUtil.ToString((_cartProduct.Product.InventoryCount ?? 0) - _selectedCount - _currentUnpackCount, "0.##");
                _remainUnpackInventory = MathCalculateUtil.ToString((_cartProduct.Product.UnpackSpec ?? 0) * count + (_cartProduct.Product.UnpackInventory ?? 0) - _saleProductModel.ProductCount, "0.##");
                ProductInventoryTextBox.Text = "库存:" + _displayCount + "件(" + _remainUnpackInventory + (_cartProduct.Product.UnpackMode == (int)ProductUnpackModeEnum.KB && _cartProduct.Product.UnpackMode != null ? "小件" : TenantConfig.GetProductWeightUnit()) + ")";
            }
            else
            {
                // Loose stock covers the whole count, so no packs are opened. Whole pieces shown
                // are inventory minus 0 opened, without subtracting the selected count.
                _currentUnpackCount = 0;
                _displayCount = MathCalculateUtil.ToString((_cartProduct.Product.InventoryCount ?? 0) - _currentUnpackCount, "0.##");
                _remainUnpackInventory = MathCalculateUtil.ToString(_unpackInventory - _saleProductModel.ProductCount, "0.##");
                ProductInventoryTextBox.Text = "库存:" + _displayCount + "件(" + _remainUnpackInventory + (_cartProduct.Product.UnpackMode == (int)ProductUnpackModeEnum.KB && _cartProduct.Product.UnpackMode != null ? "小件" : TenantConfig.GetProductWeightUnit()) + ")";
            }
            return true;
        }
        private void UnpackBtn_OnClick(object sender, RoutedEventArgs e)
        {
        }
    }
}
