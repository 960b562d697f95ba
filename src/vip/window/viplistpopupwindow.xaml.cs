/*
 * A modal popup that pages through VIPs fetched over HTTP, supports keyword search, and passes the
 * clicked VIP to the DoSelectVip callback. RetrieveVipList rebuilds both the bound observable list
 * and an id-keyed map from each response. MQTT "vip" messages then copy new values onto the mapped
 * objects, so visible rows update without a refetch. Paging and search handlers adjust
 * _byPage.PageIndex before calling RetrieveVipList. DoClose expects the popup to have been opened
 * through this class's ShowDialog, which places a ShadeWindow between the real owner and the
 * popup.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BririRia.app;
using BririRia.common;
using BririRia.common.utils;
using BririRia.confirm.window;
using BririRia.customize;
using BririRia.main.window;
using BririRia.result;
using BririRia.vip.model;

namespace BririRia.vip.window
{
    public partial class VipListPopupWindow
    {
        public delegate void DoSelectVipDelegate(Vip vip);
        public DoSelectVipDelegate DoSelectVip;

        /// <summary>
        /// Set while a retrieval runs; a call made meanwhile returns at once instead of waiting,
        /// though any PageIndex change made before it stays in place.
        /// </summary>
        private volatile bool _isLock;
        private readonly ObservableCollection<Vip> _observedVipList = new ObservableCollection<Vip>();
        /// <summary>
        /// Maps each Vip Id to the same object shown in the list, so MQTT updates reach the bound
        /// rows; on duplicate ids the first one is kept.
        /// </summary>
        private readonly Dictionary<string, Vip> _cachedVipMap = new Dictionary<string, Vip>();
        private readonly ByPage _byPage = new ByPage();
        private readonly VipListModel _vipListModel = new VipListModel();
        private ShadeWindow _shadeWindow;


        public VipListPopupWindow(Window owner)
        {
            this.InitializeComponent();
            this.Owner = owner;

            var basicFontSize = (double) Application.Current.Resources["BasicFontSize"];
            // Size scales with the font resource; for example, a BasicFontSize of 20 gives a
            // height of 20 * 35.4 - 1 = 707 and a width of 1272.6.
            this.Height = basicFontSize * 35.4 - 1;
            this.Width = this.Height * 1.8;
            Left = (SystemParameters.PrimaryScreenWidth - this.Width) / 2;
            Top = (SystemParameters.PrimaryScreenHeight - this.Height) / 2;

            PageGrid.DataContext = _byPage;
        }

        private void VipListWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            _byPage.PageSize = 10;
            // The work is marshalled back to the UI thread by Dispatcher.Invoke, so the list is
            // bound there; PageSize is set first so the first request uses it.
            Task.Run(() => { Dispatcher.Invoke(delegate
            {
                RetrieveVipList();
                VipListBox.ItemsSource = _observedVipList;
                this.DataContext = _vipListModel;
            }); });

            // Unsubscribed in DoClose.
            ByMqttClient.MessageDealer += MqttMsgReceived;
        }

        private async void RetrieveVipList()
        {
            var retrieveAgain = false;
            if (_isLock)
            {
                return;
            }
            try
            {
                _isLock = true;
                _observedVipList.Clear();
                _cachedVipMap.Clear();

                if (_byPage.PageIndex < 0)
                {
                    _byPage.PageIndex = 0;
                }

                // The server's page numbers start at 1 while _byPage's start at 0; for example,
                // PageIndex 2 with PageSize 10 sends pageIndex=3&pageSize=10.
                var url = "/tenant/vips?withDefault=0&enableFlag=1&pageIndex=" + (_byPage.PageIndex + 1) +
                          "&pageSize=" + _byPage.PageSize + "&sortField=px&sortType=asc";
                if (!string.IsNullOrWhiteSpace(_vipListModel.Keyword))
                {
                    url += "&kw=" + Uri.EscapeDataString(_vipListModel.Keyword.Trim());
                }
                LoadingWindow.Current.Show(this);
                var result = await Task.Run(() =>
                {
                    return ByHttpClient.Get<List<Vip>>(url, new Dictionary<string, string>(1)
                    {
                        {"Bellanix-Query-Count", "1"}
                    }, true);
                });
                LoadingWindow.Current.Hide();

                if (result.Code != "1")
                {
                    result.HandleErrorMessage<List<Vip>>(this, false);
                    return;
                }
                if (result.Data == null)
                {
                    result.Data = new List<Vip>(0);
                }

                // An empty page beyond the first, as after Next on the last page, steps back one
                // page; the finally block then retries after releasing the lock.
                if (result.Data.Count == 0 && _byPage.PageIndex >= 1)
                {
                    _byPage.PageIndex -= 1;
                    retrieveAgain = true;
                    return;
                }

                // Total is the overall count across pages, which the paging grid reads through
                // _byPage.
                _byPage.Count = result.Total;
                if (result.Data.Count == 0)
                {
                    _vipListModel.VipCount = 0;
                    _vipListModel.Czye = "0.00";
                    _vipListModel.Ysqk = "0.00";
                    return;
                }

                //初始化序号
                var index = _byPage.PageIndex * _byPage.PageSize;

                _observedVipList.Clear();
                _cachedVipMap.Clear();
                foreach (var vip in result.Data)
                {
                    vip.Index = ++index;
                    _observedVipList.Add(vip);

                    if (!_cachedVipMap.ContainsKey(vip.Id))
                    {
                        _cachedVipMap.Add(vip.Id, vip);
                    }
                }

                _vipListModel.VipCount = result.Total;
                // Statistics values are shown rounded to two decimals, and a missing key shows
                // "0.00".
                _vipListModel.Czye = result.Statistics != null && result.Statistics.ContainsKey("depositMoney")
                    ? MathCalculateUtil.RoundAsStringWithDecimalExactly(Convert.ToDecimal(result.Statistics["depositMoney"]), 2)
                    : "0.00";
                _vipListModel.Ysqk = result.Statistics != null && result.Statistics.ContainsKey("debtMoney")
                    ? MathCalculateUtil.RoundAsStringWithDecimalExactly(Convert.ToDecimal(result.Statistics["debtMoney"]), 2)
                    : "0.00";
            }
            catch (Exception ex)
            {
                // Failures are only logged, and the list stays as it was left.
                App.log.Error("VipListWindow->MakeListBoxSource");
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
            }
            finally
            {
                LoadingWindow.Current.Hide();
                _isLock = false;
                if (retrieveAgain)
                {
                    // The retry runs after _isLock is cleared, so it is not rejected by the lock
                    // check; it is not awaited.
                    RetrieveVipList();
                }
                this.Focus();
            }
        }

        private void SearchTextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                _byPage.PageIndex = 0;
                RetrieveVipList();
            }
        }

        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            _byPage.PageIndex = 0;
            RetrieveVipList();
        }

        private void MqttMsgReceived(string key, object o)
        {
            if (string.IsNullOrWhiteSpace(key) || o == null) return;

            // The key is matched without regard to case.
            if (key.ToLower() != "vip") return;

            // The message can arrive off the UI thread, so the map and the bound objects are
            // touched only inside Dispatcher.Invoke.
            Dispatcher.Invoke(delegate
            {
                if (!(o is List<Vip> list) || list.Count == 0)
                {
                    return;
                }

                foreach (var vip in list)
                {
                    // Only VIPs on the current page are updated; other VIPs in the message are
                    // ignored, and no rows are added.
                    if (_cachedVipMap.ContainsKey(vip.Id))
                    {
                        var cachedVip = _cachedVipMap[vip.Id];
                        BeanUtils.CopyProperties(vip, cachedVip);
                    }
                }
            });
        }

        private void PreviousPageButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The lower bound is clamped here; Next has no upper bound, since RetrieveVipList
            // steps back from an empty page.
            _byPage.PageIndex -= 1;
            if (_byPage.PageIndex < 0)
            {
                _byPage.PageIndex = 0;
            }

            RetrieveVipList();
            this.Focus();
        }

        private void NextPageButton_OnClick(object sender, RoutedEventArgs e)
        {
            _byPage.PageIndex += 1;

            RetrieveVipList();
            this.Focus();
        }

        private void Header_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        private void VipListBox_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (VipListBox.SelectedItem == null)
            {
                return;
            }

            var vip = (Vip) VipListBox.SelectedItem;
            DoClose();
            SelectVipAndClose(vip);
        }

        /// <summary>
        /// Closes the popup and its shade first, then hands the VIP to DoSelectVip, which must be
        /// assigned beforehand.
        /// </summary>
        public void SelectVipAndClose(Vip vip)
        {
            DoClose();
            DoSelectVip(vip);
        }

        public new void ShowDialog()
        {
            // The shade window takes the popup's original owner and then becomes the popup's
            // owner, so DoClose can reach the original window as Owner.Owner.
            _shadeWindow = new ShadeWindow { Owner = Owner };
            _shadeWindow.Show();
            Owner = _shadeWindow;

            base.ShowDialog();
        }

        private void DoClose()
        {
            ByMqttClient.MessageDealer -= MqttMsgReceived;
            _observedVipList.Clear();
            this.DataContext = null;
            VipListBox.ItemsSource = null;
            // The original window is activated before the popup and its shade close, so focus
            // returns to it.
            Owner.Owner.Activate();
            Close();
            Owner.Close();
        }
    }
}
