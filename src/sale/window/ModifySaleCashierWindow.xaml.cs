using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BririRia.app;
using BririRia.basket.model;
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.utils;
using BririRia.confirm.window;
using BririRia.pay.model;
using BririRia.print.model;
using BririRia.print.utils;
using BririRia.sale.model;
using BririRia.sale.page;
using BririRia.sale.util;
using BririRia.vip.model;

namespace BririRia.sale.window
{
    /// <summary>
    /// Takes the payment of an edited sale and puts it back to /tenant/sales under its Id. The
    /// outcome goes back to SaleOrderPage through UpdateSale.
    /// </summary>
    public partial class ModifySaleCashierWindow
    {
        private readonly Window _owner;
        private readonly SaleOrderPage _saleOrderPage;
        private readonly Sale _sale;
        private readonly Vip _vip;
        private readonly CashierModel _model;
        private volatile bool _onSubmit;

        public ModifySaleCashierWindow(Window owner, SaleOrderPage saleOrderPage, Sale sale, Vip vip)
        {
            InitializeComponent();
            Owner = _owner = owner;
            var fontSize = (double) Application.Current.Resources["BasicFontSize"];
            Width = fontSize * 30;
            Height = fontSize * 26;

            _saleOrderPage = saleOrderPage;
            _sale = sale;
            _vip = vip;
            _model = new CashierModel(vip, new ObservableCollection<VipSzItem>(), new ObservableCollection<BasketModel>());

            VipTextBlock.Text = "客户：" + (vip == null ? "临时客户" : vip.VipName + "  余额：" + vip.Czye);
            OrderTextBlock.Text = "单号：" + sale.SaleCode;

            // The amount due is everything on the edited sale: goods, crates, extras and expenses.
            _model.ProductSaleMoney = sale.SaleMoney.GetValueOrDefault();
            _model.TotalMoney = MathCalculateUtil.Round(sale.SaleMoney.GetValueOrDefault() + sale.BasketTotalMoney.GetValueOrDefault()
                                                        + sale.ExtraTotalMoney.GetValueOrDefault() + sale.SzTotalMoney.GetValueOrDefault(), 2);
            _model.RealMoney = _model.TotalMoney;
            _model.ResetPayMoney(0, _model.RealMoney);
            _model.MultiEnabled = _model.RealMoney > 0;
            // Balance and credit are a member's: a walk-in customer pays by cash or card only.
            PayModeYe.IsEnabled = vip != null;
            _model.AllowSz = vip != null && vip.AllowCredit == 1;
            _model.PayMode1 = PayModeEnum.XJ;
            _model.PayMode2 = PayModeEnum.WZF;

            var payModes = new List<PayModeEnum> {PayModeEnum.XJ, PayModeEnum.WZF, PayModeEnum.ZFB, PayModeEnum.YLK};
            if (vip != null)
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
            // Checked here, not in the XAML: its handler needs _model, which InitializeComponent
            // does not have yet.
            PayModeXj.IsChecked = true;
        }

        private void Window_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The stored choice is applied before the handlers are attached, so restoring it does
            // not write it back.
            PrintCheckBox.IsChecked = PrintConfig.IsPrintFunc(PrintConfig.PrintXs);
            PrintCheckBox.Checked += (o, args) => PrintConfig.Set(PrintConfig.PrintXs, "1");
            PrintCheckBox.Unchecked += (o, args) => PrintConfig.Set(PrintConfig.PrintXs, "0");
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
        }

        private void PayMode_OnChecked(object sender, RoutedEventArgs e)
        {
            _model.PayMode = PayModeEnum.FromCode(((RadioButton) sender).Uid);
        }

