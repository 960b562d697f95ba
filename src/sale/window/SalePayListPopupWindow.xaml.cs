/*
 * Shows a popup listing the payment records of one sale, fetched from "/tenant/sales/{saleId}/pay"
 * and numbered from 1. The user can tick rows, open a row's details, or void the ticked records
 * after two permission checks and a confirm dialog that collects a description. Selection state
 * lives on each DzSale plus a shared SelectedCount on the page model, which the checkbox handlers
 * keep in step. The window must be opened through its own ShowDialog, which places a shade window
 * between it and its owner. Closing tears down both windows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BririRia.common;
using BririRia.common.byenum;
using BririRia.confirm.window;
using BririRia.customize;
using BririRia.main.window;
using BririRia.result;
using BririRia.sale.model;
using BririRia.vip.model;
using BririRia.vip.window;

namespace BririRia.sale.window {
    /// <summary>
    /// 来自 【会员-订单-挂账】
    /// </summary>
    public partial class SalePayListPopupWindow {
        private readonly string _saleId;        
        /// <summary>
        /// Null when the owner is not a VipOrderWindow; then a successful void just closes without
        /// reloading anything.
        /// </summary>
        private readonly VipOrderWindow _vipOrderWindow; //会员挂账单据直接点下返回会员小票结算，所以需要方法会员小票页面的初始化方法

        private readonly ObservableCollection<DzSale> _observedSaleList = new ObservableCollection<DzSale>();

        /// <summary>
        /// Re-entry guard so a second load is ignored while one is still running.
        /// </summary>
        private volatile bool _loading;
        /// <summary>
        /// Re-entry guard so a void request cannot be sent twice while one is in flight.
        /// </summary>
        private volatile bool _isOnJsOrder;
        
        /// <summary>
        /// Bound to PagePanel; its SelectedCount must equal the number of rows whose Selected is
        /// true.
        /// </summary>
        private readonly SalePageInfo _bySalePage = new SalePageInfo();
        private ShadeWindow _shadeWindow;
        
        public SalePayListPopupWindow(Window owner, string saleId) {
            InitializeComponent();

            Owner = owner;

            _vipOrderWindow = owner as VipOrderWindow;

            // Size scales with the app font resource: with 14, Height = 14 × 35.4 − 1 = 494.6 and
            // Width = 494.6 × 1.8 = 890.28, then the window is centred on the primary screen.
            var dbl = (double) Application.Current.Resources["BasicFontSize"];
            Height = dbl * 35.4 - 1; 
            Width = Height * 1.8;
                Left = (SystemParameters.PrimaryScreenWidth - Width) / 2;
                Top = (SystemParameters.PrimaryScreenHeight - Height) / 2;

            _saleId = saleId;
            PagePanel.DataContext = _bySalePage;
        }

        private void VipJsOrderListPopupWindow_OnLoaded(object sender, RoutedEventArgs e) {
            JsListView.ItemsSource = _observedSaleList;
            // Dispatcher.Invoke runs the loader on the UI thread, since it touches the bound
            // collection and windows.
            Task.Run(() => Dispatcher.Invoke(RetrieveRechargeOrders));
        }

        private async void RetrieveRechargeOrders() {
            if(_loading) return;
            try {
                _loading = true;

                // Cleared before the request so stale rows vanish even when the call fails or
                // returns nothing.
                _observedSaleList.Clear();

                LoadingWindow.Current.Show(this);
            
                var url = "/tenant/sales/" + _saleId + "/pay";
                // Only the HTTP call runs on the thread pool; the code after await resumes on the
                // UI thread.
                var result = await Task.Run(() => ByHttpClient.Get<List<Sale>>(url));
                LoadingWindow.Current.Hide();

                if(result.Code == "1") {
                    var saleList = result.Data;
                    // An empty or null list returns here, but the finally block still hides the
                    // loader and resets _loading.
                    if(saleList == null || saleList.Count == 0) return;

                    _observedSaleList.Clear();
                
                    // Rows get 1-based positions, so three records are shown as 1, 2 and 3.
                    var i = 1;
                    foreach (var sale in saleList) {
                        _observedSaleList.Add(
                             new DzSale(sale, null) {
                                CreatedTime = sale.CreatedTime.GetValueOrDefault().ToString("MM-dd HH:mm:ss"),
                                Index = i
                            });
                        i++;
                    }
                } else {
                    ByHttpClient.HandleErrorMessage(result, this, false);
                }
            } finally {
                LoadingWindow.Current.Hide();
                _loading = false;
                
                Focus();
            }
        }

        private void Header_MouseDown(object sender, MouseButtonEventArgs e) {
            DragMove();
        }

        private void Close_Click(object sender, RoutedEventArgs e) {
            DoClose();
        }

        // 显示遮罩窗口
        public new void  ShowDialog() {
            // The shade window takes the original owner and this window is re-parented under it.
            // DoClose relies on this chain, reaching the original owner as Owner.Owner.
            _shadeWindow = new ShadeWindow {Owner = Owner};
            // 遮罩窗口最底下
            _shadeWindow.Show();
            
            Owner = _shadeWindow;
            base.ShowDialog();
        }

        private void DoClose() {
            DataContext = null;
            JsListView.ItemsSource = null;
            
            // Reactivates the original owner before this window and the shade window close, so
            // focus returns there.
            Owner.Owner.Activate();
            Close();

            //关闭父级
            Owner.Close();
        }

        private void SelectAll_OnClick(object sender, RoutedEventArgs e) {
            // Branches on the box's current state. When it reads checked, every row is cleared and
            // the box is forced off. Otherwise every row is selected and the box is forced on.
            // Either way, SelectedCount stays equal to the rows set.
            if(SelectAllCheckBox.IsChecked.GetValueOrDefault()) {
                foreach (var sale in _observedSaleList) {
                    sale.Selected = false;
                }

                _bySalePage.SelectedCount = 0;
                SelectAllCheckBox.IsChecked = false;
            }
            else {
                foreach (var sale in _observedSaleList) {
                    sale.Selected = true;
                }

                _bySalePage.SelectedCount = _observedSaleList.Count;
                SelectAllCheckBox.IsChecked = true;
            }
        }

        // 作废
        private void ZfButton_Click(object sender, RoutedEventArgs e) {
            if(_bySalePage.SelectedCount == 0) {
                new MessageWindow("请选择要作废的单据", false, false, this, MessageType.Info).ShowDialog();
                return;
            }

            // Both the member-settlement permission and the void permission must pass; each check
            // reports its own failure.
            if (!PermissionEnum.Check(PermissionEnum.VipJs, this, true)) return;
            if (!PermissionEnum.Check(PermissionEnum.Zf, this, true)) return;

            var win = new ConfirmWithDescriptionWindow("确定作废该单据吗？", this);
            win.SubmitButtonClick += delegate(string desc) { DoZf(desc); };
            win.ShowDialog();
        }

        private async void DoZf(string desc) {
            bool success = false;
            if(_isOnJsOrder) return;
            try {
                _isOnJsOrder = true;

                var postSale = new PostSale {
                    SaleList = new List<PostSale>()
                };

                // A blank description is left unset rather than sent as whitespace.
                if (!string.IsNullOrWhiteSpace(desc)) {
                    postSale.Description = desc;
                }

                // Only ticked rows are sent, each wrapped as a PostSale that carries just its Id
                // inside the outer request's SaleList.
                foreach (var sale in _observedSaleList) {
                    if (!sale.Selected) continue;

                    postSale.SaleList.Add(new PostSale {
                        Id = sale.Sale.Id
                    });
                }
            
                LoadingWindow.Current.Show(this);
                var result = await Task.Run(() => ByHttpClient.Delete<Sale>("/tenant/sales", postSale));
                LoadingWindow.Current.Hide();
                
                if(result.Code == "1") {
                    success = true;
                    new MessageWindow("作废成功！", false, false, this, MessageType.Success).ShowDialog();
                }
                else {
                    // For this code, the list is reloaded from the server before the error message
                    // is shown.
                    if (result.Code == "sync.000001") {
                        RetrieveRechargeOrders();
                    }
                    
                    ByHttpClient.HandleErrorMessage(result, this, false);
                }
            } finally {
                LoadingWindow.Current.Hide();

                // A successful void closes the popup and its shade, then reloads the member order
                // window if one owns it.
                if (success) {
                    DoClose();
                    if (_vipOrderWindow != null) {
                        _vipOrderWindow.Reload();
                    }
                }

                _isOnJsOrder = false;
            }
        }

        private void OrderCheckBox_Click(object sender, RoutedEventArgs e) {
            // Each row checkbox carries its DzSale in Tag, so the row model is updated directly.
            var checkBox = (CheckBox) sender; 
            var order = (DzSale) checkBox.Tag;
            
            if(checkBox.IsChecked.GetValueOrDefault()) {
                order.Selected = true;
                _bySalePage.SelectedCount++;
            }
            else {
                order.Selected = false;
                _bySalePage.SelectedCount--;
            }

            // Keeps the select-all box in sync: with 3 rows and 2 ticked, ticking the third makes
            // the count 3 and turns select-all on.
            if(_bySalePage.SelectedCount == _observedSaleList.Count) {
                SelectAllCheckBox.IsChecked = true;
            }
            else {
                SelectAllCheckBox.IsChecked = false;
            }
        }

        // 显示明细
        private void Mx_Click(object sender, RoutedEventArgs e) {
            var button = (Button) sender;
            var sale = (DzSale) button.Tag;
            // Opens the detail window without blocking, owned by this popup.
            new PaySaleListWindow(this, sale.Sale).Show();
        }
    }
}
