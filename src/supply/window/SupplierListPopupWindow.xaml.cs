/*
 * Shows a modal popup that lists suppliers one page at a time from the tenant suppliers endpoint,
 * with keyword search and previous/next paging, and passes the clicked supplier to the
 * DoSelectSupplier callback. RetrieveSupplierList is the single fetch path: the search, paging and
 * load handlers adjust the shared _byPage state and then call it. It refills the observable list
 * bound to the list box. ShowDialog puts a ShadeWindow between the popup and its owner, and
 * DoClose depends on that chain to reactivate the original window and close both popup and shade.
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
using BririRia.confirm.window;
using BririRia.main.window;
using BririRia.result;
using BririRia.supply.model;

namespace BririRia.supply.window
{
    public partial class SupplierListPopupWindow
    {
        /// <summary>
        /// Rows bound to SupplierListBox; cleared at the start of every fetch and on close.
        /// </summary>
        private readonly ObservableCollection<Supplier> _observedSupplierList = new ObservableCollection<Supplier>();
        /// <summary>
        /// Current page's suppliers keyed by Id; for a duplicate Id the first supplier on the page
        /// is kept.
        /// </summary>
        private readonly Dictionary<string, Supplier> _cachedSupplierMap = new Dictionary<string, Supplier>();
        /// <summary>
        /// Holds a zero-based PageIndex, PageSize and total Count; PageGrid binds to it.
        /// </summary>
        private readonly ByPage _byPage = new ByPage();
        private readonly SupplierListModel _supplierListModel = new SupplierListModel();
        public delegate void DoSelectSupplierDelegate(Supplier supplier);

        public DoSelectSupplierDelegate DoSelectSupplier;

        /// <summary>
        /// Set while a fetch is in progress so that any overlapping call to RetrieveSupplierList
        /// returns at once instead of interleaving list updates.
        /// </summary>
        private volatile bool _isLock;

        private ShadeWindow _shadeWindow;

        /// <summary>
        /// Size follows the BasicFontSize resource: with 14, Height is 14 × 35.4 − 1 = 494.6 and
        /// Width 890.28, centred on the primary screen.
        /// </summary>
        public SupplierListPopupWindow(Window owner)
        {
            InitializeComponent();
            Owner = owner;

            var fontSize = (double)Application.Current.Resources["BasicFontSize"];

            Height = fontSize * 35.4 - 1;
            Width = Height * 1.8;

            Left = (SystemParameters.PrimaryScreenWidth - Width) / 2;
            Top = (SystemParameters.PrimaryScreenHeight - Height) / 2;

            PageGrid.DataContext = _byPage;
        }

        private void SupplierListWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Dispatcher.Invoke brings the work back to the UI thread, so the first fetch starts
            // after Loaded has returned.
            _byPage.PageSize = 10;
            Task.Run(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    RetrieveSupplierList();
                    SupplierListBox.ItemsSource = _observedSupplierList;
                    DataContext = _supplierListModel;
                });
            });
        }

        private async void RetrieveSupplierList()
        {
            var loopable = false;
            if (_isLock)
            {
                return;
            }
            _isLock = true;
            try
            {
                _observedSupplierList.Clear();
                _cachedSupplierMap.Clear();

                if (_byPage.PageIndex < 0)
                {
                    _byPage.PageIndex = 0;
                }

                // The server page number is one-based, so PageIndex 0 is sent as pageIndex=1.
                var url = string.Format("/tenant/suppliers?withDefault=1&enableFlag=1&pageIndex={0}&pageSize={1}&sortField=px&sortType=asc",
                    _byPage.PageIndex + 1, _byPage.PageSize);

                if (!string.IsNullOrWhiteSpace(_supplierListModel.Keyword))
                {
                    url += "&kw=" + Uri.EscapeDataString(_supplierListModel.Keyword.Trim());
                }
                LoadingWindow.Current.Show(this);
                // The query-count header goes with the request, and result.Total from the reply
                // drives the pager.
                var result = await Task.Run(() => ByHttpClient.Get<List<Supplier>>(url, new Dictionary<string, string>(1) { { "Lcyg-Query-Count", "1" } }, true));
                LoadingWindow.Current.Hide();

                // Any code other than "1" is reported and leaves the list empty, since it was
                // cleared above.
                if (result.Code != "1")
                {
                    ByHttpClient.HandleErrorMessage(result, this, false);
                    return;
                }

                if (result.Data == null) result.Data = new List<Supplier>(0);
                // A page past the first came back empty, for example after Next on the last page.
                // The code steps back one page and flags a retry, which finally runs once the lock
                // is released.
                if (result.Data.Count == 0 && _byPage.PageIndex >= 1)
                {
                    _byPage.PageIndex--;
                    loopable = true;
                    return;
                }

                // Count is set before the empty check so that a search with no hits still updates
                // the pager.
                _byPage.Count = result.Total;

                if (result.Data.Count == 0)
                {
                    _supplierListModel.SupplierCount = 0;
                    return;
                }

                // Rows are numbered across pages: PageIndex 2 with PageSize 10 gives 21 to 30.
                var serialNumber = _byPage.PageIndex * _byPage.PageSize;
                _observedSupplierList.Clear();
                _cachedSupplierMap.Clear();
                foreach (var supplier in result.Data)
                {
                    supplier.Index = ++serialNumber;
                    _observedSupplierList.Add(supplier);

                    if (!_cachedSupplierMap.ContainsKey(supplier.Id))
                    {
                        _cachedSupplierMap.Add(supplier.Id, supplier);
                    }
                }

                _supplierListModel.SupplierCount = result.Total;
            }
            catch (Exception exception)
            {
                App.log.Error("SupplierListWindow->MakeListBoxSource");
                App.log.Error(exception.Message);
                App.log.Error(exception.StackTrace);
            }
            finally
            {
                // Hiding again here covers an exception thrown between Show and the normal Hide.
                LoadingWindow.Current.Hide();
                _isLock = false;

                if (loopable)
                {
                    RetrieveSupplierList();
                }
                Focus();
            }
        }

        private void SearchTextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Enter starts a new search from the first page.
            if (e.Key != Key.Return) return;
            _byPage.PageIndex = 0;
            RetrieveSupplierList();
        }

        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            _byPage.PageIndex = 0;
            RetrieveSupplierList();
        }

        private void PreviousPageButton_OnClick(object sender, RoutedEventArgs e)
        {
            _byPage.PageIndex--;
            if (_byPage.PageIndex < 0)
            {
                _byPage.PageIndex = 0;
            }
            RetrieveSupplierList();
            Focus();
        }

        /// <summary>
        /// There is no upper bound here, because an overshoot is pulled back by the empty-page step
        /// in RetrieveSupplierList.
        /// </summary>
        private void NextPageButton_OnClick(object sender, RoutedEventArgs e)
        {
            _byPage.PageIndex++;
            RetrieveSupplierList();
            Focus();
        }

        private void Header_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        private void SupplierListBox_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (SupplierListBox.SelectedItem == null)
            {
                return;
            }
            var supplier = (Supplier)SupplierListBox.SelectedItem;

            DoClose();
            SelectSupplierAndClose(supplier);
        }

        /// <summary>
        /// DoSelectSupplier is invoked without a null check, so it must be assigned before a
        /// supplier is chosen.
        /// </summary>
        public void SelectSupplierAndClose(Supplier supplier)
        {
            DoClose();
            DoSelectSupplier(supplier);
        }

        /// <summary>
        /// Hides Window.ShowDialog. The shade is owned by the original owner and then becomes this
        /// window's owner, so Owner.Owner in DoClose refers to the original window.
        /// </summary>
        public new void ShowDialog()
        {
            _shadeWindow = new ShadeWindow
            {
                Owner = Owner
            };
            _shadeWindow.Show();
            Owner = _shadeWindow;

            base.ShowDialog();
        }

        /// <summary>
        /// Unbinds the list, reactivates the original window, then closes this popup and the shade.
        /// It relies on the owner chain that ShowDialog sets up.
        /// </summary>
        private void DoClose()
        {
            _observedSupplierList.Clear();
            DataContext = null;
            SupplierListBox.ItemsSource = null;
            Owner.Owner.Activate();
            Close();
            Owner.Close();
        }
    }
}
