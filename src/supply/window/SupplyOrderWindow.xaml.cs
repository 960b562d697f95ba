/*
 * Shows supply documents from the server one page at a time in a list box, and hosts a
 * SupplyOrderPage that displays and edits the selected document. On load, the page size is derived
 * from the list height, and RetrieveSupplyOrders fills the observable collection. SelectFirst then
 * picks row 0, and SelectSupply fetches the full record, swaps it into the list and passes it to
 * the page through InitSupply. The volatile _loading flag is shared by every fetch, so a call made
 * while another is running is dropped rather than queued. The page calls back through the
 * interface members to remove, replace or reload the current document, and paging, searching and
 * reselection are blocked while it is in modify mode.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.interface1;
using BririRia.common.model;
using BririRia.common.utils;
using BririRia.confirm.window;
using BririRia.print.model;
using BririRia.result;
using BririRia.supply.model;
using BririRia.supply.page;

namespace BririRia.supply.window
{
    /// <summary>
    /// SupplyOrderWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SupplyOrderWindow : IOrderPageOutInterface<Supply>
    {
        /// <summary>
        /// Bound as the list box's ItemsSource on load; it holds only the current page, and
        /// SelectSupply and EntityUpdated replace items in place with fuller copies.
        /// </summary>
        private readonly ObservableCollection<Supply> _observedSupplies = new ObservableCollection<Supply>();
        /// <summary>
        /// PageIndex is zero-based here and sent plus one; Count holds the server's total, and
        /// PageSize comes from the layout on load.
        /// </summary>
        private readonly ByPage _byPage = new ByPage();
        private readonly HeaderModel _headerModel = new HeaderModel();

        /// <summary>
        /// Row whose detail the page shows; null when the list is empty or the row has left the
        /// list.
        /// </summary>
        private Supply _selectedObservedSupply;

        /// <summary>
        /// Filters of the last issued query, reused for paging and refills so that unsubmitted
        /// header edits don't change them.
        /// </summary>
        private DateTime _startTime;
        private DateTime _endTime;
        private string _keyword;

        private readonly SupplyOrderPage _supplyOrderPage;

        // 是否正在加载中
        private volatile bool _loading;

        /// <summary>
        /// The pager starts hidden, and the page receives this window for both constructor
        /// arguments.
        /// </summary>
        public SupplyOrderWindow(Window owner)
        {
            InitializeComponent();
            Owner = owner;
            _byPage.Show = Visibility.Hidden;
            PageGrid.DataContext = _byPage;

            HeaderGrid.DataContext = _headerModel;

            _supplyOrderPage = new SupplyOrderPage(this, this);
            Frame.Content = _supplyOrderPage;
        }

        #region 关闭

        /// <summary>
        /// Ignored while a fetch runs; in modify mode the user must confirm discarding, and the
        /// owner is activated before closing so it regains focus.
        /// </summary>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (_loading)
            {
                return;
            }

            if (_supplyOrderPage.OnModifyMode())
            {
                new MessageWindow("是否放弃修改单据？", true, false, this, MessageType.Info)
                {
                    ConfirmButtonClick = () =>
                    {
                        Owner.Activate();
                        DoClose();
                    }
                }.ShowDialog(false, true);
            }
            else
            {
                Owner.Activate();
                DoClose();
            }
        }

        /// <summary>
        /// Detaches the bindings and empties the collection before closing the window.
        /// </summary>
        private void DoClose()
        {
            PageGrid.DataContext = null;
            _observedSupplies.Clear();
            SupplyOrderListBox.ItemsSource = null;

            HeaderGrid.DataContext = null;
            Close();
        }

        #endregion

        private void SupplyOrderWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // ActualHeight is only valid after layout, hence Loaded; each row is assumed three
            // font sizes tall, e.g. height 600 with font 20 gives 600 / 60 = 10 rows, and a height
            // under 60 gives 0.
            var fontSize = (double)Application.Current.Resources["BasicFontSize"];
            _byPage.PageSize = (int)Math.Floor(SupplyOrderListBox.ActualHeight / (fontSize * 3));
            PrintCheckBox.IsChecked = PrintConfig.IsPrintFunc("print_jh");

            SupplyOrderListBox.ItemsSource = _observedSupplies;

            // The UI thread is busy in this handler, so the invoked retrieval can only run after
            // the handler returns.
            Task.Run(() =>
            {
                Dispatcher.Invoke(() => RetrieveSupplyOrders(_headerModel.StartTime, _headerModel.EndTime, _headerModel.Keyword));
            });
        }

        /// <summary>
        /// The checkbox state is persisted under the same key read on load, and IsPrint reports it
        /// to the page.
        /// </summary>
        private void PrintCheckBox_OnChecked(object sender, RoutedEventArgs e)
        {
            PrintConfig.Set("print_jh", "1");
        }

        private void PrintCheckBox_OnUnchecked(object sender, RoutedEventArgs e)
        {
            PrintConfig.Set("print_jh", "0");
        }

        /// <summary>
        /// Async void with the _loading guard, so a second call during a fetch returns at once and
        /// is lost; the selection and the list are cleared before the request.
        /// </summary>
        private async void RetrieveSupplyOrders(DateTime startTime, DateTime endTime, string keyword)
        {
            if (_loading)
            {
                return;
            }
            _loading = true;

            _selectedObservedSupply = null;
            _supplyOrderPage.InitSupply(_selectedObservedSupply);
            _observedSupplies.Clear();

            // Kept both in the header model and in the fields so that paging repeats exactly this
            // query.
            _headerModel.StartTime = _startTime = startTime;
            _headerModel.EndTime = _endTime = endTime;
            _headerModel.Keyword = _keyword = keyword;

            // Previous-page clicks on the first page drive the index negative; this clamps it back
            // to 0.
            if (_byPage.PageIndex < 0)
            {
                _byPage.PageIndex = 0;
            }

            // The server page is one-based, e.g. PageIndex 2 with PageSize 10 sends
            // pageIndex=3&pageSize=10; the dates become start-of-day and end-of-day timestamps.
            var url = "/tenant/supplies?documentType=JH,JT&state=1&sortType=desc" +
                      $"&pageIndex={_byPage.PageIndex + 1}&pageSize={_byPage.PageSize}" +
                      $"&st={DateTimeUtils.GetDateStartTimestamp(startTime)}&et={DateTimeUtils.GetDateEndTimestamp(endTime)}";
            if (!string.IsNullOrWhiteSpace(keyword))
            {
                // A blank keyword adds no kw parameter; otherwise it is trimmed and URL-escaped.
                url += $"&kw={Uri.EscapeDataString(keyword.Trim())}";
            }

            bool reload = false;
            try
            {
                LoadingWindow.Current.Show(this);

                // The request runs on the thread pool, and the await resumes on the UI thread, so
                // the collection is only changed on the dispatcher thread.
                var result = await Task.Run(() => ByHttpClient.Get<List<Supply>>(url,
                    new Dictionary<string, string> { { "Bellanix-Query-Stat", "0" }, { "Bellanix-Query-Count", "1" } }));
                LoadingWindow.Current.Hide();

                if (result.Code == "1")
                {
                    var list = result.Data;
                    if (list == null || list.Count == 0)
                    {
                        // An empty first page just records the total (usually 0). On a later page,
                        // e.g. index 3 emptied by deletions, the index drops to 2 and the finally
                        // block retries.
                        if (_byPage.PageIndex <= 0)
                        {
                            _byPage.Count = result.Total;
                            return;
                        }

                        _byPage.PageIndex -= 1;
                        reload = true;
                        return;
                    }

                    _byPage.Count = result.Total;

                    _observedSupplies.Clear();
                    foreach (var o in list)
                    {
                        _observedSupplies.Add(o);
                    }
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result, this);
                }
            }
            finally
            {
                // _loading must be false before the retry or its own guard would drop it. The
                // early returns still reach here, so an empty result leads to SelectFirst, which
                // clears the page.
                LoadingWindow.Current.Hide();
                _loading = false;

                if (reload)
                {
                    RetrieveSupplyOrders(startTime, endTime, keyword);
                }
                else
                {
                    SelectFirst();
                }
                Focus();
            }
        }

        /// <summary>
        /// With rows it selects and loads row 0; with none it hands null to the page so the detail
        /// is cleared.
        /// </summary>
        private void SelectFirst()
        {
            if (_observedSupplies.Count > 0)
            {
                SupplyOrderListBox.SelectedIndex = 0;

                _selectedObservedSupply = _observedSupplies[0];
                SelectSupply();
            }
            else
            {
                _selectedObservedSupply = null;
                _supplyOrderPage.InitSupply(_selectedObservedSupply);
            }
        }

        /// <summary>
        /// Fetches the full record with its product and pay items, then puts it into the list at
        /// the same position, so the list and the page share one instance.
        /// </summary>
        private async void SelectSupply()
        {
            if (_selectedObservedSupply == null)
            {
                return;
            }

            if (_loading)
            {
                return;
            }
            _loading = true;

            try
            {
                LoadingWindow.Current.Show(this);

                var id = _selectedObservedSupply.Id;
                var result = await Task.Run(() =>
                    ByHttpClient.Get<Supply>("/tenant/supplies/" + id + "/u",
                        new Dictionary<string, string> { { "Bellanix-Request-Items", "product,pay" } }));
                LoadingWindow.Current.Hide();

                if (result.Code == "1")
                {
                    if (result.Data == null)
                    {
                        return;
                    }

                    // _loading is cleared early because RemoveCurrentAndReload may start a fetch
                    // that the guard would otherwise drop; the finally block clears it again.
                    if (result.Data.State != null && result.Data.State == OrderStateEnum.Rejected.Code)
                    {
                        new MessageWindow("该单据已作废！", false, false, this, MessageType.Info).ShowDialog(false, true);

                        _loading = false;
                        RemoveCurrentAndReload();
                        return;
                    }

                    // 无效
                    var index = _observedSupplies.IndexOf(_selectedObservedSupply);
                    // The row can leave the list during the await, e.g. when a reload cleared the
                    // collection, and then the page is cleared instead.
                    if (index < 0)
                    {
                        _selectedObservedSupply = null;
                        _supplyOrderPage.InitSupply(_selectedObservedSupply);
                        return;
                    }

                    // 数据不一致
                    _observedSupplies.Remove(_selectedObservedSupply);
                    // Removing and reinserting at the same index keeps the order, and reselecting
                    // makes the list box highlight the new instance.
                    _observedSupplies.Insert(index, result.Data);
                    _selectedObservedSupply = result.Data;
                    SupplyOrderListBox.SelectedItem = _selectedObservedSupply;

                    _supplyOrderPage.InitSupply(_selectedObservedSupply);
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result, this);
                }
            }
            finally
            {
                LoadingWindow.Current.Hide();
                _loading = false;
            }
        }

        /// <summary>
        /// Drops the current row and keeps the page consistent. When the total fits on one page,
        /// e.g. Count 8 with PageSize 10, it only decrements and selects the first row. On the last
        /// page, an emptied page is reloaded, and RetrieveSupplyOrders then steps back. On any
        /// other page, one row is fetched to fill the gap, or the view moves back a page if it
        /// emptied.
        /// </summary>
        public void RemoveCurrentAndReload()
        {
            if (_selectedObservedSupply == null)
            {
                return;
            }

            _observedSupplies.Remove(_selectedObservedSupply);

            if (_byPage.Count <= _byPage.PageSize)
            {
                _byPage.Count -= 1;
                SelectFirst();
            }
            else if (_byPage.PageIndex == _byPage.TotalPage - 1)
            {
                _byPage.Count -= 1;

                if (_observedSupplies.Count == 0 && _byPage.PageIndex >= 0)
                {
                    RetrieveSupplyOrders(_startTime, _endTime, _keyword);
                }
                else
                {
                    SelectFirst();
                }
            }
            else
            {
                _byPage.Count -= 1;

                if (_byPage.Count > 0)
                {
                    if (_observedSupplies.Count > 0)
                    {
                        // Sends the CreatedTimestamp of the last remaining row as pt, or 0 when it
                        // is null, with pageSize 1, and appends the single row the server returns.
                        GetOneAndAddToObserved(_observedSupplies.Last().CreatedTimestamp ?? 0);
                    }
                    else if (_byPage.PageIndex > 0)
                    {
                        // Goes through the button handler, so the modify-mode check applies here
                        // too.
                        PreviousPageButton_OnClick(null, null);
                    }
                } 
            }
        }

        /// <summary>
        /// Reuses the stored filters of the last query. A call during a fetch is dropped before the
        /// try, so no reselection happens in that case.
        /// </summary>
        private async void GetOneAndAddToObserved(long pt)
        {
            if (_loading)
            {
                return;
            }
            _loading = true;

            var url = "/tenant/supplies?documentType=JH,JT&state=1&sortType=desc" +
                      $"&pageIndex=1&pageSize=1&st={DateTimeUtils.GetDateStartTimestamp(_startTime)}&et={DateTimeUtils.GetDateEndTimestamp(_endTime)}&pt={pt}";
            if (!string.IsNullOrWhiteSpace(_keyword))
            {
                url += $"&kw={Uri.EscapeDataString(_keyword.Trim())}";
            }

            try
            {
                LoadingWindow.Current.Show(this);

                var result = await Task.Run(() => ByHttpClient.Get<List<Supply>>(url));
                LoadingWindow.Current.Hide();

                if (result.Code == "1")
                {
                    var list = result.Data;
                    if (list != null && list.Count > 0)
                    {
                        _observedSupplies.Add(list[0]);
                    }
                }
            }
            finally
            {
                LoadingWindow.Current.Hide();
                _loading = false;

                // Runs even when the request fails, so a row is always selected again after a
                // removal, or the page is cleared.
                SelectFirst();
            }
        }

        /// <summary>
        /// There is no lower bound here; RetrieveSupplyOrders clamps a negative index to 0.
        /// </summary>
        private void PreviousPageButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (!CanDoOthers())
            {
                return;
            }

            _byPage.PageIndex -= 1;
            RetrieveSupplyOrders(_startTime, _endTime, _keyword);
        }

        /// <summary>
        /// There is no upper bound here; an empty page past the end makes RetrieveSupplyOrders step
        /// back one page and retry.
        /// </summary>
        private void NextPageButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (!CanDoOthers())
            {
                return;
            }

            _byPage.PageIndex += 1;
            RetrieveSupplyOrders(_startTime, _endTime, _keyword);
        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Escape takes the same path as the back button, including the discard confirmation.
            if (Keyboard.IsKeyDown(Key.Escape))
            {
                BackButton_Click(null, null);
            }
        }

        private void SupplyOrderListBox_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // In modify mode the click is refused and the list selection is set back to the row
            // being edited.
            if (_supplyOrderPage.OnModifyMode())
            {
                new MessageWindow("请先完成当前操作！", false, false, this, MessageType.Info).ShowDialog(false, true);
                SupplyOrderListBox.SelectedItem = _selectedObservedSupply;
                return;
            }

            var so = (Supply)SupplyOrderListBox.SelectedItem;
            // Clicking the row that is already selected does not fetch it again.
            if (_selectedObservedSupply == so)
            {
                return;
            }

            _selectedObservedSupply = so;

            SelectSupply();
        }

        private void Search_Click(object sender, RoutedEventArgs e)
        {
            if (!CanDoOthers())
            {
                return;
            }

            // A new search starts from the first page with the header's current values, not the
            // stored ones.
            ResetPageIndex(0);
            RetrieveSupplyOrders(_headerModel.StartTime, _headerModel.EndTime, _headerModel.Keyword);

            ((System.Windows.Controls.Button)sender).Focus();
        }

        private void ResetPageIndex(long pageIndex)
        {
            _byPage.PageIndex = pageIndex;
        }

        /// <summary>
        /// Gate for paging and searching: shows a notice and returns false while the page is in
        /// modify mode.
        /// </summary>
        private bool CanDoOthers()
        {
            if (_supplyOrderPage.OnModifyMode())
            {
                new MessageWindow("请先完成当前操作！", false, false, this, MessageType.Info).ShowDialog(false, true);
                return false;
            }
            return true; 
        }

        private void SearchTextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (!CanDoOthers())
                {
                    return;
                }

                ResetPageIndex(0);
                RetrieveSupplyOrders(_headerModel.StartTime, _headerModel.EndTime, _headerModel.Keyword);

                var tb = (System.Windows.Controls.TextBox)sender;
                tb.Focus();
            }
        }

        /// <summary>
        /// The reuse flag is ignored; closing goes through the back path, so modify mode still asks
        /// for confirmation.
        /// </summary>
        public void ZfSuccess(bool reuse)
        {
            BackButton_Click(null, null);
        }

        public void ReloadEntity()
        {
            // Fetches the current record again; this is skipped if another fetch is in progress.
            SelectSupply();
            Focus();
        }

        public void EntityUpdated(Supply newEntity)
        {
            // Replaces the selected row with the updated entity at the same index and selects it
            // in the list.
            var index = _observedSupplies.IndexOf(_selectedObservedSupply);
            _observedSupplies.Remove(_selectedObservedSupply);

            _selectedObservedSupply = newEntity;
            _observedSupplies.Insert(index, _selectedObservedSupply);

            SupplyOrderListBox.SelectedItem = _selectedObservedSupply;
            Focus();
        }

        /// <summary>
        /// Intentionally empty; modify mode is queried from the page through OnModifyMode instead.
        /// </summary>
        public void IsOnModify(bool modifying)
        {
        }

        public bool IsPrint()
        {
            // An indeterminate (null) checkbox state counts as not printing.
            return PrintCheckBox.IsChecked ?? false;
        }
    }
}
