/*
 * A WPF window's code-behind that lists basket orders page by page for a date range, keeps their
 * running totals, and builds new basket orders to pass to a cashier window. RetrieveBasketOrder
 * fetches one page over HTTP on a worker thread and refills the observable list bound to
 * OrderList. The public ReplaceBasket, DealBasketOrder and RemoveAndReload let other windows patch
 * the list and the totals held in _byPage without a full reload, and each renumbers item indexes
 * after it changes the list. The _loading and _onOpenDetail flags stop a second fetch or detail
 * lookup from starting while one is pending. The Sz toggle (_isTy) decides the document type and
 * the sign of counts and money when an order is built, and SelectedVip keeps _bdModel's start time
 * in step with the chosen VIP's last balance clear time.
 */
using BririRia.app;
using BririRia.basket.model;
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.model;
using BririRia.common.utils;
using BririRia.confirm.window;
using BririRia.customize;
using BririRia.result;
using BririRia.sale.model;
using BririRia.sale.window;
using BririRia.sz.model;
using BririRia.vip.model;
using BririRia.vip.window;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace BririRia.basket.window
{
    public partial class BasketWindow {

        /// <summary>展示订单的集合</summary>
        private readonly ObservableCollection<model.Basket> _observedBasketOrderList = new ObservableCollection<model.Basket>();
        /// <summary>筐单数据的ViewModel</summary>
        private readonly BasketModel _basketModel;
        /// <summary>分页对象</summary>
        private readonly SzPageInfo _byPage = new SzPageInfo();
        /// <summary>是否是退筐单</summary>
        private bool _isTy;
        /// <summary>基础宽度</summary>
        private readonly double _basicWidth;
        /// <summary>表头控件上下文</summary>
        private readonly HeaderModel _headerModel = new HeaderModel();
        /// <summary>补单控件上下文</summary>
        private readonly common.model.BdModel _bdModel;
        /// <summary>顶部查询的开始时间</summary>
        private DateTime _startTime;
        /// <summary>顶部查询的结束时间</summary>
        private DateTime _endTime;
        /// <summary>所选择的VIP</summary>
        private vip.model.Vip _selectedVip;
        /// <summary>
        /// Set while a page fetch or a single-record fetch is pending; RetrieveBasketOrder and
        /// GetOneAndAddToObserved return at once while it is set, and BackButton_Click refuses to
        /// close the window during that time.
        /// </summary>
        private volatile bool _loading;
        /// <summary>详情弹窗是否打开</summary>
        private volatile bool _onOpenDetail;

        /// <summary>
        /// Owner must be set here because DoClose reactivates it before closing.
        /// </summary>
        public BasketWindow(Window owner) {
            InitializeComponent();

            Owner = owner;
            // Read once and reused by SzButton_OnClick as the base font size: the active toggle
            // gets 1.5 times this value, so 14 becomes 21, and the inactive toggle gets the value
            // unchanged.
            _basicWidth = (double)Application.Current.Resources["BasicFontSize"];

            _basketModel = new BasketModel();
            // The pager's Show flag starts as Hidden, and nothing else in this window sets it
            // again.
            _byPage.Show = Visibility.Hidden;

            SearchPanel.DataContext = _headerModel;
            PageGrid.DataContext = _byPage;

            _bdModel = new common.model.BdModel();
            BdPanel.DataContext = _bdModel;
            BasketPanel.DataContext = _basketModel;
        }

        /// <summary>
        /// Font size and padding depend on the laid-out width: below 1100 the smaller font and
        /// tighter horizontal padding are used.
        /// </summary>
        private void BasketWindow_OnLoaded(object sender, RoutedEventArgs e) {
            if (ActualWidth < 1100) {
                Resources["FontSize"] = Application.Current.Resources["SFontSize8"];
                Resources["Padding"] = new Thickness(10, 5, 10, 5);
            } else {
                Resources["FontSize"] = Application.Current.Resources["BasicFontSize"];
                Resources["Padding"] = new Thickness(20, 5, 20, 5);
            }
            // PageSize must be set before the first fetch, because RetrieveBasketOrder puts it in
            // the query and DealBasketOrder and RemoveAndReload compare Count against it.
            _byPage.PageSize = 10;
            OrderList.ItemsSource = _observedBasketOrderList;

            // The fetch is marshalled back onto the UI thread because RetrieveBasketOrder touches
            // the bound collection and the loading window, and it runs only after this Loaded
            // handler has returned.
            Task.Run(() => {
                Dispatcher.Invoke(() => {
                    RetrieveBasketOrder(_headerModel.StartTime, _headerModel.EndTime);
                });
            });
        }

        /// <summary>
        /// Escape also reaches this handler through Window_OnKeyDown, so the same loading guard
        /// applies to both ways of closing.
        /// </summary>
        private void BackButton_Click(object sender, RoutedEventArgs e) {
            if (_loading) return;
            DoClose();
        }

        /// <summary>
        /// Focus goes back to the owner first, and the DataContexts are cleared before Close so the
        /// bindings let go of _byPage and _basketModel.
        /// </summary>
        private void DoClose() {
            Owner.Activate();
            PageGrid.DataContext = null;
            BasketPanel.DataContext = null;
            Close();
        }

        /// <summary>
        /// ZcButton sets _isTy to true and SrButton sets it to false; clicking the toggle that is
        /// already active returns early. Only the styling, the confirm caption and the placeholders
        /// change, so any count and price already typed are kept and the list is not reloaded.
        /// </summary>
        private void SzButton_OnClick(object sender, RoutedEventArgs e) {
            ByButton byButton = (ByButton)sender;
            if (ReferenceEquals(byButton, ZcButton) && _isTy
                || ReferenceEquals(byButton, SrButton) && !_isTy) return;
            if (ReferenceEquals(byButton, ZcButton)) {
                _isTy = true;
                // Every target in the chain gets red, including SrButton's hover brush, so the
                // inactive toggle still turns red when the pointer is over it.
                byButton.Foreground = byButton.MouseOverForeground = SrButton.MouseOverForeground = byButton.MousePressedForeground = Brushes.Red;
                SrButton.Foreground = SrButton.MousePressedForeground = Brushes.Black;
                byButton.FontSize = _basicWidth * 1.5;
                SrButton.FontSize = _basicWidth;
                ConfirmButton.Content = "退款";
                _basketModel.CountPlaceHolder = "填写来筐个数";
                _basketModel.PricePlaceHolder = "填写来筐单价";
            } else {
                _isTy = false;
                byButton.Foreground = byButton.MouseOverForeground = ZcButton.MouseOverForeground = byButton.MousePressedForeground = Brushes.Red;
                ZcButton.Foreground = ZcButton.MousePressedForeground = Brushes.Black;
                byButton.FontSize = _basicWidth * 1.5;
                ZcButton.FontSize = _basicWidth;
                ConfirmButton.Content = "收款";
                _basketModel.CountPlaceHolder = "填写押筐个数";
                _basketModel.PricePlaceHolder = "填写押筐单价";
            }
        }

        /// <summary>
        /// No lower bound is applied here, because RetrieveBasketOrder clamps a negative PageIndex
        /// back to 0.
        /// </summary>
        private void PreviousPageButton_OnClick(object sender, RoutedEventArgs e) {
            _byPage.PageIndex -= 1;
            RetrieveBasketOrder(_startTime, _endTime);
        }

        /// <summary>
        /// No upper bound is applied here: a page past the end comes back empty, and
        /// RetrieveBasketOrder then steps back one page and fetches again.
        /// </summary>
        private void NextPageButton_OnClick(object sender, RoutedEventArgs e) {
            _byPage.PageIndex += 1;
            RetrieveBasketOrder(_startTime, _endTime);
        }

        /// <summary>获取购筐订单</summary>
        private async void RetrieveBasketOrder(DateTime startTime, DateTime endTime) {
            // The re-entry guard drops any call made while a fetch is pending. The dates are
            // stored in both the fields and the header model, so later paging, DealBasketOrder's
            // date filter and GetOneAndAddToObserved all use the same range.
            if (_loading) return;
            _loading = true;
            bool request = false;
            try {
                _startTime = _headerModel.StartTime = startTime;
                _endTime = _headerModel.EndTime = endTime;
                // The rows are cleared before the request so the old page does not stay visible
                // while loading.
                _observedBasketOrderList.Clear();
                if (_byPage.PageIndex < 0) {
                    _byPage.PageIndex = 0;
                }
                LoadingWindow.Current.Show(this);
                // PageIndex is zero-based here but one-based on the server, so PageIndex 2 is sent
                // as pageIndex=3; st and et cover the whole first and last day through the
                // day-start and day-end timestamps.
                var url = "/tenant/baskets?documentType=SY,TY,XSSY,XTTY" +
                    "&sortType=desc" +
                    "&state=1" +
                    "&pageIndex=" + (_byPage.PageIndex + 1) + "&pageSize=" + _byPage.PageSize +
                    "&st=" + DateTimeUtils.GetDateStartTimestamp(startTime) +
                    "&et=" + DateTimeUtils.GetDateEndTimestamp(endTime);
                // The HTTP call runs on the thread pool, and the await resumes on the UI thread.
                // The headers go with the request, and result.Statistics from the reply feeds
                // ResetTotalInfo.
                Result<List<model.Basket>> result = await Task.Run(() => {
                    return ByHttpClient.Get<List<model.Basket>>(url,
                        new Dictionary<string, string>(1) { { "Lcyg-Query-Stat", "1" }, { "Lcyg-Request-Items", "pay,basket" } }, true);
                });

                LoadingWindow.Current.Hide();

                // A code of "1" is the only path that updates the list; any other code is passed
                // to HandleErrorMessage and leaves the list empty.
                if (result.Code == "1") {
                    ResetTotalInfo(result.Statistics);
                    // An empty result on the first page just records the total. On a later page it
                    // moves back one page and sets request, so the finally block fetches again:
                    // with PageIndex 3 and data filling only three pages, it retries with
                    // PageIndex 2.
                    if (result.Data == null || result.Data.Count == 0) {
                        if (_byPage.PageIndex <= 0) {
                            _byPage.Count = result.Total;
                        } else {
                            _byPage.PageIndex = _byPage.PageIndex - 1;
                            request = true;
                        }
                    } else {
                        _byPage.Count = result.Total;
                        // Item numbers run continuously across the whole page, so a basket with
                        // two items gets 1 and 2 and the next basket starts at 3. A basket with a
                        // null item list is neither numbered nor shown.
                        int index = 1;
                        _observedBasketOrderList.Clear();
                        foreach (model.Basket basket in result.Data) {
                            if (basket.BasketItemList == null) continue;
                            foreach (BasketItem basketItem in basket.BasketItemList) {
                                basketItem.Index = index;
                                basketItem.Basket = basket;
                                index++;
                            }
                            _observedBasketOrderList.Add(basket);
                        }
                    }
                } else {
                    ByHttpClient.HandleErrorMessage(result, this);
                }
            } finally {
                // _loading must be cleared before the retry, otherwise the guard at the top would
                // drop the recursive call.
                _loading = false;
                if (request) {
                    RetrieveBasketOrder(startTime, endTime);
                }
                Focus();
            }
        }

        /// <summary>收筐</summary>
        private void SubmitButton_OnClick(object sender, RoutedEventArgs e) {
            //权限判断
            bool check = PermissionEnum.Check(PermissionEnum.Sz, this, true);
            // Nothing is validated or built unless the Sz permission check passes.
            if (!check) return;

            // The checks run in order: count text blank, count zero, then price text blank. A zero
            // price is accepted. After each message, focus moves to the box that needs fixing.
            if (string.IsNullOrWhiteSpace(_basketModel.CountAsString)) {
                new MessageWindow(_isTy ? "请填写来筐个数！" : "请填写押筐个数！", false, false, this).ShowDialog();
                BasketCountTextBox.Focus();
                return;
            }
            if (_basketModel.Count == 0) {
                new MessageWindow(_isTy ? "来筐个数不能为0！" : "押筐个数不能为0！", false, false, this).ShowDialog();
                BasketCountTextBox.Focus();
                return;
            }
            if (string.IsNullOrWhiteSpace(_basketModel.PriceAsString)) {
                new MessageWindow(_isTy ? "请填写来筐单价！" : "请填写押筐单价！", false, false, this).ShowDialog();
                BasketPriceTextBox.Focus();
                return;
            }

            // For a TY order, the count and money are stored as negatives and the unit price stays
            // positive: count 5 and money 50 become TotalCount -5 and TotalMoney -50. A
            // description that is blank or only whitespace is stored as null, and any other text
            // is trimmed.
            var order = new model.Basket {
                DocumentType = _isTy ? DocumentTypeEnum.TY.Code : DocumentTypeEnum.SY.Code,
                TotalCount = _isTy ? -_basketModel.Count : _basketModel.Count,
                TotalMoney = _isTy ? -_basketModel.Money : _basketModel.Money,
                Description = StringUtils.GetNullIfNullOrWhiteSpaceAndTrim(DescriptionTextBox.Text),
            };
            var item = new BasketItem
            {
                BasketCount = _isTy ? -_basketModel.Count : _basketModel.Count,
                UnitBasketPrice = _basketModel.Price,
                BasketMoney = _isTy ? -_basketModel.Money : _basketModel.Money,
            };
            // Each submitted order carries exactly one item.
            order.BasketItemList = new List<BasketItem>(1) { item };

            // The cashier window is shown modeless and gets the current VIP and补单 model; the order
            // is not added to this list here, and DealBasketOrder is the public entry for
            // inserting a finished order.
            var cashier = new BasketCashierWindow(this, null, order, SelectedVip, false, _bdModel);
            cashier.Show();
        }

        /// <summary>
        /// The button's Tag holds the row's basket. A non-blank SaleId opens the sale detail
        /// instead of the basket detail.
        /// </summary>
        private void DetailButton_OnClick(object sender, RoutedEventArgs e) {
            var basket = (model.Basket)((ByButton)sender).Tag;
            if (basket == null) return;
            if (!string.IsNullOrWhiteSpace(basket.SaleId)) {
                DoLoadSale(basket);
            } else {
                DoLoadOrder(basket);
            }
        }

        /// <summary>
        /// _onOpenDetail stops a second detail lookup from starting while one is pending. The
        /// loading window is hidden after the await and again in finally, so it also closes when
        /// the call throws or returns early.
        /// </summary>
        private async void DoLoadOrder(model.Basket basket) {
            if (_onOpenDetail) {
                return;
            }
            _onOpenDetail = true;
            try {
                if (basket == null || string.IsNullOrWhiteSpace(basket.Id)) {
                    new MessageWindow("数据异常！", false, false, this).ShowDialog();
                    return;
                }
                LoadingWindow.Current.Show(this);
                Result<model.Basket> result = await Task.Run(() =>
                    ByHttpClient.Get<model.Basket>("/tenant/baskets/" + basket.Id + "/u",
                        new Dictionary<string, string> { { "Lcyg-Request-Items", "basket,pay" } }, true)
                );
                LoadingWindow.Current.Hide();
                if (result.Code == "1") {
                    model.Basket data = result.Data;
                    if (data != null) {
                        // A voided order is taken out of the list, with the totals adjusted,
                        // instead of opening its detail.
                        if (data.State == OrderStateEnum.Rejected.Code) {
                            new MessageWindow("该单据已作废！", false, false, this).ShowDialog();
                            RemoveAndReload(basket);
                            return;
                        }
                        // When the server returns a basket under a different Id, the row is
                        // swapped in place so the list matches the record shown in the detail
                        // window.
                        if (data.Id != basket.Id) {
                            ReplaceBasket(basket.Id, data);
                        }
                        new BasketOrderWindow(this, data).Show();
                    }
                } else {
                    ByHttpClient.HandleErrorMessage(result, this);
                }
            } finally {
                LoadingWindow.Current.Hide();
                _onOpenDetail = false;
            }
        }

        /// <summary>
        /// Works like DoLoadOrder but fetches the linked sale through SaleId and opens the sale
        /// detail window. The basket row is not replaced when the returned sale differs from it.
        /// </summary>
        private async void DoLoadSale(model.Basket basket) {
            if (_onOpenDetail) {
                return;
            }
            _onOpenDetail = true;
            try {
                LoadingWindow.Current.Show(this);
                Result<sale.model.Sale> result = await Task.Run(() =>
                    ByHttpClient.Get<sale.model.Sale>("/tenant/sales/" + basket.SaleId + "/u",
                        new Dictionary<string, string> { { "Lcyg-Request-Items", "product,pay,sz,basket" } }, true)
                );
                LoadingWindow.Current.Hide();
                if (result.Code == "1") {
                    sale.model.Sale data = result.Data;
                    if (data != null) {
                        if (data.State == OrderStateEnum.Rejected.Code) {
                            new MessageWindow("该单据已作废！", false, false, this).ShowDialog();
                            RemoveAndReload(basket);
                            return;
                        }
                        new SaleOrderWindow2(this, data).Show();
                    }
                } else {
                    ByHttpClient.HandleErrorMessage(result, this);
                }
            } finally {
                LoadingWindow.Current.Hide();
                _onOpenDetail = false;
            }
        }

        /// <summary>重置合计信息</summary>
        private void ResetTotalInfo(Dictionary<string, object> statistics) {
            // All four values are converted before any are assigned, so a conversion that throws
            // leaves the previous totals in _byPage untouched and only logs. A missing key or a
            // null dictionary gives 0. Note the cross-mapping: tyCount feeds InCount and syCount
            // feeds OutCount.
            try {
                decimal srTotalMoney = 0;
                decimal zcTotalMoney = 0;
                int inCount = 0;
                int outCount = 0;
                if (statistics != null) {
                    srTotalMoney = statistics.ContainsKey("syMoney") ? Convert.ToDecimal(statistics["syMoney"]) : 0;
                    zcTotalMoney = statistics.ContainsKey("tyMoney") ? Convert.ToDecimal(statistics["tyMoney"]) : 0;
                    inCount = statistics.ContainsKey("tyCount") ? Convert.ToInt32(statistics["tyCount"]) : 0;
                    outCount = statistics.ContainsKey("syCount") ? Convert.ToInt32(statistics["syCount"]) : 0;
                }
                _byPage.TotalSrMoney = srTotalMoney;
                // The refund total is always kept as zero or positive, whatever sign the server
                // returns: 120 and -120 both become 120.
                _byPage.TotalZcMoney = Math.Abs(zcTotalMoney);
                _byPage.InCount = inCount;
                _byPage.OutCount = outCount;
            } catch (Exception exception) {
                App.log.Error(exception.Message);
                App.log.Error(exception.StackTrace);
            }
        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e) {
            // The current keyboard state is checked rather than e.Key, and closing still goes
            // through the loading guard in BackButton_Click.
            if (Keyboard.IsKeyDown(Key.Escape)) {
                BackButton_Click(null, null);
            }
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e) {
        }

        /// <summary>
        /// The query is marked handled so it stops routing; e.CanExecute is not set here and keeps
        /// its default.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.Handled = true;
        }

        /// <summary>
        /// Reset reads this flag to decide whether the补单 date and flag survive to the next order.
        /// </summary>
        private void ContinuousButton_OnClick(object sender, RoutedEventArgs e) {
            _bdModel.IsBdContinuous = !_bdModel.IsBdContinuous;
        }

        private void Search_Click(object sender, RoutedEventArgs e) {
            // A new search always starts from the first page, using the dates currently in the
            // header.
            ResetPageIndex(0);
            RetrieveBasketOrder(_headerModel.StartTime, _headerModel.EndTime);
        }

        /// <summary>替换</summary>
        public void ReplaceBasket(string oldId, model.Basket newBasket) {
            // Only the first row with a matching Id is replaced, at the same position; if no row
            // matches, nothing changes. The old row's document type picks which money total is
            // adjusted by the change in absolute amount: an SY total of 300 with the old order at
            // 50 and the new one at 80 becomes 330. Count, InCount and OutCount are left as they
            // are.
            if (string.IsNullOrWhiteSpace(oldId) || newBasket == null) return;

            //找到该单据替换
            model.Basket oldBasket = null;
            int index = 0;
            foreach (model.Basket basket in _observedBasketOrderList) {
                if (basket.Id == oldId) {
                    oldBasket = basket;
                    _observedBasketOrderList.Remove(basket);
                    break;
                }
                // index ends at the removed row's position, so the Insert below puts the new row
                // back in the same place.
                index++;
            }
            if (oldBasket == null) return;

            if ("SY" == oldBasket.DocumentType || "XSSY" == oldBasket.DocumentType) {
                _byPage.TotalSrMoney = MathCalculateUtil
                    .Round(_byPage.TotalSrMoney - Math.Abs(oldBasket.TotalMoney.GetValueOrDefault()) + Math.Abs(newBasket.TotalMoney.GetValueOrDefault()), 2);
            } else {
                _byPage.TotalZcMoney = MathCalculateUtil
                    .Round(_byPage.TotalZcMoney - Math.Abs(oldBasket.TotalMoney.GetValueOrDefault()) + Math.Abs(newBasket.TotalMoney.GetValueOrDefault()), 2);
            }

            _observedBasketOrderList.Insert(index, newBasket);
            // Item numbers are rebuilt from 1 across the whole list, because the new basket can
            // have a different number of items than the old one.
            index = 1;
            foreach (model.Basket basket in _observedBasketOrderList) {
                if (basket.BasketItemList == null) continue;
                foreach (BasketItem basketItem in basket.BasketItemList) {
                    basketItem.Index = index;
                    basketItem.Basket = basket;
                    index++;
                }
            }
        }

        /// <summary>处理单据</summary>
        public void DealBasketOrder(model.Basket basket, bool isBd) {
            // Only a basket whose creation time falls within the day range of the current search
            // is considered, and a补单 order is ignored even then. On a later page, the header is
            // reset and the first page is reloaded instead of inserting in place.
            if (basket == null) return;

            //判断日期
            if (DateTimeUtils.GetDateStartTimestamp(_startTime) > DateTimeUtils.ConvertDateTimeToInt(basket.CreatedTime.GetValueOrDefault())
                || DateTimeUtils.GetDateEndTimestamp(_endTime) < DateTimeUtils.ConvertDateTimeToInt(basket.CreatedTime.GetValueOrDefault())) {
                return;
            }
            if (isBd) return;

            if (_byPage.PageIndex > 0) {
                _headerModel.Reset();
                ResetPageIndex(0);
                RetrieveBasketOrder(_headerModel.StartTime, _headerModel.EndTime);
                return;
            }
            // On the first page the new order goes to the top. An SY order adds its count to
            // OutCount and its absolute money to the Sr total; any other type adds absolute values
            // to InCount and the Zc total.
            _byPage.Count += 1;
            _observedBasketOrderList.Insert(0, basket);

            if ("SY" == basket.DocumentType) {
                _byPage.OutCount += basket.TotalCount.GetValueOrDefault();
                _byPage.TotalSrMoney = MathCalculateUtil
                    .Round(_byPage.TotalSrMoney + Math.Abs(basket.TotalMoney.GetValueOrDefault()), 2);
            } else {
                _byPage.InCount += Math.Abs(basket.TotalCount.GetValueOrDefault());
                _byPage.TotalZcMoney = MathCalculateUtil
                    .Round(_byPage.TotalZcMoney + Math.Abs(basket.TotalMoney.GetValueOrDefault()), 2);
            }

            // Once Count goes past PageSize the bottom row is dropped so the page keeps its size:
            // Count 10 becomes 11 after the insert and the list goes back to 10 rows, while Count
            // 3 becomes 4 and nothing is dropped.
            if (_byPage.Count > _byPage.PageSize) {
                _observedBasketOrderList.Remove(_observedBasketOrderList.Last());
            }

            int index = 1;
            foreach (model.Basket tmp in _observedBasketOrderList) {
                if (tmp.BasketItemList == null) continue;
                foreach (BasketItem basketItem in tmp.BasketItemList) {
                    basketItem.Index = index;
                    basketItem.Basket = tmp;
                    index++;
                }
            }
        }

        private void ResetPageIndex(long pageIndex) {
            _byPage.PageIndex = pageIndex;
        }

        /// <summary>获取一条记录补充至结尾</summary>
        private async void GetOneAndAddToObserved(long pt, int index) {
            // Fetches one record to append after the last visible row, with pt set to that row's
            // CreatedTimestamp. Numbering continues from the index passed in, which is one past
            // the current last number. It shares the _loading guard, so it is skipped while a page
            // fetch is pending, shows no loading window, and appends only when exactly one record
            // comes back.
            if (_loading) return;
            _loading = true;
            try {
                string url = "/tenant/baskets?sortType=desc&documentType=XSSY,XTTY,SY,TY&state=1&pageIndex=1&pageSize=1" +
                    "&st=" + DateTimeUtils.GetDateStartTimestamp(_startTime) +
                    "&et=" + DateTimeUtils.GetDateEndTimestamp(_endTime) +
                    "&pt=" + pt;
                Result<List<model.Basket>> result = await Task.Run(() => ByHttpClient.Get<List<model.Basket>>(url, null, true));

                if (result.Code == "1") {
                    List<model.Basket> basketList = result.Data;
                    if (basketList != null && basketList.Count == 1) {
                        if (basketList[0].BasketItemList != null) {
                            foreach (BasketItem basketItem in basketList[0].BasketItemList) {
                                basketItem.Index = index;
                                index++;
                            }
                        }
                        _observedBasketOrderList.Add(basketList[0]);
                    }
                } else {
                    ByHttpClient.HandleErrorMessage(result, this);
                }
            } finally {
                _loading = false;
            }
        }

        /// <summary>移除并重新加载</summary>
        public void RemoveAndReload(model.Basket basket) {
            // The row to remove is matched by Id. The counters are picked by the passed basket's
            // document type but adjusted with the stored row's values: with OutCount 20, removing
            // an SY row with TotalCount 5 leaves 15. Types outside the four listed codes change no
            // totals.
            if (basket == null) return;
            
            model.Basket oldSale = null;
            foreach (model.Basket sale1 in _observedBasketOrderList) {
                if (sale1.Id == basket.Id) {
                    oldSale = sale1;
                    _observedBasketOrderList.Remove(sale1);
                    break;
                }
            }
            if (oldSale == null) return;

            if ("XSSY" == basket.DocumentType || "SY" == basket.DocumentType) {
                _byPage.OutCount -= oldSale.TotalCount.GetValueOrDefault();
                _byPage.TotalSrMoney = MathCalculateUtil.Round(_byPage.TotalSrMoney - Math.Abs(oldSale.TotalMoney.GetValueOrDefault()), 2);
            } else if ("XTTY" == basket.DocumentType || "TY" == basket.DocumentType) {
                _byPage.InCount -= Math.Abs(oldSale.TotalCount.GetValueOrDefault());
                _byPage.TotalZcMoney = MathCalculateUtil.Round(_byPage.TotalZcMoney - Math.Abs(oldSale.TotalMoney.GetValueOrDefault()), 2);
            }

            // After renumbering, index is one past the last item number, which is where
            // GetOneAndAddToObserved continues numbering.
            int index = 1;
            foreach (model.Basket tmp in _observedBasketOrderList) {
                if (tmp.BasketItemList == null) continue;
                foreach (BasketItem basketItem in tmp.BasketItemList) {
                    basketItem.Index = index;
                    index++;
                }
            }
            // When everything fits on one page, only the total count drops: Count 8 with PageSize
            // 10 becomes 7.
            if (_byPage.Count <= _byPage.PageSize) { //只有一页
                _byPage.Count -= 1;
                return;
            }
            //是否是最后一页
            if (_byPage.PageIndex == _byPage.TotalPage - 1) { //是
                _byPage.Count -= 1;
                if (_observedBasketOrderList.Count == 0 && _byPage.PageIndex >= 0) { //本页没数据 重新加载
                    RetrieveBasketOrder(_startTime, _endTime);
                }
            } else { //删除的单据是否是最后一页，最后一页数据要补前面的页
                // A later page still has rows, so one record is fetched to refill this page: Count
                // 25 with PageSize 10 on page 0 becomes 24 with 9 rows shown, and one more is
                // appended.
                _byPage.Count -= 1;
                if (_byPage.Count > 0) { //如果count等于0不必查询了
                    if (_observedBasketOrderList.Count > 0) {
                        GetOneAndAddToObserved(_observedBasketOrderList.Last().CreatedTimestamp.GetValueOrDefault(), index);
                    } else { //该页没数据了
                        //前往上一页
                        if (_byPage.PageIndex > 0) {
                            // When this page is empty but not the first, the previous page is
                            // loaded.
                            PreviousPageButton_OnClick(null, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This callback is handed to the VIP popup; it stores the selection and brings this window
        /// back to the front.
        /// </summary>
        private void DoSelectVip(vip.model.Vip vip) {
            SelectedVip = vip;
            Activate();
        }

        private void RemoveVip_OnClick(object sender, RoutedEventArgs e) {
            // The click is marked handled so the routed event goes no further up the element tree.
            e.Handled = true;
            SelectedVip = null;
        }

        public vip.model.Vip SelectedVip {
            get => _selectedVip;
            // The setter also drives the UI: clearing the VIP restores the placeholder name in
            // gray and hides the remove button, and setting one shows its name and the button. The
            // _bdModel updates are queued on the dispatcher instead of run inline.
            set {
                _selectedVip = value;
                if (_selectedVip == null) {
                    Dispatcher.BeginInvoke(new Action(() => {
                        _bdModel.InitStartTime(null);
                    }));
                    _basketModel.VipName = "临时客户";
                    _basketModel.VipNameForeground = Brushes.DarkGray;
                    RemoveVipBtn.Visibility = Visibility.Hidden;
                } else {
                    _basketModel.VipName = _selectedVip.VipName;
                    _basketModel.VipNameForeground = common.Constants.ModifyColor;
                    RemoveVipBtn.Visibility = Visibility.Visible;

                    // A clear time whose text equals the epoch string skips this check. Otherwise,
                    // when the clear time is not earlier than the end of the补单 date's day, the
                    // user is warned and the补单 date goes back to the current time.
                    if (_selectedVip.LastBalanceClearTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss") != "1970-01-01 00:00:00") {
                        var lastClearTimestamp = DateTimeUtils.ConvertDateTimeToInt(_selectedVip.LastBalanceClearTime.GetValueOrDefault());
                        var bdTimestamp = DateTimeUtils.GetDateEndTimestamp(_bdModel.BdTime);
                        if (lastClearTimestamp >= bdTimestamp) {
                            Dispatcher.BeginInvoke(new Action(() => {
                                new MessageWindow("请调整补单日期！", false, false, this).ShowDialog();
                                _bdModel.BdTime = _bdModel.CurrentTime;
                            }));
                        }
                    }
                    Dispatcher.BeginInvoke(new Action(() => {
                        _bdModel.InitStartTime(_selectedVip.LastBalanceClearTime.GetValueOrDefault());
                    }));
                }
            }
        }

        private void VipName_OnClick(object sender, RoutedEventArgs e) {
            // The popup is modal and reports the chosen VIP through DoSelectVip.
            VipListPopupWindow vipListPopupWindow = new VipListPopupWindow(this);
            vipListPopupWindow.DoSelectVip = DoSelectVip; //将本窗口方法，传递给VIP弹窗界面
            vipListPopupWindow.ShowDialog();
        }

        public void Reset() {
            // In continuous补单 mode the补单 date and flag are kept for the next order; otherwise they
            // go back to the current time and off. The VIP, count, price and description are
            // cleared either way, and clearing the VIP also runs the SelectedVip setter's side
            // effects.
            if (!_bdModel.IsBdContinuous) {
                _bdModel.BdTime = _bdModel.CurrentTime;
                _bdModel.IsBd = false;
                _bdModel.IsBdContinuous = false;
            }
            SelectedVip = null;
            _basketModel.CountAsString = "";
            _basketModel.PriceAsString = "";
            DescriptionTextBox.Text = "";
        }

        /// <summary>文本框回车键的处理</summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e) {
            // Enter moves focus from count to price to description, and from description it
            // submits; the null arguments are fine because SubmitButton_OnClick does not read
            // them.
            if (Keyboard.IsKeyDown(Key.Return)) {
                if (Equals(sender, BasketCountTextBox)) {
                    BasketPriceTextBox.Focus();
                } else if (Equals(sender, BasketPriceTextBox)) {
                    DescriptionTextBox.Focus();
                } else if (Equals(sender, DescriptionTextBox)) {
                    SubmitButton_OnClick(null, null);
                }
                // Only Enter is marked handled; other keys reach the text boxes as usual.
                e.Handled = true;
            }
        }
    }
}
