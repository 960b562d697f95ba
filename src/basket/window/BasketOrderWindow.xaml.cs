using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using BririRia.basket.model;
using BririRia.basket.page;
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.interface1;
using BririRia.confirm.window;
using BririRia.vip.window;

namespace BririRia.basket.window
{
    /// <summary>
    /// One crate document, opened from the crate list, and over the whole screen
    /// (BasketOrderWindowMaximized) from a member's order lists. It hosts BasketOrderPage and keeps
    /// the list's row and totals in step after a void or an edit; a member window that opened it
    /// reloads instead.
    /// </summary>
    public partial class BasketOrderWindow : IOrderPageOutInterface<Basket>
    {
        private Basket _observedBasket;
        private readonly Window _owner;
        private readonly BasketOrderPage _basketOrderPage;
        private readonly string _title;
        private volatile bool _onOpenDetail;

        public BasketOrderWindow(Window owner, Basket basket)
        {
            InitializeComponent();
            Owner = _owner = owner;
            var fontSize = (double) Application.Current.Resources["BasicFontSize"];
            Width = fontSize * 50;
            Height = fontSize * 32;
            _observedBasket = basket;
            _title = basket.DocumentType == "TY" || basket.DocumentType == "XTTY" ? "来筐单据" : "押筐单据";
            TitleLabel.Content = _title;

            _basketOrderPage = new BasketOrderPage(this, this);
            _basketOrderPage.InitBasket(basket);
            Frame.Content = _basketOrderPage;
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (_onOpenDetail)
            {
                return;
            }

            // Unsaved edits are dropped only after the user confirms.
            if (_basketOrderPage.OnModifyMode())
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
            _owner.Activate();
            _owner.Focus();
            Close();
        }

        /// <summary>
        /// Reloads the document from the server; one voided meanwhile closes the window and leaves
        /// the list. A member window that opened this one was reloaded by ReloadEntity already.
        /// </summary>
        private async void DoLoadBasket()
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
                var id = _observedBasket.Id;
                var result = await Task.Run(() => ByHttpClient.Get<Basket>("/tenant/baskets/" + id + "/u",
                    new Dictionary<string, string> {{"Bellanix-Request-Items", "basket,pay"}}));
                LoadingWindow.Current.Hide();
                if (result.Code == "1")
                {
                    var basket = result.Data;
                    if (basket == null)
                    {
                        return;
                    }

                    if (basket.State == OrderStateEnum.Rejected.Code)
                    {
                        new MessageWindow("该单据已作废！", false, false, this).ShowDialog(false, true);
                        voided = true;
                        return;
                    }

                    if (_owner is BasketWindow)
                    {
                        EntityUpdated(basket);
                    }
                    else
                    {
                        _observedBasket = basket;
                    }
                    _basketOrderPage.InitBasket(basket);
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
                    if (_owner is BasketWindow)
                    {
                        RemoveCurrentAndReload();
                    }
                    else
                    {
                        DoClose();
                    }
                }
            }
        }

        public void ZfSuccess(bool reuse)
        {
            RemoveCurrentAndReload();
        }

        public void ReloadEntity()
        {
            DoLoadBasket();
            RefreshParent();
        }

        public void RemoveCurrentAndReload()
        {
            DoClose();
            if (_owner is BasketWindow basketWindow)
            {
                basketWindow.RemoveAndReload(_observedBasket);
            }
            RefreshParent();
        }

        /// <summary>
        /// The list row of the old document is swapped for the new one, which may carry another
        /// Id.
        /// </summary>
        public void EntityUpdated(Basket newBasket)
        {
            if (_owner is BasketWindow basketWindow)
            {
                basketWindow.ReplaceBasket(_observedBasket.Id, newBasket);
            }
            _observedBasket = newBasket;
            RefreshParent();
        }

        public void IsOnModify(bool modifying)
        {
            TitleLabel.Content = modifying ? "修改" + _title : _title;
        }

        /// <summary>
        /// Printing after an edit is chosen in the cashier window.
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
