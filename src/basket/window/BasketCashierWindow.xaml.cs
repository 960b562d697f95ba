using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BririRia.app;
using BririRia.basket.model;
using BririRia.basket.page;
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.model;
using BririRia.common.utils;
using BririRia.confirm.window;
using BririRia.pay.model;
using BririRia.print.model;
using BririRia.print.utils;
using BririRia.vip.model;

namespace BririRia.basket.window
{
    /// <summary>
    /// Takes the payment of a crate document. A new deposit or return comes from BasketWindow and
    /// is posted to /tenant/baskets; an edited one comes from BasketOrderPage and is put back
    /// there under its Id.
    /// </summary>
    public partial class BasketCashierWindow
    {
        private readonly Window _owner;
        private readonly BasketOrderPage _basketOrderPage;
        private readonly Basket _basket;
        private readonly Vip _vip;
        private readonly bool _isModify;
        private readonly BdModel _bdModel;
        private readonly BasketCashierModel _model = new BasketCashierModel();
        /// <summary>
        /// Returns (TY, XTTY) carry negative money; the payments take the same sign.
        /// </summary>
        private readonly bool _isTy;
        private volatile bool _onSubmit;
        private bool _done;

        public BasketCashierWindow(Window owner, BasketOrderPage basketOrderPage, Basket basket, Vip vip, bool isModify,
            BdModel bdModel)
        {
            InitializeComponent();
            Owner = _owner = owner;
            var fontSize = (double) Application.Current.Resources["BasicFontSize"];
            Width = fontSize * 30;
            Height = fontSize * 24;

            _basketOrderPage = basketOrderPage;
            _basket = basket;
            _vip = vip;
            _isModify = isModify;
            _bdModel = bdModel;
            _isTy = basket.TotalMoney.GetValueOrDefault() < 0;

            if (_isTy)
            {
                TitleTextBlock.Text = "退款";
                RealMoneyTitle.Text = "应退：";
                PayMoneyTitle.Text = "实退：";
                ConfirmButton.Content = "确认退款";
            }

            VipTextBlock.Text = "客户：" + (vip == null ? "临时客户" : vip.VipName + "  余额：" + vip.Czye);
            // Balance and credit are a member's: a walk-in customer pays by cash or card only.
            _model.AllowYe = vip != null;
            _model.AllowSz = vip != null && vip.AllowCredit == 1;
            _model.VipYe = vip == null ? 0 : vip.AccountBalance.GetValueOrDefault();
            _model.RealMoney = Math.Abs(basket.TotalMoney.GetValueOrDefault());
            _model.PayMode1 = PayModeEnum.XJ;
            _model.PayMode2 = PayModeEnum.WZF;

            var payModes = new List<PayModeEnum> {PayModeEnum.XJ, PayModeEnum.WZF, PayModeEnum.ZFB, PayModeEnum.YLK};
            if (_model.AllowYe)
            {
                payModes.Add(PayModeEnum.YE);
            }
            if (_model.AllowSz)
            {
                payModes.Add(PayModeEnum.SZ);
            }
            PayMode1ComboBox.ItemsSource = payModes;
            PayMode2ComboBox.ItemsSource = payModes;

            CashierPanel.DataContext = _model;
        }

        private void Window_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The stored choice is applied before the handlers are attached, so restoring it does
            // not write it back.
            PrintCheckBox.IsChecked = PrintConfig.IsPrintFunc(PrintConfig.PrintBasket);
            PrintCheckBox.Checked += (o, args) => PrintConfig.Set(PrintConfig.PrintBasket, "1");
            PrintCheckBox.Unchecked += (o, args) => PrintConfig.Set(PrintConfig.PrintBasket, "0");
            PayMoneyTextBox.Focus();
        }

