/*
 * Hosts a WPF window that lists sales documents of types XS and XT page by page for a date range
 * and keyword, with a SaleOrderPage in the frame showing the selected one. RetrieveSales fetches a
 * page into _observedSales, SelectFirst picks the first row, and SelectSale replaces that row with
 * a fuller copy fetched by id before handing it to the page. The volatile _loading flag is shared
 * by every fetch and by the back button, so a request started while another is running just
 * returns. The public methods let the hosted page report edits, voids and reloads, which update or
 * remove the current row and refill the page.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.interface1;
using BririRia.common.model;
using BririRia.common.utils;
using BririRia.confirm.window;
using BririRia.result;
using BririRia.sale.model;
using BririRia.sale.page;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Generic;

namespace BririRia.sale.window
{
    public partial class SaleOrderWindow : IOrderPageOutInterface<Sale>
    {
        /// <summary>
        /// Bound as the list box's ItemsSource in OnLoaded; SelectSale and EntityUpdated replace
        /// rows in place, so list order and position survive a refresh.
        /// </summary>
        private readonly ObservableCollection<Sale> _observedSales = new ObservableCollection<Sale>();
        /// <summary>
        /// The row whose detail the page shows; DoClose clears the list but not this field, so
        /// ZfSuccess can still pass it on after closing.
        /// </summary>
        private Sale _selectedObservedSale;
        /// <summary>
        /// Criteria of the last search that ran; paging and reloads reuse these, so edits in the
        /// header fields take effect only on Search or Enter.
        /// </summary>
        private DateTime _startTime;
        private DateTime _endTime;
        private string _keyword;
        /// <summary>
        /// Zero-based page index, page size and total count behind the pager grid; the request adds
        /// one to PageIndex because the query's index starts at one.
        /// </summary>
        private readonly ByPage _byPage = new ByPage();
        private readonly HeaderModel _headerModel = new HeaderModel();
        private readonly SaleOrderPage _saleOrderPage;
        /// <summary>
        /// Re-entrancy guard: while it is true, RetrieveSales, SelectSale, GetOneAndAddToObserved
        /// and the back button return at once.
        /// </summary>
        private volatile bool _loading;

        public SaleOrderWindow(Window owner)
        {
            InitializeComponent();
            Owner = owner;
            _byPage.Show = Visibility.Hidden;
            PageGrid.DataContext = _byPage;
            HeaderGrid.DataContext = _headerModel;
            _saleOrderPage = new SaleOrderPage(this, this);
            Frame.Content = _saleOrderPage;
        }

        private void SaleOrderWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            var doubleValue = (double)Application.Current.Resources["BasicFontSize"];
            // Rows are taken as three font heights tall, so a 540-pixel list with font size 12
            // gives floor(540 / 36) = 15 rows per page; ActualHeight is only known after layout,
            // hence doing this in Loaded.
            _byPage.PageSize = (int)Math.Floor(SaleOrderListBox.ActualHeight / (doubleValue * 3));
            SaleOrderListBox.ItemsSource = _observedSales;
            // The thread-pool task only marshals back onto the UI thread, so the first fetch
            // starts after this handler returns, with the page size already set.
            Task.Run(() => { Dispatcher.Invoke(() => { RetrieveSales(_headerModel.StartTime, _headerModel.EndTime, _headerModel.Keyword); }); });
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (_loading)
                return;
            // With unsaved edits in the page, closing waits for the user to confirm in a dialog;
            // otherwise the window closes at once.
            if (_saleOrderPage.OnModifyMode())
            {
                var messageWindow = new MessageWindow("是否放弃修改单据？", true, false, this, MessageType.Info);
                messageWindow.ConfirmButtonClick += () =>
                {
                    Owner.Activate();
                    DoClose();
                };
                messageWindow.ShowDialog(false, true, 0d);
            }
            else
            {
                Owner.Activate();
                DoClose();
            }
        }

        private void DoClose()
        {
            Owner.Activate();
            // Data contexts and the items source are detached before Close, so the pager, header
            // and list no longer hold the models.
            PageGrid.DataContext = null;
            HeaderGrid.DataContext = null;
            _observedSales.Clear();
            SaleOrderListBox.ItemsSource = null;
            Close();
        }

        #region processing

        #region retrieveData

        private async void RetrieveSales(DateTime startTime, DateTime endTime, string keyword)
        {
            if (_loading)
                return;
            _loading = true;
            // The list and the page are cleared before the request, so stale rows never show
            // beside a new page's count.
            _observedSales.Clear();
            _selectedObservedSale = null;
            _saleOrderPage.InitSale(_selectedObservedSale);
            _headerModel.StartTime = _startTime = startTime;
            _headerModel.EndTime = _endTime = endTime;
            _headerModel.Keyword = _keyword = keyword;
            // Stepping back from the first page leaves PageIndex at -1; it is clamped to 0 here.
            if (_byPage.PageIndex < 0)
                _byPage.PageIndex = 0;
            // Dates become whole-day bounds, from the start of the start day to the end of the end
            // day; with PageIndex 0 and PageSize 15 the query asks for pageIndex=1&pageSize=15.
            var url = $"/tenant/sales?documentType=XS,XT&state=1&sortType=desc&pageIndex={_byPage.PageIndex + 1}&pageSize={_byPage.PageSize}&st={DateTimeUtils.GetDateStartTimestamp(startTime)}&et={DateTimeUtils.GetDateEndTimestamp(endTime)}";
            if (!string.IsNullOrWhiteSpace(keyword))
                url += $"&kw={Uri.EscapeDataString(keyword.Trim())}";

            var needLoadLast = false;
            try
            {
                LoadingWindow.Current.Show(this);
                // The HTTP call runs on the thread pool; the rest of the method resumes on the UI
                // thread, where the collection can be changed.
                var pageSales = await Task.Run(() => ByHttpClient.Get<List<Sale>>(url, new Dictionary<string, string>
                {
                    {"Bellanix-Query-Stat", "0"},
                    {"Bellanix-Query-Count", "1"}
                }, true));

                LoadingWindow.Current.Hide();
                if (pageSales.Code == "1")
                {
                    var sales = pageSales.Data;
                    if (sales == null || sales.Count == 0)
                    {
                        // An empty first page still sets Count, so the pager shows zero.
                        if (_byPage.PageIndex <= 0)
                        {
                            _byPage.Count = pageSales.Total;
                            return;
                        }

                        // An empty later page, such as page 3 after its last row was removed,
                        // steps back to page 2, and the reload runs from the finally block.
                        _byPage.PageIndex -= 1;
                        needLoadLast = true;
                        return;
                    }

                    _byPage.Count = pageSales.Total;
                    _observedSales.Clear();
                    foreach (var sale in sales)
                        _observedSales.Add(sale);
                }
                else
                    ByHttpClient.HandleErrorMessage(pageSales, this, false);
            }
            finally
            {
                LoadingWindow.Current.Hide();
                _loading = false;
                // _loading is cleared first because the reload would otherwise stop at its own
                // guard.
                if (needLoadLast)
                    RetrieveSales(startTime, endTime, keyword);
                else
                    SelectFirst();
                Focus();
            }
        }

        private void SelectFirst()
        {
            if (_observedSales.Count > 0)
            {
                SaleOrderListBox.SelectedIndex = 0;
                _selectedObservedSale = _observedSales[0];
                SelectSale();
            }
            else
            {
                _selectedObservedSale = null;
                _saleOrderPage.InitSale(_selectedObservedSale);
            }
        }

        /// <summary>
        /// Fetches the selected sale by id with its product, pay, sz and basket items, then swaps
        /// it into the same list position so the page receives the full record.
        /// </summary>
        private async void SelectSale()
        {
            if (_selectedObservedSale == null)
                return;
            if (_loading)
                return;
            _loading = true;
            try
            {
                LoadingWindow.Current.Show(this);
                var id = _selectedObservedSale.Id;
                var result =
                    await Task.Run(() => ByHttpClient.Get<Sale>("/tenant/sales/" + id + "/u", new Dictionary<string, string>
                    {
                        {"Bellanix-Request-Items", "product,pay,sz,basket"}
                    }, true));
                LoadingWindow.Current.Hide();
                if (result.Code == "1")
                {
                    var sale = result.Data;
                    if (sale == null)
                        return;
                    // A voided document gets a notice and is dropped from the list; _loading is
                    // cleared early because RemoveCurrentAndReload may start a fetch that would
                    // otherwise return at its guard.
                    if (sale.State == OrderStateEnum.Rejected.Code)
                    {
                        new MessageWindow("该单据已作废！", false, false, this, MessageType.Info).ShowDialog(false, true, 0d);
                        _loading = false;
                        RemoveCurrentAndReload();
                    }
                    else
                    {
                        var index = _observedSales.IndexOf(_selectedObservedSale);
                        // If the row is no longer in the list, the page is cleared rather than
                        // shown with a sale outside the list.
                        if (index < 0)
                        {
                            _selectedObservedSale = null;
                            _saleOrderPage.InitSale(_selectedObservedSale);
                        }
                        else
                        {
                            _observedSales.Remove(_selectedObservedSale);
                            _observedSales.Insert(index, sale);
                            _selectedObservedSale = sale;
                            SaleOrderListBox.SelectedItem = sale;
                            _saleOrderPage.InitSale(_selectedObservedSale);
                        }
                    }
                }
                else
                    ByHttpClient.HandleErrorMessage(result, this, false);
            }
            finally
            {
                LoadingWindow.Current.Hide();
                _loading = false;
            }
        }

        private void PreviousPageButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (!CanDoOthers())
                return;
            // At page 0 this yields -1, which RetrieveSales clamps back to 0.
            _byPage.PageIndex -= 1L;
            RetrieveSales(_startTime, _endTime, _keyword);
        }

        private void NextPageButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (!CanDoOthers())
                return;
            _byPage.PageIndex += 1L;
            RetrieveSales(_startTime, _endTime, _keyword);
        }

        /// <summary>
        /// Refills a page after a removal: the created timestamp of the last row is sent as pt in a
        /// one-row query with the same criteria, and the first result is appended.
        /// </summary>
        private async void GetOneAndAddToObserved(long pt)
        {
            if (_loading)
                return;
            _loading = true;
            try
            {
                var url = $"/tenant/sales?documentType=XS,XT&state=1&sortType=desc&pageIndex={1}&pageSize={1}&st={DateTimeUtils.GetDateStartTimestamp(_startTime)}&et={DateTimeUtils.GetDateEndTimestamp(_endTime)}&pt={pt}";
                if (!string.IsNullOrWhiteSpace(_keyword))
                    url += $"&kw={Uri.EscapeDataString(_keyword.Trim())}";

                LoadingWindow.Current.Show(this);
                var rest = await Task.Run(() => ByHttpClient.Get<List<Sale>>(url, null, true));
                LoadingWindow.Current.Hide();
                if (rest.Code == "1")
                {
                    var sales = rest.Data;
                    if (sales != null && sales.Count > 0)
                        _observedSales.Add(sales[0]);
                }
            }
            finally
            {
                LoadingWindow.Current.Hide();
                _loading = false;
                // Selection runs even when the request fails, so the page does not keep showing a
                // removed sale.
                SelectFirst();
            }
        }

        #endregion

        #endregion

        #region operate

        private void SaleOrderListBox_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_saleOrderPage.OnModifyMode())
            {
                var messageWindow = new MessageWindow("请先完成当前操作！", false, false, this, MessageType.Info);
                messageWindow.ShowDialog(false, true, 0d);
                // The click has already moved the highlight, so it is put back on the row being
                // edited.
                SaleOrderListBox.SelectedItem = _selectedObservedSale;
            }
            else
            {
                var sale = (Sale)SaleOrderListBox.SelectedItem;
                // Clicking the sale already shown does nothing, which avoids a refetch.
                if (sale == null || _selectedObservedSale?.Id == sale.Id)
                    return;
                _selectedObservedSale = sale;
                SelectSale();
            }
        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Escape goes through BackButton_Click, so the same loading and unsaved-edit checks
            // apply.
            if (Keyboard.IsKeyDown(Key.Escape))
                BackButton_Click(null, null);
        }

        private void Search_Click(object sender, RoutedEventArgs e)
        {
            if (!CanDoOthers())
                return;
            // A new search always starts on the first page and takes its criteria from the header.
            ResetPageIndex(0L);
            RetrieveSales(_headerModel.StartTime, _headerModel.EndTime, _headerModel.Keyword);
            ((Button)sender).Focus();
        }

        private void ResetPageIndex(long pageIndex)
        {
            _byPage.PageIndex = pageIndex;
        }

        private void Help_OnClick(object sender, RoutedEventArgs e)
        {
            new SaleOrderHelpWindow(this).Show();
        }

        #endregion

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Marks the query handled with CanExecute left false, so the bound commands report
            // unavailable and the query goes no further.
            e.Handled = true;
        }

        private void SearchTextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter triggers a search, under the same rules as the Search button.
            if (e.Key != Key.Return)
                return;
            if (!CanDoOthers())
                return;
            ResetPageIndex(0L);
            RetrieveSales(_headerModel.StartTime, _headerModel.EndTime, _headerModel.Keyword);
            var textBox = (TextBox)sender;
            textBox.Focus();
        }

        /// <summary>
        /// There are three cases. If all results fit on one page, only the count and the selection
        /// change. On the last page, a reload happens only when the page has become empty, and
        /// RetrieveSales then steps back a page; otherwise the first row is selected. On an earlier
        /// page, the next row is fetched to keep the page full, or the previous page is opened if
        /// this one is now empty.
        /// </summary>
        public void RemoveCurrentAndReload()
        {
            if (_selectedObservedSale == null)
                return;
            _observedSales.Remove(_selectedObservedSale);
            // For example, Count 10 with PageSize 15 means every result is already in the list, so
            // only the selection changes.
            if (_byPage.Count <= _byPage.PageSize)
            {
                --_byPage.Count;
                SelectFirst();
            }
            else if (_byPage.PageIndex == _byPage.TotalPage - 1L)
            {
                --_byPage.Count;
                if (_observedSales.Count == 0 && _byPage.PageIndex >= 0L)
                    RetrieveSales(_startTime, _endTime, _keyword);
                else
                    SelectFirst();
            }
            else
            {
                --_byPage.Count;
                // For example, 14 of 15 rows left on page 1 become 15 again once the fetched sale
                // is appended.
                if (_byPage.Count > 0L)
                {
                    if (_observedSales.Count > 0)
                        GetOneAndAddToObserved(_observedSales.Last().CreatedTimestamp.GetValueOrDefault());
                    else if (_byPage.PageIndex > 0L)
                        PreviousPageButton_OnClick(null, null);
                }
            }
        }

        #region 外部接口

        /// <summary>
        /// Swaps the edited sale in at the old row's position and reselects it, keeping list order;
        /// the current row must still be in the list.
        /// </summary>
        public void EntityUpdated(Sale newSale)
        {
            var index = _observedSales.IndexOf(_selectedObservedSale);
            _observedSales.Remove(_selectedObservedSale);
            _selectedObservedSale = newSale;
            _observedSales.Insert(index, _selectedObservedSale);
            SaleOrderListBox.SelectedItem = _selectedObservedSale;
        }

        public void IsOnModify(bool modifying)
        {
        }

        public bool IsPrint()
        {
            return false;
        }

        /// <summary>
        /// Gate for search and paging: while the page is in modify mode, it shows a notice and
        /// refuses.
        /// </summary>
        private bool CanDoOthers()
        {
            if (_saleOrderPage.OnModifyMode())
            {
                var messageWindow = new MessageWindow("请先完成当前操作！", false, false, this, MessageType.Info);
                messageWindow.ShowDialog(false, true, 0d);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Closes through the back-button path; with reuse, it hands the last selected sale to
        /// SaleWindow.Current once the dispatcher reaches idle priority.
        /// </summary>
        public void ZfSuccess(bool reuse)
        {
            BackButton_Click(null, null);
            if (reuse)
                Dispatcher.BeginInvoke(() =>
                {
                    SaleWindow.Current.SetProductAndVipAfterOrderRejected(_selectedObservedSale);
                }, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        public void ReloadEntity()
        {
            // Refetches the current row through SelectSale, so the page gets the server copy.
            SelectSale();
        }

        #endregion
    }
}
