/*
 * Lists outstanding held sale orders page by page, shows the product lines and summary of the
 * selected one, and lets the user settle it at the cashier, void it, print it or edit its lines in
 * place. RetrieveSales fills the paged order list and selects its first order, and
 * RetrieveAndSetSaleDetailsAndPays loads that order's lines into the read-only list and summary
 * control. XG_Click wraps each line in a ModifiablePendingSaleProduct shown in a second list, and
 * ResetModify swaps the normal and edit panels. ButtonSubmitModify_OnClick validates every row
 * through SubmitModifyCheck, writes the lines and order totals to SQLite, then returns to the
 * normal view. _selectedSale and the four collections bound in the constructor are shared by all
 * handlers, and the Loaded handler must set PageSize before the first RetrieveSales.
 */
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
using BririRia.common.cache;
using BririRia.common.utils;
using BririRia.confirm.window;
using BririRia.customize;
using BririRia.pending.model;
using BririRia.pending.service;
using BririRia.print.model;
using BririRia.print.utils;
using BririRia.sale.model;
using BririRia.sale.window;
using BririRia.sz.service;
using BririRia.tenant.model;
using BririRia.vip.model;
using BririRia.vip.service;

namespace BririRia.pending.window
{
    public partial class PendingSaleOrderWindow : Window
    {
        /// <summary>
        /// The order whose lines are shown and acted on. RetrieveSales sets it to the first order
        /// of a page and a click in the order list replaces it. It stays null until a load finds at
        /// least one order, and the settle, void, edit and print handlers return early while it is
        /// null.
        /// </summary>
        private PendingSale _selectedSale;

        /// <summary>
        /// Items source of SaleOrderListBox. It holds only the orders of the current page and is
        /// cleared before every reload.
        /// </summary>
        private readonly ObservableCollection<PendingSale> _observedPendingSales = new ObservableCollection<PendingSale>();

        /// <summary>
        /// Read-only lines of the selected order. These are the same PendingSaleProduct objects
        /// held in _selectedSale.ProductList, so a change made through one is seen through the
        /// other.
        /// </summary>
        private readonly ObservableCollection<PendingSaleProduct> _observedPendingSaleProducts = new ObservableCollection<PendingSaleProduct>();
        /// <summary>
        /// Rows of the edit panel, each wrapping one line of the selected order. XG_Click fills it,
        /// ResetModify empties it, and submit copies the values from these wrappers back into the
        /// wrapped lines.
        /// </summary>
        private readonly ObservableCollection<ModifiablePendingSaleProduct> _observedModifiablePendingSaleProducts = new ObservableCollection<ModifiablePendingSaleProduct>();

        /// <summary>
        /// Paging state bound to PageGrid. PageIndex is zero-based, and the query skips PageIndex *
        /// PageSize orders, so page 2 with a size of 10 starts at the 21st order.
        /// </summary>
        private readonly ByPage _byPage = new ByPage();

        public PendingSaleOrderWindow(Window owner)
        {
            InitializeComponent();
            // The owner is used when closing to hand activation back, and ZF_Click casts it to
            // SaleWindow, so it has to be that window type.
            Owner = owner;

            // The page bar starts hidden; setting Count shows it when there is more than one page.
            _byPage.Show = Visibility.Hidden;
            // These bindings are set once here and removed in DoClose, so the collections are
            // filled and cleared in place and never replaced.
            PageGrid.DataContext = _byPage;
            SaleOrderListBox.ItemsSource = _observedPendingSales;
            ProductListBox.ItemsSource = _observedPendingSaleProducts;
            ModifyProductListBox.ItemsSource = _observedModifiablePendingSaleProducts;
        }

        #region 初始加载

        /// <summary>
        /// Reloads the order count and the current page from the service. With a count of 23, a
        /// PageSize of 10 and a PageIndex of 2, it skips 20 orders and takes the last 3. When there
        /// is at least one order, the first order on the page becomes _selectedSale and its lines
        /// are loaded. When the count is zero, the list is left empty and _selectedSale keeps
        /// whatever value it had before.
        /// </summary>
        private void RetrieveSales()
        {
            // The list is cleared before the count is read, so it is already empty when the method
            // returns early on a zero count.
            _observedPendingSales.Clear();
            var count = PendingSaleService.SelectOutstandingPendingSalesCount();
            // Count is assigned before the zero check, so the page bar is updated even when no
            // orders remain.
            _byPage.Count = count;
            if (count == 0) return;

            // PreviousPageButton_OnClick decrements without a lower bound, so an index of -1
            // arrives here and is turned back into the first page.
            if (_byPage.PageIndex < 0)
            {
                _byPage.PageIndex = 0;
            }

            var result = PendingSaleService.SelectPendingSales(_byPage.PageIndex * _byPage.PageSize,
                _byPage.PageSize);

            if (result == null || result.Count == 0) return;

            foreach (var sale in result)
            {
                _observedPendingSales.Add(sale);
            }

            // Selecting the first row in code does not raise the mouse-up handler, so
            // _selectedSale and the detail view are set directly here to match the new page.
            SaleOrderListBox.SelectedIndex = 0;
            _selectedSale = _observedPendingSales[0];
            RetrieveAndSetSaleDetailsAndPays(_selectedSale);
            // Keyboard focus returns to the window after the list is rebuilt.
            Focus();
        }

        /// <summary>
        /// Product lines are loaded once and cached on the PendingSale until an edit is cancelled.
        /// An empty or null result is replaced by an empty list, so later loops over ProductList
        /// never meet null.
        /// </summary>
        private void RetrieveAndSetSaleDetailsAndPays(PendingSale pendingSale)
        {
            // A null order leaves the previous lines and summary on screen.
            if (pendingSale == null) return;

            var saleId = pendingSale.Id;

            _observedPendingSaleProducts.Clear();

            // A list that is already filled is reused as is, so switching back to an order does
            // not query the database again.
            if (pendingSale.ProductList == null || pendingSale.ProductList.Count == 0)
            {
                pendingSale.ProductList = PendingSaleService.SelectPendingSaleProductsBySaleId(saleId);
            }

            // The service may return null or no rows. Both cases are turned into an empty list,
            // which also means the next selection of this order queries the database again.
            if (pendingSale.ProductList == null || pendingSale.ProductList.Count == 0)
            {
                pendingSale.ProductList = new List<PendingSaleProduct>();
            }


            foreach (var product in pendingSale.ProductList)
            {
                _observedPendingSaleProducts.Add(product);
            }

            // CalculateUnpackCount runs after ProductList is settled and before the summary
            // control receives the order, so the summary is built from the current lines.
            pendingSale.CalculateUnpackCount();

            SaleSummaryControl.PendingSale = pendingSale;
        }

        #endregion

        #region 事件

        /// <summary>
        /// Leaves the window. In edit mode a confirmation is asked first, because closing drops
        /// every edit that has not been submitted.
        /// </summary>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // ModifyDockPanel is visible only between ResetModify(true) and ResetModify(false), so
            // it serves as the edit-mode flag.
            if (ModifyDockPanel.Visibility == Visibility.Visible)
            {
                var message = new MessageWindow("是否放弃修改单据？", true, false, this, MessageType.Info);
                message.ConfirmButtonClick += () =>
                {
                    Owner.Activate();
                    DoClose();
                };
                // The close runs only from the confirm callback. If the user declines, the window
                // and the edits stay as they are.
                message.ShowDialog(false);
            }
            else
            {
                Owner.Activate();
                DoClose();
            }
        }

        /// <summary>
        /// Hands focus back to the owner, empties and unbinds the lists and the page bar, then
        /// closes. It is called directly by the back button, by Escape, after handing off to the
        /// cashier and after a void. The Escape path does not ask for confirmation, even in edit
        /// mode.
        /// </summary>
        private void DoClose()
        {
            Owner.Activate();
            Owner.Focus();
            _observedPendingSales.Clear();
            _observedPendingSaleProducts.Clear();
            PageGrid.DataContext = null;
            SaleOrderListBox.ItemsSource = null;
            ProductListBox.ItemsSource = null;
            Close();
        }

        /// <summary>
        /// 上一页
        /// </summary>
        private void PreviousPageButton_OnClick(object sender, RoutedEventArgs e)
        {
            // No bound check is made here. RetrieveSales raises a negative index back to 0.
            _byPage.PageIndex--;
            RetrieveSales();
        }

        /// <summary>
        /// 下一页
        /// </summary>
        private void NextPageButton_OnClick(object sender, RoutedEventArgs e)
        {

            // The new index goes straight into the page query in RetrieveSales.
            _byPage.PageIndex++;
            RetrieveSales();
        }


