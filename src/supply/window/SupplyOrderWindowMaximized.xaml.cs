/*
 * Shows one supply order maximized over an owner window and keeps it in step with the server and
 * the owner. The constructor loads the given supply into an embedded SupplyOrderPage. The window
 * implements IOrderPageOutInterface<Supply>, whose callbacks reload the order, toggle the print
 * panel, report the print choice, or close the window. Most of those callbacks also call
 * RefreshParent so the owner's list reloads. The _onOpenDetail flag blocks overlapping reloads and
 * blocks closing while a reload is running.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using JetBrains.Annotations;
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.interface1;
using BririRia.confirm.window;
using BririRia.print.model;
using BririRia.result;
using BririRia.supply.model;
using BririRia.supply.page;

// ReSharper disable InconsistentNaming

namespace BririRia.supply.window {
    /// <summary>
    ///     最大化窗口的供货单
    /// </summary>
    public partial class SupplyOrderWindowMaximized : IOrderPageOutInterface<Supply> {
        /// <summary>
        /// 当前监视的供货单
        /// </summary>
        private Supply _observedSupply;

        /// <summary>
        ///     窗口所属窗体
        /// </summary>
        private readonly Window _owner;

        /// <summary>
        ///     供货单页
        /// </summary>
        private readonly SupplyOrderPage _supplyOrderPage;

        /// <summary>
        /// 正在打开详情
        /// </summary>
        private volatile bool _onOpenDetail;

        /// <summary>
        ///     初始化供货单窗口
        /// </summary>
        public SupplyOrderWindowMaximized([NotNull] Window owner, [NotNull] Supply supply) {
            InitializeComponent();
            // The owner is stored twice: as the WPF Owner, which DoClose reactivates, and in
            // _owner, which RefreshParent uses to pick which owner list to reload.
            Owner = _owner = owner;
            _observedSupply = supply;
            // A document type of "JT" only replaces the title text; the page is built the same way
            // either way.
            if (supply.DocumentType == "JT") {
                TitleLabel.Content = "退货单据";
            }

            // This window fills both constructor arguments of the page, and it is the object that
            // implements the order-page callback interface.
            _supplyOrderPage = new SupplyOrderPage(this, this);
            _supplyOrderPage.InitSupply(supply);
            Frame.Content = _supplyOrderPage;
        }

        /// <summary>
        ///     窗口加载完成
        /// </summary>
        private void SupplyOrderWindow_OnLoaded(object sender, RoutedEventArgs e) {
            InitPrint();
        }

        /// <summary>
        ///     初始化打印
        /// </summary>
        private void InitPrint() {
            // The saved setting is applied before the handlers are attached, so setting the
            // initial state does not write the same value straight back to PrintConfig.
            PrintCheckBox.IsChecked = PrintConfig.IsPrintFunc("print_jh");
            PrintCheckBox.Checked += PrintCheckBox_OnChecked;
            PrintCheckBox.Unchecked += PrintCheckBox_OnUnchecked;
        }

        /// <summary>
        ///     打印选中
        /// </summary>
        private void PrintCheckBox_OnChecked(object sender, RoutedEventArgs e) {
            PrintConfig.Set("print_jh", "1");
        }

        /// <summary>
        ///     打印未选中
        /// </summary>
        private void PrintCheckBox_OnUnchecked(object sender, RoutedEventArgs e) {
            PrintConfig.Set("print_jh", "0");
        }

        /// <summary>
        ///     返回按钮点击
        /// </summary>
        private void BackButton_Click(object sender, RoutedEventArgs e) {
            // Back is ignored while a reload is running, so the window cannot close under a
            // pending request.
            if (_onOpenDetail) {
                return;
            }

            // In modify mode, the window closes only if the user confirms discarding the changes;
            // cancelling the message leaves it open.
            if (_supplyOrderPage.OnModifyMode()) {
                MessageWindow messageWindow
                    = new MessageWindow("是否放弃修改单据？", true, false, this, MessageType.Info);
                messageWindow.ConfirmButtonClick += delegate { DoClose(); };
                messageWindow.ShowDialog(false, true);
                return;
            }

            DoClose();
        }

        /// <summary>
        ///     键盘按下
        /// </summary>
        private void Window_OnKeyDown(object sender, KeyEventArgs e) {
            // This reads the live keyboard state rather than e.Key. The null arguments are
            // harmless because BackButton_Click does not read them.
            if (Keyboard.IsKeyDown(Key.Escape)) {
                BackButton_Click(null, null);
            }
        }

        /// <summary>
        ///     关闭
        /// </summary>
        private void DoClose() {
            // The owner is activated and focused before Close so that focus goes back to it and
            // not to another application window.
            var owner = Owner;
            if (owner != null) {
                owner.Activate();
                owner.Focus();
            }

            Close();
        }


        /// <summary>
        /// 加载供货单
        /// </summary>
        private async void DoLoadSupply() {
            // This flag defers closing to the finally block, which runs after the loading window
            // is hidden.
            bool jumpLable = false;
            if (_onOpenDetail) {
                return;
            }
            try {

                // The method is async void, so this flag is the only thing that keeps a second
                // call from running while a request is in flight.
                _onOpenDetail = true;
                LoadingWindow.Current.Show(this);
                // The HTTP call runs on a worker thread. The await resumes on the UI thread, so
                // the page and message windows below can be touched directly.
                Result<Supply> result
                    = await Task.Run(() => ByHttpClient.Get<Supply>($"/tenant/supplies/{_observedSupply.Id}/u", new Dictionary<string, string>{{
                                         "Bellanix-Request-Items", "product"
                                     }}));
                LoadingWindow.Current.Hide();
                if (result.Code == "1") {
                    var supply = result.Data;
                    if (supply == null) {
                        return;
                    }

                    // A rejected order shows the message and then closes the window in finally,
                    // without loading the rejected data into the page.
                    if (supply.State == OrderStateEnum.Rejected.Code) {
                        new MessageWindow("该单据已作废！", false, false, this).ShowDialog(false, true);
                        jumpLable = true;
                        return;
                    }

                    // Storing the fresh supply means the next reload uses its Id.
                    _observedSupply = supply;
                    _supplyOrderPage.InitSupply(supply);
                }
                else {
                    ByHttpClient.HandleErrorMessage(result, this, false);
                }
            }
            finally {
                // Hiding again here covers an exception thrown before the first Hide.
                // _onOpenDetail is cleared only after any DoClose.
                LoadingWindow.Current.Hide();
                if (jumpLable) {
                    DoClose();
                }
                _onOpenDetail = false;
            }
        }

        /// <summary>
        /// 作废成功
        /// </summary>
        public void ZfSuccess(bool reuse) {
            // The reuse argument is not read; a void always closes the window and then refreshes
            // the owner.
            DoClose();
            RefreshParent();
        }

        /// <summary>
        /// 加载实体
        /// </summary>
        public void ReloadEntity() {
            // DoLoadSupply is async void, so RefreshParent runs as soon as the request starts, not
            // after the page has been refilled.
            DoLoadSupply();
            RefreshParent();
        }

        /// <summary>
        /// 移除当前单据并重新加载
        /// </summary>
        public void RemoveCurrentAndReload() {
            DoClose();
            RefreshParent();
        }

        /// <summary>
        /// 供货单已更新
        /// </summary>
        public void EntityUpdated(Supply newSupply) {
            RefreshParent();
        }

        /// <summary>
        /// 正在修改
        /// </summary>
        public void IsOnModify(bool modifying) {
            // The print panel is visible only while the page is in modify mode.
            PrintPanel.Visibility = modifying ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 是否打印
        /// </summary>
        public bool IsPrint() {
            // An indeterminate (null) checkbox counts as not printing.
            return PrintCheckBox.IsChecked ?? false;
        }

        /// <summary>
        /// 刷新父窗体
        /// </summary>
        private void RefreshParent() {
            // Only these three owner types are reloaded; any other owner gets no refresh.
            if (_owner is SupplierSzWindow window) {
                window.Reload();
            }
            else if (_owner is SupplierOrderWindow win) {
                win.Reload();
            }
            else if (_owner is SupplierDzWindowOld supplierDzWindow) {
                supplierDzWindow.Reload();
            }
        }
    }
}
