using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.interface1;
using BririRia.confirm.window;
using BririRia.sale.model;
using BririRia.sale.page;
using BririRia.vip.window;

namespace BririRia.sale.window
{
    /// <summary>
    /// One sale in a window of its own, opened from the crate list for the crates of a sale, and
    /// over the whole screen (SaleOrderWindowMaximized) from a member's order lists. It hosts
    /// SaleOrderPage, so the sale can be printed, voided and edited here; after a void or an edit
    /// a member window that opened it reloads.
    /// </summary>
    public partial class SaleOrderWindow2 : IOrderPageOutInterface<Sale>
    {
        private readonly Window _owner;
        private Sale _observedSale;
        private readonly SaleOrderPage _saleOrderPage;
        private readonly string _title;
        private volatile bool _onOpenDetail;

        public SaleOrderWindow2(Window owner, Sale sale)
        {
            InitializeComponent();
            Owner = _owner = owner;
            var fontSize = (double) Application.Current.Resources["BasicFontSize"];
            Width = fontSize * 60;
            Height = fontSize * 40;
            _observedSale = sale;
            _title = sale.DocumentType == "XT" ? "退货单据" : "销售单据";
            TitleLabel.Content = _title;

            _saleOrderPage = new SaleOrderPage(this, this);
            _saleOrderPage.InitSale(sale);
            Frame.Content = _saleOrderPage;
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (_onOpenDetail)
            {
                return;
            }

            // Unsaved edits are dropped only after the user confirms.
            if (_saleOrderPage.OnModifyMode())
            {
                var messageWindow = new MessageWindow("是否放弃修改单据？", true, false, this, MessageType.Info);
                messageWindow.ConfirmButtonClick += DoClose;
                messageWindow.ShowDialog(false, true);
                return;
            }

            DoClose();
        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Escape))
            {
                BackButton_Click(null, null);
            }
        }

        private void DoClose()
        {
            var owner = Owner;
            if (owner != null)
            {
                owner.Activate();
                owner.Focus();
            }
            Close();
        }

        /// <summary>
        /// Reloads the sale from the server; a sale voided meanwhile closes the window.
        /// </summary>
        private async void DoLoadSale()
        {
            var voided = false;
            if (_onOpenDetail)
            {
                return;
            }
            try
            {

                _onOpenDetail = true;
                LoadingWindow.Current.Show(this);
                var id = _observedSale.Id;
                var result = await Task.Run(() => ByHttpClient.Get<Sale>("/tenant/sales/" + id + "/u",
                    new Dictionary<string, string> {{"Bellanix-Request-Items", "product,pay,sz,basket"}}));
                LoadingWindow.Current.Hide();
                if (result.Code == "1")
                {
                    var sale = result.Data;
                    if (sale == null)
                    {
                        return;
                    }

                    if (sale.State == OrderStateEnum.Rejected.Code)
                    {
                        new MessageWindow("该单据已作废！", false, false, this).ShowDialog(false, true);
                        voided = true;
                        return;
                    }

                    _observedSale = sale;
                    _saleOrderPage.InitSale(sale);
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result, this, false);
                }
            }
            finally
            {
                LoadingWindow.Current.Hide();
                _onOpenDetail = false;
                if (voided)
                {
                    DoClose();
                }
            }
        }

        /// <summary>
        /// The window closes and a member window that opened it reloads; a reuse then goes to the
        /// till once closing is done.
        /// </summary>
        public void ZfSuccess(bool reuse)
        {
            DoClose();
            RefreshParent();
            if (reuse)
            {
                var sale = _observedSale;
                Dispatcher.BeginInvoke(() => SaleWindow.Current.SetProductAndVipAfterOrderRejected(sale),
                    System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            }
        }

        public void ReloadEntity()
        {
            DoLoadSale();
            RefreshParent();
        }

        public void RemoveCurrentAndReload()
        {
            DoClose();
            RefreshParent();
        }

        public void EntityUpdated(Sale newSale)
        {
            _observedSale = newSale;
            RefreshParent();
        }

        public void IsOnModify(bool modifying)
        {
            TitleLabel.Content = modifying ? "修改" + _title : _title;
        }

        /// <summary>
        /// Printing after an edit is chosen in the cashier window, as in SaleOrderWindow.
        /// </summary>
        public bool IsPrint()
        {
            return false;
        }

        /// <summary>
        /// Only the member windows that open this one are reloaded.
        /// </summary>
        private void RefreshParent()
        {
            if (_owner is VipSzWindow vipSzWindow)
            {
                vipSzWindow.Reload();
            }
            else if (_owner is VipOrderWindow vipOrderWindow)
            {
                vipOrderWindow.Reload();
            }
            else if (_owner is VipDzWindowOld vipDzWindow)
            {
                vipDzWindow.Reload();
            }
        }
    }
}
