/*
 * Lists the payment records of one supply order in a modal popup. It lets the user select several
 * records and void them in one request, and each record can open a detail window. On load, the
 * list is fetched from the server into an observable collection bound to the list view. A
 * SalePageInfo bound to the page panel tracks how many rows are selected. ShowDialog puts a
 * ShadeWindow between the popup and its owner, and DoClose closes both. After a successful void,
 * the popup closes and the owner reloads when the owner is a SupplierOrderWindow.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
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
using BririRia.supply.model;
using BririRia.vip.model;

namespace BririRia.supply.window {
    /// <summary>
    ///     供货单结算列表
    /// </summary>
    public partial class SupplyPayListPopupWindow {
        /// <summary>
        /// 供货单ID
        /// </summary>
        private readonly string _supplyId;

        /// <summary>
        /// 供货商订单窗口
        /// </summary>
        private readonly SupplierOrderWindow _supplierOrderWindow;

        /// <summary>
        /// 加载中
        /// </summary>
        private volatile bool _loading;

        /// <summary>
        ///     遮罩窗口
        /// </summary>
        private ShadeWindow _shadeWindow;

        /// <summary>
        ///     订单集合
        /// </summary>
        private readonly ObservableCollection<DzSupply> _observedSupplyList = new ObservableCollection<DzSupply>();

        /// <summary>
        ///     当前选择的页面信息
        /// </summary>
        private readonly SalePageInfo _bySalePage = new SalePageInfo();

        /// <summary>
        /// 正在结算
        /// </summary>
        private volatile bool _isOnJsOrder;

        /// <summary>
        ///     初始化结算列表
        /// </summary>
        public SupplyPayListPopupWindow(Window owner, string supplyId) {
            InitializeComponent();
            Owner = owner;
            // This is null when the owner is any other window type, and then no reload happens
            // after a void.
            _supplierOrderWindow = owner as SupplierOrderWindow;
            double fontSize = (double) Application.Current.Resources["BasicFontSize"];
            // The size scales with the app's base font size. For example, a font size of 14 gives
            // a height of 14 × 35.4 − 1 = 494.6 and a width of 494.6 × 1.8 = 890.28. The window is
            // then centred on the primary screen.
            Height = fontSize * 35.4 - 1;
            Width = Height * 1.8;
            Left = (SystemParameters.PrimaryScreenWidth - Width) / 2;
            Top = (SystemParameters.PrimaryScreenHeight - Height) / 2;
            _supplyId = supplyId;
            PagePanel.DataContext = _bySalePage;
        }

        /// <summary>
        ///     加载
        /// </summary>
        private void VipJsOrderListPopupWindow_OnLoaded(object sender, RoutedEventArgs e) {
            JsListView.ItemsSource = _observedSupplyList;
            // The load is queued back onto the UI thread through the dispatcher, because
            // RetrieveRechargeOrders updates the bound collection and shows windows.
            Task.Run(() => {
                Dispatcher.Invoke(RetrieveRechargeOrders);
            });
        }

        /// <summary>
        ///     读取数据
        /// </summary>
        private async void RetrieveRechargeOrders() {
            // If a load is already in progress, the call returns at once instead of starting a
            // second request.
            if (_loading) {
                return;
            }
            try {

                _loading = true;
                // The list is cleared before the request, so a failed or empty response leaves it
                // empty rather than stale.
                _observedSupplyList.Clear();
                LoadingWindow.Current.Show(this);
                string url = $"/tenant/supplies/{_supplyId}/pay";
                Result<List<Supply>> result = await Task.Run(() => ByHttpClient.Get<List<Supply>>(url));
                LoadingWindow.Current.Hide();
                // Rows are numbered from 1 in the order the server returns them.
                int index = 1;
                if (result.Code == "1") {
                    List<Supply> supplies = result.Data;
                    if (supplies == null || supplies.Count == 0) {
                        return;
                    }

                    _observedSupplyList.Clear();
                    foreach (Supply supply in supplies) {
                        // Each Supply is wrapped for display. A missing creation time falls back
                        // to the type's default value before it is formatted.
                        _observedSupplyList.Add(new DzSupply(supply, null) {
                            CreatedTime = supply.CreatedTime.GetValueOrDefault().ToString("MM-dd HH:mm:ss"),
                            Index = index
                        });
                        index++;
                    }
                }
                else {
                    ByHttpClient.HandleErrorMessage(result, this, false);
                }
            }
            finally {
                LoadingWindow.Current.Hide();
                _loading = false;
                // Focus returns to this popup after the loading window and any error message have
                // closed.
                Focus();
            }
        }

        /// <summary>
        ///     拖动窗口
        /// </summary>
        private void Header_MouseDown(object sender, MouseButtonEventArgs e) {
            DragMove();
        }

        /// <summary>
        ///     关闭按钮事件
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e) {
            DoClose();
        }

        /// <summary>
        ///     显示
        /// </summary>
        public new void ShowDialog() {
            // The shade is owned by the original owner, and this popup is then re-owned by the
            // shade. This puts the shade between the two windows.
            _shadeWindow = new ShadeWindow {
                Owner = Owner
            };
            _shadeWindow.Show();
            // DoClose depends on this swap: it treats Owner as the shade and Owner.Owner as the
            // original window.
            Owner = _shadeWindow;
            base.ShowDialog();
        }

        /// <summary>
        ///     关闭
        /// </summary>
        private void DoClose() {
            // Clearing the bindings before Close detaches the view from the collection.
            DataContext = null;
            JsListView.ItemsSource = null;
            // The original owner is activated first, then the popup closes, and then the shade
            // closes.
            Owner.Owner.Activate();
            Close();
            Owner.Close();
        }

        /// <summary>
        ///     复选框点击
        /// </summary>
        private void SelectAll_OnClick(object sender, RoutedEventArgs e) {
            // The branch reads the checkbox state and then sets it explicitly. All rows and
            // SelectedCount are set together, so the counter matches the rows: 0 when none are
            // selected, or the list count when all are.
            if (SelectAllCheckBox.IsChecked ?? false) {
                foreach (DzSupply supply in _observedSupplyList) {
                    supply.Selected = false;
                }

                _bySalePage.SelectedCount = 0;
                SelectAllCheckBox.IsChecked = false;
            }
            else {
                foreach (DzSupply supply in _observedSupplyList) {
                    supply.Selected = true;
                }

                _bySalePage.SelectedCount = _observedSupplyList.Count;
                SelectAllCheckBox.IsChecked = true;
            }
        }

        /// <summary>
        ///     单据作废按钮点击
        /// </summary>
        private void ZfButton_Click(object sender, RoutedEventArgs e) {
            //判断选中数
            if (_bySalePage.SelectedCount == 0) {
                // SelectedCount is kept by the checkbox handlers, so a count of zero means no row
                // is marked for voiding.
                new MessageWindow("请选择要作废的单据", false, false, this).ShowDialog(false, true);
                return;
            }

            //权限判断
            if (!PermissionEnum.Check(PermissionEnum.SupplierJs, this) || !PermissionEnum.Check(PermissionEnum.Zf, this)) {
                // Both permissions are required. Check receives this window, presumably so it can
                // show its own message when a permission is missing.
                return;
            }

            //作废确认
            ConfirmWithDescriptionWindow confirmationWindow = new ConfirmWithDescriptionWindow("确定作废该单据吗？", this);
            // The void request is sent only when the confirmation is submitted; its description
            // text is passed through to DoZf.
            confirmationWindow.SubmitButtonClick += delegate(string desc) { DoZf(desc); };
            confirmationWindow.ShowDialog();
        }

        /// <summary>
        /// 作废选中的单据
        /// </summary>
        private async void DoZf(string desc) {
            // success is checked in finally, after the loading window is hidden and the success
            // message has been dismissed.
            bool success = false;
            if (_isOnJsOrder) {
                return;
            }
            try {

                // This guard prevents a second submission while a void request is pending.
                _isOnJsOrder = true;
                //构建提交的数据
                PostSupply postSupply = new PostSupply {
                    SupplyList = new List<PostSupply>()
                };
                // A blank description is left unset instead of being sent as whitespace.
                if (!string.IsNullOrWhiteSpace(desc)) {
                    postSupply.Description = desc;
                }

                // Each selected row adds one entry that carries only its Id. The outer object
                // holds the list and the optional description.
                foreach (DzSupply supply in _observedSupplyList) {
                    if (supply.Selected) {
                        postSupply.SupplyList.Add(new PostSupply {
                            Id = supply.Supply.Id
                        });
                    }
                }

                LoadingWindow.Current.Show(this);
                var result = await Task.Run(() => ByHttpClient.Delete<Supply>("/tenant/supplies", postSupply));
                LoadingWindow.Current.Hide();
                if (result.Code == "1") {
                    success = true;
                    new MessageWindow("作废成功！", false, false, this, MessageType.Success).ShowDialog(false, true);
                }
                else {
                    // For this result code, the list is refetched before the error is shown, so
                    // the rows reflect the server's current state.
                    if (result.Code == "sync.000001") {
                        RetrieveRechargeOrders();
                    }

                    ByHttpClient.HandleErrorMessage(result, this, false);
                }
            }
            finally {
                LoadingWindow.Current.Hide();
                // On success, the popup and shade close first, and then the owning order window
                // reloads if there is one.
                if (success) {
                    DoClose();
                    _supplierOrderWindow?.Reload();
                }

                _isOnJsOrder = false;
            }
        }

        /// <summary>
        ///     订单选中或取消
        /// </summary>
        private void OrderCheckBox_Click(object sender, RoutedEventArgs e) {
            //当前点击的checkbox
            CheckBox checkBox = (CheckBox) sender;
            // Each checkbox's Tag holds its row object, so the handler can update that row's
            // Selected flag.
            DzSupply discount = (DzSupply) checkBox.Tag;
            if (checkBox.IsChecked ?? false) {
                discount.Selected = true;
                // SelectedCount is adjusted by one per click rather than recounted. This only
                // stays correct if these handlers make every selection change.
                _bySalePage.SelectedCount++;
            }
            else {
                discount.Selected = false;
                _bySalePage.SelectedCount--;
            }

            // The select-all box is ticked only when every row is selected. For example, with 3
            // rows, the third tick makes the count 3, which equals 3.
            if (_bySalePage.SelectedCount == _observedSupplyList.Count) {
                SelectAllCheckBox.IsChecked = true;
            }
            else {
                SelectAllCheckBox.IsChecked = false;
            }
        }

        /// <summary>
        ///     明细事件
        /// </summary>
        private void Mx_Click(object sender, RoutedEventArgs e) {
            //当前单据
            Button button = (Button) sender;
            DzSupply supply = (DzSupply) button.Tag;
            // The detail window is opened non-modally for the row's underlying Supply.
            PaySupplyListWindow paySupplyListWindow = new PaySupplyListWindow(this, supply.Supply);
            paySupplyListWindow.Show();
        }
    }
}
