/*
 * Collects payment for a sale and posts it. The constructor derives the totals into a CashierModel
 * bound as DataContext and subscribes to the expense and returned-crate rows, so any money edit
 * sums the total again. PayButton_Click copies the model's figures, crate counts and payments onto
 * the sale, then DoPay posts it off the UI thread. On success DoPay prints if the checkbox is set,
 * closes, and then either deletes the held order or resets the owning till window. _onPay drops
 * clicks while a post is in flight.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BririRia.app;
using BririRia.basket.model;
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.cache;
using BririRia.common.model;
using BririRia.common.utils;
using BririRia.confirm.window;
using BririRia.pay.model;
using BririRia.pending.service;
using BririRia.print.model;
using BririRia.print.utils;
using BririRia.result;
using BririRia.sale.model;
using BririRia.sale.util;
using BririRia.vip.model;

namespace BririRia.sale.window
{
    /// <summary>
    /// 收银: takes the payment for a sale from the till, a held order or a back-dated sale, posts
    /// it to /tenant/sales and prints it. The total is goods, crate deposits, extras and member
    /// expenses less returned crates; 抹零 comes off it, and the rest is paid in one or two ways.
    /// </summary>
    public partial class SaleCashierWindow
    {
        private readonly Sale _sale;
        private readonly Vip _vip;
        /// <summary>
        /// May be null; only when present with IsBd set is the sale booked as back-dated.
        /// </summary>
        private readonly BdModel _bdModel;
        private readonly bool _isPending;
        private readonly CashierModel _cashierModel;

        /// <summary>
        /// The crate deposits of the goods, kept apart from the returned crates added here.
        /// </summary>
        private readonly int _productBasketCount;
        private readonly decimal _productBasketMoney;

        /// <summary>
        /// Set by DoPay for the whole await and cleared in its finally; PayButton_Click returns at
        /// once while it is set.
        /// </summary>
        private volatile bool _onPay;

        /// <summary>
        /// isPending: the sale is a held order, which is deleted once paid; otherwise a till or
        /// back-dated sale owner empties its cart.
        /// </summary>
        public SaleCashierWindow(Window owner, SaleConfig saleConfig, Sale sale, Vip vip,
            ObservableCollection<VipSzItem> vipSzItems, ObservableCollection<BasketModel> tyItems, BdModel bdModel, bool isPending)
        {
            InitializeComponent();
            Owner = owner;
            Width = (double)Application.Current.Resources["BasicFontSize"] * 50;

            _sale = sale;
            _vip = vip;
            _bdModel = bdModel;
            _isPending = isPending;
            // Read here because PayButton_Click later overwrites BasketTotalCount and
            // BasketTotalMoney with goods plus returned crates; reading them then would count the
            // returns twice.
            _productBasketCount = sale.BasketTotalCount.GetValueOrDefault();
            _productBasketMoney = sale.BasketTotalMoney.GetValueOrDefault();

            VipNameTextBlock.Text = "客户:" + (vip == null ? "临时客户" : vip.VipName);

            // 退押: one row for the crates the customer brings back.
            if (saleConfig.AllowBasket && tyItems.Count == 0)
            {
                // The row is added before the subscription loop below, so its edits also trigger
                // ResetTotalMoney; the placeholders are only input hints.
                tyItems.Add(new BasketModel { CountPlaceHolder = "填写来筐个数", PricePlaceHolder = "填写来筐单价" });
            }

            // SyMoney starts as the goods' crate deposit and ExtraMoney as the sale's extras;
            // ResetTotalMoney adds both into the total.
            _cashierModel = new CashierModel(vip, vipSzItems, tyItems)
            {
                ProductSaleMoney = sale.SaleMoney.GetValueOrDefault(),
                SyMoney = _productBasketMoney,
                ShowSy = saleConfig.AllowBasket,
                ExtraMoney = sale.ExtraTotalMoney.GetValueOrDefault(),
                // 赊账 needs a member who may buy on credit; 充值卡 needs a member.
                AllowSz = vip != null && vip.AllowCredit == 1
            };
            // The radio button for balance is only enabled or disabled; the combo-box list below
            // applies the same member and credit rules.
            PayModeYe.IsEnabled = vip != null;

            // Both combo boxes share one list: a walk-in customer gets four modes, a member five,
            // and a member allowed credit six.
            var payModes = new List<PayModeEnum> { PayModeEnum.XJ, PayModeEnum.WZF, PayModeEnum.ZFB, PayModeEnum.YLK };
            if (vip != null) payModes.Add(PayModeEnum.YE);
            if (_cashierModel.AllowSz) payModes.Add(PayModeEnum.SZ);
            PayMode1ComboBox.ItemsSource = payModes;
            PayMode2ComboBox.ItemsSource = payModes;

            foreach (var vipSzItem in vipSzItems)
            {
                vipSzItem.PropertyChanged += Item_PropertyChanged;
            }
            foreach (var tyItem in tyItems)
            {
                tyItem.PropertyChanged += Item_PropertyChanged;
            }

            // Gives the initial totals and pay amounts before binding, with 抹零 at 0.
            ResetTotalMoney();
            DataContext = _cashierModel;
        }

        private void Window_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The stored choice is applied before the handlers are attached, so restoring it does
            // not write it back.
            PrintCheckBox.IsChecked = PrintConfig.IsPrintFunc(PrintConfig.PrintXs);
            PrintCheckBox.Checked += (o, args) => PrintConfig.Set(PrintConfig.PrintXs, "1");
            PrintCheckBox.Unchecked += (o, args) => PrintConfig.Set(PrintConfig.PrintXs, "0");
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the money properties trigger a new sum; other property changes on a row are
            // ignored.
            if (e.PropertyName == nameof(VipSzItem.SzMoneyAsString) || e.PropertyName == nameof(BasketModel.Money))
            {
                ResetTotalMoney();
            }
        }

        /// <summary>
        /// Sums the total again after an expense or a returned crate changed. 抹零 starts again
        /// from 0, so the amount due is the whole total.
        /// </summary>
        private void ResetTotalMoney()
        {
            _cashierModel.ZcMoney = _cashierModel.ObservedVipSzItemList.Sum(i => i.SzMoney.GetValueOrDefault());
            _cashierModel.TyMoney = _cashierModel.ObservedTyItemList.Sum(i => i.OppositeMoney);
            // Example: goods 100, deposit 20, extras 5, expenses 10 and 3 returned crates at 2
            // (TyMoney -6) give 100+20+5+10-6 = 129.
            _cashierModel.TotalMoney = _cashierModel.ProductSaleMoney + _cashierModel.SyMoney + _cashierModel.ExtraMoney
                                       + _cashierModel.ZcMoney + _cashierModel.TyMoney;
            _cashierModel.MlMoney = 0;
            _cashierModel.RealMoney = _cashierModel.TotalMoney;
            ResetPayMoney();
        }

        private void ResetPayMoney()
        {
            // In split mode the first way takes the whole amount and the second starts at 0;
            // otherwise the single amount is the whole amount due.
            if (_cashierModel.MultiChecked)
            {
                _cashierModel.ResetPayMoney(1, _cashierModel.RealMoney);
                _cashierModel.ResetPayMoney(2, 0);
            }
            else
            {
                _cashierModel.ResetPayMoney(0, _cashierModel.RealMoney);
            }
        }

        private void PayMode_Click(object sender, RoutedEventArgs e)
        {
            // The button's Uid carries the pay-mode code.
            var payMode = PayModeEnum.FromCode(((Button)sender).Uid);
            _cashierModel.PayMode = payMode;

            // The shop's own payment code is shown for the scanned ways of paying.
            var tenantInfo = TenantInfoCache.TenantInfo;
            if (payMode == PayModeEnum.WZF)
            {
                // Without cached tenant info the link becomes null, as for the unscanned modes.
                _cashierModel.CashierCodeLink = tenantInfo?.PersonalWechatCodeLinkUrl;
            }
            else if (payMode == PayModeEnum.ZFB)
            {
                _cashierModel.CashierCodeLink = tenantInfo?.PersonalAlipayCodeLinkUrl;
            }
            else if (payMode == PayModeEnum.YLK)
            {
                _cashierModel.CashierCodeLink = tenantInfo?.PersonalYlkCodeLinkUrl;
            }
            else
            {
                _cashierModel.CashierCodeLink = null;
            }
        }

        /// <summary>
        /// 组合支付: the first way takes the whole amount until the second is given a share.
        /// </summary>
        private void MultiCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (_cashierModel.MultiChecked)
            {
                _cashierModel.MultiPayModeVisibility = Visibility.Visible;
                _cashierModel.SinglePayModeVisibility = Visibility.Collapsed;
                // The current single mode becomes the first way; the second is cleared, so
                // PayButton_Click refuses until one is picked.
                _cashierModel.PayMode1 = _cashierModel.PayMode;
                _cashierModel.PayMode2 = null;
            }
            else
            {
                _cashierModel.MultiPayModeVisibility = Visibility.Hidden;
                _cashierModel.SinglePayModeVisibility = Visibility.Visible;
            }
            ResetPayMoney();
        }

        private void PayButton_Click(object sender, RoutedEventArgs e)
        {
            if (_onPay) return;

            PostPay pay1;
            PostPay pay2 = null;
            if (_cashierModel.MultiChecked)
            {
                // PayMode2 is null right after split mode is switched on.
                if (_cashierModel.PayMode1 == null || _cashierModel.PayMode2 == null)
                {
                    new MessageWindow("请选择支付方式！", false, false, this, MessageType.Info).ShowDialog(false);
                    return;
                }
                if (_cashierModel.PayMode1 == _cashierModel.PayMode2)
                {
                    new MessageWindow("两种支付方式不能相同！", false, false, this, MessageType.Info).ShowDialog(false);
                    return;
                }
                pay1 = new PostPay { PayMode = _cashierModel.PayMode1.Code, Money = _cashierModel.PayMoney1 };
                pay2 = new PostPay { PayMode = _cashierModel.PayMode2.Code, Money = _cashierModel.PayMoney2 };
            }
            else
            {
                // A single payment is the amount due after 抹零, not the gross total.
                pay1 = new PostPay { PayMode = _cashierModel.PayMode.Code, Money = _cashierModel.RealMoney };
            }

            // Rows with a zero count are dropped. Two rows of 3 and 2 crates give backBasketCount
            // -5.
            var tyItems = _cashierModel.ObservedTyItemList.Where(i => i.Count != 0).ToList();
            var backBasketCount = -tyItems.Sum(i => i.Count);

            // A document type already on the sale, as on a held order, is kept; otherwise the sale
            // is XS.
            _sale.DocumentType = _sale.DocumentType ?? DocumentTypeEnum.XS.Code;
            _sale.VipId = _vip?.Id;
            _sale.Description = DescriptionTextBox.Text.GetNullIfNullOrWhiteSpaceAndTrim();
            // Zero expense rows are left out of the posted list.
            _sale.SzList = _cashierModel.ObservedVipSzItemList.Where(i => i.SzMoney.GetValueOrDefault() != 0).ToList();
            _sale.SzTotalMoney = _cashierModel.ZcMoney;
            // Returned crates are stored with a negative count and money.
            _sale.BasketItemList = tyItems.Select(i => new BasketItem
            {
                BasketCount = -i.Count,
                UnitBasketPrice = i.Price,
                BasketMoney = i.OppositeMoney
            }).ToList();
            _sale.ProductBasketCount = _productBasketCount;
            _sale.ProductBasketMoney = _productBasketMoney;
            _sale.BackBasketCount = backBasketCount;
            _sale.BackBasketMoney = _cashierModel.TyMoney;
            // Example: 10 goods crates with 5 returned gives 5; money 20 plus a TyMoney of -6
            // gives 14.
            _sale.BasketTotalCount = _productBasketCount + backBasketCount;
            _sale.BasketTotalMoney = _productBasketMoney + _cashierModel.TyMoney;
            _sale.TotalSaleMoney = _cashierModel.TotalMoney;
            _sale.MlMoney = _cashierModel.MlMoney;
            // RealMoney is the goods alone less 抹零; TotalRealMoney is the whole amount due.
            _sale.RealMoney = _cashierModel.ProductSaleMoney - _cashierModel.MlMoney;
            _sale.TotalRealMoney = _cashierModel.RealMoney;
            // A back-dated sale is booked on its day as the other back-dated documents are: Bd
            // with CreatedTime; RecordedTime stays the time of entry.
            if (_bdModel != null && _bdModel.IsBd)
            {
                _sale.Bd = 1;
                _sale.CreatedTime = _bdModel.BdTime;
            }
            SaleUtil.RefactorPay(_sale, pay1, pay2);
            // PayModes is built from PayList after RefactorPay, so the order of these two lines
            // matters.
            _sale.PayModes = string.Join(",", _sale.PayList.Select(p => p.PayMode));

            DoPay();
        }

        private async void DoPay()
        {
            _onPay = true;
            try
            {
                LoadingWindow.Current.Show(this);
                // The post runs on a worker thread so the window stays responsive. The loading
                // window is hidden here for the message boxes and again in finally, so an
                // exception also hides it.
                var result = await Task.Run(() => ByHttpClient.Post<Sale>("/tenant/sales", _sale));
                LoadingWindow.Current.Hide();

                // On failure the window stays open for another try; the sale object keeps the
                // fields written by PayButton_Click.
                if (result.Code != "1")
                {
                    ByHttpClient.HandleErrorMessage(result, this, false);
                    return;
                }

                // Printing comes before the success message; Print logs its own errors, so a
                // printer fault does not stop the close below.
                if (PrintCheckBox.IsChecked.GetValueOrDefault())
                {
                    Print(result);
                }

                new MessageWindow("收银成功！", false, false, this, MessageType.Success).ShowDialog(false);
                // Owner is read before Close so the owning window can still be told to reset
                // afterwards.
                var owner = Owner;
                DoClose();

                // A held order is deleted locally by the sale's Id and the till's pending list
                // reloaded; otherwise the till or back-dated window that opened this one empties
                // its cart.
                if (_isPending)
                {
                    PendingSaleService.DeleteById(_sale.Id);
                    SaleWindow.Current?.RetrievePendingOrders();
                }
                else if (owner is SaleWindow saleWindow)
                {
                    saleWindow.Reset();
                }
                else if (owner is BdSaleWindow bdSaleWindow)
                {
                    bdSaleWindow.Reset();
                }
            }
            finally
            {
                LoadingWindow.Current.Hide();
                _onPay = false;
            }
        }

        /// <summary>
        /// Prints the sale as the server stored it, filled in from the posted one where the reply
        /// leaves a field out, with the member's balance after the sale. Print errors are only
        /// logged: the sale is paid.
        /// </summary>
        private void Print(Result<Sale> result)
        {
            try
            {
                // A reply without data prints the posted sale itself.
                var createdSale = result.Data ?? _sale;
                createdSale.DocumentType = createdSale.DocumentType ?? _sale.DocumentType;
                createdSale.ProductList = createdSale.ProductList ?? _sale.ProductList;
                createdSale.SzList = createdSale.SzList ?? _sale.SzList;
                createdSale.BasketItemList = createdSale.BasketItemList ?? _sale.BasketItemList;
                createdSale.PayList = createdSale.PayList ?? _sale.PayList;
                // Falls back from the reply to the posted sale, then to the current time.
                createdSale.RecordedTime = createdSale.RecordedTime ?? _sale.RecordedTime ?? TimeInterval.GetInstance().CurrentTime();
                createdSale.EmployeeName = createdSale.EmployeeName ?? TenantInfoCache.Employee.EmployeeName;
                createdSale.VipName = createdSale.VipName ?? _vip?.VipName;
                // A walk-in customer prints with code "0000".
                createdSale.VipCode = createdSale.VipCode ?? (_vip == null ? "0000" : _vip.VipCode);

                // Without an accountBalance from the server the receipt shows 0; nothing is
                // estimated here.
                decimal balance = 0;
                if (result.Others != null && result.Others.ContainsKey("accountBalance"))
                {
                    balance = Convert.ToDecimal(result.Others["accountBalance"]);
                }
                PrintUtils.PrintSale(createdSale, balance, true);
            }
            catch (Exception ex)
            {
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        private void DoClose()
        {
            // Owner may be null, hence the conditional call.
            Owner?.Activate();
            Close();
        }

        private void HeaderGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes without posting, as the close button does.
            if (Keyboard.IsKeyDown(Key.Escape))
            {
                DoClose();
            }
        }
    }
}
