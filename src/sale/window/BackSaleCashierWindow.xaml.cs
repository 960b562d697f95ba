/*
 * Refunds a return built in BackSaleWindow. The constructor fixes the refund total as goods money
 * plus crate money and shows both amounts, and the cashier then picks one pay mode. The pay button
 * fills the sale's totals, document type and back-date fields, and DoPay posts it off the UI
 * thread, with a busy flag blocking a second post. On success the window prints if asked and moves
 * the back date to today unless continuous back-dating is on. It then resets the owning
 * BackSaleWindow, closes, and shows the success dialog under that owner.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using BririRia.app;
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.cache;
using BririRia.common.model;
using BririRia.common.utils;
using BririRia.confirm.window;
using BririRia.pay.model;
using BririRia.print.model;
using BririRia.print.utils;
using BririRia.result;
using BririRia.sale.model;
using BririRia.sale.util;
using BririRia.vip.model;

namespace BririRia.sale.window
{
    /// <summary>
    /// 退货收银: pays back a return from BackSaleWindow. The goods and the crates that come back
    /// with them are refunded in one way of paying; the return is posted to /tenant/sales as a
    /// sale document of type XT, on the back date when one is chosen, and printed.
    /// </summary>
    public partial class BackSaleCashierWindow
    {
        private readonly Sale _sale;
        private readonly Vip _vip;
        private readonly BdModel _bdModel;
        /// <summary>
        /// Null amounts count as zero, so goods 120.50 and crates 30 give 150.50, which is posted
        /// as both the total sale money and the total real money.
        /// </summary>
        private readonly decimal _totalMoney;
        /// <summary>
        /// Stays PayModeEnum.XJ until a pay-mode button is clicked.
        /// </summary>
        private PayModeEnum _payMode = PayModeEnum.XJ;
        /// <summary>
        /// Set by DoPay for the whole request and cleared in its finally, so a repeated click on
        /// pay returns at once instead of posting the return twice.
        /// </summary>
        private volatile bool _onPay;

        public BackSaleCashierWindow(Window owner, Sale sale, Vip vip, BdModel bdModel)
        {
            InitializeComponent();
            Owner = owner;
            Width = (double)Application.Current.Resources["BasicFontSize"] * 30;

            _sale = sale;
            _vip = vip;
            _bdModel = bdModel;
            _totalMoney = sale.SaleMoney.GetValueOrDefault() + sale.BasketTotalMoney.GetValueOrDefault();

            VipNameTextBlock.Text = "客户:" + (vip == null ? "临时客户" : vip.VipName);
            SaleMoneyTextBlock.Text = MathCalculateUtil.RoundAsStringWithDecimalExactly(sale.SaleMoney.GetValueOrDefault(), 2);
            BasketMoneyTextBlock.Text = MathCalculateUtil.RoundAsStringWithDecimalExactly(sale.BasketTotalMoney.GetValueOrDefault(), 2);
            TotalMoneyTextBlock.Text = MathCalculateUtil.RoundAsStringWithDecimalExactly(_totalMoney, 2);

            // 充值卡 and 赊账 put the refund on the member's account, so they need a member.
            PayModeYe.IsEnabled = PayModeSz.IsEnabled = vip != null;
            PayModeTextBlock.Text = _payMode.Name;
        }

        private void Window_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The saved setting is read before the handlers are attached, so setting IsChecked
            // here does not write it back.
            PrintCheckBox.IsChecked = PrintConfig.IsPrintFunc(PrintConfig.PrintXs);
            PrintCheckBox.Checked += (o, args) => PrintConfig.Set(PrintConfig.PrintXs, "1");
            PrintCheckBox.Unchecked += (o, args) => PrintConfig.Set(PrintConfig.PrintXs, "0");
        }

        private void PayMode_Click(object sender, RoutedEventArgs e)
        {
            // Each pay-mode button carries its pay mode code in Uid.
            _payMode = PayModeEnum.FromCode(((FrameworkElement)sender).Uid);
            PayModeTextBlock.Text = _payMode.Name;
        }

        private void PayButton_Click(object sender, RoutedEventArgs e)
        {
            if (_onPay) return;

            // Null crate counts count as zero; lines with 2 and 3 crates give 5, which is stored
            // as both the product crate count and the total crate count.
            var basketCount = _sale.ProductList.Sum(p => p.BasketCount.GetValueOrDefault());
            _sale.DocumentType = DocumentTypeEnum.XT.Code;
            _sale.VipId = _vip?.Id;
            _sale.Description = DescriptionTextBox.Text.GetNullIfNullOrWhiteSpaceAndTrim();
            _sale.ProductBasketCount = basketCount;
            _sale.ProductBasketMoney = _sale.BasketTotalMoney;
            _sale.BasketTotalCount = basketCount;
            _sale.TotalSaleMoney = _totalMoney;
            _sale.TotalRealMoney = _totalMoney;
            _sale.RealMoney = _sale.SaleMoney;
            _sale.MlMoney = 0;
            // Only a back-dated return is flagged Bd = 1 and stamped with the chosen date;
            // otherwise CreatedTime is left as it came in.
            if (_bdModel != null && _bdModel.IsBd)
            {
                _sale.Bd = 1;
                _sale.CreatedTime = _bdModel.BdTime;
            }
            // The whole total goes into a single pay entry in the chosen mode, and PayModes then
            // names just that one code.
            SaleUtil.RefactorPay(_sale, new PostPay { PayMode = _payMode.Code, Money = _totalMoney }, null);
            _sale.PayModes = _payMode.Code;

            DoPay();
        }

        private async void DoPay()
        {
            _onPay = true;
            try
            {
                LoadingWindow.Current.Show(this);
                var result = await Task.Run(() => ByHttpClient.Post<Sale>("/tenant/sales", _sale));
                // Hidden straight after the reply so any error dialog is not covered; the finally
                // hides it again when the post throws.
                LoadingWindow.Current.Hide();

                // Any code other than "1" is a failure: the window stays open with the sale as
                // built, so pressing pay again posts it again.
                if (result.Code != "1")
                {
                    ByHttpClient.HandleErrorMessage(result, this, false);
                    return;
                }

                if (PrintCheckBox.IsChecked.GetValueOrDefault())
                {
                    Print(result);
                }

                // The back date stays for the next return only while 连续补单 is on.
                if (_bdModel != null && !_bdModel.IsBdContinuous)
                {
                    _bdModel.BdTime = _bdModel.CurrentTime;
                }

                // Owner is read before DoClose so the success dialog still has this window's owner
                // as its parent once this window has closed.
                var owner = Owner;
                (owner as BackSaleWindow)?.Reset();
                DoClose();
                new BackSaleSuccessWindow(false, owner).ShowDialog();
            }
            finally
            {
                LoadingWindow.Current.Hide();
                _onPay = false;
            }
        }

        /// <summary>
        /// Prints the return as the server stored it, filled in from the posted one where the
        /// reply leaves a field out. Print errors are only logged: the return is posted.
        /// </summary>
        private void Print(Result<Sale> result)
        {
            try
            {
                var createdSale = result.Data ?? _sale;
                createdSale.DocumentType = createdSale.DocumentType ?? _sale.DocumentType;
                createdSale.ProductList = createdSale.ProductList ?? _sale.ProductList;
                createdSale.PayList = createdSale.PayList ?? _sale.PayList;
                createdSale.RecordedTime = createdSale.RecordedTime ?? _sale.RecordedTime ?? TimeInterval.GetInstance().CurrentTime();
                createdSale.EmployeeName = createdSale.EmployeeName ?? TenantInfoCache.Employee.EmployeeName;
                createdSale.VipName = createdSale.VipName ?? _vip?.VipName;
                // Without a member, the printed member code is "0000" and the member name stays
                // null.
                createdSale.VipCode = createdSale.VipCode ?? (_vip == null ? "0000" : _vip.VipCode);

                decimal balance = 0;
                // The balance is printed only when the reply carries accountBalance, else 0; a
                // value Convert.ToDecimal cannot read throws into the catch, and nothing is
                // printed.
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
            // The owner is activated before Close so that focus returns to it.
            Owner?.Activate();
            Close();
        }

        private void HeaderGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Tests the live state of Escape rather than the key of this event.
            if (Keyboard.IsKeyDown(Key.Escape))
            {
                DoClose();
            }
        }
    }
}
