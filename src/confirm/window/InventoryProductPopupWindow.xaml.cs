/*
 * A modal WPF popup where the user enters a counted quantity for one inventory product; the
 * quantity is checked and handed back through a callback. The constructor sizes the window from
 * the application's BasicFontSize resource, binds an InventoryPopupModel and stores the confirm
 * and close delegates. ShowDialog puts a ShadeWindow between the given owner and this popup.
 * Confirming, by button or Return, writes InventoryAfter and invokes the confirm delegate, and
 * both exit paths end in DoClose, which closes the popup and the shade.
 */
using BririRia.common.utils;
using BririRia.inventory.model;
using BririRia.main.window;
using System;
using System.Windows;
using System.Windows.Input;

namespace BririRia.confirm.window
{
    /// <summary>
    /// Interaction logic for InventoryProductPopupWindow.xaml
    /// </summary>
    public partial class InventoryProductPopupWindow
    {
        private readonly InventoryProduct _inventoryProduct;
        private readonly ConfirmClickEvent ConfirmClick;
        private readonly CloseClickEvent CloseClick;
        private ShadeWindow _shadeWindow;
        public delegate void ConfirmClickEvent(InventoryProduct inventoryProduct);
        public delegate void CloseClickEvent();

        public InventoryProductPopupWindow(InventoryProduct inventoryProduct, Window owner, ConfirmClickEvent confirmClick, CloseClickEvent closeClick)
        {
            InitializeComponent();

            Owner = owner;

            var basicFontSize = (double)Application.Current.Resources["BasicFontSize"];
            // Size scales with the font: with BasicFontSize 16 the window is 336 by 184.
            Width = basicFontSize * 21;
            Height = basicFontSize * 11.5;

            MainPanel.DataContext = new InventoryPopupModel(inventoryProduct);

            _inventoryProduct = inventoryProduct;
            // Using += on the still-null field works like assignment, and a null argument leaves
            // it null, which the ?.Invoke calls tolerate.
            ConfirmClick += confirmClick;
            CloseClick += closeClick;
        }


        private void HeaderGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        private void LeftButton_Click(object sender, RoutedEventArgs e)
        {
            DoClose();
        }
        private void RightButton_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(InventoryCountTextBox.Text))
            {
                var messageWindow1 = new MessageWindow("请填写盘点数量！", false, false, Owner, MessageType.Info);
                messageWindow1.ShowDialog(false, true);
                InventoryCountTextBox.Focus();
            }
            else
            {
                var inventoryCount = Convert.ToDecimal(InventoryCountTextBox.Text);
                // Package-supplied products compare against InventoryCount and weight-supplied
                // ones against InventoryWeight, with null read as 0, so entering 0 for a product
                // with no stored count is rejected.
                if ((_inventoryProduct.IsSupplyByPackage == true
                     && inventoryCount == _inventoryProduct.InventoryCount.GetValueOrDefault())
                    || (_inventoryProduct.IsSupplyByWeight == true
                       && inventoryCount == _inventoryProduct.InventoryWeight.GetValueOrDefault()))
                {
                    var messageWindow1 = new MessageWindow("盘点数量和库存数量不能相同！", false, false, Owner, MessageType.Info);
                    messageWindow1.ShowDialog(false, true);
                    InventoryCountTextBox.Focus();
                    return;
                }
                _inventoryProduct.InventoryAfter = inventoryCount;
                ConfirmClick?.Invoke(_inventoryProduct);
                DoClose();
            }
        }
        public new void ShowDialog()
        {
            // The shade is owned by the original owner and then becomes this window's owner, so in
            // DoClose Owner is the shade and Owner.Owner is the original window.
            _shadeWindow = new ShadeWindow
            {
                Owner = Owner
            };
            _shadeWindow.Show();
            Owner = _shadeWindow;
            base.ShowDialog();
        }

        private void DoClose()
        {
            // Reactivates the original window before the shade and popup close.
            var ownerOwn = Owner.Owner;
            if (ownerOwn != null)
            {
                ownerOwn.Activate();
            }
            Close();
            // This closes the shade only because the custom ShowDialog reassigned Owner; with the
            // base ShowDialog it would close the caller's window.
            Owner.Close();
            CloseClick?.Invoke();
        }

        /// <summary>
        /// 键盘事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Reads the live keyboard state rather than e.Key.
            if (Keyboard.IsKeyDown(Key.Return) )
            {
                // Null arguments are acceptable because RightButton_Click never reads them.
                RightButton_Click(null, null);
            }
        }
 
        private void InventoryProductPopupWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            InventoryCountTextBox.Focus();
        }
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
           
        } 
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // CanExecute is left false while the event is marked handled, so the command bound to
            // these handlers cannot run.
            e.Handled = true;
        }
    }
}