        private void MultiCheckBox_OnChanged(object sender, RoutedEventArgs e)
        {
            if (_model.MultiChecked)
            {
                _model.SinglePayModeVisibility = Visibility.Collapsed;
                _model.MultiPayModeVisibility = Visibility.Visible;
                // The first way takes the whole amount until the user splits it.
                _model.ResetPayMoney(1, _model.RealMoney);
                _model.ResetPayMoney(2, 0);
            }
            else
            {
                _model.SinglePayModeVisibility = Visibility.Visible;
                _model.MultiPayModeVisibility = Visibility.Hidden;
                _model.ResetPayMoney(0, _model.RealMoney);
            }
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            if (_onSubmit)
            {
                return;
            }

            PostPay pay1;
            PostPay pay2 = null;
            if (_model.MultiChecked)
            {
                if (_model.PayMode1 == _model.PayMode2)
                {
                    new MessageWindow("两种收款方式不能相同！", false, false, this, MessageType.Info).ShowDialog(false, true);
                    return;
                }
                pay1 = new PostPay {PayMode = _model.PayMode1.Code, Money = _model.PayMoney1};
                pay2 = new PostPay {PayMode = _model.PayMode2.Code, Money = _model.PayMoney2};
            }
            else
            {
                pay1 = new PostPay {PayMode = _model.PayMode.Code, Money = _model.RealMoney};
            }

            // The prepaid balance cannot pay more than it holds; the balance already has the
            // sale's former balance payments added back.
            var yeMoney = (pay1.PayMode == PayModeEnum.YE.Code ? pay1.Money.GetValueOrDefault() : 0)
                          + (pay2 != null && pay2.PayMode == PayModeEnum.YE.Code ? pay2.Money.GetValueOrDefault() : 0);
            if (yeMoney > 0 && (_vip == null || yeMoney > _vip.AccountBalance.GetValueOrDefault()))
            {
                new MessageWindow("充值卡余额不足！", false, false, this, MessageType.Info).ShowDialog(false, true);
                return;
            }

            // Only sales (XS) are edited; returns are refused by the page.
            _sale.DocumentType = DocumentTypeEnum.XS.Code;
            SaleUtil.RefactorPay(_sale, pay1, pay2);
            _sale.PayModes = string.Join(",", _sale.PayList.Select(p => p.PayMode));
            _sale.MlMoney = _model.MlMoney;
            _sale.RealMoney = _sale.SaleMoney.GetValueOrDefault() - _model.MlMoney;
            _sale.TotalSaleMoney = _model.TotalMoney;
            _sale.TotalRealMoney = _model.RealMoney;
            DoSubmit();
        }

        private async void DoSubmit()
        {
            try
            {
                _onSubmit = true;
                LoadingWindow.Current.Show(this);
                var result = await Task.Run(() => ByHttpClient.Put<Sale>("/tenant/sales", _sale));
                LoadingWindow.Current.Hide();

                if (result.Code == "1" && result.Data != null)
                {
                    // Where the reply leaves a part out, the posted sale fills it in.
                    var sale = result.Data;
                    sale.DocumentType = sale.DocumentType ?? _sale.DocumentType;
                    sale.ProductList = sale.ProductList ?? _sale.ProductList;
                    sale.SzList = sale.SzList ?? _sale.SzList;
                    sale.BasketItemList = sale.BasketItemList ?? _sale.BasketItemList;
                    sale.PayList = sale.PayList ?? _sale.PayList;
                    sale.RecordedTime = sale.RecordedTime ?? _sale.RecordedTime;
                    DoClose();
                    // UpdateSale fills in the customer and names before the receipt is printed.
                    _saleOrderPage.UpdateSale(sale, false, false, false);
                    if (PrintCheckBox.IsChecked == true)
                    {
                        PrintUtils.PrintSale(sale, BalanceAfter(result.Others), true);
                    }
                    return;
                }

                // The server may answer that the sale was voided (state 0) or changed (state 9)
                // meanwhile; the page then drops or reloads it.
                var isZf = false;
                var isFresh = false;
                if (result.Code == "sync.000001" && result.Others != null && result.Others.ContainsKey("state"))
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
                    DoClose();
                    _saleOrderPage.UpdateSale(null, isZf, isFresh, false);
                }
            }
            finally
            {
                LoadingWindow.Current.Hide();
                _onSubmit = false;
            }
        }

        /// <summary>
        /// The member's balance once the edited sale is paid, as the server reports it; without
        /// that, balance and credit payments come off the balance the page fetched.
        /// </summary>
        private decimal BalanceAfter(Dictionary<string, object> others)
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
            foreach (var pay in _sale.PayList)
            {
                if (pay.PayMode == PayModeEnum.YE.Code || pay.PayMode == PayModeEnum.SZ.Code)
                {
                    balance -= pay.Money.GetValueOrDefault();
                }
            }
            return MathCalculateUtil.Round(balance, 2);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (_onSubmit)
            {
                return;
            }
            DoClose();
            // Leaving without paying keeps the page in edit mode with its input.
            _saleOrderPage.UpdateSale(null, false, false, false);
        }

        private void DoClose()
        {
            _owner.Activate();
            Close();
        }
    }
}
