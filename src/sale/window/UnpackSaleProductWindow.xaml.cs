/*
 * Sells part of a packed product in small pieces or by weight. The constructor loads the cart
 * product's stock into fields through SetCount and binds an UnpackSaleProductModel to the grid.
 * After that, each edit of the count runs CheckInventory, which works out how many whole packs
 * must be opened and what stock would remain. Confirm_OnClick validates price and count, may ask
 * about the minimum-stock limit or a stock shortfall, then writes price, count, opened packs and
 * remaining small pieces back onto the same CartProduct and hands it to the confirm callback. The
 * window is opened through its own ShowDialog, which puts a ShadeWindow between it and its owner,
 * and DoClose relies on that layering.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BririRia.common.utils;
using BririRia.confirm.window;
using BririRia.customize;
using BririRia.main.window;
using BririRia.product.model;
using BririRia.sale.model;
using BririRia.tenant.model;
using BririRia.vip.model;

namespace BririRia.sale.window
{
    /// <summary>
    /// UnpackSaleProductWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UnpackSaleProductWindow : Window
    {
        /// <summary>
        /// 允许不足库存的销售
        /// </summary>
        public bool AllowNegative { get; private set; }

        /// <summary>
        /// Confirm receives the updated CartProduct. Close is optional and runs after the windows
        /// have closed.
        /// </summary>
        private readonly SaleProductWindow.ConfirmClickEvent _confirmClick;
        private readonly SaleProductWindow.CloseClickEvent _closeClick;
        private readonly UnpackSaleProductModel _saleProductModel;
        private readonly CartProduct _cartProduct;
        /// <summary>
        /// Set together with AllowNegative, this decides whether the minimum-stock and shortage
        /// prompts appear in Confirm_OnClick.
        /// </summary>
        private readonly bool _negativePrompt;

        /// <summary>
        /// Created in ShowDialog and made this window's Owner, so Owner means the shade after that
        /// point.
        /// </summary>
        private ShadeWindow _shadeWindow;

        //选取数
        private decimal _selectedCount;

        //当前拆零库存
        private decimal _currentUnpackCount;

        //原库存数
        private decimal _inventoryCount;

        //原拆零库存
        private decimal _unpackInventory;

        //展示库存数
        private string _displayCount = "0";

        //展示拆零库存
        private string _remainUnpackInventory = "0";

        /// <summary>
        /// Throws when the confirm callback, owner or cart product is null. A null vip only changes
        /// the customer label to a temporary customer.
        /// </summary>
        public UnpackSaleProductWindow(Window owner, Vip vip, CartProduct cartProduct, bool allowSaleWhenNegative, bool negativePrompt, SaleProductWindow.ConfirmClickEvent confirmClickEvent, SaleProductWindow.CloseClickEvent closeClickEvent = null)
        {
            if (confirmClickEvent == null || owner == null || cartProduct == null)
            {
                throw new Exception("缺少必要的参数！");
            }
            InitializeComponent();
            VipNameTextBlock.Text = "客户:" + (vip == null ? "临时客户" : vip.VipName);
            Owner = owner;
            var widthAndHeight = (double)Application.Current.Resources["BasicFontSize"];
            // The size scales with the BasicFontSize resource; a size of 16 gives a 720 by 352
            // window.
            Width = widthAndHeight * 45;
            Height = widthAndHeight * 22;
            //计算左侧距离
            Left = (SystemParameters.PrimaryScreenWidth * 0.78 - Width) / 2;
            // Left centres the window within the left 78% of the primary screen's width, and Top
            // centres it vertically.
            Top = (SystemParameters.PrimaryScreenHeight - Height) / 2;
            _confirmClick += confirmClickEvent;
            if (closeClickEvent != null)
            {
                _closeClick += closeClickEvent;
            }
            //原商品
            _cartProduct = cartProduct;
            //是否提示负库存
            _negativePrompt = negativePrompt;
            //允许负库
            AllowNegative = allowSaleWhenNegative;
            // The model and the field hold the same instance, so edits bound in the grid are what
            // Confirm_OnClick and CheckInventory read.
            MainGrid.DataContext = _saleProductModel = new UnpackSaleProductModel(cartProduct);
            SetCount(cartProduct);
        }

        private void Confirm_OnClick(object sender, RoutedEventArgs e)
        {
            //判断价格
            if (string.IsNullOrWhiteSpace(_saleProductModel.ProductPriceAsString))
            {
                new MessageWindow("请填写价格！", false, false, this).ShowDialog(false);
                ProductPriceTextBox.Focus();
                return;
            }
            if (_saleProductModel.ProductPrice <= 0)
            {
                new MessageWindow("价格不能为0！", false, false, this).ShowDialog(false);
                ProductPriceTextBox.Focus();
                return;
            }
            //判断数量：数量不能为空 不能为0
            if (string.IsNullOrWhiteSpace(_saleProductModel.ProductCountAsString))
            {
                string str = "请填写小件件数！";
                // Unpack mode 21 switches these messages to the weight wording.
                if (_cartProduct.Product.UnpackMode.GetValueOrDefault() == 21)
                {
                    str = "请填写重量！";
                }
                new MessageWindow(str, false, false, this).ShowDialog(false);
                ProductCountTextBox.Focus();
                return;
            }
            if (_saleProductModel.ProductCount == 0)
            {
                string str = "小件件数不能为0！";
                if (_cartProduct.Product.UnpackMode.GetValueOrDefault() == 21)
                {
                    str = "重量不能为0！";
                }
                new MessageWindow(str, false, false, this).ShowDialog(false);
                ProductCountTextBox.Focus();
                return;
            }
            // For an IsXsTh cart line, both stock prompts are skipped and nothing is checked
            // against inventory.
            if (!_cartProduct.IsXsTh)
            {
                //负销售时不作此提示
                if (!AllowNegative || _negativePrompt)
                {
                    //库存下限有个提示
                    {
                        //所剩库存（总库存-已选数）-销售数     注：_currentUnpackCount已经算过小件了 不要再算 
                        if (_cartProduct.Product.MinInventoryCount.GetValueOrDefault() != 0 && !((_cartProduct.Product.InventoryCount - _cartProduct.Product.SelectedCount) - _cartProduct.Product.CurrentUnpackCount < _cartProduct.Product.MinInventoryCount && _cartProduct.Product.SelectedCount + _cartProduct.Product.CurrentUnpackCount != 0) && (_cartProduct.Product.InventoryCount - _cartProduct.Product.SelectedCount - _currentUnpackCount < _cartProduct.Product.MinInventoryCount))
                        {
                            var isContinue = true;
                            var msgwindow = new MessageWindow("商品[" + _cartProduct.Product.ProductName + "]小于库存设置下限" + _cartProduct.Product.MinInventoryCount + "  是否继续？", true, false, this, MessageType.Choice);
                            // Only the cancel button clears the flag, so closing the message any
                            // other way continues the sale.
                            msgwindow.CancelButtonClick += () => isContinue = false;
                            msgwindow.ShowDialog(false);
                            if (!isContinue)
                            {
                                ProductCountTextBox.Focus();
                                return;
                            }
                        }
                    }
                }
                //负销售时需要提示所剩库存不足
                if (AllowNegative && _negativePrompt)
                {
                    // Example: spec 12, inventory 5, selected 1 and 3 loose pieces give 12×4+3 =
                    // 51 pieces.
                    var totalCount = _cartProduct.Product.UnpackSpec.GetValueOrDefault() * (_inventoryCount - _selectedCount) + _unpackInventory;
                    //负库存销售且尚未提示，且小数量大于合计库存
                    if (!_cartProduct.IsNegativeConfirmed && _saleProductModel.ProductCount > totalCount)
                    {
                        var isConfirmed = false;
                        var msgwindow = new MessageWindow("账面库存不足 是否继续？", true, false, this, MessageType.Choice);
                        // Here only an explicit confirm lets the sale go on, the reverse of the
                        // minimum-stock prompt above.
                        msgwindow.ConfirmButtonClick += () => isConfirmed = true;
                        msgwindow.ShowDialog(false);
                        if (!isConfirmed)
                        {
                            //移动光标到末尾，继续编辑
                            ProductCountTextBox.SelectionStart = ProductCountTextBox.Text.Length;
                            ProductCountTextBox.Focus();
                            return;
                        }
                        // The flag is stored on the cart line, so later edits of the same line
                        // don't ask again.
                        _cartProduct.IsNegativeConfirmed = true;
                    }
                }
            }
            _cartProduct.Price = _saleProductModel.ProductPrice;
            _cartProduct.Count = _saleProductModel.ProductCount;
            //当前拆零数量置0
            _cartProduct.Product.CurrentUnpackCount = _cartProduct.IsXsTh ? 0 : _currentUnpackCount;
            // The text was formatted with "0.##", so the stored remainder has at most two
            // decimals.
            _cartProduct.Product.RemainUnpackInventory = Convert.ToDecimal(_remainUnpackInventory);

            _cartProduct.IsUnpack = true;
            //执行回调
            _confirmClick?.Invoke(_cartProduct);
            DoClose();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        private void DoClose()
        {
            // After ShowDialog, Owner is the shade and Owner.Owner is the original window. The
            // original is activated first, then the shade is closed along with this window.
            Owner.Owner?.Activate();
            Close();
            Owner.Close();
            //关闭后执行回调
            _closeClick?.Invoke();
        }

        //shade
        public new void ShowDialog()
        {
            // The shade is owned by the original owner and shown before this window is re-parented
            // onto it, so it sits between the two while the dialog is modal.
            _shadeWindow = new ShadeWindow { Owner = Owner };
            _shadeWindow.Show();
            Owner = _shadeWindow;
            base.ShowDialog();
        }

        //抑制CTRL+V
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // CanExecute stays at its default of false and the event is marked handled, so the
            // bound command remains disabled.
            e.Handled = true;
        }

        private void HeaderGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            // The keyboard state is queried directly rather than read from e.Key.
            if (Keyboard.IsKeyDown(Key.Enter))
            {
                Confirm_OnClick(null, null);
            }
            else if (Keyboard.IsKeyDown(Key.Escape))
            {
                DoClose();
            }
        }

        private void Window_OnLoaded(object sender, RoutedEventArgs e)
        {
            ProductCountTextBox.Focus();
            // Subscribing only after load means text changes made before this point don't reach
            // CheckInventory.
            ProductCountTextBox.TextChanged += ProductCountTextBox_OnTextChanged;
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Enter))
            {
                // Enter in the count box moves to price; Enter in the price box confirms.
                if (Equals(sender, ProductPriceTextBox))
                {
                    Confirm_OnClick(null, null);
                }
                else if (Equals(sender, ProductCountTextBox))
                {
                    ProductPriceTextBox.Focus();
                }
                // Marking the key handled stops it bubbling on to window-level KeyDown handlers,
                // so one Enter doesn't act twice.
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
        /// The parameter and _cartProduct are the same object when called from this class.
        /// CheckInventory calls this again to restore the starting figures.
        /// </summary>
        private void SetCount(CartProduct cartProduct)
        {
            //库存数量
            _inventoryCount = _cartProduct.Product.InventoryCount.GetValueOrDefault();
            //原依然拆零的小件数
            _currentUnpackCount = _cartProduct.Product.CurrentUnpackCount;
            //选取数量
            _selectedCount = _cartProduct.Product.SelectedCount;
            //合计库存    
            _displayCount = MathCalculateUtil.ToString(_inventoryCount - _selectedCount - _currentUnpackCount, "0.##");
            //小件总数量
            _unpackInventory = cartProduct.Product.UnpackInventory.GetValueOrDefault();
            //原当前拆零数量
            _remainUnpackInventory = MathCalculateUtil.ToString(cartProduct.Product.RemainUnpackInventory, "0.##");
        }

        /// <summary>
        /// 检查库存 是否允许当前输入的数量进行销售
        /// </summary>
        private bool CheckInventory()
        {
            //退货时 去掉判断库存步骤
            if (_cartProduct.IsXsTh)
            {
                // A return adds the entered pieces back to the loose stock, and the pack count
                // shown is left unchanged.
                _remainUnpackInventory = MathCalculateUtil.ToString(_unpackInventory + _saleProductModel.ProductCount, "0.##");
                // Unpack mode 22 labels the remainder as small pieces, and any other mode uses the
                // tenant's weight unit.
                ProductInventoryTextBox.Text = _displayCount + "件(" + _remainUnpackInventory + (_cartProduct.Product.UnpackMode == 22 ? "小件" : TenantConfig.GetProductWeightUnit()) + ")";
                return true;
            }
            //总库存
            var totalCount = _cartProduct.Product.UnpackSpec.GetValueOrDefault() * (_inventoryCount - _selectedCount) + _unpackInventory;
            //输入数量 > 总库存
            if (_saleProductModel.ProductCount > totalCount && !AllowNegative)
            {
                //输入框变化时 应取消事件绑定 不然再次输入时会调用两次事件
                ProductCountTextBox.TextChanged -= ProductCountTextBox_OnTextChanged;
                new MessageWindow("账面库存已不足！", false, false, this).ShowDialog(false);
                if (totalCount <= 0)
                {
                    // When nothing is available, the count is reset and SetCount puts the
                    // displayed stock back to its starting figures.
                    _saleProductModel.ProductCountAsString = "0";
                    //原拆零
                    SetCount(_cartProduct);
                    ProductInventoryTextBox.Text = _displayCount + "件(" + _remainUnpackInventory + (_cartProduct.Product.UnpackMode == 22 ? "小件" : TenantConfig.GetProductWeightUnit()) + ")";
                }
                else
                {
                    // Otherwise the count is capped at all available stock, which opens every
                    // remaining pack and leaves zero displayed.
                    _saleProductModel.ProductCountAsString = MathCalculateUtil.ToString(totalCount, "0.##");
                    //当前所剩库存数量 = 库存数量-选取数量
                    _currentUnpackCount = _inventoryCount - _selectedCount;
                    _displayCount = "0";
                    _remainUnpackInventory = "0";
                    ProductInventoryTextBox.Text = _displayCount + "件(" + _remainUnpackInventory + (_cartProduct.Product.UnpackMode == 22 ? "小件" : TenantConfig.GetProductWeightUnit()) + ")";
                }
                ProductCountTextBox.Focus();
                ProductCountTextBox.SelectionStart = ProductCountTextBox.Text.Length;
                ProductCountTextBox.TextChanged += ProductCountTextBox_OnTextChanged;
                // False means the entry was cut back. Callers here ignore the result.
                return false;
            }

            //输入的数量超出拆零库存的部分
            var mustPack = _saleProductModel.ProductCount - _cartProduct.Product.UnpackInventory.GetValueOrDefault();
            if (mustPack > 0)
            {
                //需要拆件
                var packCount = Math.Ceiling(mustPack / _cartProduct.Product.UnpackSpec.GetValueOrDefault());
                //当前拆零数量
                _currentUnpackCount = packCount;
                //展示库存数量=总共库存-选取数量-当前拆零数量              
                _displayCount = MathCalculateUtil.ToString((_cartProduct.Product.InventoryCount.GetValueOrDefault() - _selectedCount) - _currentUnpackCount, "0.##");
                //展示拆零数量=当前拆零总数量+原拆零数量-输入的数量
                _remainUnpackInventory = MathCalculateUtil.ToString(_cartProduct.Product.UnpackSpec.GetValueOrDefault() * packCount + _cartProduct.Product.UnpackInventory.GetValueOrDefault() - _saleProductModel.ProductCount, "0.##");
                ProductInventoryTextBox.Text = _displayCount + "件(" + _remainUnpackInventory + (_cartProduct.Product.UnpackMode == 22 ? "小件" : TenantConfig.GetProductWeightUnit()) + ")";
            }
            else
            {
                // No packs are opened, so the displayed pack count is inventory minus selected,
                // and the loose pieces shrink by the entered count.
                _currentUnpackCount = 0;
                //展示库存数量=总共库存-选取数量-当前拆零数量              
                _displayCount = MathCalculateUtil.ToString((_cartProduct.Product.InventoryCount.GetValueOrDefault() - _selectedCount) - _currentUnpackCount, "0.##");
                //展示拆零数量=原拆零数量-输入的数量
                _remainUnpackInventory = MathCalculateUtil.ToString(_unpackInventory - _saleProductModel.ProductCount, "0.##");
                ProductInventoryTextBox.Text = _displayCount + "件(" + _remainUnpackInventory + (_cartProduct.Product.UnpackMode == 22 ? "小件" : TenantConfig.GetProductWeightUnit()) + ")";
            }
            return true;
        }

        private void UnpackBtn_OnClick(object sender, RoutedEventArgs e)
        {
        }
    }
}
