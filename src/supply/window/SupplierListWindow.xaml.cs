/*
 * Shows one page of suppliers in a list, either to pick one for the owning window or to open a
 * supplier's details from the menu. On load the page size is worked out from the list height and
 * the first page is fetched, and searching, paging and refreshes all go through
 * RetrieveSupplierList. The _isLock flag lets only one fetch run at a time and also blocks closing
 * while it runs. Each fetched supplier goes both into the bound collection and into a map by Id,
 * so that MQTT "supplier" messages can copy new values onto the rows already shown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using BririRia.app;
using BririRia.common;
using BririRia.common.utils;
using BririRia.confirm.window;
using BririRia.supply.model;

namespace BririRia.supply.window {
    public partial class SupplierListWindow : Window {
        private readonly ObservableCollection<Supplier> _observedSupplierList = new ObservableCollection<Supplier>();
        /// <summary>
        /// Holds the current page's suppliers keyed by Id, pointing at the same objects as the
        /// bound collection, so an update found here changes the visible row.
        /// </summary>
        private readonly Dictionary<string, Supplier> _cachedSupplierVoMap = new Dictionary<string, Supplier>();
        private readonly double _basicFontSize;
        private readonly SupplierListModel _supplierListModel = new SupplierListModel();
        private readonly int _fromMode;
        private readonly ByPage _byPage = new ByPage();
        public const int FromModeJh = 1;
        public const int FromModeMenu = 2;
        /// <summary>
        /// Set while a fetch runs; calls that find it set return at once and do nothing.
        /// </summary>
        private volatile bool _isLock;

        public SupplierListWindow(Window owner, int fromMode) {
            InitializeComponent();
            Owner = owner;
            _fromMode = fromMode;
            // The operations column is shown only when opened from the menu; in the other mode it
            // keeps its markup default.
            if (_fromMode == FromModeMenu) {
                OptColumn.Visibility = Visibility.Visible;
            }
            _basicFontSize = (double) Application.Current.Resources["BasicFontSize"];
            SearchGrid.Width = _basicFontSize * 40;
            PageGrid.DataContext = _byPage;
        }

        private void SupplierListWindow_OnLoaded(object sender, RoutedEventArgs e) {
            // Fits as many rows as the list height allows, rounded down: a 500 high list at font
            // size 14 gives 500 / 33.334 = 14.99, so 14 rows.
            _byPage.PageSize = (int) Math.Floor(SupplierListBox.ActualHeight / (_basicFontSize * 2.381));
            Task.Run(() => {
                // The fetch is marshalled back onto the UI thread because it touches bound
                // collections and controls.
                Dispatcher.Invoke(() => {
                    RetrieveSupplierList();
                    SupplierListBox.ItemsSource = _observedSupplierList;
                    DataContext = _supplierListModel;
                });
            });
            // Removed again in BackButton_Click, which every close path in this class goes
            // through.
            ByMqttClient.MessageDealer += MqttMsgReceived;
        }

        private void BackButton_Click(object sender, RoutedEventArgs e) {
            // A close during a fetch is ignored.
            if (_isLock) return;
            ByMqttClient.MessageDealer -= MqttMsgReceived;
            Owner.Activate();
            _observedSupplierList.Clear();
            DataContext = null;
            SupplierListBox.ItemsSource = null;
            Close();
        }

        private async void RetrieveSupplierList() {
            bool goNext = false;
            if (_isLock) return;
            _isLock = true;
            try {
                // Previous-page clicks can push the index below zero; it is clamped here instead
                // of in the button handler.
                if (_byPage.PageIndex < 0) _byPage.PageIndex = 0;
                _observedSupplierList.Clear();
                _cachedSupplierVoMap.Clear();
                // The server's page numbers start at 1, so index 0 is sent as pageIndex=1.
                string url = "/tenant/suppliers?enableFlag=1&pageIndex=" + (_byPage.PageIndex + 1) + "&pageSize=" + _byPage.PageSize + "&sortField=px&sortType=asc";
                if (!String.IsNullOrWhiteSpace(_supplierListModel.Keyword)) url += "&kw=" + Uri.EscapeDataString(_supplierListModel.Keyword.Trim());
                if (_fromMode == FromModeMenu) url += "&withDefault=0";
                LoadingWindow.Current.Show(this);
                var t = await Task.Run(() => ByHttpClient.Get<List<Supplier>>(url, new Dictionary<string,string>{{ "Lcyg-Query-Stat", "1" }}, true));
                LoadingWindow.Current.Hide();
                // Any code other than "1" is an error; it is shown and the finally block still
                // hides the loading window and releases the lock.
                if (!"1".Equals(t.Code)) {
                    ByHttpClient.HandleErrorMessage(t, this, false);
                    return;
                }
                if (t.Data == null) t.Data = new List<Supplier>(0);
                // A page past the end, as after Next on the last page, steps back one page and
                // fetches again from the finally block.
                if (t.Data.Count == 0 && _byPage.PageIndex >= 1) {
                    _byPage.PageIndex -= 1;
                    goNext = true;
                    return;
                }
                _byPage.Count = t.Total;
                // An empty first page clears the total and the payable text instead of showing
                // stale values.
                if (t.Data.Count == 0) {
                    _supplierListModel.SupplierCount = 0;
                    _supplierListModel.Yfqk = "";
                    return;
                }
                // calc index
                long index = _byPage.PageIndex * _byPage.PageSize;
                // Rows are numbered across pages: page index 2 with 14 rows starts at 28, so the
                // first row shows 29.
                _observedSupplierList.Clear();
                _cachedSupplierVoMap.Clear();
                foreach (var s in t.Data) {
                    s.Index = ++index;
                    if (_fromMode == FromModeMenu) {
                        s.ShowOptColumn = true;
                    }
                    _observedSupplierList.Add(s);
                    // If an Id repeats, the map keeps the first supplier with it, so MQTT updates
                    // reach only that one.
                    if (!_cachedSupplierVoMap.ContainsKey(s.Id)) _cachedSupplierVoMap.Add(s.Id, s);
                }
                _supplierListModel.SupplierCount = t.Total;
                // 应付款额
                if (t.Statistics != null && t.Statistics.ContainsKey("debtMoney")) {
                    // The payable figure is debtMoney minus depositMoney when that is present:
                    // 120.5 and 20 give 100.5, then formatted to 2 decimals.
                    decimal returnMoney = Convert.ToDecimal(t.Statistics["debtMoney"]);
                    if (t.Statistics.ContainsKey("depositMoney")) {
                        returnMoney -= Convert.ToDecimal(t.Statistics["depositMoney"]);
                    }
                    _supplierListModel.Yfqk = MathCalculateUtil.RoundAsStringWithDecimalExactly(returnMoney, 2);
                } else {
                    _supplierListModel.Yfqk = "";
                }
            } catch (Exception e) {
                App.log.Error("SupplierListWindow->MakeListBoxSource");
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
            } finally {
                LoadingWindow.Current.Hide();
                _isLock = false;
                // The retry runs only after the lock is released; before that it would return at
                // once.
                if (goNext) RetrieveSupplierList();
                Focus();
            }
        }

        private void SearchTextBox_OnKeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                _byPage.PageIndex = 0;
                RetrieveSupplierList();
            }
        }

        private void SearchButton_Click(object sender, RoutedEventArgs e) {
            _byPage.PageIndex = 0;
            RetrieveSupplierList();
        }

        private void SupplierListBox_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            if (SupplierListBox.SelectedItem == null) return;
            if (_fromMode == FromModeMenu) {
                // In menu mode the details window takes this window's owner so it stays open after
                // this window closes.
                new SupplierDetailWindow(Owner, (Supplier)SupplierListBox.SelectedItem, false).Show();
                BackButton_Click(null,null);
            } else if (_fromMode == FromModeJh) {
                SelectSupplierAndClose((Supplier) SupplierListBox.SelectedItem);
            }
        }

        public void SelectSupplierAndClose(Supplier supplier) {
            // Only a SupplyWindow owner receives the choice; with any other owner the window just
            // closes.
            if (Owner is SupplyWindow) {
                ((SupplyWindow) Owner).SelectedSupplier = supplier;
            }
            BackButton_Click(null,null);
        }

        private void RechargeButton_OnClick(object sender, RoutedEventArgs e) {
            new SupplierRechargeOrderListWindow(this, null).Show();
        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e) {
            if (Keyboard.IsKeyDown(Key.Escape)) {
                BackButton_Click(null,null);
            }
        }

        /// <summary>
        /// The key is compared in lower case; a missing key, a null payload or a payload that is
        /// not a supplier list is ignored.
        /// </summary>
        private void MqttMsgReceived(string key, object o) {
            if (String.IsNullOrWhiteSpace(key) || o == null) return;
            key = key.ToLower();
            if ("supplier" != key) return;
            this.Dispatcher.Invoke(() => {
                List<Supplier> vos = o as List<Supplier>;
                if (vos == null || vos.Count == 0) return;
                foreach (var v in vos) {
                    // Only suppliers on the current page are updated, copying the new values onto
                    // the shown instance; others are dropped.
                    if (_cachedSupplierVoMap.ContainsKey(v.Id)) {
                        Supplier oldVo = _cachedSupplierVoMap[v.Id];
                        BeanUtils.CopyProperties(v, oldVo);
                    }
                }
            });
        }

        private void Help_OnClick(object sender, RoutedEventArgs e) {
            new SupplierListHelpWindow(this).Show();
        }

        private void PreviousPageButton_OnClick(object sender, RoutedEventArgs e) {
            _byPage.PageIndex -= 1;
            RetrieveSupplierList();
            Focus();
        }

        private void NextPageButton_OnClick(object sender, RoutedEventArgs e) {
            // No upper bound is checked here; an empty page past the end is caught in
            // RetrieveSupplierList, which steps back.
            _byPage.PageIndex += 1;
            RetrieveSupplierList();
            Focus();
        }

        private void Add_OnClick(object sender, RoutedEventArgs e) {
            new SupplierAddWindow(this).ShowDialog();
        }
    }
}
