/*
 * Shows one page of enabled members at a time, fetched over HTTP, with keyword search, paging and
 * a debt total. The constructor's mode decides what a click does: in sale mode the member goes to
 * the owning sale window, and in menu mode a detail window opens. Loading sizes the page from the
 * list height and then fetches. _isLock stops a second fetch or a close while one is running. MQTT
 * "vip" messages update rows already in the list in place.
 */
using BririRia.result;
using System;
using System.Windows;
using System.Windows.Input;
using BririRia.app;
using BririRia.common;
using BririRia.confirm.window;
using BririRia.sale.window;
using BririRia.vip.model;
using System.Threading.Tasks;
using BririRia.common.utils;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BririRia.vip.window
{
    /// <summary>
    /// VipListWindow.xaml 的交互逻辑
    /// </summary>
    public partial class VipListWindow
    {

        /// <summary>
        /// FromModeXs hands the clicked member back to the owner; FromModeMenu shows the operation
        /// column and opens member details.
        /// </summary>
        public const int FromModeXs = 1;   // 俩哪进来的
        public const int FromModeMenu = 2;

        /// <summary>
        /// Base font size from the application resources, used to scale the search width and the
        /// row height.
        /// </summary>
        private readonly double f;
        private readonly int _fromMode;
        /// <summary>
        /// True while RetrieveVipList has a request in flight; BackButton_Click and further fetches
        /// return early while it is set.
        /// </summary>
        private volatile bool _isLock;
        private readonly ObservableCollection<Vip> _observedVipList = new ObservableCollection<Vip>();
        /// <summary>
        /// Maps Id to the same Vip instance that the list shows, so MQTT updates can change the
        /// displayed rows in place; if an Id appears twice, the first one is kept.
        /// </summary>
        private readonly Dictionary<string, Vip> _cachedVipMap = new Dictionary<string, Vip>();

        private readonly ByPage _byPage = new ByPage();
        private readonly VipListModel _vipListModel = new VipListModel();

        public VipListWindow(Window owner, int fromMode)
        {
            InitializeComponent();
            this.Owner = owner;
            this._fromMode = fromMode;
            if (this._fromMode == FromModeMenu)
            {
                this.OptColumn.Visibility = Visibility.Visible;
            }
            f = (double)Application.Current.Resources["BasicFontSize"];
            this.SearchGrid.Width = f * 40;
            this.PageGrid.DataContext = this._byPage;
        }

        /// <summary>
        ///     窗口加载,就取数据
        /// </summary>
        private void VipListWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Rows per page come from the list height over a scaled row height, e.g. f = 12.6
            // gives rows of about 30, so a height of 500 gives floor(16.67) = 16; a list shorter
            // than one row gives 0.
            this._byPage.PageSize = (int)Math.Floor(this.VipListBox.ActualHeight / (f * 2.381));   // 行高30
            // The delegate is marshalled straight back to the UI thread, so the fetch and the
            // bindings run there.
            Task.Run(() =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    this.RetrieveVipList();
                    this.VipListBox.ItemsSource = this._observedVipList;
                    this.DataContext = this._vipListModel;    // 显示统计数据
                });
            });
            // 用来接收消息
            
            ByMqttClient.MessageDealer += this.MqttMsgReceived;
        }

        /// <summary>
        ///     返回上一个窗口
        /// </summary>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing is refused while a fetch is running.
            if (this._isLock)
            {
                return;
            }
            // Undoes the subscription made on load, so the closed window no longer receives
            // messages.
            ByMqttClient.MessageDealer -= this.MqttMsgReceived;
            this.Owner.Activate();
            this._observedVipList.Clear();
            this.DataContext = null;
            this.VipListBox.ItemsSource = null;
            this.Close();
        }


        /// <summary>
        ///     取会员列表
        /// </summary>
        private async void RetrieveVipList()
        {
            // Set when a page past the end came back empty; the retry runs in finally, after
            // _isLock is cleared, because otherwise the lock would reject it.
            var flagRetrieveVipList = false;
            if (this._isLock)
            {
                return;
            }
            try
            {
                this._isLock = true;
                this._observedVipList.Clear();
                this._cachedVipMap.Clear();
                if (this._byPage.PageIndex < 0)
                {
                    this._byPage.PageIndex = 0;
                }
                // The server counts pages from 1, so PageIndex 0 is sent as pageIndex=1.
                var url = "/tenant/vips?withDefault=0&enableFlag=1&pageIndex=" + (this._byPage.PageIndex + 1) + "&pageSize=" + this._byPage.PageSize + "&sortField=px&sortType=asc";
                if (!string.IsNullOrWhiteSpace(this._vipListModel.Keyword))
                {
                    url +="&kw="+ Uri.EscapeDataString(this._vipListModel.Keyword.Trim());                    
                }
                LoadingWindow.Current.Show(this);
                // The header asks the server for statistics; the blocking call runs on the thread
                // pool, and the method resumes on the UI thread.
                Result<List<Vip>> result = await Task.Run(()=>ByHttpClient.Get<List<Vip>>(url,new Dictionary<string, string> (1){{"Bellanix-Query-Stat","1"}}, true));
                LoadingWindow.Current.Hide();
                // "1" is success; on any other code the error is shown and the list stays empty,
                // since it was cleared above.
                if (result.Code != "1")
                {
                    ByHttpClient.HandleErrorMessage(result, this, false);
                    return;
                }

                if (result.Data == null)
                {
                    result.Data = new List<Vip>();
                }
                // Stepping past the last page, e.g. from page 2 to 3, returns nothing, so the
                // index drops back to 2 and finally fetches it again; an empty page 0 falls
                // through instead.
                if (result.Data.Count == 0 && this._byPage.PageIndex >= 1)
                {
                    this._byPage.PageIndex -= 1;
                    flagRetrieveVipList = true;
                    return;
                }
                this._byPage.Count = result.Total;   // 总数
                // No members match at all, so the summary figures are reset.
                if (result.Data.Count == 0)
                {
                    this._vipListModel.VipCount = 0;
                    this._vipListModel.Czye = "0.00";
                    this._vipListModel.Ysqk = "";
                    return;
                }
                // Numbering continues across pages: with PageIndex 2 and PageSize 16, the first
                // row gets Index 33.
                var index = this._byPage.PageIndex * this._byPage.PageSize;
                this._observedVipList.Clear();
                this._cachedVipMap.Clear();
                foreach (var vip in result.Data)
                {
                    vip.Index = ++index;
                    if (this._fromMode == FromModeMenu)
                    {
                        vip.ShowOptColumn = true;
                    }
                    this._observedVipList.Add(vip);
                    if (!this._cachedVipMap.ContainsKey(vip.Id))
                    {
                        this._cachedVipMap.Add(vip.Id, vip);
                    }
                }
                // 最后统计一些数据
                this._vipListModel.VipCount = result.Total;
                if (result.Statistics != null && result.Statistics.ContainsKey("debtMoney"))
                {
                    // The outstanding figure is debtMoney minus depositMoney when both are
                    // present, e.g. 150.5 − 20 gives "130.50"; without debtMoney it is blank.
                    var yuejiesuan = Convert.ToDecimal(result.Statistics["debtMoney"]);
                    if (result.Statistics.ContainsKey("depositMoney"))
                    {
                        yuejiesuan -= Convert.ToDecimal(result.Statistics["depositMoney"]);
                    }
                    this._vipListModel.Ysqk = MathCalculateUtil.RoundAsStringWithDecimalExactly(yuejiesuan, 2);
                }
                else
                {
                    this._vipListModel.Ysqk = "";
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged; finally still hides the loader and releases the lock.
                App.log.Error("VipListWindow->MakeListBoxSource");
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
            }
            finally
            {
                // Runs again here so the loader also closes after an early return or an exception.
                LoadingWindow.Current.Hide();
                this._isLock = false;
                if (flagRetrieveVipList)
                {
                    this.RetrieveVipList();
                }
                this.Focus();
            }
        }


        /// <summary>
        ///     点击事件
        /// </summary>
        private void VipListBox_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // A mouse-up with no selected row does nothing.
            if (null == this.VipListBox.SelectedItem)
            {
                return;
            }
            if (this._fromMode == FromModeMenu)
            {
                // The detail window is owned by this window's owner, so it outlives this list,
                // which closes next.
                var vipDetailWindow = new VipDetailWindow(this.Owner,(Vip)this.VipListBox.SelectedItem, false);
                vipDetailWindow.Show();
                this.BackButton_Click(null, null);
                return;
            }
            if (this._fromMode == FromModeXs)
            {
                this.SelectVipAndClose((Vip)this.VipListBox.SelectedItem);
            }
        }

        /// <summary>
        /// Sets Vip on the owner only if it is one of the three sale window types; with any other
        /// owner the window just closes.
        /// </summary>
        public void SelectVipAndClose(Vip vip)
        {
            var od = this.Owner;
            // The order of the checks matters if these types inherit from one another, because the
            // first matching branch wins.
            if (od is BackSaleWindow)
            {
                ((BackSaleWindow)od).Vip = vip;
            }
            else if (od is SaleWindow)
            {
                ((SaleWindow)od).Vip = vip;
            }
            else if (od is BdSaleWindow)
            {
                ((BdSaleWindow)od).Vip = vip;
            }
            this.BackButton_Click(null, null);
        }

        private void SearchTextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // A new search always starts again at the first page.
                this._byPage.PageIndex = 0;
                this.RetrieveVipList();
            }
        }

        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            this._byPage.PageIndex = 0;
            this.RetrieveVipList();
        }

        private void RechargeButton_OnClick(object sender, RoutedEventArgs e)
        {
            var vipRechargeOrderListWindow = new VipRechargeOrderListWindow(this,null);
            vipRechargeOrderListWindow.Show();
        }

        private void HistorySzButton_OnClick(object sender, RoutedEventArgs e)
        {
            // No keyword: the income and expense history of every member.
            var vipHistorySzListWindow = new VipHistorySzListWindow(this, null);
            vipHistorySzListWindow.Show();
        }

        /// <summary>
        ///     Esc键返回上一个窗口
        /// </summary>
        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Reads the live keyboard state instead of e.Key, so any key-down while Escape is held
            // closes the window.
            if (Keyboard.IsKeyDown(Key.Escape))
            {
                this.BackButton_Click(null, null);
            }
        }
        private void MqttMsgReceived(string key, object o)
        {
            // Only messages with the key "vip" (in any case) and a payload are handled.
            if (string.IsNullOrWhiteSpace(key) || null == o)
            {
                return;
            }

            if (key.ToLower() != "vip")
            {
                return;
            }
            Dispatcher.Invoke(() =>
            {
                // A payload that is not a List<Vip> is ignored.
                var vipList = o as List<Vip>;
                if (null == vipList || vipList.Count == 0)
                {
                    return;
                }
                // 只能是更新明细表中已有的数据
                foreach (var vip in vipList)
                {
                    // Members that are not on the current page are skipped; new members are never
                    // added here.
                    if (!this._cachedVipMap.ContainsKey(vip.Id))
                    {
                        continue;
                    }
                    var vipInCache = this._cachedVipMap[vip.Id];
                    // The update goes into the cached instance, the same object bound to the list,
                    // so the row changes without a refetch.
                    BeanUtils.CopyProperties(vip, vipInCache);
                    this.ResetTotalInfo();
                }
            });
        }

        private void ResetTotalInfo()
        {
        }

        private void Help_OnClick(object sender, RoutedEventArgs e)
        {
            var vipListWindowHelp = new VipListWindowHelp(this);
            vipListWindowHelp.Show();
        }

        private void PreviousPageButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Clamped at 0, so Previous on the first page fetches the first page again.
            this._byPage.PageIndex -= 1;
            if (this._byPage.PageIndex < 0)
            {
                this._byPage.PageIndex = 0;
            }
            this.RetrieveVipList();
            this.Focus();
        }

        private void NextPageButton_OnClick(object sender, RoutedEventArgs e)
        {
            // There is no upper bound here; going past the end is corrected by the empty-page
            // step-back in RetrieveVipList.
            this._byPage.PageIndex += 1;
            this.RetrieveVipList();
            this.Focus();
        }

        private void Add_OnClick(object sender, RoutedEventArgs e)
        {
            var vipAddWindow = new VipAddWindow(this);
            // The dialog is modal and blocks this window until it closes.
            vipAddWindow.ShowDialog();
        }
    }
}