        /// <summary>
        /// 销售单
        /// </summary>
        private void SaleOrderListBox_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // The order is read from the list selection on mouse-up, so a click on empty space
            // leaves the selection and _selectedSale unchanged.
            var sale = (PendingSale)SaleOrderListBox.SelectedItem;
            // Clicking the order already shown, or no order, does nothing, so its cached lines are
            // not reloaded.
            if (sale == null || sale.Id == _selectedSale?.Id) return;
            _selectedSale = sale;
            RetrieveAndSetSaleDetailsAndPays(sale);
        }

        /// <summary>
        /// 结算
        /// </summary>
        private void Cashier_Click(object sender, RoutedEventArgs e)
        {
            // Settles the selected order. The checks run in this order: permission, customer still
            // exists, no deleted products, and stock when negative stock is not allowed. A Sale is
            // then built from the order and passed to SaleCashierWindow, and this window closes.
            // Any failed check shows a message and stops before anything is created.
            if (!PermissionEnum.Check(PermissionEnum.Sale, this, true)) return;

            var pendingSale = _selectedSale;
            if (pendingSale == null) return;
            var vip = VipService.SelectVipById(pendingSale.VipId);
            if (vip == null)
            {
                var m = new MessageWindow("客户已删除  不能收银！", false, false, this, MessageType.Info);
                m.ShowDialog(false);
                return;
            }

            // ProductList is never null here, because RetrieveAndSetSaleDetailsAndPays always
            // leaves at least an empty list on the selected order.
            foreach (var pendingSaleProduct in pendingSale.ProductList)
            {
                if (pendingSaleProduct.IsProductDelete)
                {
                    var m = new MessageWindow("存在已删除商品  不能收银！", false, false, this, MessageType.Info);
                    m.ShowDialog(false);
                    return;
                }
            }


            // The stock check runs only when the tenant does not allow negative stock. Otherwise
            // lines are handed to the cashier whatever the stock level.
            var allowNegative = TenantConfig.AllowNegative();
            if (!allowNegative)
            {
                // Maps a ProductId to the package stock left after a whole-package line of that
                // product has been checked. Unpack lines checked later for the same product start
                // from that remainder.
                var dic = new Dictionary<string, decimal>();
                foreach (var pendingSaleProduct in pendingSale.ProductList)
                {
                    if (pendingSaleProduct.IsUnpack)
                    {
                        // For an unpack line, the available small units are packages times spec
                        // plus loose unpack stock. With 5 packages, a spec of 10 and 3 loose
                        // units, 53 are available, so an UnpackCount of 60 is refused and 50
                        // passes. If an earlier package line of the product took 2 packages, the
                        // dictionary holds 3 and only 33 units are available.
                        decimal beforeUnpackCount = pendingSaleProduct.ProductInventoryCount.GetValueOrDefault();
                        if (dic.ContainsKey(pendingSaleProduct.ProductId))
                        {
                            beforeUnpackCount = dic[pendingSaleProduct.ProductId];
                        }
                        var currentCount = beforeUnpackCount * pendingSaleProduct.ProductUnpackSpec.GetValueOrDefault() +
                                           pendingSaleProduct.ProductUnpackInventory.GetValueOrDefault();
                        if (pendingSaleProduct.UnpackCount.GetValueOrDefault() > currentCount)
                        {
                            var m = new MessageWindow("商品[" + pendingSaleProduct.NewProductName + "]库存已不足  不能收银！",
                                false, false, this, MessageType.Info);
                            m.ShowDialog(false);
                            return;
                        }
                    }
                    else
                    {
                        // Package lines are compared with the product's whole package inventory.
                        // Weight lines are compared with its whole weight inventory, and both
                        // checks apply when both supply flags are set.
                        if (pendingSaleProduct.IsSupplyByPackage == true)
                        {
                            if (pendingSaleProduct.ProductCount.GetValueOrDefault() >
                                pendingSaleProduct.ProductInventoryCount.GetValueOrDefault())
                            {
                                var m = new MessageWindow(
                                    "商品[" + pendingSaleProduct.NewProductName + "]库存已不足  不能收银！", false, false, this,
                                    MessageType.Info);
                                m.ShowDialog(false);
                                return;
                            }
                        }

                        if (pendingSaleProduct.IsSupplyByWeight == true)
                        {
                            if (pendingSaleProduct.ProductWeight.GetValueOrDefault() >
                                pendingSaleProduct.ProductInventoryWeight.GetValueOrDefault())
                            {
                                var m = new MessageWindow(
                                    "商品[" + pendingSaleProduct.NewProductName + "]库存已不足  不能收银！", false, false, this,
                                    MessageType.Info);
                                m.ShowDialog(false);
                                return;
                            }
                        }

                        // Because of the ContainsKey test, only the first package line of a
                        // product is recorded. An unpack line checked before that package line
                        // sees the full package inventory.
                        if (pendingSaleProduct.IsSupplyByPackage==true)
                        {
                            if (!dic.ContainsKey(pendingSaleProduct.ProductId))
                            {
                                dic.Add(pendingSaleProduct.ProductId,
                                    pendingSaleProduct.ProductInventoryCount.GetValueOrDefault() -
                                    pendingSaleProduct.ProductCount.GetValueOrDefault());
                            }
                        }
                    }
                }
            }

            // The Sale keeps the pending order's Id and copies its money and basket, peel and
            // extra totals. Its product list is built line by line below.
            var sale = new Sale
            {
                Id = pendingSale.Id,
                SaleMoney = pendingSale.SaleMoney,
                BasketTotalCount = pendingSale.BasketTotalCount,
                BasketTotalMoney = pendingSale.BasketTotalMoney,
                PeelTotalCount = pendingSale.PeelTotalCount,
                PeelTotalWeight = pendingSale.PeelTotalWeight,
                ExtraTotalCount = pendingSale.ExtraTotalCount,
                ExtraTotalMoney = pendingSale.ExtraTotalMoney,
                ProductList = new List<SaleProduct>(pendingSale.ProductList.Count)
            };

            foreach (var pendingSaleProduct in pendingSale.ProductList)
            {
                // Unpack lines carry UnpackFlag 1 with their mode and count. No count, weight,
                // basket, peel or extra fields are copied for them.
                if (pendingSaleProduct.IsUnpack)
                {
                    var saleProduct = new SaleProduct
                    {
                        ProductId = pendingSaleProduct.ProductId,
                        ProductCode = pendingSaleProduct.ProductCode,
                        ProductName = pendingSaleProduct.ProductName,
                        ProductPrice = pendingSaleProduct.ProductPrice,
                        SaleMoney = pendingSaleProduct.SaleMoney,
                        ProductPackageName = pendingSaleProduct.ProductPackageName,
                        ProductSpec = pendingSaleProduct.ProductSpec,
                        UnpackFlag = 1,
                        UnpackMode = pendingSaleProduct.NewUnpackMode,
                        UnpackCount = pendingSaleProduct.UnpackCount
                    };
                    sale.ProductList.Add(saleProduct);
                }
                else
                {
                    // Null basket, peel and extra flags become 0. The details for each of them are
                    // copied only when the matching flag is 1, so a line without a flag carries
                    // none of those values.
                    var saleProduct = new SaleProduct
                    {
                        ProductId = pendingSaleProduct.ProductId,
                        ProductCode = pendingSaleProduct.ProductCode,
                        ProductName = pendingSaleProduct.ProductName,
                        ProductPrice = pendingSaleProduct.ProductPrice,
                        ProductWeight = pendingSaleProduct.ProductWeight,
                        ProductCount = pendingSaleProduct.ProductCount,
                        ProductPackageName = pendingSaleProduct.ProductPackageName,
                        ProductSpec = pendingSaleProduct.ProductSpec,
                        SaleMode = pendingSaleProduct.SaleMode,
                        SaleMoney = pendingSaleProduct.SaleMoney,
                        BasketFlag = pendingSaleProduct.BasketFlag ?? 0,
                        PeelFlag = pendingSaleProduct.PeelFlag ?? 0,
                        ExtraFlag = pendingSaleProduct.ExtraFlag ?? 0
                    };
                    if (saleProduct.BasketFlag == 1)
                    {
                        saleProduct.BasketCount = pendingSaleProduct.BasketCount;
                        saleProduct.UnitBasketPrice = pendingSaleProduct.UnitBasketPrice;
                        saleProduct.BasketMoney = pendingSaleProduct.BasketMoney;
                    }

                    if (saleProduct.ExtraFlag == 1)
                    {
                        saleProduct.ExtraCount = pendingSaleProduct.ExtraCount;
                        saleProduct.ExtraPrice = pendingSaleProduct.ExtraPrice;
                        saleProduct.ExtraMoney = pendingSaleProduct.ExtraMoney;
                    }

                    if (saleProduct.PeelFlag == 1)
                    {
                        saleProduct.PeelCount = pendingSaleProduct.PeelCount;
                        saleProduct.UnitPeelWeight = pendingSaleProduct.UnitPeelWeight;
                        saleProduct.PeelWeight = pendingSaleProduct.PeelWeight;
                    }

                    sale.ProductList.Add(saleProduct);
                }
            }

            // After the existence check above, a customer whose VipCode is "0000" is handed to the
            // cashier window as null rather than as a customer.
            if (vip.VipCode == "0000")
            {
                vip = null;
            }

            // The items are copied into an ObservableCollection for the cashier window. A null or
            // empty result gives an empty collection, never null.
            var szItems = SzService.SelectVipSzItems();
            var vipSzItems = new ObservableCollection<VipSzItem>();
            if (szItems != null && szItems.Count > 0)
            {
                foreach (var t in szItems)
                {
                    vipSzItems.Add(t);
                }
            }

            // The basket list starts empty. Basket entry is enabled only when the tenant setting
            // ALLOW_BASKET equals "1".
            var basketInfos = new ObservableCollection<BasketModel>();
            var saleConfig = new SaleConfig
            {
                AllowBasket = TenantConfig.Get("ALLOW_BASKET") == "1"
            };
            // The cashier window is owned by this window's owner, so the DoClose call right after
            // it does not close the cashier window.
            var window = new SaleCashierWindow(Owner, saleConfig, sale, vip, vipSzItems, basketInfos, null, true);
            window.Show();

            DoClose();
        }

        /// <summary>
        /// 作废
        /// </summary>
        private void ZF_Click(object sender, RoutedEventArgs e)
        {
            // Voids the selected order. The user confirms and may enter a description. The order
            // is then deleted by Id, the owning SaleWindow reloads its pending orders, a success
            // message is shown and this window closes. Nothing happens if the confirm window is
            // closed without submitting.
            if (_selectedSale == null) return;
            var window = new ConfirmWithDescriptionWindow("确认作废挂单单据吗？", Owner);
            window.SubmitButtonClick += desc =>
            {
                var pendingSale = new PendingSale
                {
                    RejectedTime = TimeInterval.GetInstance().CurrentTime(),
                    RejectedUser = TenantInfoCache.Employee.Id,
                    State = 0,
                    RejectedDescription = StringUtils.GetNullIfNullOrWhiteSpaceAndTrim(desc),
                    Id = _selectedSale.Id
                };
                // The owner is refreshed immediately after the delete so its pending-order display
                // no longer includes the removed order.
                PendingSaleService.DeleteById(pendingSale.Id);
                ((SaleWindow)Owner).RetrievePendingOrders();
                var message = new MessageWindow("作废成功！", false, false, this, MessageType.Success);
                message.ShowDialog(false);
                DoClose();
            };
            // ShowDialog blocks until the confirm window closes. The submit callback, including
            // DoClose, runs while that dialog is open.
            window.ShowDialog();
        }

        /// <summary>
        /// Enters edit mode for the selected order after checking that its customer still exists.
        /// It switches the panels, wraps each line in an editable row, and shows the peel, basket
        /// and extra columns only when at least one line uses them. Exceptions are logged and not
        /// rethrown.
        /// </summary>
        private void XG_Click(object sender, RoutedEventArgs e)
        {
            try {
                if (_selectedSale == null) return;
                var vip = VipService.SelectVipById(_selectedSale.VipId);
                if (vip == null)
                {
                    var m = new MessageWindow("客户已删除 不能修改！", false, false, this, MessageType.Info);
                    m.ShowDialog(false);
                    return;
                }

                // ResetModify(true) empties the edit rows first, so entering edit mode again does
                // not add a second copy of every line.
                ResetModify(true);
                // The free-price setting is read once and passed to every row wrapper.
                var allowSaleFreePrice = TenantConfig.AllowSaleFreePrice();

                // The three flags are set when any line has the feature, because the matching
                // columns and summary panels are shared by all rows.
                var maoziFlag = false;
                var basketFlag = false;
                var extraFlag = false;
                foreach (var product in _selectedSale.ProductList)
                {
                    _observedModifiablePendingSaleProducts.Add(new ModifiablePendingSaleProduct(product, allowSaleFreePrice));
                    if (product.PeelFlag == 1)
                    {
                        maoziFlag = true;
                    }

                    if (product.BasketFlag == 1)
                    {
                        basketFlag = true;
                    }

                    if (product.ExtraFlag == 1)
                    {
                        extraFlag = true;
                    }
                }

                // MzTextBox is shown only when at least one line has peel set.
                if (maoziFlag)
                {
                    MzTextBox.Visibility = Visibility.Visible;
                }
                else
                {
                    MzTextBox.Visibility = Visibility.Collapsed;
                }

                if (basketFlag)
                {
                    BasketSummaryPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    BasketSummaryPanel.Visibility = Visibility.Collapsed;
                }

                if (extraFlag)
                {
                    ExtraSummaryPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    ExtraSummaryPanel.Visibility = Visibility.Collapsed;
                }

                // The totals are computed from the rows just added, so they match the lines before
                // any edit is made.
                ResetModifyTotalInfo();
            }
            catch(Exception exception)
            {
                App.log.Error(exception.Message);
                App.log.Error(exception.StackTrace);
            }
        }
        
        /// <summary>
        /// Switches between normal mode (isModify false) and edit mode (true). The edit rows are
        /// cleared in both directions, so cancel and submit both discard the wrappers. The edit and
        /// print panels are visible only in edit mode, and the summary control hides its buttons in
        /// edit mode.
        /// </summary>
        private void ResetModify(bool isModify)
        {
            _observedModifiablePendingSaleProducts.Clear();
            NormalDockPanel.Visibility = isModify ? Visibility.Collapsed : Visibility.Visible;
            ModifyDockPanel.Visibility = PrintPanel.Visibility = isModify ? Visibility.Visible : Visibility.Collapsed;
            SaleSummaryControl.ShowHideButtons(!isModify);
            // Another order cannot be picked while this one is edited.
            SaleOrderListBox.IsEnabled = PageGrid.IsEnabled = !isModify;
        }

        /// <summary>
        /// Recomputes the edit-panel totals from every row. Counts of unpack rows are kept apart
        /// from normal counts, while weight and money are summed over all rows. Submit parses the
        /// money texts set here, so totals have to be refreshed after each change to a row.
        /// </summary>
        private void ResetModifyTotalInfo()
        {
            var countDecimal = 0m;
            var unpackCountDecimal = 0m;
            var moneyDecimal = 0m;
            var weightDecimal = 0m;
            var basketMoneyDecimal = 0m;
            var extraMoneyDecimal = 0m;

            foreach (var modifyProduct in _observedModifiablePendingSaleProducts)
            {
                if (modifyProduct.PendingSaleProduct.IsUnpack)
                {
                    unpackCountDecimal += modifyProduct.ProductCount;
                }
                else
                {
                    countDecimal += modifyProduct.ProductCount;
                }

                weightDecimal += modifyProduct.NetWeight;
                moneyDecimal += modifyProduct.TotalMoney;
                basketMoneyDecimal += modifyProduct.BasketMoney;
                extraMoneyDecimal += modifyProduct.ExtraMoney;
            }

            // The count panel is hidden when both count totals are zero. The weight panel is
            // hidden when the net weight total is zero.
            ModifyTotalCountPanel.Visibility = countDecimal > 0 || unpackCountDecimal > 0
                ? Visibility.Visible
                : Visibility.Collapsed;
            ModifyTotalWeightPanel.Visibility = weightDecimal > 0 ? Visibility.Visible : Visibility.Collapsed;

            ModifyTotalCount.Text = MathCalculateUtil.ToString(countDecimal, "0.##");
            // Unpack units follow the normal count in parentheses. For example, normal rows of 3
            // and 2 with one unpack row of 12 give a count text of 5 followed by (12).
            if (unpackCountDecimal != 0)
            {
                ModifyTotalCount.Text += "(" + MathCalculateUtil.ToString(unpackCountDecimal, "0.##") + ")";
            }

            ModifyTotalProductWeight.Text = MathCalculateUtil.ToString(weightDecimal, "0.##");
            // These three money texts are read back with Convert.ToDecimal in
            // ButtonSubmitModify_OnClick to make up the order total.
            ModifyTotalProductMoney.Text = MathCalculateUtil.RoundAsStringWithDecimalExactly(moneyDecimal, 2);
            ModifyTotalBasketMoney.Text = MathCalculateUtil.RoundAsStringWithDecimalExactly(basketMoneyDecimal, 2);
            ModifyTotalExtraMoney.Text = MathCalculateUtil.RoundAsStringWithDecimalExactly(extraMoneyDecimal, 2);
        }

        /// <summary>
        /// 加载后计算每页个数
        /// </summary>
        private void PendingSaleOrderWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Page size is the number of rows that fit in the list. A height of 600 with a font
            // size of 16 gives floor(600 / 48) = 12. This runs on Loaded, when ActualHeight has
            // been measured.
            var fontSize = (double)Application.Current.Resources["BasicFontSize"];
            _byPage.PageSize = (int)Math.Floor(SaleOrderListBox.ActualHeight / (fontSize * 3));
            // Dispatcher.Invoke from the pool thread waits for the UI thread, which is still busy
            // in this handler. RetrieveSales therefore runs only after this handler, including
            // InitPrint and the title setup, has returned.
            Task.Run(() =>
            {
                Dispatcher.Invoke(RetrieveSales);
            });
            InitPrint();
            // The extra-charge title takes its name from the current sale window, just like the
            // extra messages in SubmitModifyCheck.
            ExtraSummaryTitle.Text = SaleWindow.Current.GetExtraName() + ":";
        }

        #endregion

        #region 打印

        /// <summary>
        /// IsChecked is set from the stored "print_gd" value before the handlers are attached, so
        /// loading the stored state does not write it back.
        /// </summary>
        private void InitPrint()
        {
            PrintCheckBox.IsChecked = PrintConfig.IsPrintFunc("print_gd");
            PrintCheckBox.Checked += PrintCheckBox_OnChecked;
            PrintCheckBox.Unchecked += PrintCheckBox_OnUnchecked;
        }

        /// <summary>
        /// The checkbox state is saved to print configuration right away, so later openings of the
        /// window start with the same choice.
        /// </summary>
        private void PrintCheckBox_OnChecked(object sender, RoutedEventArgs e)
        {
            PrintConfig.Set("print_gd", "1");
        }

        private void PrintCheckBox_OnUnchecked(object sender, RoutedEventArgs e)
        {
            PrintConfig.Set("print_gd", "0");
        }

        #endregion

        /// <summary>
        /// 键盘事件
        /// </summary>
        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the window at once, without the edit-mode confirmation used by the
            // back button.
            if (Keyboard.IsKeyDown(Key.Escape))
            {
                DoClose();
            }
        }

        #region Print

        /// <summary>
        /// Prints the selected order as shown, without checking edit mode. DocumentType is set to
        /// "GD" on the cached order before printing. Submit calls the same print method with true
        /// as the second argument instead of false.
        /// </summary>
        private void Print_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedSale == null) return;
            if (!PrintUtils.CanPrint(this)) return;
            _selectedSale.DocumentType = "GD";

            PrintUtils.PrintPendingSale(_selectedSale, false);

        }

        #endregion

        #region Modify Event

        /// <summary>
        /// Every text change in a row recomputes all totals, so the summary follows each keystroke.
        /// </summary>
        private void Count_TextChanged(object sender, TextChangedEventArgs e)
        {
            ResetModifyTotalInfo();
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// The button's Tag holds the row it belongs to, and its Name selects the action:
        /// RemoveButton3 clears extra, RemoveButton2 clears basket, RemoveButton1 clears peel, and
        /// any other name removes the whole row. Removing a row changes only the edit list. The
        /// database line is deleted on submit through unexistProductIdList.
        /// </summary>
        private void DeleteProduct_Click(object sender, RoutedEventArgs e)
        {
            var removeButton = (ByButton)sender;
            var product = (ModifiablePendingSaleProduct)removeButton.Tag;

            if (removeButton.Name == "RemoveButton3")
            {
                product.ExtraFlag = false;
            }
            else if (removeButton.Name == "RemoveButton2")
            {
                product.BasketFlag = false;
            }
            else if (removeButton.Name == "RemoveButton1")
            {
                product.PeelFlag = false;
            }
            else
            {
                // The last remaining row cannot be removed. The user is told to void the order
                // instead.
                if (_observedModifiablePendingSaleProducts.Count <= 1)
                {
                    var message = new MessageWindow("删除挂单商品  请走作废操作", false, false, this, MessageType.Info);
                    message.ShowDialog(false);
                    return;
                }

                if (_observedModifiablePendingSaleProducts.Contains(product))
                {
                    _observedModifiablePendingSaleProducts.Remove(product);
                    ResetModifyTotalInfo();
                }
            }
        }

        /// <summary>
        /// Leaves edit mode without saving and reloads the selected order's lines from the
        /// database.
        /// </summary>
        private void ButtonQX_OnClick(object sender, RoutedEventArgs e)
        {
            ResetModify(false);
            // A submit refused part way may have written edits into the cached lines, so they are
            // read again from the database.
            _selectedSale.ProductList = null;
            RetrieveAndSetSaleDetailsAndPays(_selectedSale);
        }

        /// <summary>
        /// Saves the edit rows. Every row is validated and copied into its PendingSaleProduct, and
        /// lines no longer present are collected. The order total is checked to be above zero and
        /// at most 9999999.99, and only then are lines updated, removed lines deleted, and order
        /// totals recomputed and saved. The cached lists and summary are then rebuilt, edit mode
        /// ends and the order is printed if the checkbox is ticked.
        /// </summary>
        private void ButtonSubmitModify_OnClick(object sender, RoutedEventArgs e)
        {
            if (_observedModifiablePendingSaleProducts.Count == 0)
            {
                var m = new MessageWindow("无商品！", false, false, this, MessageType.Info);
                m.ShowDialog(false);
                return;
            }

            // The list starts with the Ids of all stored lines, and each row still being edited
            // removes its Id. For lines A, B and C with B removed in the editor, only B is left to
            // delete.
            var unexistProductIdList = new List<string>(_selectedSale.ProductList.Count);
            foreach (var product in _selectedSale.ProductList)
            {
                unexistProductIdList.Add(product.Id);
            }

            var index = 0;
            var productList = new List<PendingSaleProduct>(_observedModifiablePendingSaleProducts.Count);
            foreach (var modifiableSaleProduct in _observedModifiablePendingSaleProducts)
            {
                // Validation stops at the first failing row. Rows before it have already had their
                // values copied into the cached lines, but nothing has been written to the
                // database yet.
                if (!SubmitModifyCheck(modifiableSaleProduct, index)) return;

                if (unexistProductIdList.Contains(modifiableSaleProduct.PendingSaleProduct.Id))
                {
                    unexistProductIdList.Remove(modifiableSaleProduct.PendingSaleProduct.Id);
                }

                var pendingSaleProduct = modifiableSaleProduct.PendingSaleProduct;
                if (pendingSaleProduct.IsUnpack)
                {
                    // An unpack line stores its edited amount in UnpackCount, taken from the count
                    // box for package unpacking and from the weight box for weight unpacking.
                    if (pendingSaleProduct.UnpackByPackage)
                    {
                        pendingSaleProduct.UnpackCount = modifiableSaleProduct.ProductCount;
                    }
                    else if (pendingSaleProduct.UnpackByWeight)
                    {
                        pendingSaleProduct.UnpackCount = modifiableSaleProduct.ProductWeight;
                    }

                    pendingSaleProduct.ProductPrice = modifiableSaleProduct.ProductPrice;
                    pendingSaleProduct.SaleMoney = modifiableSaleProduct.TotalMoney;

                    productList.Add(pendingSaleProduct);
                }
                else
                {
                    // Normal lines store the net weight, meaning weight after peel, as
                    // ProductWeight.
                    pendingSaleProduct.ProductCount = modifiableSaleProduct.ProductCount;
                    pendingSaleProduct.ProductWeight = modifiableSaleProduct.NetWeight;
                    pendingSaleProduct.ProductPrice = modifiableSaleProduct.ProductPrice;

                    // The editor's bool flags become the 1 or 0 values that the order, the cashier
                    // hand-off and the totals loop below all test.
                    pendingSaleProduct.PeelFlag = modifiableSaleProduct.PeelFlag ? 1 : 0;
                    pendingSaleProduct.BasketFlag = modifiableSaleProduct.BasketFlag ? 1 : 0;
                    pendingSaleProduct.ExtraFlag = modifiableSaleProduct.ExtraFlag ? 1 : 0;

                    pendingSaleProduct.SaleMoney = modifiableSaleProduct.TotalMoney;
                    if (pendingSaleProduct.BasketFlag == 1)
                    {
                        pendingSaleProduct.BasketCount = modifiableSaleProduct.BasketCount;
                        pendingSaleProduct.UnitBasketPrice = modifiableSaleProduct.UnitBasketPrice;
                        pendingSaleProduct.BasketMoney = modifiableSaleProduct.BasketMoney;
                    }
                    else
                    {
                        // When a feature is switched off, its count and money are zeroed but its
                        // unit price or unit weight is left as it was, so no stale amount is
                        // counted in totals.
                        pendingSaleProduct.BasketCount = 0;
                        pendingSaleProduct.BasketMoney = 0;
                    }

                    if (pendingSaleProduct.ExtraFlag == 1)
                    {
                        pendingSaleProduct.ExtraCount = modifiableSaleProduct.ExtraCount;
                        pendingSaleProduct.ExtraPrice = modifiableSaleProduct.ExtraPrice;
                        pendingSaleProduct.ExtraMoney = modifiableSaleProduct.ExtraMoney;
                    }
                    else
                    {
                        pendingSaleProduct.ExtraCount = 0;
                        pendingSaleProduct.ExtraMoney = 0;
                    }

                    if (pendingSaleProduct.PeelFlag == 1)
                    {
                        pendingSaleProduct.PeelCount = modifiableSaleProduct.PeelCount;
                        pendingSaleProduct.UnitPeelWeight = modifiableSaleProduct.UnitPeelWeight;
                        pendingSaleProduct.PeelWeight = modifiableSaleProduct.PeelWeight;
                    }
                    else
                    {
                        pendingSaleProduct.PeelCount = 0;
                        pendingSaleProduct.PeelWeight = 0;
                    }

                    productList.Add(pendingSaleProduct);
                }

                index++;
            }

            // The total for the limit checks is product money plus basket money plus extra money,
            // parsed from the texts set by ResetModifyTotalInfo.
            var modifyTotalProductMoney = Convert.ToDecimal(ModifyTotalProductMoney.Text);
            var modifyTotalBasketMoney = Convert.ToDecimal(ModifyTotalBasketMoney.Text);
            var modifyTotalExtraMoney = Convert.ToDecimal(ModifyTotalExtraMoney.Text);
            var saleMoney = modifyTotalProductMoney + modifyTotalBasketMoney + modifyTotalExtraMoney;

            if (saleMoney <= 0)
            {
                var message = new MessageWindow("商品总金额不能为0！", false, false, this, MessageType.Info);
                message.ShowDialog(false);
                return;
            }

            // A total above 9999999.99 is refused, and the user is told to split the work into
            // steps.
            if (saleMoney > 9999999.99m)
            {
                var message = new MessageWindow("金额过大  请分步操作！", false, false, this, MessageType.Info);
                message.ShowDialog(false);
                return;
            }

            //更新商品
            if (productList.Count > 0)
            {
                // Database writes start only here, after every row and the total have passed their
                // checks.
                SqliteHelper.Instance.Update(productList);
            }

            //删除已经不存在的商品
            if (unexistProductIdList.Count > 0)
            {
                PendingSaleService.DeletePendingSaleProductByIds(unexistProductIdList);
            }

            // Both caches are rebuilt from the edit rows, in the order the rows appear, before
            // ResetModify(false) clears those rows.
            _observedPendingSaleProducts.Clear();
            _selectedSale.ProductList.Clear();
            decimal productCount = 0, weight = 0, peelWeight = 0;
            int basketTotalCount = 0, peelCount = 0, extraCount = 0;
            decimal basketTotalMoney = 0, extraMoney = 0;
            foreach (var modifiableSaleProduct in _observedModifiablePendingSaleProducts)
            {
                var pendingSaleProduct = modifiableSaleProduct.PendingSaleProduct;
                _selectedSale.ProductList.Add(pendingSaleProduct);
                _observedPendingSaleProducts.Add(pendingSaleProduct);

                // Order-level count, weight and basket, peel and extra totals skip unpack lines.
                // Unpack amounts are derived separately by CalculateUnpackCount.
                if (pendingSaleProduct.IsUnpack) continue;

                productCount += pendingSaleProduct.ProductCount ?? 0;
                weight += pendingSaleProduct.ProductWeight ?? 0;

                if (pendingSaleProduct.BasketFlag == 1)
                {
                    basketTotalCount += pendingSaleProduct.BasketCount ?? 0;
                    basketTotalMoney += pendingSaleProduct.BasketMoney ?? 0;
                }

                if (pendingSaleProduct.PeelFlag == 1)
                {
                    peelCount += pendingSaleProduct.PeelCount ?? 0;
                    peelWeight += pendingSaleProduct.PeelWeight ?? 0;
                }

                if (pendingSaleProduct.ExtraFlag == 1)
                {
                    extraCount += pendingSaleProduct.ExtraCount ?? 0;
                    extraMoney += pendingSaleProduct.ExtraMoney ?? 0;
                }
            }

            _selectedSale.ProductCount = productCount;
            _selectedSale.ProductWeight = weight;

            _selectedSale.BasketTotalCount = basketTotalCount;
            _selectedSale.BasketTotalMoney = basketTotalMoney;

            _selectedSale.ExtraTotalCount = extraCount;
            _selectedSale.ExtraTotalMoney = extraMoney;

            _selectedSale.PeelTotalCount = peelCount;
            _selectedSale.PeelTotalWeight = peelWeight;

            // SaleMoney stores only the product-money total. Basket and extra money are kept in
            // their own total fields set above.
            _selectedSale.SaleMoney = modifyTotalProductMoney;

            // Saving an edit records the current employee as the order's employee and as
            // CreatedUser.
            _selectedSale.EmployeeCode = TenantInfoCache.Employee.EmployeeCode;
            _selectedSale.EmployeeName = TenantInfoCache.Employee.EmployeeName;
            _selectedSale.CreatedUser = TenantInfoCache.Employee.Id;

            SqliteHelper.Instance.Update(_selectedSale);

            _selectedSale.CalculateUnpackCount();
            // Assigning null first makes the summary control see a change even though the same
            // order object is assigned again.
            SaleSummaryControl.PendingSale = null;
            SaleSummaryControl.PendingSale = _selectedSale;

            ResetModify(false);
            
            // Printing runs after the save. A print failure is logged and does not undo the saved
            // changes.
            try
            {
                if (PrintCheckBox.IsChecked == true)
                {
                    PrintUtils.PrintPendingSale(_selectedSale, true);
                }
            }
            catch (Exception exception)
            {
                App.log.Error(exception.Message);
                App.log.Error(exception.StackTrace);
            }
        }

        /// <summary>
        /// Checks a row's count box. Blank text shows msg1 and a value of zero or less shows msg2.
        /// In both cases slot 0 of row i gets focus and the method returns false. A failure to find
        /// or focus the box is only logged.
        /// </summary>
        private bool CheckProductCount(ModifiablePendingSaleProduct modifiableSaleProduct, int i, string msg1,
            string msg2)
        {
            if (string.IsNullOrWhiteSpace(modifiableSaleProduct.ProductCountAsString))
            {
                var m = new MessageWindow(msg1, false, false, this, MessageType.Info);
                m.ShowDialog(false);

                try
                {
                    var textBoxList =
                        ControlHelper.GetChildObjects<TextBox>(
                            ModifyProductListBox.ItemContainerGenerator.ContainerFromItem(
                                ModifyProductListBox.Items[i]));
                    textBoxList[0].Focus();
                }
                catch (Exception exception)
                {
                    App.log.Error(exception.StackTrace);
                    App.log.Error(exception.Message);
                }

                return false;
            }

            if (modifiableSaleProduct.ProductCount <= 0)
            {
                var m = new MessageWindow(msg2, false, false, this, MessageType.Info);
                m.ShowDialog(false);
                try
                {
                    var textBoxList =
                        ControlHelper.GetChildObjects<TextBox>(
                            ModifyProductListBox.ItemContainerGenerator.ContainerFromItem(
                                ModifyProductListBox.Items[i]));
                    textBoxList[0].Focus();
                }
                catch (Exception exception)
                {
                    App.log.Error(exception.StackTrace);
                    App.log.Error(exception.Message);
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks a row's weight box the same way, with fixed messages. textBoxIndex picks the box
        /// to focus: 1 for the gross weight of peel rows, and 2 otherwise.
        /// </summary>
        private bool CheckProductWeight(ModifiablePendingSaleProduct modifiableSaleProduct, int i, int textBoxIndex)
        {
            if (string.IsNullOrWhiteSpace(modifiableSaleProduct.ProductWeightAsString))
            {
                var m = new MessageWindow("请填写过称重量！", false, false, this, MessageType.Info);
                m.ShowDialog(false);
                try
                {
                    var textBoxList =
                        ControlHelper.GetChildObjects<TextBox>(
                            ModifyProductListBox.ItemContainerGenerator.ContainerFromItem(
                                ModifyProductListBox.Items[i]));
                    textBoxList[textBoxIndex].Focus();
                }
                catch (Exception exception)
                {
                    App.log.Error(exception.StackTrace);
                    App.log.Error(exception.Message);
                }

                return false;
            }

            if (modifiableSaleProduct.ProductWeight <= 0)
            {
                var m = new MessageWindow("商品过称重量不能为0！", false, false, this, MessageType.Info);
                m.ShowDialog(false);
                try
                {
                    var textBoxList =
                        ControlHelper.GetChildObjects<TextBox>(
                            ModifyProductListBox.ItemContainerGenerator.ContainerFromItem(
                                ModifyProductListBox.Items[i]));
                    textBoxList[textBoxIndex].Focus();
                }
                catch (Exception exception)
                {
                    App.log.Error(exception.StackTrace);
                    App.log.Error(exception.Message);
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates one edit row in a fixed order: quantity, price, extra, peel, basket, then
        /// gross weight against peel weight. The first failure shows a message, focuses the
        /// offending box and returns false. The slot indices used here are the per-row layout that
        /// TextBox_OnKeyDown also relies on: 0 count, 1 or 2 weight, 3 price, 4 and 5 extra count
        /// and price, 6 and 7 peel count and unit weight, 8 and 9 basket count and unit price.
        /// </summary>
        private bool SubmitModifyCheck(ModifiablePendingSaleProduct modifiableSaleProduct, int i)
        {
            var showWeightInput = modifiableSaleProduct.ShowWeightInput;
            var isSupplyByWeight = modifiableSaleProduct.PendingSaleProduct.IsSupplyByWeight == true;

            // Unpack rows check only the field that matches their unpack mode. Other rows need a
            // count unless they are supplied by weight, and need a weight whenever the weight
            // input is shown.
            if (modifiableSaleProduct.PendingSaleProduct.UnpackByPackage)
            {
                if (!CheckProductCount(modifiableSaleProduct, i, "请填写商品小包件数！","商品小包件数不能为0！")) return false;
            }
            else if (modifiableSaleProduct.PendingSaleProduct.UnpackByWeight)
            {
                if (!CheckProductWeight(modifiableSaleProduct, i, 2)) return false;
            }
            else
            {
                if (!isSupplyByWeight)
                {
                    if (!CheckProductCount(modifiableSaleProduct, i, "请填写商品件数！", "商品件数不能为0！")) return false;
                }

                if (showWeightInput)
                {
                    if (modifiableSaleProduct.PeelFlag)
                    {
                        if (!CheckProductWeight(modifiableSaleProduct, i, 1)) return false;
                    }
                    else
                    {
                        if (!CheckProductWeight(modifiableSaleProduct, i, 2)) return false;
                    }
                }
            }

            // Every row needs a price above zero, whatever kind of line it is.
            if (string.IsNullOrWhiteSpace(modifiableSaleProduct.ProductPriceAsString))
            {
                var m = new MessageWindow("请填写商品价格！", false, false, this, MessageType.Info);
                m.ShowDialog(false);
                try
                {
                    var textBoxList =
                        ControlHelper.GetChildObjects<TextBox>(
                            ModifyProductListBox.ItemContainerGenerator.ContainerFromItem(
                                ModifyProductListBox.Items[i]));
                    textBoxList[3].Focus();
                }
                catch (Exception exception)
                {
                    App.log.Error(exception.StackTrace);
                    App.log.Error(exception.Message);
                }

                return false;
            }

            if (modifiableSaleProduct.ProductPrice <= 0)
            {
                var m = new MessageWindow("商品价格不能为0！", false, false, this, MessageType.Info);
                m.ShowDialog(false);
                try
                {
                    var textBoxList =
                        ControlHelper.GetChildObjects<TextBox>(
                            ModifyProductListBox.ItemContainerGenerator.ContainerFromItem(
                                ModifyProductListBox.Items[i]));
                    textBoxList[3].Focus();
                }
                catch (Exception exception)
                {
                    App.log.Error(exception.StackTrace);
                    App.log.Error(exception.Message);
                }

                return false;
            }

            // For extra charges, the count must be filled in and not zero, while the price only
            // has to be filled in, so a price of 0 passes.
            if (modifiableSaleProduct.ExtraFlag)
            {
                if (string.IsNullOrWhiteSpace(modifiableSaleProduct.ExtraCountAsString))
                {
                    var m = new MessageWindow("请填写" + SaleWindow.Current.GetExtraName() + "个数！", false, false, this,
                        MessageType.Info);
                    m.ShowDialog(false);
                    try
                    {
                        var textBoxList =
                            ControlHelper.GetChildObjects<TextBox>(
                                ModifyProductListBox.ItemContainerGenerator.ContainerFromItem(
                                    ModifyProductListBox.Items[i]));
                        textBoxList[4].Focus();
                    }
                    catch (Exception exception)
                    {
                        App.log.Error(exception.StackTrace);
                        App.log.Error(exception.Message);
                    }

                    return false;
                }

                if (modifiableSaleProduct.ExtraCount == 0)
                {
                    var m = new MessageWindow(SaleWindow.Current.GetExtraName() + "个数不能为0！", false, false, this,
                        MessageType.Info);
                    m.ShowDialog(false);
                    try
                    {
                        var textBoxList =
                            ControlHelper.GetChildObjects<TextBox>(
                                ModifyProductListBox.ItemContainerGenerator.ContainerFromItem(
                                    ModifyProductListBox.Items[i]));
                        textBoxList[4].Focus();
                    }
                    catch (Exception exception)
                    {
                        App.log.Error(exception.StackTrace);
                        App.log.Error(exception.Message);
                    }

                    return false;
                }

                if (string.IsNullOrWhiteSpace(modifiableSaleProduct.ExtraPriceAsString))
                {
                    var m = new MessageWindow("请填写" + SaleWindow.Current.GetExtraName() + "单价！", false, false, this,
                        MessageType.Info);
                    m.ShowDialog(false);
                    try
                    {
                        var textBoxList =
                            ControlHelper.GetChildObjects<TextBox>(
                                ModifyProductListBox.ItemContainerGenerator.ContainerFromItem(
                                    ModifyProductListBox.Items[i]));
                        textBoxList[5].Focus();
                    }
                    catch (Exception exception)
                    {
                        App.log.Error(exception.StackTrace);
                        App.log.Error(exception.Message);
                    }

                    return false;
                }
            }

            // Peel needs a count that is not zero and a filled unit weight. The unit weight may be
            // zero.
            if (modifiableSaleProduct.PeelFlag)
            {
                if (string.IsNullOrWhiteSpace(modifiableSaleProduct.PeelCountAsString))
                {
                    var m = new MessageWindow("请填写去皮个数！", false, false, this, MessageType.Info);
                    m.ShowDialog(false);
                    try
                    {
                        var textBoxList =
                            ControlHelper.GetChildObjects<TextBox>(
                                ModifyProductListBox.ItemContainerGenerator.ContainerFromItem(
                                    ModifyProductListBox.Items[i]));
                        textBoxList[6].Focus();
                    }
                    catch (Exception exception)
                    {
                        App.log.Error(exception.StackTrace);
                        App.log.Error(exception.Message);
                    }

                    return false;
                }

                if (modifiableSaleProduct.PeelCount == 0)
                {
                    var m = new MessageWindow("去皮个数不能为0！", false, false, this, MessageType.Info);
                    m.ShowDialog(false);
                    try
                    {
                        var textBoxList =
                            ControlHelper.GetChildObjects<TextBox>(
                                ModifyProductListBox.ItemContainerGenerator.ContainerFromItem(
                                    ModifyProductListBox.Items[i]));
                        textBoxList[6].Focus();
                    }
                    catch (Exception exception)
                    {
                        App.log.Error(exception.StackTrace);
                        App.log.Error(exception.Message);
                    }

                    return false;
                }

                if (string.IsNullOrWhiteSpace(modifiableSaleProduct.UnitPeelWeightAsString))
                {
                    var m = new MessageWindow("请填写单个皮重！", false, false, this, MessageType.Info);
                    m.ShowDialog(false);
                    try
                    {
                        var textBoxList =
                            ControlHelper.GetChildObjects<TextBox>(
                                ModifyProductListBox.ItemContainerGenerator.ContainerFromItem(
                                    ModifyProductListBox.Items[i]));
                        textBoxList[7].Focus();
                    }
                    catch (Exception exception)
                    {
                        App.log.Error(exception.StackTrace);
                        App.log.Error(exception.Message);
                    }

                    return false;
                }
            }

            // Basket needs a count that is not zero and a filled unit price. The unit price may be
            // zero.
            if (modifiableSaleProduct.BasketFlag)
            {
                if (string.IsNullOrWhiteSpace(modifiableSaleProduct.BasketCountAsString))
                {
                    var m = new MessageWindow("请填写押筐个数！", false, false, this, MessageType.Info);
                    m.ShowDialog(false);
                    try
                    {
                        var textBoxList =
                            ControlHelper.GetChildObjects<TextBox>(
                                ModifyProductListBox.ItemContainerGenerator.ContainerFromItem(
                                    ModifyProductListBox.Items[i]));
                        textBoxList[8].Focus();
                    }
                    catch (Exception exception)
                    {
                        App.log.Error(exception.StackTrace);
                        App.log.Error(exception.Message);
                    }

                    return false;
                }

                if (modifiableSaleProduct.BasketCount == 0)
                {
                    var m = new MessageWindow("押筐个数不能为0！", false, false, this, MessageType.Info);
                    m.ShowDialog(false);
                    try
                    {
                        var textBoxList =
                            ControlHelper.GetChildObjects<TextBox>(
                                ModifyProductListBox.ItemContainerGenerator.ContainerFromItem(
                                    ModifyProductListBox.Items[i]));
                        textBoxList[8].Focus();
                    }
                    catch (Exception exception)
                    {
                        App.log.Error(exception.StackTrace);
                        App.log.Error(exception.Message);
                    }

                    return false;
                }

                if (string.IsNullOrWhiteSpace(modifiableSaleProduct.UnitBasketPriceAsString))
                {
                    var m = new MessageWindow("请填写押筐单价！", false, false, this, MessageType.Info);
                    m.ShowDialog(false);
                    try
                    {
                        var textBoxList =
                            ControlHelper.GetChildObjects<TextBox>(
                                ModifyProductListBox.ItemContainerGenerator.ContainerFromItem(
                                    ModifyProductListBox.Items[i]));
                        textBoxList[9].Focus();
                    }
                    catch (Exception exception)
                    {
                        App.log.Error(exception.StackTrace);
                        App.log.Error(exception.Message);
                    }

                    return false;
                }
            }


            // Peel weight must stay below gross weight. A gross of 10 with a peel of 10 is
            // refused, while a peel of 9.5 passes.
            if (modifiableSaleProduct.PeelFlag && modifiableSaleProduct.PeelWeight >= modifiableSaleProduct.ProductWeight)
            {
                var m = new MessageWindow("商品毛重必须大于皮重！", false, false, this, MessageType.Info);
                m.ShowDialog(false);
                try
                {
                    var textBoxList =
                        ControlHelper.GetChildObjects<TextBox>(
                            ModifyProductListBox.ItemContainerGenerator.ContainerFromItem(
                                ModifyProductListBox.Items[i]));
                    textBoxList[1].Focus();
                }
                catch (Exception exception)
                {
                    App.log.Error(exception.StackTrace);
                    App.log.Error(exception.Message);
                }

                return false;
            }


            return true;
        }

        /// <summary>
        /// Keyboard navigation over the edit rows. Space is swallowed. Return or Tab moves forward
        /// through the visible slots of the row and then to the next row. Up and Down move within a
        /// row's lower slots or to the matching column of the neighbouring row, wrapping at both
        /// ends. Any exception is logged.
        /// </summary>
        private void TextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            try{
            if (e.Key == Key.Space)
            {
                e.Handled = true;
                return;
            }
            
            var textBox = (TextBox)sender;
            // The key state is read from Keyboard rather than from e.Key, so a key that is still
            // held counts as well.
            if (Keyboard.IsKeyDown(Key.Return) || Keyboard.IsKeyDown(Key.Tab))
            {
                e.Handled = true;
                var modifiableSaleProduct = textBox.Tag as ModifiablePendingSaleProduct;
                if (modifiableSaleProduct == null) return;
                // The position in the collection is used to index ModifyProductListBox.Items,
                // which is valid because that collection is the list box's items source.
                var index = _observedModifiablePendingSaleProducts.IndexOf(modifiableSaleProduct);

                var textBoxList =
                    ControlHelper.GetChildObjects<TextBox>(
                        ModifyProductListBox.ItemContainerGenerator.ContainerFromItem(ModifyProductListBox.Items[index]));
                // From the count box, focus goes to the first visible of gross weight, weight and
                // price.
                if (textBoxList[0] == textBox)
                {
                    if (textBoxList[1].IsVisible)
                    {
                        textBoxList[1].Focus();
                    }
                    else if (textBoxList[2].IsVisible)
                    {
                        textBoxList[2].Focus();
                    }
                    else
                    {
                        textBoxList[3].Focus();
                    }

                    return;
                }
                else if (textBoxList[1] == textBox || textBoxList[2] == textBox)
                {
                    textBoxList[3].Focus();
                    return;
                }
                else if (textBoxList[3] == textBox)
                {
                    // From price, focus goes to extra count, peel count or basket count, whichever
                    // is first visible. If none is visible, focus falls through to the next row.
                    if (textBoxList[4].IsVisible)
                    {
                        textBoxList[4].Focus();
                        return;
                    }
                    else if (textBoxList[6].IsVisible)
                    {
                        textBoxList[6].Focus();
                        return;
                    }
                    else if (textBoxList[8].IsVisible)
                    {
                        textBoxList[8].Focus();
                        return;
                    }
                }
                else if (textBoxList[4] == textBox)
                {
                    textBoxList[5].Focus();
                    return;
                }
                else if (textBoxList[6] == textBox)
                {
                    textBoxList[7].Focus();
                    return;
                }
                else if (textBoxList[8] == textBox)
                {
                    textBoxList[9].Focus();
                    return;
                }
                else if (textBoxList[5] == textBox)
                {
                    if (textBoxList[6].IsVisible)
                    {
                        textBoxList[6].Focus();
                        return;
                    }
                    else if (textBoxList[8].IsVisible)
                    {
                        textBoxList[8].Focus();
                        return;
                    }
                }
                else if (textBoxList[7] == textBox)
                {
                    if (textBoxList[8].IsVisible)
                    {
                        textBoxList[8].Focus();
                        return;
                    }
                }

                // After the last slot of the last row, focus wraps to row 0. With three rows,
                // Return in row 2 lands on the first visible quantity box of row 0.
                if (index == _observedModifiablePendingSaleProducts.Count - 1)
                {
                    textBoxList = ControlHelper.GetChildObjects<TextBox>(
                        ModifyProductListBox.ItemContainerGenerator.ContainerFromItem(ModifyProductListBox.Items[0]));
                }
                else
                {
                    index++;
                    textBoxList = ControlHelper.GetChildObjects<TextBox>(
                        ModifyProductListBox.ItemContainerGenerator.ContainerFromItem(ModifyProductListBox.Items[index]));
                }

                if (textBoxList[0].IsVisible)
                {
                    textBoxList[0].Focus();
                }
                else if (textBoxList[1].IsVisible)
                {
                    textBoxList[1].Focus();
                }
                else if (textBoxList[2].IsVisible)
                {
                    textBoxList[2].Focus();
                }
            }
            else if (Keyboard.IsKeyDown(Key.Up))
            {
                e.Handled = true;
                // With a single row, Up and Down do nothing except mark the key handled.
                if (_observedModifiablePendingSaleProducts.Count == 1) return;

                var modifiableSaleProduct = textBox.Tag as ModifiablePendingSaleProduct;
                if (modifiableSaleProduct == null) return;
                var index = _observedModifiablePendingSaleProducts.IndexOf(modifiableSaleProduct);

                var textBoxList =
                    ControlHelper.GetChildObjects<TextBox>(
                        ModifyProductListBox.ItemContainerGenerator.ContainerFromItem(ModifyProductListBox.Items[index]));
                // Slots 0 to 3 record their index and go on to the row above. Slots 4 to 9 move up
                // within their own row and return.
                var currentTextBoxIndex = 0;
                if (textBoxList[0] == textBox)
                {
                    currentTextBoxIndex = 0;
                }
                else if (textBoxList[1] == textBox)
                {
                    currentTextBoxIndex = 1;
                }
                else if (textBoxList[2] == textBox)
                {
                    currentTextBoxIndex = 2;
                }
                else if (textBoxList[3] == textBox)
                {
                    currentTextBoxIndex = 3;
                }
                else if (textBoxList[4] == textBox)
                {
                    textBoxList[0].Focus();
                    return;
                }
                else if (textBoxList[5] == textBox)
                {
                    textBoxList[3].Focus();
                    return;
                }
                else if (textBoxList[6] == textBox)
                {
                    if (textBoxList[4].IsVisible) textBoxList[4].Focus();
                    else textBoxList[0].Focus();

                    return;
                }
                else if (textBoxList[7] == textBox)
                {
                    if (textBoxList[5].IsVisible) textBoxList[5].Focus();
                    else if (textBoxList[3].IsVisible) textBoxList[3].Focus();
                    else textBoxList[3].Focus();
                    return;
                }
                else if (textBoxList[8] == textBox)
                {
                    if (textBoxList[6].IsVisible) textBoxList[6].Focus();
                    else if (textBoxList[4].IsVisible) textBoxList[4].Focus();
                    else textBoxList[0].Focus();
                    return;
                }
                else if (textBoxList[9] == textBox)
                {
                    if (textBoxList[7].IsVisible) textBoxList[7].Focus();
                    else if (textBoxList[5].IsVisible) textBoxList[5].Focus();
                    else textBoxList[3].Focus();
                    return;
                }

                // From the first row, Up wraps to the last row.
                if (index == 0)
                {
                    index = _observedModifiablePendingSaleProducts.Count - 1;
                    textBoxList =
                        ControlHelper.GetChildObjects<TextBox>(
                            ModifyProductListBox.ItemContainerGenerator.ContainerFromItem(ModifyProductListBox.Items[index]));
                }
                else
                {
                    index--;
                    textBoxList = ControlHelper.GetChildObjects<TextBox>(
                        ModifyProductListBox.ItemContainerGenerator.ContainerFromItem(ModifyProductListBox.Items[index]));
                }

                // Leaving from the count box lands on the lowest visible box of the left column in
                // the row above, searched from basket count up through peel count, extra count,
                // count and weight.
                if (currentTextBoxIndex == 0)
                {
                    if (textBoxList[8].IsVisible)
                    {
                        textBoxList[8].Focus();
                    }
                    else if (textBoxList[6].IsVisible)
                    {
                        textBoxList[6].Focus();
                    }
                    else if (textBoxList[4].IsVisible)
                    {
                        textBoxList[4].Focus();
                    }
                    else if (textBoxList[0].IsVisible)
                    {
                        textBoxList[0].Focus();
                    }
                    else if (textBoxList[2].IsVisible)
                    {
                        textBoxList[2].Focus();
                    }
                }
                else if (currentTextBoxIndex == 1 || currentTextBoxIndex == 2)
                {
                    // Leaving from a weight box lands on the lowest visible box of the middle
                    // column above, or on price when none is visible.
                    if (textBoxList[7].IsVisible)
                    {
                        textBoxList[7].Focus();
                    }
                    else if (textBoxList[5].IsVisible)
                    {
                        textBoxList[5].Focus();
                    }
                    else if (textBoxList[2].IsVisible)
                    {
                        textBoxList[2].Focus();
                    }
                    else if (textBoxList[1].IsVisible)
                    {
                        textBoxList[1].Focus();
                    }
                    else
                    {
                        textBoxList[3].Focus();
                    }
                }
                else if (currentTextBoxIndex == 3)
                {
                    // Leaving from price lands on the lowest visible box of the right column
                    // above, searching from unit basket price upward.
                    if (textBoxList[9].IsVisible)
                    {
                        textBoxList[9].Focus();
                    }
                    else if (textBoxList[7].IsVisible)
                    {
                        textBoxList[7].Focus();
                    }
                    else if (textBoxList[5].IsVisible)
                    {
                        textBoxList[5].Focus();
                    }
                    else if (textBoxList[3].IsVisible)
                    {
                        textBoxList[3].Focus();
                    }
                }
            }
            else if (Keyboard.IsKeyDown(Key.Down))
            {
                // Down first tries a lower visible slot in the same row. Only when none is left
                // does it record the slot index and go on to the next row.
                e.Handled = true;
                if (_observedModifiablePendingSaleProducts.Count == 1) return;

                var modifiableSaleProduct = textBox.Tag as ModifiablePendingSaleProduct;
                if (modifiableSaleProduct != null)
                {
                    var index = _observedModifiablePendingSaleProducts.IndexOf(modifiableSaleProduct);
                    var textBoxList =
                        ControlHelper.GetChildObjects<TextBox>(
                            ModifyProductListBox.ItemContainerGenerator.ContainerFromItem(
                                ModifyProductListBox.Items[index]));
                    var currentTextBoxIndex = 0;
                    if (textBoxList[0] == textBox)
                    {
                        if (textBoxList[4].IsVisible)
                        {
                            textBoxList[4].Focus();
                            return;
                        }
                        else if (textBoxList[6].IsVisible)
                        {
                            textBoxList[6].Focus();
                            return;
                        }
                        else if (textBoxList[8].IsVisible)
                        {
                            textBoxList[8].Focus();
                            return;
                        }
                        else
                        {
                            currentTextBoxIndex = 0;
                        }
                    }
                    else if (textBoxList[1] == textBox || textBoxList[2] == textBox)
                    {
                        if (textBoxList[5].IsVisible)
                        {
                            textBoxList[5].Focus();
                            return;
                        }
                        else if (textBoxList[6].IsVisible)
                        {
                            textBoxList[6].Focus();
                            return;
                        }
                        else if (textBoxList[8].IsVisible)
                        {
                            textBoxList[8].Focus();
                            return;
                        }
                        else if (textBoxList[1] == textBox)
                        {
                            currentTextBoxIndex = 1;
                        }
                        else
                        {
                            currentTextBoxIndex = 2;
                        }
                    }
                    else if (textBoxList[3] == textBox)
                    {
                        if (textBoxList[5].IsVisible)
                        {
                            textBoxList[5].Focus();
                            return;
                        }
                        else if (textBoxList[7].IsVisible)
                        {
                            textBoxList[7].Focus();
                            return;
                        }
                        else if (textBoxList[9].IsVisible)
                        {
                            textBoxList[9].Focus();
                            return;
                        }
                        else
                        {
                            currentTextBoxIndex = 3;
                        }
                    }
                    else if (textBoxList[4] == textBox)
                    {
                        if (textBoxList[6].IsVisible)
                        {
                            textBoxList[6].Focus();
                            return;
                        }
                        else if (textBoxList[8].IsVisible)
                        {
                            textBoxList[8].Focus();
                            return;
                        }
                        else
                        {
                            currentTextBoxIndex = 4;
                        }
                    }
                    else if (textBoxList[5] == textBox)
                    {
                        if (textBoxList[7].IsVisible)
                        {
                            textBoxList[7].Focus();
                            return;
                        }
                        else if (textBoxList[9].IsVisible)
                        {
                            textBoxList[9].Focus();
                            return;
                        }
                        else
                        {
                            currentTextBoxIndex = 5;
                        }
                    }
                    else if (textBoxList[6] == textBox)
                    {
                        if (textBoxList[8].IsVisible)
                        {
                            textBoxList[8].Focus();
                            return;
                        }
                        else
                        {
                            currentTextBoxIndex = 6;
                        }
                    }
                    else if (textBoxList[7] == textBox)
                    {
                        if (textBoxList[9].IsVisible)
                        {
                            textBoxList[9].Focus();
                            return;
                        }
                        else
                        {
                            currentTextBoxIndex = 7;
                        }
                    }
                    else if (textBoxList[8] == textBox)
                    {
                        currentTextBoxIndex = 8;
                    }
                    else if (textBoxList[9] == textBox)
                    {
                        currentTextBoxIndex = 9;
                    }

                    // From the last row, Down wraps to row 0.
                    if (index == _observedModifiablePendingSaleProducts.Count - 1)
                    {
                        index = 0;
                        textBoxList = ControlHelper.GetChildObjects<TextBox>(
                            ModifyProductListBox.ItemContainerGenerator.ContainerFromItem(ModifyProductListBox.Items[index]));
                    }
                    else
                    {
                        index++;
                        textBoxList = ControlHelper.GetChildObjects<TextBox>(
                            ModifyProductListBox.ItemContainerGenerator.ContainerFromItem(ModifyProductListBox.Items[index]));
                    }

                    // The recorded slot picks the column in the next row. Slots 0, 4, 6 and 8 land
                    // on the first visible of 0, 1 and 2. Slots 1, 2 and 7 land on the first
                    // visible of 1, 2 and 0. Slots 3, 5 and 9 land on price.
                    switch (currentTextBoxIndex)
                    {
                        case 0:
                        case 4:
                        case 6:
                        case 8:
                            if (textBoxList[0].IsVisible)
                            {
                                textBoxList[0].Focus();
                            }
                            else if (textBoxList[1].IsVisible)
                            {
                                textBoxList[1].Focus();
                            }
                            else if (textBoxList[2].IsVisible)
                            {
                                textBoxList[2].Focus();
                            }

                            break;
                        case 1:
                        case 2:
                        case 7:
                            if (textBoxList[1].IsVisible)
                            {
                                textBoxList[1].Focus();
                            }
                            else if (textBoxList[2].IsVisible)
                            {
                                textBoxList[2].Focus();
                            }
                            else if (textBoxList[0].IsVisible)
                            {
                                textBoxList[0].Focus();
                            }

                            break;
                        case 3:
                        case 5:
                        case 9:
                            textBoxList[3].Focus();
                            break;
                    }
                }
            }
            }
            catch(Exception exception)
            {
                // Navigation errors, such as a row container that is not found, are logged and the
                // key press is otherwise ignored.
                App.log.Error(exception.Message);
                App.log.Error(exception.StackTrace);
            }
        }

        #endregion
    }
}