        private void Header_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Escape))
            {
                CancelButton_Click(null, null);
            }
            else if (Keyboard.IsKeyDown(Key.Return))
            {
                ConfirmButton_Click(null, null);
            }
        }

        private void PayMode_OnChecked(object sender, RoutedEventArgs e)
        {
            var payMode = PayModeEnum.FromCode(((RadioButton) sender).Uid);
            _model.PayMode = payMode;
            // Only cash is counted out, so only cash takes the amount handed over.
            _model.PayMoneyEnabled = payMode == PayModeEnum.XJ;
            if (!_model.PayMoneyEnabled)
            {
                _model.PayMoney = "";
                PayMoneyTextBox.Text = "";
                _model.ReturnedMoney = "0.00";
            }
        }

        private void PayMoney_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // 找零 = handed over less the amount due; nothing is returned while it falls short.
            var text = InputCheck.MakeDoubleValue(PayMoneyTextBox.Text);
            var payMoney = string.IsNullOrWhiteSpace(text) ? 0 : Convert.ToDecimal(text);
            var returned = payMoney - _model.RealMoney;
            _model.ReturnedMoney = MathCalculateUtil.RoundAsStringWithDecimalExactly(returned > 0 ? returned : 0, 2);
        }

        private void MultiCheckBox_OnChanged(object sender, RoutedEventArgs e)
        {
            if (_model.MultiChecked)
            {
                _model.SinglePayModeVisibility = Visibility.Collapsed;
                _model.MultiPayModeVisibility = Visibility.Visible;
                // The first way takes the whole amount until the user splits it.
                _model.PayMoney1 = _model.RealMoneyAsString;
            }
            else
            {
                _model.SinglePayModeVisibility = Visibility.Visible;
                _model.MultiPayModeVisibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// The payments as posted: one for a single way, two for a split (a zero second share is
        /// left out), each signed like the document.
        /// </summary>
        private List<PostPay> MakePayList()
        {
            var sign = _isTy ? -1 : 1;
            var payList = new List<PostPay>();
            if (!_model.MultiChecked)
            {
                payList.Add(new PostPay {PayMode = _model.PayMode.Code, Money = sign * _model.RealMoney});
                return payList;
            }

            var money1 = string.IsNullOrWhiteSpace(_model.PayMoney1) ? 0 : Convert.ToDecimal(_model.PayMoney1);
            var money2 = string.IsNullOrWhiteSpace(_model.PayMoney2) ? 0 : Convert.ToDecimal(_model.PayMoney2);
            payList.Add(new PostPay {PayMode = _model.PayMode1.Code, Money = sign * money1});
            if (money2 != 0)
            {
                payList.Add(new PostPay {PayMode = _model.PayMode2.Code, Money = sign * money2});
            }
            return payList;
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            if (_onSubmit)
            {
                return;
            }

            if (_model.MultiChecked && _model.PayMode1 == _model.PayMode2)
            {
                new MessageWindow("两种收款方式不能相同！", false, false, this, MessageType.Info).ShowDialog(false, true);
                return;
            }

            var payList = MakePayList();
            // A deposit paid from the prepaid balance cannot take more than the balance holds.
            var yeMoney = 0M;
            foreach (var pay in payList)
            {
                if (pay.PayMode == PayModeEnum.YE.Code)
                {
                    yeMoney += pay.Money.GetValueOrDefault();
                }
            }
            if (yeMoney > 0 && yeMoney > _model.VipYe)
            {
                new MessageWindow("充值卡余额不足！", false, false, this, MessageType.Info).ShowDialog(false, true);
                return;
            }

            DoSubmit(payList);
        }

        private async void DoSubmit(List<PostPay> payList)
        {
            Basket resultBasket = null;
            var isZf = false;
            var isFresh = false;
            var isBd = false;
            try
            {
                _onSubmit = true;
                var postBasket = new PostBasket
                {
                    Id = _isModify ? _basket.Id : null,
                    VipId = _vip == null ? _basket.VipId : _vip.Id,
                    DocumentType = _basket.DocumentType,
                    Description = _basket.Description,
                    BasketItemList = new List<PostBasketItem>(),
                    PayList = payList
                };
                foreach (var basketItem in _basket.BasketItemList)
                {
                    postBasket.BasketItemList.Add(new PostBasketItem
                    {
                        ProductId = basketItem.ProductId,
                        BasketCount = basketItem.BasketCount,
                        UnitBasketPrice = basketItem.UnitBasketPrice
                    });
                }
                if (_bdModel != null && _bdModel.IsBd)
                {
                    postBasket.Bd = 1;
                    postBasket.CreatedTime = _bdModel.BdTime;
                    isBd = true;
                }

                LoadingWindow.Current.Show(this);
                var result = await Task.Run(() => _isModify
                    ? ByHttpClient.Put<Basket>("/tenant/baskets", postBasket)
                    : ByHttpClient.Post<Basket>("/tenant/baskets", postBasket));
                LoadingWindow.Current.Hide();

                if (result.Code == "1" && result.Data != null)
                {
                    // Where the reply leaves a part out, the posted document fills it in.
                    resultBasket = result.Data;
                    resultBasket.DocumentType = resultBasket.DocumentType ?? _basket.DocumentType;
                    resultBasket.BasketItemList = resultBasket.BasketItemList ?? _basket.BasketItemList;
                    resultBasket.PayList = resultBasket.PayList ?? payList.ConvertAll(p => new Pay {PayMode = p.PayMode, Money = p.Money});
                    resultBasket.CreatedTime = resultBasket.CreatedTime ?? postBasket.CreatedTime ?? TimeInterval.GetInstance().CurrentTime();
                    resultBasket.VipName = resultBasket.VipName ?? _vip?.VipName;
                    if (PrintCheckBox.IsChecked == true)
                    {
                        PrintUtils.PrintBasket(resultBasket, BalanceAfter(payList, result.Others), true);
                    }
                    _done = true;
                    DoClose();
                    return;
                }

                // While editing, the server may answer that the document was voided (state 0) or
                // changed (state 9) meanwhile; the page then drops or reloads it.
                if (_isModify && result.Code == "sync.000001" && result.Others != null && result.Others.ContainsKey("state"))
                {
                    try
                    {
                        var state = Convert.ToInt32(Convert.ToString(result.Others["state"]));
                        isZf = state == 0;
                        isFresh = state == 9;
                    }
                    catch (Exception exception)
                    {
                        App.log.Error(exception.Message);
                        App.log.Error(exception.StackTrace);
                    }
                }
                ByHttpClient.HandleErrorMessage(result, this, false);
                if (isZf || isFresh)
                {
                    _done = true;
                    DoClose();
                }
            }
            finally
            {
                LoadingWindow.Current.Hide();
                _onSubmit = false;
                if (_done)
                {
                    Report(resultBasket, isZf, isFresh, isBd);
                }
            }
        }

        /// <summary>
        /// The member's balance once this document is paid, as the server reports it; without
        /// that, balance and credit payments come off it (a return's negative payments add back).
        /// </summary>
        private decimal BalanceAfter(List<PostPay> payList, Dictionary<string, object> others)
        {
            if (others != null && others.ContainsKey("accountBalance"))
            {
                return Convert.ToDecimal(others["accountBalance"]);
            }
            if (_vip == null)
            {
                return 0;
            }
            var balance = _vip.AccountBalance.GetValueOrDefault();
            foreach (var pay in payList)
            {
                if (pay.PayMode == PayModeEnum.YE.Code || pay.PayMode == PayModeEnum.SZ.Code)
                {
                    balance -= pay.Money.GetValueOrDefault();
                }
            }
            return MathCalculateUtil.Round(balance, 2);
        }

        /// <summary>
        /// Tells the caller the outcome: the edit page gets the saved document or the state the
        /// server reported, the crate list takes a new document into its page.
        /// </summary>
        private void Report(Basket resultBasket, bool isZf, bool isFresh, bool isBd)
        {
            if (_basketOrderPage != null)
            {
                _basketOrderPage.ResetAfterModify(resultBasket, isZf, isFresh, false);
                return;
            }
            if (resultBasket != null && _owner is BasketWindow basketWindow)
            {
                basketWindow.DealBasketOrder(resultBasket, isBd);
                basketWindow.Reset();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (_onSubmit)
            {
                return;
            }
            DoClose();
            // Leaving without paying keeps the edit page in edit mode with its input.
            _basketOrderPage?.ResetAfterModify(null, false, false, false);
        }

        private void DoClose()
        {
            _owner.Activate();
            Close();
        }
    }
}
