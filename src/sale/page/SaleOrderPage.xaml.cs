/*
 * Shows one sale document in a read-only list, and lets the user run Zf, print, or switch to an
 * edit mode over the same sale. InitSale fills the read-only list from the sale's products, its
 * basket items without a ProductId and its Sz items. The XG click handler checks with the server,
 * looks up the products and builds ModifiableSaleProduct rows in a second list;
 * ResetModifyTotalInfo recomputes that list's totals after each edit. ButtonCashier_OnClick
 * validates every row, decides whether anything changed, builds a new Sale and opens
 * ModifySaleCashierWindow with it. UpdateSale applies an outcome afterwards, and ResetModify
 * switches between the two panels, clearing the edit rows whenever it runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BririRia.app;
using BririRia.basket.model;
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.cache;
using BririRia.common.interface1;
using BririRia.common.utils;
using BririRia.confirm.window;
using BririRia.customize;
using BririRia.pay.model;
using BririRia.print.utils;
using BririRia.product.model;
using BririRia.product.service;
using BririRia.result;
using BririRia.sale.control;
using BririRia.sale.model;
using BririRia.sale.window;
using BririRia.tenant.model;
using BririRia.vip.model;
using BririRia.vip.service;

namespace BririRia.sale.page
{
    public partial class SaleOrderPage : Page
    {
        /// <summary>
        /// Rows of the read-only list, bound to ProductListBox by the constructor. It holds the
        /// sale's real products plus synthetic rows built for basket items (IsTy) and Sz items
        /// (IsSz), so it can be longer than the sale's ProductList.
        /// </summary>
        private readonly ObservableCollection<SaleProduct> _observedSaleProducts =
            new ObservableCollection<SaleProduct>();

        /// <summary>
        /// Rows of the edit list, bound to ModifyProductListBox. Their order must match
        /// ModifyProductListBox.Items, because validation and keyboard navigation look up a row's
        /// TextBoxes by its index in this collection.
        /// </summary>
        private readonly ObservableCollection<ModifiableSaleProduct> _observedModifiableSaleProducts =
            new ObservableCollection<ModifiableSaleProduct>();

        /// <summary>
        /// The sale being shown; null after InitSale(null). UpdateSale replaces it with the saved
        /// result, and most handlers return early while it is null.
        /// </summary>
        private Sale _selectedObservedSale;
        private readonly Window _ownerWindow;
        private readonly IOrderPageOutInterface<Sale> _outInterface;
        /// <summary>
        /// Set while DoZf is waiting on the server so a second Zf request started during that wait
        /// returns at once; cleared in DoZf's finally block.
        /// </summary>
        private volatile bool _onZf;
        /// <summary>
        /// Sz types currently present in the edit list, keyed by SzTypeId. DealSzType refuses a
        /// type already in the map, DeleteProduct_Click removes entries, and ResetModifyTotalInfo
        /// shows the Sz and total panels while it is non-empty.
        /// </summary>
        private readonly Dictionary<String, VipSzItem> _vipSzItemMap = new Dictionary<String, VipSzItem>();

        public SaleOrderPage(Window ownerWindow, IOrderPageOutInterface<Sale> outInterface)
        {
            InitializeComponent();
            _ownerWindow = ownerWindow;
            _outInterface = outInterface;
            // Both lists are bound once here; later code only changes the collections' contents,
            // never replaces them, so the bindings stay valid.
            ProductListBox.ItemsSource = _observedSaleProducts;
            ModifyProductListBox.ItemsSource = _observedModifiableSaleProducts;
        }

        /// <summary>
        /// True only while the edit panel is shown. WPF's IsVisible is also false when the page
        /// itself is not displayed, so this returns false then too.
        /// </summary>
        public bool OnModifyMode()
        {
            return ModifyDockPanel.IsVisible;
        }

        /// <summary>
        /// Loads a sale into the read-only view. Both lists are cleared before the null check, so a
        /// null sale leaves an empty page with the summary control also cleared.
        /// </summary>
        public void InitSale(Sale sale)
        {
            _selectedObservedSale = sale;
            SaleSummaryControl.Sale = sale;

            _observedSaleProducts.Clear();
            _observedModifiableSaleProducts.Clear();

            if (sale == null)
            {
                return;
            }

            if (sale.ProductList != null && sale.ProductList.Count > 0)
            {
                foreach (var saleProduct in sale.ProductList)
                {
                    _observedSaleProducts.Add(saleProduct);
                }
            }

            // Basket items with a ProductId are skipped here; only those without one become rows
            // of their own, with count, unit price and money copied unchanged.
            if (sale.BasketItemList != null && sale.BasketItemList.Count > 0)
            {
                foreach (var basketItem in sale.BasketItemList)
                {
                    if (basketItem.ProductId == null)
                    {
                        _observedSaleProducts.Add(new SaleProduct
                        {
                            IsProduct = false,
                            IsTy = true,
                            ProductName = "来筐",
                            ProductCount = basketItem.BasketCount,
                            ProductPrice = basketItem.UnitBasketPrice,
                            SaleMoney = basketItem.BasketMoney,
                            RealMoney = basketItem.BasketMoney
                        });
                    }
                }
            }

            // Each Sz item becomes a row whose ProductId holds the SzTypeId; the XG handler and
            // UpdateSale build the same row shape.
            if (sale.SzList != null && sale.SzList.Count > 0)
            {
                foreach (var vipSzItem in sale.SzList)
                {
                    _observedSaleProducts.Add(new SaleProduct
                    {
                        IsProduct = false,
                        IsSz = true,
                        ProductId = vipSzItem.SzTypeId,
                        ProductCode = vipSzItem.SzTypeCode,
                        ProductName = vipSzItem.SzTypeName,
                        SaleMoney = vipSzItem.SzMoney,
                        RealMoney = vipSzItem.SzMoney
                    });
                }
            }
        }

        /// <summary>
        /// Needs both the Sale and the Zf permission. A document of type "XS" uses ZfWindow, whose
        /// callback also passes a reuse flag; any other type uses ConfirmWithDescriptionWindow, so
        /// DoZf runs with reuse left at false.
        /// </summary>
        private void SaleSummaryControl_OnZFClick(object sender, RoutedEventArgs e)
        {
            if (_selectedObservedSale == null)
            {
                return;
            }

            if (PermissionEnum.Check(PermissionEnum.Sale, _ownerWindow, true) &&
                PermissionEnum.Check(PermissionEnum.Zf, _ownerWindow, true))
            {
                if (_selectedObservedSale.DocumentType == "XS")
                {
                    var zfWindow = new ZfWindow("确认作废销售单据吗？", _ownerWindow);
                    zfWindow.ZfButtonClick += (desc, reuse) => { DoZf(desc, reuse); };
                    zfWindow.ShowDialog();
                }
                else
                {
                    var confirmWithDescriptionWindow =
                        new ConfirmWithDescriptionWindow("确认作废退货单据吗？", _ownerWindow);
                    confirmWithDescriptionWindow.SubmitButtonClick += (desc) => { DoZf(desc); };
                    confirmWithDescriptionWindow.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Sends the Zf request and reports the outcome to the owner through _outInterface. The two
        /// local flags are decided inside the try block and acted on only in the finally block, so
        /// the owner is told after the loading window is gone and even when an earlier step throws.
        /// </summary>
        private async void DoZf(String desc, Boolean reuse = false)
        {
            Boolean zfSuccess = false;
            Boolean reloadEntity = false;

            // Re-entry guard: a click arriving while a request is still awaited does nothing.
            if (_onZf)
            {
                return;
            }
            try
            {

                _onZf = true;

                // Only the sale id and the description go to the server; the description is passed
                // through GetNullIfNullOrWhiteSpaceAndTrim before sending.
                var postSale = new PostSale
                {
                    Id = _selectedObservedSale.Id,
                    Description = desc.GetNullIfNullOrWhiteSpaceAndTrim()
                };

                LoadingWindow.Current.Show(_ownerWindow);

                // The blocking HTTP Delete runs on a pool thread, and the await resumes on the UI
                // thread, so the message windows and _outInterface calls below run there.
                var result = await Task.Run(() => ByHttpClient.Delete<Sale>("/tenant/sales", postSale));

                LoadingWindow.Current.Hide();

                // Code "1" is the only plain success; the message is shown before the flag is set
                // and before the owner is notified in the finally block.
                if (result.Code == "1")
                {
                    new MessageWindow("作废成功！", false, false, _ownerWindow, MessageType.Success).ShowDialog(false, true, 0d);
                    zfSuccess = true;
                }
                else if (result.Code == "sync.000001")
                {
                    // For "sync.000001" the "state" entry of Others decides the outcome: 0 counts
                    // as success, 9 asks the owner to reload the entity, any other value sets
                    // neither flag. The server's error message is shown in every one of these
                    // cases.
                    if (result.Others != null && result.Others.ContainsKey("state"))
                    {
                        Object stateObj = result.Others["state"];
                        try
                        {
                            // Converting through a string first accepts both boxed numbers and
                            // numeric strings, e.g. 9 or "9" both give 9. A value that does not
                            // parse is logged and leaves both flags false.
                            Int32 state = Convert.ToInt32(Convert.ToString(stateObj));
                            if (state == 0)
                            {
                                zfSuccess = true;
                            }
                            else if (state == 9)
                            {
                                reloadEntity = true;
                            }
                        }
                        catch (Exception err)
                        {
                            App.log.Error(err.Message);
                            App.log.Error(err.StackTrace);
                        }
                    }

                    ByHttpClient.HandleErrorMessage(result, _ownerWindow);
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result, _ownerWindow);
                }
            }
            finally
            {
                // Hiding again covers the path where the Delete throws and the first Hide is
                // skipped.
                LoadingWindow.Current.Hide();

                if (zfSuccess)
                {
                    // The reuse flag from ZfWindow is forwarded unchanged; reload is only
                    // requested when the Zf did not succeed.
                    if (reuse)
                    {
                        _outInterface.ZfSuccess(true);
                    }
                    else
                    {
                        _outInterface.ZfSuccess(false);
                    }
                }
                else if (reloadEntity)
                {
                    _outInterface.ReloadEntity();
                }

                // Cleared last, so the guard still holds while the owner handles ZfSuccess or
                // ReloadEntity.
                _onZf = false;
            }
        }

        /// <summary>
        /// Prints the shown sale after PrintUtils.CanPrint allows it, passing the account balance
        /// that VipService.SelectAccountBalance returns for the sale's VipId.
        /// </summary>
        private void SaleSummaryControl_OnPrintClick(object sender, RoutedEventArgs e)
        {
            if (_selectedObservedSale == null)
            {
                return;
            }

            if (!PrintUtils.CanPrint(_ownerWindow))
            {
                return;
            }

            PrintUtils.PrintSale(_selectedObservedSale,
                VipService.SelectAccountBalance(_selectedObservedSale.VipId), false);
        }

        /// <summary>
        /// Asks the server whether this document may be modified, building the path from
        /// DocumentType and Id. The call is synchronous, so callers wrap it in Task.Run.
        /// </summary>
        private Result<Dictionary<String, Object>> CheckModify()
        {
            return ByHttpClient.Get<Dictionary<String, Object>>(
                $"/tenant/docs/{_selectedObservedSale.DocumentType}/{_selectedObservedSale.Id}/check/9");
        }

        /// <summary>
        /// Enters edit mode. The outer try logs any exception, so a failure anywhere in this
        /// handler ends it quietly after logging.
        /// </summary>
        private async void SaleSummaryControl_OnXGClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_selectedObservedSale == null)
                {
                    return;
                }

                // Edit mode needs valid product rows, a VipId and a CreatedTime; any missing one
                // ends with a single generic message.
                if (!IsSaleProductsValidBeforeModify(_selectedObservedSale.ProductList) ||
                    String.IsNullOrWhiteSpace(_selectedObservedSale.VipId) ||
                    _selectedObservedSale.CreatedTime == null)
                {
                    new MessageWindow("数据异常！", false, false, _ownerWindow, MessageType.Info).ShowDialog(false, true, 0d);
                    return;
                }

                // Documents of type "XT" are refused before the permission checks run.
                if (_selectedObservedSale.DocumentType == "XT")
                {
                    new MessageWindow("退货单不允许修改！", false, false, _ownerWindow, MessageType.Info).ShowDialog(false, true, 0d);
                    return;
                }

                if (!PermissionEnum.Check(PermissionEnum.Sale, _ownerWindow, true) ||
                    !PermissionEnum.Check(PermissionEnum.OrderEdit, _ownerWindow, true))
                {
                    return;
                }

                // The server check must return Code "1"; any other code shows the server's message
                // and stops, and an exception is logged and stops too. The finally block hides the
                // loading window on every path.
                try
                {
                    LoadingWindow.Current.Show(_ownerWindow);

                    var result = await Task.Run(() => CheckModify());

                    LoadingWindow.Current.Hide();

                    if (result.Code != "1")
                    {
                        ByHttpClient.HandleErrorMessage(result, _ownerWindow);
                        return;
                    }
                }
                catch (Exception exception)
                {
                    App.log.Error(exception.Message);
                    App.log.Error(exception.StackTrace);
                    return;
                }
                finally
                {
                    LoadingWindow.Current.Hide();
                }

                // ProductList is non-null here because IsSaleProductsValidBeforeModify returned
                // false for a null list.
                var productList = _selectedObservedSale.ProductList;

                var proIdList = new List<String>(productList.Count);

                // Duplicate ProductIds are collapsed so the count compared after the lookup is the
                // number of distinct ids, e.g. rows A, A, B give 2.
                foreach (var productListT in productList)
                {
                    if (!proIdList.Contains(productListT.ProductId))
                    {
                        proIdList.Add(productListT.ProductId);
                    }
                }

                // If the lookup returns a different number of products than distinct ids asked
                // for, the user is asked to sync and edit mode is not entered.
                var proList = ProductService.SelectByIds(proIdList);
                if (proList == null || proList.Count != proIdList.Count)
                {
                    new MessageWindow("请同步数据后重试！", false, false, _ownerWindow, MessageType.Info).ShowDialog(false, true, 0d);
                    return;
                }

                var proMap = new Dictionary<String, Product>(proList.Count);

                // The tenant's AllowNegative setting is read once and handed to every product row
                // built below.
                var allowNegative = TenantConfig.AllowNegative();

                foreach (var productT in proList)
                {
                    proMap.Add(productT.Id, productT);
                }

                // Switches to the edit panel and empties the edit list before any row is added, so
                // rows from an earlier edit never mix with this one.
                ResetModify(true);

                var saleMode = true;

                var hasPeelFlag = false;

                var hasBasketFlag = false;

                var hasBackBasketFlag = false;

                var hasExtraFlag = false;

                var hasSzFlag = false;

                // One edit row per original product row, in the same order. The three flags record
                // whether any row uses peel, basket or extra, to decide which summary panels to
                // show.
                foreach (var saleProduct in productList)
                {
                    if (proMap.ContainsKey(saleProduct.ProductId))
                    {
                        var product = proMap[saleProduct.ProductId];

                        _observedModifiableSaleProducts.Add(
                            new ModifiableSaleProduct(saleProduct, product, allowNegative, saleMode));

                        if (saleProduct.PeelFlag == 1)
                        {
                            hasPeelFlag = true;
                        }

                        if (saleProduct.BasketFlag == 1)
                        {
                            hasBasketFlag = true;
                        }

                        if (saleProduct.ExtraFlag == 1)
                        {
                            hasExtraFlag = true;
                        }
                    }
                    else
                    {
                        new MessageWindow("请同步数据后重试！", false, false, _ownerWindow, MessageType.Info).ShowDialog(false, true, 0d);
                        return;
                    }
                }

                // Basket items without a ProductId become Ty rows with count and money negated;
                // ButtonCashier_OnClick negates the count again when saving. For a whole count the
                // value round-trips: a stored -2 shows as 2 and is sent back as -2.
                if (_selectedObservedSale.BasketItemList != null && _selectedObservedSale.BasketItemList.Count > 0)
                {
                    foreach (var basketItem in _selectedObservedSale.BasketItemList)
                    {
                        if (basketItem.ProductId == null)
                        {
                            hasBackBasketFlag = true;
                            _observedModifiableSaleProducts.Add(new ModifiableSaleProduct(
                                new SaleProduct
                                {
                                    IsProduct = false,
                                    IsTy = true,
                                    ProductName = "来筐",
                                    ProductCount = basketItem.BasketCount == null ? (Decimal?) null : -basketItem.BasketCount,
                                    ProductPrice = basketItem.UnitBasketPrice,
                                    SaleMoney = basketItem.BasketMoney == null ? null : -basketItem.BasketMoney,
                                    RealMoney = basketItem.BasketMoney == null ? null : -basketItem.BasketMoney
                                }, null, true, true));
                        }
                    }
                }

                // The map is rebuilt from the sale's Sz items. If two items share a SzTypeId, the
                // map keeps the first, but both still get rows.
                _vipSzItemMap.Clear();

                if (_selectedObservedSale.SzList != null && _selectedObservedSale.SzList.Count > 0)
                {
                    hasSzFlag = true;
                    foreach (var vipSzItem in _selectedObservedSale.SzList)
                    {
                        if (!_vipSzItemMap.ContainsKey(vipSzItem.SzTypeId))
                        {
                            _vipSzItemMap.Add(vipSzItem.SzTypeId, vipSzItem);
                        }

                        _observedModifiableSaleProducts.Add(new ModifiableSaleProduct(
                            new SaleProduct
                            {
                                IsProduct = false,
                                IsSz = true,
                                ProductId = vipSzItem.SzTypeId,
                                ProductCode = vipSzItem.SzTypeCode,
                                ProductName = vipSzItem.SzTypeName,
                                SaleMoney = vipSzItem.SzMoney,
                                RealMoney = vipSzItem.SzMoney
                            }, null, true, true));
                    }
                }

                // Each summary panel is shown only if some row uses it; the total money panel is
                // shown as soon as any of the five extra parts is present.
                MzTextBox.Visibility = hasPeelFlag ? Visibility.Visible : Visibility.Collapsed;
                BasketSummaryPanel1.Visibility = hasBasketFlag ? Visibility.Visible : Visibility.Collapsed;
                BasketSummaryPanel2.Visibility = hasBackBasketFlag ? Visibility.Visible : Visibility.Collapsed;
                ExtraSummaryPanel.Visibility = hasExtraFlag ? Visibility.Visible : Visibility.Collapsed;
                TotalSzSummaryPanel.Visibility = hasSzFlag ? Visibility.Visible : Visibility.Collapsed;

                if (hasPeelFlag || hasBasketFlag || hasBackBasketFlag || hasExtraFlag || hasSzFlag)
                {
                    TotalMoneySummaryPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    TotalMoneySummaryPanel.Visibility = Visibility.Collapsed;
                }

                // Fills in the totals for the rows just built.
                ResetModifyTotalInfo();
            }
            catch (Exception exception)
            {
                App.log.Error(exception.Message);
                App.log.Error(exception.StackTrace);
            }
        }

        /// <summary>
        /// Checks the stored rows before edit mode: null gives false, an empty list gives true.
        /// Every row needs a ProductId and a price; an unpack row also needs UnpackCount, and any
        /// other row needs both ProductCount and ProductWeight.
        /// </summary>
        private Boolean IsSaleProductsValidBeforeModify(List<SaleProduct> saleProducts)
        {
            if (saleProducts == null)
            {
                return false;
            }

            foreach (var saleProduct in saleProducts)
            {
                if (String.IsNullOrWhiteSpace(saleProduct.ProductId) || saleProduct.ProductPrice == null)
                {
                    return false;
                }

                if (saleProduct.IsUnpack)
                {
                    if (saleProduct.UnpackCount == null)
                    {
                        return false;
                    }
                }
                else
                {
                    if (saleProduct.ProductCount == null || saleProduct.ProductWeight == null)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Bound to the count and weight TextBoxes; totals are recomputed on every keystroke.
        /// </summary>
        private void Count_TextChanged(object sender, TextChangedEventArgs e)
        {
            ResetModifyTotalInfo();
        }

        private void ZcMoney_TextChanged(object sender, TextChangedEventArgs e)
        {
            ResetModifyTotalInfo();
        }

        /// <summary>
        /// Recomputes every total in the edit panel from the rows' current values.
        /// ButtonCashier_OnClick later parses these displayed totals back, so they must be up to
        /// date before saving.
        /// </summary>
        private void ResetModifyTotalInfo()
        {
            Decimal productCount = 0;
            Decimal weightProductCount = 0;
            Decimal productMoney = 0;
            Decimal productWeight = 0;
            Decimal basketMoney = 0;
            Decimal backBasketMoney = 0;
            Decimal extraMoney = 0;
            Decimal szMoney = 0;
            // A row is read as a product first, then as Sz, then as Ty; a row with none of the
            // three flags adds nothing.
            foreach (var modifiableSaleProduct in _observedModifiableSaleProducts)
            {
                if (modifiableSaleProduct.SaleProduct.IsProduct)
                {
                    // Unpack rows add to a separate count that is shown in brackets after the
                    // ordinary count.
                    if (modifiableSaleProduct.SaleProduct.IsUnpack)
                    {
                        weightProductCount += modifiableSaleProduct.ProductCount;
                    }
                    else
                    {
                        productCount += modifiableSaleProduct.ProductCount;
                    }

                    basketMoney += modifiableSaleProduct.BasketMoney;
                    productMoney += modifiableSaleProduct.TotalMoney;
                    productWeight += modifiableSaleProduct.NetWeight;
                    extraMoney += modifiableSaleProduct.ExtraMoney;
                }
                else if (modifiableSaleProduct.SaleProduct.IsSz)
                {
                    szMoney += modifiableSaleProduct.TotalMoney;
                }
                else if (modifiableSaleProduct.SaleProduct.IsTy)
                {
                    backBasketMoney += modifiableSaleProduct.TotalMoney;
                }
            }

            // The count and weight panels are shown only for positive sums; the remaining panel
            // visibilities are decided here or in the XG handler.
            if (productCount > 0 || weightProductCount > 0)
            {
                ModifyTotalCountPanel.Visibility = Visibility.Visible;
            }
            else
            {
                ModifyTotalCountPanel.Visibility = Visibility.Collapsed;
            }

            if (productWeight > 0)
            {
                TotalWeightSummaryPanel.Visibility = Visibility.Visible;
            }
            else
            {
                TotalWeightSummaryPanel.Visibility = Visibility.Collapsed;
            }

            // These two panels are only ever turned on here; a non-empty Sz map shows them even if
            // the XG handler hid them.
            if (_vipSzItemMap != null && _vipSzItemMap.Count > 0)
            {
                TotalSzSummaryPanel.Visibility = Visibility.Visible;
                TotalMoneySummaryPanel.Visibility = Visibility.Visible;
            }

            // Example: 5 ordinary pieces and 2 unpack pieces show as "5(2)"; with no unpack rows
            // the brackets are left out.
            ModifyTotalCount.Text = MathCalculateUtil.ToString(productCount, "0.##");
            if (weightProductCount != 0)
            {
                ModifyTotalCount.Text += $"({MathCalculateUtil.ToString(weightProductCount, "0.##")})";
            }

            ModifyTotalProductWeight.Text = MathCalculateUtil.ToString(productWeight, "0.##");
            // Money totals are shown with exactly two decimals, the form that
            // ButtonCashier_OnClick parses back.
            ModifyTotalProductMoney.Text = productMoney.RoundAsStringWithDecimalExactly(2);
            ModifyTotalBasketMoney1.Text = basketMoney.RoundAsStringWithDecimalExactly(2);
            ModifyTotalBasketMoney2.Text = backBasketMoney.RoundAsStringWithDecimalExactly(2);
            ModifyTotalSzMoney.Text = szMoney.RoundAsStringWithDecimalExactly(2);
            ModifyTotalExtraMoney.Text = extraMoney.RoundAsStringWithDecimalExactly(2);

            // The grand total is the sum of the five money parts: products, basket money,
            // back-basket money from Ty rows, Sz money and extra money.
            ModifyTotalMoney.Text = (szMoney + basketMoney + backBasketMoney + productMoney + extraMoney)
                .RoundAsStringWithDecimalExactly(2);
        }

        /// <summary>
        /// Switches between the read-only and edit panels. The edit rows are always cleared, and
        /// the summary control's buttons are shown only in read-only mode.
        /// </summary>
        private void ResetModify(Boolean isModify)
        {
            _observedModifiableSaleProducts.Clear();
            NormalDockPanel.Visibility = isModify ? Visibility.Collapsed : Visibility.Visible;
            ModifyDockPanel.Visibility = isModify ? Visibility.Visible : Visibility.Collapsed;
            SaleSummaryControl.ShowHideButtons(!isModify);
        }

        /// <summary>
        /// Cancelling discards all edits by leaving edit mode; the shown sale is untouched.
        /// </summary>
        private void ButtonQX_OnClick(object sender, RoutedEventArgs e)
        {
            ResetModify(false);
        }

        /// <summary>
        /// Validates a money row: the text must be non-empty and TotalMoney above zero. On failure
        /// it shows msg1 or msg2, focuses TextBox 0 of row i and returns false. i must be the row's
        /// index in ModifyProductListBox.Items; a focus error is only logged.
        /// </summary>
        private Boolean CheckZc(ModifiableSaleProduct modifiableSaleProduct, int i,
            String msg1, String msg2)
        {
            if (String.IsNullOrWhiteSpace(modifiableSaleProduct.TotalMoneyAsString))
            {
                new MessageWindow(msg1, false, false, _ownerWindow, MessageType.Info).ShowDialog(false, true, 0d);
                try
                {
                    var children =
                        ControlHelper.GetChildObjects<TextBox>(ModifyProductListBox.ItemContainerGenerator
                            .ContainerFromItem(ModifyProductListBox.Items[i]));

                    children[0].Focus();
                }
                catch (Exception exception)
                {
                    App.log.Error(exception.StackTrace);
                    App.log.Error(exception.Message);
                }
                return false;
            }

            if (modifiableSaleProduct.TotalMoney <= 0)
            {
                new MessageWindow(msg2, false, false, _ownerWindow, MessageType.Info).ShowDialog(false, true, 0d);

                try
                {
                    var children =
                        ControlHelper.GetChildObjects<TextBox>(ModifyProductListBox.ItemContainerGenerator
                            .ContainerFromItem(ModifyProductListBox.Items[i]));

                    children[0].Focus();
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
        /// Same pattern as CheckZc for the count: non-empty text and ProductCount above zero, with
        /// TextBox 0 of row i focused on failure.
        /// </summary>
        private Boolean CheckProductCount(ModifiableSaleProduct modifiableSaleProduct, int i,
            String msg1, String msg2)
        {
            if (String.IsNullOrWhiteSpace(modifiableSaleProduct.ProductCountAsString))
            {
                new MessageWindow(msg1, false, false, _ownerWindow, MessageType.Info).ShowDialog(false, true, 0d);
                try
                {
                    var children =
                        ControlHelper.GetChildObjects<TextBox>(ModifyProductListBox.ItemContainerGenerator
                            .ContainerFromItem(ModifyProductListBox.Items[i]));

                    children[0].Focus();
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
                new MessageWindow(msg2, false, false, _ownerWindow, MessageType.Info).ShowDialog(false, true, 0d);

                try
                {
                    var children =
                        ControlHelper.GetChildObjects<TextBox>(ModifyProductListBox.ItemContainerGenerator
                            .ContainerFromItem(ModifyProductListBox.Items[i]));

                    children[0].Focus();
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
        /// Same pattern for the weight, with fixed messages; textBoxIndex picks which TextBox of
        /// the row gets focus, 1 or 2 as chosen by the caller.
        /// </summary>
        private Boolean CheckProductWeight(ModifiableSaleProduct modifiableSaleProduct, int i, int textBoxIndex)
        {
            if (String.IsNullOrWhiteSpace(modifiableSaleProduct.ProductWeightAsString))
            {
                new MessageWindow("请填写过称重量！", false, false, _ownerWindow, MessageType.Info).ShowDialog(false, true, 0d);
                try
                {
                    var children = ControlHelper.GetChildObjects<TextBox>(ModifyProductListBox.ItemContainerGenerator
                        .ContainerFromItem(ModifyProductListBox.Items[i]));

                    children[textBoxIndex].Focus();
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
                new MessageWindow("商品过称重量不能为0！", false, false, _ownerWindow, MessageType.Info).ShowDialog(false, true, 0d);
                try
                {
                    var children = ControlHelper.GetChildObjects<TextBox>(ModifyProductListBox.ItemContainerGenerator
                        .ContainerFromItem(ModifyProductListBox.Items[i]));

                    children[textBoxIndex].Focus();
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
        /// Validates the edit rows, stops if nothing changed, builds the modified sale and opens
        /// the cashier window with it. Only the Sale permission is checked here.
        /// </summary>
        private void ButtonCashier_OnClick(object sender, RoutedEventArgs e)
        {
            if (!PermissionEnum.Check(PermissionEnum.Sale, _ownerWindow, true))
            {
                return;
            }

            if (_observedModifiableSaleProducts.Count == 0)
            {
                new MessageWindow("无商品！", false, false, _ownerWindow, MessageType.Info).ShowDialog(false, true, 0d);
                return;
            }

            // Index of the current row in ModifyProductListBox.Items, used to focus the failing
            // TextBox. Every path that reaches the next row increments it exactly once, so it
            // stays equal to the row's position.
            var xh = 0;

            // szSize and basketSize count the same source items the XG handler turned into rows,
            // so the row-count comparison below lines up.
            var szSize = _selectedObservedSale.SzList == null ? 0 : _selectedObservedSale.SzList.Count;

            var basketSize = 0;

            if (_selectedObservedSale.BasketItemList != null)
            {
                foreach (var basketItem in _selectedObservedSale.BasketItemList)
                {
                    if (basketItem.ProductId == null)
                    {
                        basketSize++;
                    }
                }
            }

            // modifiedFlag is true when the edit differs from the loaded sale. The edit list
            // was built from ProductList, SzList and the basket items without a ProductId, so a
            // different row count already means rows were added or removed. Example: 3 products, 1
            // expense and 1 returned-crate item give 5 rows; deleting a product leaves 4 and marks
            // a change.
            var modifiedFlag = _observedModifiableSaleProducts.Count !=
                                    _selectedObservedSale.ProductList.Count + szSize + basketSize;

            // Rows are checked in display order and the first failing check returns with focus on
            // that row. Change detection only runs while modifiedFlag is still false, so once a
            // change is found the remaining rows are only validated.
            foreach (var modifiableSaleProduct in _observedModifiableSaleProducts)
            {
                // A Sz row changes when its money differs from the stored RealMoney, with null
                // read as 0. Sz rows added through DealSzType already change the row count.
                if (modifiableSaleProduct.SaleProduct.IsSz)
                {
                    if (!CheckZc(modifiableSaleProduct, xh, "请填写支出！", "支出不能为0！"))
                    {
                        return;
                    }

                    if (!modifiedFlag)
                    {
                        if (modifiableSaleProduct.TotalMoney != modifiableSaleProduct.SaleProduct.RealMoney.GetValueOrDefault())
                        {
                            modifiedFlag = true;
                        }
                    }

                    xh++;
                }
                else if (modifiableSaleProduct.SaleProduct.IsTy)
                {
                    // Ty rows need a count above zero and a non-empty price in TextBox 3. Their
                    // stored ProductCount is the negated value set by the XG handler, so the
                    // comparison is between like values.
                    if (!CheckProductCount(modifiableSaleProduct, xh, "请填写来筐数量！", "来筐数量不能为0！"))
                    {
                        return;
                    }

                    if (!modifiedFlag)
                    {
                        if (modifiableSaleProduct.ProductCount != modifiableSaleProduct.SaleProduct.ProductCount.GetValueOrDefault())
                        {
                            modifiedFlag = true;
                        }
                    }

                    if (String.IsNullOrWhiteSpace(modifiableSaleProduct.ProductPriceAsString))
                    {
                        new MessageWindow("请填写来筐价格！", false, false, _ownerWindow, MessageType.Info).ShowDialog(false, true, 0d);
                        try
                        {
                            var children =
                                ControlHelper.GetChildObjects<TextBox>(ModifyProductListBox.ItemContainerGenerator
                                    .ContainerFromItem(ModifyProductListBox.Items[xh]));

                            children[3].Focus();
                        }
                        catch (Exception exception)
                        {
                            App.log.Error(exception.StackTrace);
                            App.log.Error(exception.Message);
                        }
                        return;
                    }

                    if (!modifiedFlag)
                    {
                        if (modifiableSaleProduct.ProductPrice != modifiableSaleProduct.SaleProduct.ProductPrice.GetValueOrDefault())
                        {
                            modifiedFlag = true;
                        }
                    }

                    xh++;
                }
                else
                {
                    // xiao and zheng cannot both be true: unpack rows with UnpackMode 22 take a
                    // count, those with 21 take a weight, and unpack rows with any other mode,
                    // like non-unpack rows, go through the ordinary checks.
                    var showWeightInput = modifiableSaleProduct.ShowWeightInput;
                    var supplyByWeight = modifiableSaleProduct.Product.IsSupplyByWeight ?? false;
                    Boolean xiao = modifiableSaleProduct.SaleProduct.IsUnpack &&
                                   modifiableSaleProduct.SaleProduct.UnpackMode == 22 &&
                                   modifiableSaleProduct.SaleProduct.UnpackMode != null;
                    Boolean zheng = modifiableSaleProduct.SaleProduct.IsUnpack &&
                                    modifiableSaleProduct.SaleProduct.UnpackMode == 21 &&
                                    modifiableSaleProduct.SaleProduct.UnpackMode != null;

                    // Turning a peel, basket or extra flag off with the RemoveButtons counts as a
                    // change even when every number is unchanged.
                    if (!modifiedFlag)
                    {
                        if ((modifiableSaleProduct.PeelFlag ? 1 : 0) != modifiableSaleProduct.SaleProduct.PeelFlag.GetValueOrDefault() ||
                            (modifiableSaleProduct.BasketFlag ? 1 : 0) != modifiableSaleProduct.SaleProduct.BasketFlag.GetValueOrDefault() ||
                            (modifiableSaleProduct.ExtraFlag ? 1 : 0) != modifiableSaleProduct.SaleProduct.ExtraFlag.GetValueOrDefault())
                        {
                            modifiedFlag = true;
                        }
                    }

                    // xiao rows check the count in TextBox 0, zheng rows check the weight in
                    // TextBox 2.
                    if (xiao)
                    {
                        if (!CheckProductCount(modifiableSaleProduct, xh, "请填写商品小包件数！", "商品小包件数不能为0！"))
                        {
                            return;
                        }
                    }
                    else if (zheng)
                    {
                        if (!CheckProductWeight(modifiableSaleProduct, xh, 2))
                        {
                            return;
                        }
                    }
                    else
                    {
                        // Products supplied by weight skip the count check; the weight is only
                        // checked when the row shows a weight input, in TextBox 1 with peel and
                        // TextBox 2 without.
                        if (!supplyByWeight)
                        {
                            if (!CheckProductCount(modifiableSaleProduct, xh, "请填写商品件数！", "商品件数不能为0！"))
                            {
                                return;
                            }
                        }

                        if (showWeightInput)
                        {
                            if (modifiableSaleProduct.PeelFlag)
                            {
                                if (!CheckProductWeight(modifiableSaleProduct, xh, 1))
                                {
                                    return;
                                }
                            }
                            else
                            {
                                if (!CheckProductWeight(modifiableSaleProduct, xh, 2))
                                {
                                    return;
                                }
                            }
                        }
                    }

                    // Every product row needs a price above zero, entered in TextBox 3.
                    if (String.IsNullOrWhiteSpace(modifiableSaleProduct.ProductPriceAsString))
                    {
                        new MessageWindow("请填写商品价格！", false, false, _ownerWindow, MessageType.Info).ShowDialog(false, true, 0d);
                        try
                        {
                            var children =
                                ControlHelper.GetChildObjects<TextBox>(ModifyProductListBox.ItemContainerGenerator
                                    .ContainerFromItem(ModifyProductListBox.Items[xh]));

                            children[3].Focus();
                        }
                        catch (Exception exception)
                        {
                            App.log.Error(exception.StackTrace);
                            App.log.Error(exception.Message);
                        }
                        return;
                    }

                    if (modifiableSaleProduct.ProductPrice <= 0)
                    {
                        new MessageWindow("商品价格不能为0！", false, false, _ownerWindow, MessageType.Info).ShowDialog(false, true, 0d);

                        try
                        {
                            var children =
                                ControlHelper.GetChildObjects<TextBox>(ModifyProductListBox.ItemContainerGenerator
                                    .ContainerFromItem(ModifyProductListBox.Items[xh]));

                            children[3].Focus();
                        }
                        catch (Exception exception)
                        {
                            App.log.Error(exception.StackTrace);
                            App.log.Error(exception.Message);
                        }
                        return;
                    }

                    // With peel on, the peel count (TextBox 7) and unit peel weight (TextBox 8)
                    // must be filled in and non-zero; these two are tested with == 0, not <= 0.
                    if (modifiableSaleProduct.PeelFlag)
                    {
                        if (String.IsNullOrWhiteSpace(modifiableSaleProduct.PeelCountAsString))
                        {
                            new MessageWindow("请填写去皮个数！", false, false, _ownerWindow, MessageType.Info).ShowDialog(false, true, 0d);
                            try
                            {
                                var children =
                                    ControlHelper.GetChildObjects<TextBox>(ModifyProductListBox.ItemContainerGenerator
                                        .ContainerFromItem(ModifyProductListBox.Items[xh]));
                                children[7].Focus();
                            }
                            catch (Exception exception)
                            {
                                App.log.Error(exception.StackTrace);
                                App.log.Error(exception.Message);
                            }
                            return;
                        }

                        if (modifiableSaleProduct.PeelCount == 0)
                        {
                            new MessageWindow("去皮个数不能为0！", false, false, _ownerWindow, MessageType.Info).ShowDialog(false, true, 0d);

                            try
                            {
                                var children =
                                    ControlHelper.GetChildObjects<TextBox>(ModifyProductListBox.ItemContainerGenerator
                                        .ContainerFromItem(ModifyProductListBox.Items[xh]));

                                children[7].Focus();
                            }
                            catch (Exception exception)
                            {
                                App.log.Error(exception.StackTrace);
                                App.log.Error(exception.Message);
                            }
                            return;
                        }

                        if (String.IsNullOrWhiteSpace(modifiableSaleProduct.UnitPeelWeightAsString))
                        {
                            new MessageWindow("请填写单个皮重！", false, false, _ownerWindow, MessageType.Info).ShowDialog(false, true, 0d);
                            try
                            {
                                var children =
                                    ControlHelper.GetChildObjects<TextBox>(ModifyProductListBox.ItemContainerGenerator
                                        .ContainerFromItem(ModifyProductListBox.Items[xh]));

                                children[8].Focus();
                            }
                            catch (Exception exception)
                            {
                                App.log.Error(exception.StackTrace);
                                App.log.Error(exception.Message);
                            }
                            return;
                        }

                        if (modifiableSaleProduct.UnitPeelWeight == 0)
                        {
                            new MessageWindow("单个皮重不能为0！", false, false, _ownerWindow, MessageType.Info).ShowDialog(false, true, 0d);
                            try
                            {
                                var children =
                                    ControlHelper.GetChildObjects<TextBox>(ModifyProductListBox.ItemContainerGenerator
                                        .ContainerFromItem(ModifyProductListBox.Items[xh]));

                                children[8].Focus();
                            }
                            catch (Exception exception)
                            {
                                App.log.Error(exception.StackTrace);
                                App.log.Error(exception.Message);
                            }
                            return;
                        }
                    }

                    // With basket on, the basket count (TextBox 9) must be filled in and non-zero,
                    // and the unit basket price (TextBox 10) only filled in.
                    if (modifiableSaleProduct.BasketFlag)
                    {
                        if (String.IsNullOrWhiteSpace(modifiableSaleProduct.BasketCountAsString))
                        {
                            new MessageWindow("请填写押筐个数！", false, false, _ownerWindow, MessageType.Info).ShowDialog(false, true, 0d);
                            try
                            {
                                var children =
                                    ControlHelper.GetChildObjects<TextBox>(ModifyProductListBox.ItemContainerGenerator
                                        .ContainerFromItem(ModifyProductListBox.Items[xh]));

                                children[9].Focus();
                            }
                            catch (Exception exception)
                            {
                                App.log.Error(exception.StackTrace);
                                App.log.Error(exception.Message);
                            }
                            return;
                        }

                        if (modifiableSaleProduct.BasketCount == 0)
                        {
                            new MessageWindow("押筐个数不能为0！", false, false, _ownerWindow, MessageType.Info).ShowDialog(false, true, 0d);
                            try
                            {
                                var children =
                                    ControlHelper.GetChildObjects<TextBox>(ModifyProductListBox.ItemContainerGenerator
                                        .ContainerFromItem(ModifyProductListBox.Items[xh]));

                                children[9].Focus();
                            }
                            catch (Exception exception)
                            {
                                App.log.Error(exception.StackTrace);
                                App.log.Error(exception.Message);
                            }
                            return;
                        }

                        if (String.IsNullOrWhiteSpace(modifiableSaleProduct.UnitBasketPriceAsString))
                        {
                            new MessageWindow("请填写押筐单价！", false, false, _ownerWindow, MessageType.Info).ShowDialog(false, true, 0d);
                            try
                            {
                                var children =
                                    ControlHelper.GetChildObjects<TextBox>(ModifyProductListBox.ItemContainerGenerator
                                        .ContainerFromItem(ModifyProductListBox.Items[xh]));

                                children[10].Focus();
                            }
                            catch (Exception exception)
                            {
                                App.log.Error(exception.StackTrace);
                                App.log.Error(exception.Message);
                            }
                            return;
                        }
                    }

                    // With extra on, the extra count (TextBox 5) must be filled in and non-zero
                    // and the extra price (TextBox 6) filled in; the label in the messages comes
                    // from SaleWindow.Current.GetExtraName().
                    if (modifiableSaleProduct.ExtraFlag)
                    {
                        if (String.IsNullOrWhiteSpace(modifiableSaleProduct.ExtraCountAsString))
                        {
                            new MessageWindow($"请填写{SaleWindow.Current.GetExtraName()}个数！", false, false, _ownerWindow, MessageType.Info)
                                .ShowDialog(false, true, 0d);
                            try
                            {
                                var children =
                                    ControlHelper.GetChildObjects<TextBox>(ModifyProductListBox.ItemContainerGenerator
                                        .ContainerFromItem(ModifyProductListBox.Items[xh]));

                                children[5].Focus();
                            }
                            catch (Exception exception)
                            {
                                App.log.Error(exception.StackTrace);
                                App.log.Error(exception.Message);
                            }
                            return;
                        }

                        if (modifiableSaleProduct.ExtraCount == 0)
                        {
                            new MessageWindow($"{SaleWindow.Current.GetExtraName()}个数不能为0！", false, false, _ownerWindow, MessageType.Info)
                                .ShowDialog(false, true, 0d);

                            try
                            {
                                var children =
                                    ControlHelper.GetChildObjects<TextBox>(ModifyProductListBox.ItemContainerGenerator
                                        .ContainerFromItem(ModifyProductListBox.Items[xh]));

                                children[5].Focus();
                            }
                            catch (Exception exception)
                            {
                                App.log.Error(exception.StackTrace);
                                App.log.Error(exception.Message);
                            }
                            return;
                        }

                        if (String.IsNullOrWhiteSpace(modifiableSaleProduct.ExtraPriceAsString))
                        {
                            new MessageWindow($"请填写{SaleWindow.Current.GetExtraName()}单价！", false, false, _ownerWindow, MessageType.Info)
                                .ShowDialog(false, true, 0d);
                            try
                            {
                                var children =
                                    ControlHelper.GetChildObjects<TextBox>(ModifyProductListBox.ItemContainerGenerator
                                        .ContainerFromItem(ModifyProductListBox.Items[xh]));

                                children[6].Focus();
                            }
                            catch (Exception exception)
                            {
                                App.log.Error(exception.StackTrace);
                                App.log.Error(exception.Message);
                            }
                            return;
                        }
                    }

                    // The entered weight must exceed the peel weight. Example: 10 peels of 0.5
                    // give 5, so a weight of 5 or less is refused and TextBox 1 gets focus.
                    if (modifiableSaleProduct.PeelFlag)
                    {
                        if (modifiableSaleProduct.PeelWeight >= modifiableSaleProduct.ProductWeight)
                        {
                            new MessageWindow("商品毛重必须大于皮重！", false, false, _ownerWindow, MessageType.Info).ShowDialog(false, true, 0d);
                            try
                            {
                                var children =
                                    ControlHelper.GetChildObjects<TextBox>(ModifyProductListBox.ItemContainerGenerator
                                        .ContainerFromItem(ModifyProductListBox.Items[xh]));
                                children[1].Focus();
                            }
                            catch (Exception exception)
                            {
                                App.log.Error(exception.StackTrace);
                                App.log.Error(exception.Message);
                            }
                            return;
                        }
                    }

                    // Incremented before change detection because the continue statements below
                    // would otherwise skip it.
                    xh++;

                    // A product changes if the price differs. Otherwise xiao rows compare
                    // UnpackCount with ProductCount, zheng rows compare UnpackCount with
                    // ProductWeight, and ordinary rows compare count and stored weight with
                    // NetWeight, then peel, extra and basket details only for flags that are on.
                    if (!modifiedFlag)
                    {
                        if (modifiableSaleProduct.SaleProduct.ProductPrice != modifiableSaleProduct.ProductPrice)
                        {
                            modifiedFlag = true;
                        }
                        else
                        {
                            if (xiao)
                            {
                                if (modifiableSaleProduct.SaleProduct.UnpackCount.GetValueOrDefault() != modifiableSaleProduct.ProductCount)
                                {
                                    modifiedFlag = true;
                                }
                            }
                            else if (zheng)
                            {
                                if (modifiableSaleProduct.SaleProduct.UnpackCount.GetValueOrDefault() != modifiableSaleProduct.ProductWeight)
                                {
                                    modifiedFlag = true;
                                }
                            }
                            else
                            {
                                if (modifiableSaleProduct.SaleProduct.ProductCount.GetValueOrDefault() == modifiableSaleProduct.ProductCount &&
                                    modifiableSaleProduct.SaleProduct.ProductWeight.GetValueOrDefault() == modifiableSaleProduct.NetWeight)
                                {
                                    if (modifiableSaleProduct.PeelFlag)
                                    {
                                        if (modifiableSaleProduct.PeelCount !=
                                            modifiableSaleProduct.SaleProduct.PeelCount.GetValueOrDefault() ||
                                            modifiableSaleProduct.UnitPeelWeight !=
                                            modifiableSaleProduct.SaleProduct.UnitPeelWeight.GetValueOrDefault())
                                        {
                                            modifiedFlag = true;
                                            // continue only moves to the next row; modifiedFlag is
                                            // already true, so later rows are still validated but
                                            // no longer compared.
                                            continue;
                                        }
                                    }

                                    if (modifiableSaleProduct.ExtraFlag)
                                    {
                                        if (modifiableSaleProduct.ExtraCount !=
                                            modifiableSaleProduct.SaleProduct.ExtraCount.GetValueOrDefault() ||
                                            modifiableSaleProduct.ExtraPrice !=
                                            modifiableSaleProduct.SaleProduct.ExtraPrice.GetValueOrDefault())
                                        {
                                            modifiedFlag = true;
                                            continue;
                                        }
                                    }

                                    if (modifiableSaleProduct.BasketFlag)
                                    {
                                        if (modifiableSaleProduct.BasketCount !=
                                            modifiableSaleProduct.SaleProduct.BasketCount.GetValueOrDefault() ||
                                            modifiableSaleProduct.UnitBasketPrice !=
                                            modifiableSaleProduct.SaleProduct.UnitBasketPrice.GetValueOrDefault())
                                        {
                                            modifiedFlag = true;
                                            continue;
                                        }
                                    }
                                }
                                else
                                {
                                    modifiedFlag = true;
                                }
                            }
                        }
                    }
                }
            }

            // Nothing differs from the loaded sale, so no cashier window is opened.
            if (!modifiedFlag)
            {
                new MessageWindow("销售信息无修改！", false, false, _ownerWindow, MessageType.Info).ShowDialog(false, true, 0d);
                return;
            }

            // The totals are parsed back from the edit panel's texts, which ResetModifyTotalInfo
            // filled with two decimals, rather than summed again from the rows.
            var productMoney = Convert.ToDecimal(ModifyTotalProductMoney.Text);

            // Basket money here is product basket money plus back-basket money from the Ty rows.
            var basketMoney = Convert.ToDecimal(ModifyTotalBasketMoney1.Text) +
                              Convert.ToDecimal(ModifyTotalBasketMoney2.Text);

            var productBasketCount = 0;

            var backBasketCount = 0;

            var productExtraCount = 0;

            decimal productBasketMoney = 0;

            decimal backBasketMoneyCount = 0;

            Decimal szMoney = Convert.ToDecimal(ModifyTotalSzMoney.Text);

            Decimal extraMoney = Convert.ToDecimal(ModifyTotalExtraMoney.Text);

            Decimal totalMoney = Convert.ToDecimal(ModifyTotalMoney.Text);

            // A total above 9999999.99 is refused before anything is sent.
            if (totalMoney > 9999999.99M)
            {
                new MessageWindow("金额过大  请分步操作！", false, false, _ownerWindow,
                    MessageType.Info).ShowDialog(false, true, 0d);
                return;
            }

            // VipCode "0000" marks a sale without a VIP account; only other sales fetch the
            // account.
            Boolean isVip = _selectedObservedSale.VipCode != "0000";

            Vip vip = null;

            if (isVip)
            {
                // Synchronous GET on the UI thread. A non-"1" code returns without any message
                // shown here. If the server's record has VipCode "0000", vip stays null and the
                // save goes on.
                var vipResult = ByHttpClient.Get<Vip>("/tenant/vips/" + _selectedObservedSale.VipId);

                if (vipResult.Code == "1")
                {
                    if (vipResult.Data.VipCode != "0000")
                    {
                        vip = vipResult.Data;
                        // Each payment made in mode YE or SZ is added back to the fetched balance,
                        // rounded to 2 decimals, e.g. balance 100 with a 30 YE payment gives 130.
                        foreach (var pay in _selectedObservedSale.PayList)
                        {
                            if (pay.PayMode == PayModeEnum.YE.Code || pay.PayMode == PayModeEnum.SZ.Code)
                            {
                                vip.AccountBalance =
                                    MathCalculateUtil.Round((vip.AccountBalance ?? 0M) + (pay.Money ?? 0M), 2);
                            }
                        }
                    }
                }
                else
                {
                    return;
                }
            }

            // Built from scratch; lists start empty and SaleMoney is overwritten after the loop.
            var modifiedSale = new Sale
            {
                SaleMoney = 0M,
                ProductList = new List<SaleProduct>(),
                SzList = new List<VipSzItem>(),
                BasketItemList = new List<BasketItem>()
            };

            foreach (var modifiableSaleProduct in _observedModifiableSaleProducts)
            {
                SaleProduct currentSaleProduct = modifiableSaleProduct.SaleProduct;

                if (currentSaleProduct.IsSz)
                {
                    modifiedSale.SzList.Add(new VipSzItem
                    {
                        SzTypeId = currentSaleProduct.ProductId,
                        SzTypeCode = currentSaleProduct.ProductCode,
                        SzTypeName = currentSaleProduct.ProductName,
                        SzMoney = modifiableSaleProduct.TotalMoney
                    });
                }
                else if (currentSaleProduct.IsTy)
                {
                    // Ty rows become basket items with the count floored and negated again, e.g.
                    // 2.7 becomes -2; these counts and moneys add to the back-basket totals.
                    var basketItem = new BasketItem
                    {
                        BasketCount = -Convert.ToInt32(Math.Floor(modifiableSaleProduct.ProductCount)),
                        UnitBasketPrice = modifiableSaleProduct.ProductPrice,
                        BasketMoney = modifiableSaleProduct.TotalMoney
                    };

                    modifiedSale.BasketItemList.Add(basketItem);

                    backBasketCount += basketItem.BasketCount ?? 0;

                    backBasketMoneyCount += modifiableSaleProduct.TotalMoney;
                }
                else
                {
                    Product currentProduct = modifiableSaleProduct.Product;
                    // Unpack rows take name, package, spec, code and UnpackMode from the looked-up
                    // Product, while the original row's UnpackMode decides whether UnpackCount is
                    // the count (22) or the weight (21).
                    if (modifiableSaleProduct.SaleProduct.IsUnpack)
                    {
                        var unpackSaleProduct = new SaleProduct
                        {
                            ProductId = currentProduct.Id,
                            ProductName = currentProduct.ProductName,
                            ProductPrice = modifiableSaleProduct.ProductPrice,
                            ProductPackageName = currentProduct.ProductPackageName,
                            ProductSpec = currentProduct.ProductSpec,
                            UnpackFlag = 1,
                            UnpackMode = currentProduct.UnpackMode,
                            ProductCode = currentProduct.ProductCode,
                            SaleMoney = modifiableSaleProduct.TotalMoney
                        };

                        if (modifiableSaleProduct.SaleProduct.UnpackMode == 22 &&
                            modifiableSaleProduct.SaleProduct.UnpackMode != null)
                        {
                            unpackSaleProduct.UnpackCount = modifiableSaleProduct.ProductCount;
                        }
                        else if (modifiableSaleProduct.SaleProduct.UnpackMode == 21 &&
                                 modifiableSaleProduct.SaleProduct.UnpackMode != null)
                        {
                            unpackSaleProduct.UnpackCount = modifiableSaleProduct.ProductWeight;
                        }

                        modifiedSale.ProductList.Add(unpackSaleProduct);
                    }
                    else
                    {
                        // Ordinary rows store NetWeight as ProductWeight and keep the original
                        // SaleMode; peel, basket and extra fields are filled only for flags that
                        // are on, and only basket and extra counts add to the sale-level totals.
                        var saleProduct = new SaleProduct
                        {
                            ProductId = currentProduct.Id,
                            ProductCount = modifiableSaleProduct.ProductCount,
                            ProductPrice = modifiableSaleProduct.ProductPrice,
                            ProductWeight = modifiableSaleProduct.NetWeight,
                            ProductName = currentProduct.ProductName,
                            ProductCode = currentProduct.ProductCode,
                            ProductSpec = currentProduct.ProductSpec,
                            ProductPackageName = currentProduct.ProductPackageName,
                            SaleMode = modifiableSaleProduct.SaleProduct.SaleMode,
                            PeelFlag = modifiableSaleProduct.PeelFlag ? 1 : 0,
                            BasketFlag = modifiableSaleProduct.BasketFlag ? 1 : 0,
                            ExtraFlag = modifiableSaleProduct.ExtraFlag ? 1 : 0,
                            SaleMoney = modifiableSaleProduct.TotalMoney
                        };

                        if (saleProduct.BasketFlag == 1)
                        {
                            saleProduct.BasketCount = modifiableSaleProduct.BasketCount;
                            saleProduct.UnitBasketPrice = modifiableSaleProduct.UnitBasketPrice;
                            saleProduct.BasketMoney = modifiableSaleProduct.BasketMoney;

                            productBasketCount += modifiableSaleProduct.BasketCount;
                            productBasketMoney += modifiableSaleProduct.BasketMoney;
                        }

                        if (saleProduct.PeelFlag == 1)
                        {
                            saleProduct.PeelCount = modifiableSaleProduct.PeelCount;
                            saleProduct.UnitPeelWeight = modifiableSaleProduct.UnitPeelWeight;
                            saleProduct.PeelWeight = modifiableSaleProduct.PeelWeight;
                        }

                        if (saleProduct.ExtraFlag == 1)
                        {
                            saleProduct.ExtraCount = modifiableSaleProduct.ExtraCount;
                            saleProduct.ExtraPrice = modifiableSaleProduct.ExtraPrice;
                            saleProduct.ExtraMoney = modifiableSaleProduct.ExtraMoney;

                            productExtraCount += modifiableSaleProduct.ExtraCount;
                        }

                        modifiedSale.ProductList.Add(saleProduct);
                    }
                }
            }

            // Sale-level totals: the basket total count is product basket count plus back-basket
            // count, which is usually negative, so e.g. 5 and -2 give 3.
            modifiedSale.SaleMoney = productMoney;
            modifiedSale.BasketTotalMoney = basketMoney;
            modifiedSale.BasketTotalCount = productBasketCount + backBasketCount;

            modifiedSale.ProductBasketCount = productBasketCount;
            modifiedSale.ProductBasketMoney = productBasketMoney;
            modifiedSale.BackBasketCount = backBasketCount;
            modifiedSale.BackBasketMoney = backBasketMoneyCount;

            modifiedSale.SzTotalMoney = szMoney;

            modifiedSale.ExtraTotalCount = productExtraCount;
            modifiedSale.ExtraTotalMoney = extraMoney;

            // Id, SaleCode, RecordedTime and Description come from the loaded sale; the edit never
            // changes them.
            modifiedSale.Id = _selectedObservedSale.Id;
            modifiedSale.SaleCode = _selectedObservedSale.SaleCode;
            modifiedSale.RecordedTime = _selectedObservedSale.RecordedTime;
            modifiedSale.Description = _selectedObservedSale.Description;

            // Opened non-modally with this page, so this handler returns while the cashier window
            // is still open.
            new ModifySaleCashierWindow(_ownerWindow, this, modifiedSale, vip).Show();
        }

        /// <summary>
        /// Applies an outcome to the page. The flags are tested in order isZf, isFresh, isReset and
        /// the first true one wins; each leaves edit mode. With all false, a null result returns
        /// without leaving edit mode.
        /// </summary>
        public void UpdateSale(Sale modifiedResultSale, Boolean isZf, Boolean isFresh, Boolean isReset)
        {
            _ownerWindow.Activate();

            if (isZf)
            {
                ResetModify(false);

                _outInterface.RemoveCurrentAndReload();

                return;
            }

            if (isFresh)
            {
                ResetModify(false);

                _outInterface.ReloadEntity();

                return;
            }

            if (isReset)
            {
                ResetModify(false);

                return;
            }

            if (modifiedResultSale == null)
            {
                return;
            }

            ResetModify(false);

            // Maps the original rows by ProductId, the first row winning for a duplicate id; the
            // result's rows get their display fields from here.
            var saleProductMap = new Dictionary<String, SaleProduct>(_selectedObservedSale.ProductList.Count);

            foreach (SaleProduct saleProduct in _selectedObservedSale.ProductList)
            {
                if (!saleProductMap.ContainsKey(saleProduct.ProductId))
                {
                    saleProductMap.Add(saleProduct.ProductId, saleProduct);
                }
            }

            foreach (SaleProduct saleProduct in modifiedResultSale.ProductList)
            {
                // Each result row must have a ProductId present in the original sale; the indexer
                // throws KeyNotFoundException otherwise.
                var sp = saleProductMap[saleProduct.ProductId];

                saleProduct.ProductName = sp.ProductName;
                saleProduct.ProductCode = sp.ProductCode;
                saleProduct.ProductSpec = sp.ProductSpec;
                saleProduct.ProductPackageName = sp.ProductPackageName;
            }

            // VIP data and the creation time come from the loaded sale; the employee comes from
            // TenantInfoCache.
            modifiedResultSale.VipId = _selectedObservedSale.VipId;
            modifiedResultSale.CreatedTime = _selectedObservedSale.CreatedTime;
            modifiedResultSale.VipCode = _selectedObservedSale.VipCode;
            modifiedResultSale.VipName = _selectedObservedSale.VipName;
            modifiedResultSale.VipMobilePhone = _selectedObservedSale.VipMobilePhone;
            modifiedResultSale.EmployeeCode = TenantInfoCache.Employee.EmployeeCode;
            modifiedResultSale.EmployeeName = TenantInfoCache.Employee.EmployeeName;

            // Rebuilds the read-only list in the order products, Sz items, basket items; a product
            // with no SaleMoney gets it from CalculateSaleMoney first.
            _observedSaleProducts.Clear();
            foreach (var saleProduct in modifiedResultSale.ProductList)
            {
                if (saleProduct.SaleMoney == null)
                {
                    saleProduct.CalculateSaleMoney();
                }

                _observedSaleProducts.Add(saleProduct);
            }

            if (modifiedResultSale.SzList != null && modifiedResultSale.SzList.Count > 0)
            {
                foreach (var vipSzItem in modifiedResultSale.SzList)
                {
                    _observedSaleProducts.Add(new SaleProduct
                    {
                        IsProduct = false,
                        IsSz = true,
                        ProductId = vipSzItem.SzTypeId,
                        ProductCode = vipSzItem.SzTypeCode,
                        ProductName = vipSzItem.SzTypeName,
                        SaleMoney = vipSzItem.SzMoney,
                        RealMoney = vipSzItem.SzMoney
                    });
                }
            }

            // Every basket item of the result gets a Ty row here, without the ProductId filter
            // that InitSale applies.
            if (modifiedResultSale.BasketItemList != null && modifiedResultSale.BasketItemList.Count > 0)
            {
                foreach (var basketItem in modifiedResultSale.BasketItemList)
                {
                    _observedSaleProducts.Add(new SaleProduct
                    {
                        IsProduct = false,
                        IsTy = true,
                        ProductName = "来筐",
                        ProductCount = basketItem.BasketCount,
                        ProductPrice = basketItem.UnitBasketPrice,
                        SaleMoney = basketItem.BasketMoney,
                        RealMoney = basketItem.BasketMoney
                    });
                }
            }

            // The result becomes the shown sale; the summary control's Sale passes through null
            // before the new sale, so it receives two assignments rather than one.
            _selectedObservedSale = modifiedResultSale;
            SaleSummaryControl.Sale = null;
            SaleSummaryControl.Sale = _selectedObservedSale;
            _outInterface.EntityUpdated(_selectedObservedSale);
        }

        /// <summary>
        /// Opens the Sz type picker non-modally and hands it this page through InitSaleOrderPage.
        /// </summary>
        private void ButtonZC_OnClick(object sender, RoutedEventArgs e)
        {
            var vipSzTypeWindow = new VipSzTypeWindow(_ownerWindow);
            vipSzTypeWindow.InitSaleOrderPage(this);
            vipSzTypeWindow.Show();
        }

        /// <summary>
        /// Adds an Sz row for a picked type; a type already in the map is ignored, so each SzTypeId
        /// appears once among added rows.
        /// </summary>
        public void DealSzType(WrapperSzType wrapperSzType)
        {
            if (_vipSzItemMap.ContainsKey(wrapperSzType.SzType.Id))
            {
                return;
            }

            var vipSzItem = new VipSzItem
            {
                SzTypeId = wrapperSzType.SzType.Id,
                SzTypeCode = wrapperSzType.SzType.SzTypeCode,
                SzTypeName = wrapperSzType.SzType.SzTypeName
            };

            // RealMoney is prefilled only when DefaultFlag is 1 and DefaultMoney is non-zero, e.g.
            // flag 1 with 20 gives 20, while flag 1 with 0, or flag 0, gives null.
            _observedModifiableSaleProducts.Add(new ModifiableSaleProduct(
                new SaleProduct
                {
                    IsProduct = false,
                    IsSz = true,
                    ProductId = vipSzItem.SzTypeId,
                    ProductCode = vipSzItem.SzTypeCode,
                    ProductName = vipSzItem.SzTypeName,
                    SaleMoney = null,
                    RealMoney = (wrapperSzType.SzType.DefaultFlag ?? 0) == 1
                        ? (wrapperSzType.SzType.DefaultMoney ?? 0) != 0 ? wrapperSzType.SzType.DefaultMoney : null
                        : null,
                }, null, true, true));

            _vipSzItemMap.Add(vipSzItem.SzTypeId, vipSzItem);

            ResetModifyTotalInfo();
        }

        /// <summary>
        /// The button's Tag holds the row it belongs to. The buttons named RemoveButton1, 2 and 3
        /// turn off peel, basket or extra on that row instead of removing it.
        /// </summary>
        private void DeleteProduct_Click(object sender, RoutedEventArgs e)
        {
            var button = (ByButton) sender;

            var modifiableSaleProduct = (ModifiableSaleProduct) button.Tag;

            if (button.Name == "RemoveButton2")
            {
                modifiableSaleProduct.BasketFlag = false;
                ResetModifyTotalInfo();
                return;
            }

            if (button.Name == "RemoveButton1")
            {
                modifiableSaleProduct.PeelFlag = false;
                ResetModifyTotalInfo();
                return;
            }

            if (button.Name == "RemoveButton3")
            {
                modifiableSaleProduct.ExtraFlag = false;
                ResetModifyTotalInfo();
                return;
            }

            // Sz rows leave both the map and the list, so the same type can be added again through
            // DealSzType.
            if (modifiableSaleProduct.SaleProduct.IsSz)
            {
                if (_vipSzItemMap.ContainsKey(modifiableSaleProduct.SaleProduct.ProductId))
                {
                    _vipSzItemMap.Remove(modifiableSaleProduct.SaleProduct.ProductId);
                }

                if (_observedModifiableSaleProducts.Contains(modifiableSaleProduct))
                {
                    _observedModifiableSaleProducts.Remove(modifiableSaleProduct);
                    ResetModifyTotalInfo();
                }
            }
            else if (modifiableSaleProduct.SaleProduct.IsTy)
            {
                if (_observedModifiableSaleProducts.Contains(modifiableSaleProduct))
                {
                    _observedModifiableSaleProducts.Remove(modifiableSaleProduct);
                    ResetModifyTotalInfo();
                }
            }
            else
            {
                // The last remaining product row cannot be removed here; the message shown refers
                // the user to the Zf action instead.
                Int32 productCount = 0;
                foreach (var saleModifyProduct in _observedModifiableSaleProducts)
                {
                    if (saleModifyProduct.SaleProduct.IsProduct)
                    {
                        productCount++;
                    }
                }

                if (productCount <= 1)
                {
                    new MessageWindow("删除销售商品  请走作废操作", false, false, _ownerWindow, MessageType.Info).ShowDialog(false, true, 0d);
                    return;
                }

                if (_observedModifiableSaleProducts.Contains(modifiableSaleProduct))
                {
                    _observedModifiableSaleProducts.Remove(modifiableSaleProduct);

                    // After removal the looked-up Product is adjusted: CurrentUnpackCount is set
                    // to 0 for unpack rows, otherwise SelectedCount becomes the negative of the
                    // original count, e.g. -3 for 3 pieces.
                    if (modifiableSaleProduct.SaleProduct.IsUnpack)
                    {
                        modifiableSaleProduct.Product.CurrentUnpackCount = 0;
                    }
                    else
                    {
                        modifiableSaleProduct.Product.SelectedCount = -(modifiableSaleProduct.SaleProduct.ProductCount ?? 0);
                    }

                    ResetModifyTotalInfo();
                }
            }
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
        }

        /// <summary>
        /// CanExecute is left at its default false and the event is marked handled, so the bound
        /// command stays disabled and the query goes no further.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Moves focus between the edit rows' TextBoxes with Enter, Tab, Up and Down, and swallows
        /// Space. A row's TextBoxes are found by index; from the validation code, 0 is the count, 1
        /// and 2 the weight with and without peel, 3 the price, 5 and 6 extra, 7 and 8 peel, 9 and
        /// 10 basket, and Sz rows use 4.
        /// </summary>
        private void TextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Space is swallowed in every edit TextBox.
                if (e.Key == Key.Space)
                {
                    e.Handled = true;
                    return;
                }

                var mzTextBox = (TextBox) sender;

                // Enter and Tab are read through Keyboard.IsKeyDown, not e.Key, and move forward
                // inside the row, then to the next row.
                if (Keyboard.IsKeyDown(Key.Enter) || Keyboard.IsKeyDown(Key.Tab))
                {
                    e.Handled = true;

                    if (!(mzTextBox.Tag is ModifiableSaleProduct modifiableSaleProduct))
                    {
                        return;
                    }

                    // A Tag that is not in the list gives -1, and the Items lookup then throws;
                    // the catch at the end only logs it.
                    var i = _observedModifiableSaleProducts.IndexOf(modifiableSaleProduct);

                    var children =
                        ControlHelper.GetChildObjects<TextBox>(ModifyProductListBox.ItemContainerGenerator
                            .ContainerFromItem(ModifyProductListBox.Items[i]));

                    // From the count, focus goes to whichever weight box is visible, else the
                    // price.
                    if (children[0] == mzTextBox)
                    {
                        if (children[1].IsVisible)
                        {
                            children[1].Focus();
                        }
                        else if (children[2].IsVisible)
                        {
                            children[2].Focus();
                        }
                        else
                        {
                            children[3].Focus();
                        }

                        return;
                    }

                    if (children[1] == mzTextBox || children[2] == mzTextBox)
                    {
                        children[3].Focus();
                        return;
                    }

                    // From the price, focus goes to the first visible of extra count, peel count
                    // and basket count; with none visible it falls through to the next row.
                    if (children[3] == mzTextBox)
                    {
                        if (children[5].IsVisible)
                        {
                            children[5].Focus();
                            return;
                        }

                        if (children[7].IsVisible)
                        {
                            children[7].Focus();
                            return;
                        }

                        if (children[9].IsVisible)
                        {
                            children[9].Focus();
                            return;
                        }
                    }

                    if (children[5] == mzTextBox)
                    {
                        children[6].Focus();
                        return;
                    }

                    // From the extra price, focus goes to the peel or basket count if visible,
                    // else to the next row.
                    if (children[6] == mzTextBox)
                    {
                        if (children[7].IsVisible)
                        {
                            children[7].Focus();
                            return;
                        }

                        if (children[9].IsVisible)
                        {
                            children[9].Focus();
                            return;
                        }
                    }

                    if (children[7] == mzTextBox)
                    {
                        children[8].Focus();
                        return;
                    }

                    // The unit peel weight goes to the basket count only if visible; the basket
                    // price and the Sz box 4 always fall through to the next row.
                    if (children[8] == mzTextBox && children[9].IsVisible)
                    {
                        children[9].Focus();
                        return;
                    }

                    if (children[9] == mzTextBox)
                    {
                        children[10].Focus();
                        return;
                    }

                    // The next row wraps to row 0 after the last one.
                    if (i != _observedModifiableSaleProducts.Count - 1)
                    {
                        i++;
                    }
                    else
                    {
                        i = 0;
                    }

                    var children1 =
                        ControlHelper.GetChildObjects<TextBox>(ModifyProductListBox.ItemContainerGenerator
                            .ContainerFromItem(ModifyProductListBox.Items[i]));

                    // Sz rows receive focus in box 4, Ty rows in box 0, and product rows in the
                    // first visible of count and the two weight boxes.
                    if (_observedModifiableSaleProducts[i].SaleProduct.IsSz)
                    {
                        children1[4].Focus();
                    }
                    else if (_observedModifiableSaleProducts[i].SaleProduct.IsTy)
                    {
                        children1[0].Focus();
                    }
                    else
                    {
                        if (children1[0].IsVisible)
                        {
                            children1[0].Focus();
                        }
                        else if (children1[1].IsVisible)
                        {
                            children1[1].Focus();
                        }
                        else if (children1[2].IsVisible)
                        {
                            children1[2].Focus();
                        }
                    }
                }
                else if (Keyboard.IsKeyDown(Key.Up))
                {
                    // Up moves to the box above inside the row; from boxes 0 to 4 it goes to the
                    // previous row, remembering the column in current (box 4 counts as column 3).
                    e.Handled = true;

                    if (!(mzTextBox.Tag is ModifiableSaleProduct modifiableSaleProduct))
                    {
                        return;
                    }

                    var i = _observedModifiableSaleProducts.IndexOf(modifiableSaleProduct);

                    var children =
                        ControlHelper.GetChildObjects<TextBox>(ModifyProductListBox.ItemContainerGenerator
                            .ContainerFromItem(ModifyProductListBox.Items[i]));

                    int current = 0;

                    if (children[0] == mzTextBox)
                    {
                        current = 0;
                    }
                    else if (children[1] == mzTextBox)
                    {
                        current = 1;
                    }
                    else if (children[2] == mzTextBox)
                    {
                        current = 2;
                    }
                    else if (children[3] == mzTextBox)
                    {
                        current = 3;
                    }
                    else if (children[4] == mzTextBox)
                    {
                        current = 3;
                    }
                    else if (children[5] == mzTextBox)
                    {
                        // Boxes 5, 7 and 9 sit under the count and 6, 8 and 10 under the price or
                        // weight, so Up steps back through these pairs and returns.
                        children[0].Focus();
                        return;
                    }
                    else if (children[6] == mzTextBox)
                    {
                        children[3].Focus();
                        return;
                    }
                    else if (children[7] == mzTextBox)
                    {
                        if (children[5].IsVisible)
                        {
                            children[5].Focus();
                        }
                        else
                        {
                            children[0].Focus();
                        }

                        return;
                    }
                    else if (children[8] == mzTextBox)
                    {
                        if (children[6].IsVisible)
                        {
                            children[6].Focus();
                        }
                        else
                        {
                            children[3].Focus();
                        }

                        return;
                    }
                    else if (children[9] == mzTextBox)
                    {
                        if (children[7].IsVisible)
                        {
                            children[7].Focus();
                        }
                        else if (children[5].IsVisible)
                        {
                            children[5].Focus();
                        }
                        else
                        {
                            children[0].Focus();
                        }

                        return;
                    }
                    else if (children[10] == mzTextBox)
                    {
                        if (children[8].IsVisible)
                        {
                            children[8].Focus();
                        }
                        else if (children[6].IsVisible)
                        {
                            children[6].Focus();
                        }
                        else
                        {
                            children[3].Focus();
                        }

                        return;
                    }

                    // With a single row, Up from the first line does nothing; from row 0 it wraps
                    // to the last row.
                    Int32 sizeCount = _observedModifiableSaleProducts.Count;

                    if (sizeCount == 1)
                    {
                        return;
                    }

                    if (i == 0)
                    {
                        i = sizeCount - 1;
                    }
                    else
                    {
                        i--;
                    }

                    var children1 =
                        ControlHelper.GetChildObjects<TextBox>(ModifyProductListBox.ItemContainerGenerator
                            .ContainerFromItem(ModifyProductListBox.Items[i]));

                    // In the previous row, Sz rows get box 4 and Ty rows box 0; product rows get
                    // the lowest visible box of the same column.
                    if (_observedModifiableSaleProducts[i].SaleProduct.IsSz)
                    {
                        children1[4].Focus();
                    }
                    else if (_observedModifiableSaleProducts[i].SaleProduct.IsTy)
                    {
                        children1[0].Focus();
                    }
                    else
                    {
                        //产品
                        if (current == 0)
                        {
                            // Column 0 takes the lowest visible box below the count: basket count,
                            // then peel count, extra count, count, and finally weight box 2.
                            if (children1[9].IsVisible)
                            {
                                children1[9].Focus();
                            }
                            else if (children1[7].IsVisible)
                            {
                                children1[7].Focus();
                            }
                            else if (children1[5].IsVisible)
                            {
                                children1[5].Focus();
                            }
                            else if (children1[0].IsVisible)
                            {
                                children1[0].Focus();
                            }
                            else if (children1[2].IsVisible)
                            {
                                children1[2].Focus();
                            }
                        }
                        else if (current == 1 || current == 2)
                        {
                            // The weight columns prefer unit peel weight, then extra price, then
                            // the weight boxes, falling back to the price.
                            if (children1[8].IsVisible)
                            {
                                children1[8].Focus();
                            }
                            else if (children1[6].IsVisible)
                            {
                                children1[6].Focus();
                            }
                            else if (children1[2].IsVisible)
                            {
                                children1[2].Focus();
                            }
                            else if (children1[1].IsVisible)
                            {
                                children1[1].Focus();
                            }
                            else
                            {
                                children1[3].Focus();
                            }
                        }
                        else if (current == 3)
                        {
                            // The price column prefers basket price, then unit peel weight, then
                            // extra price, then the price itself.
                            if (children1[10].IsVisible)
                            {
                                children1[10].Focus();
                            }
                            else if (children1[8].IsVisible)
                            {
                                children1[8].Focus();
                            }
                            else if (children1[6].IsVisible)
                            {
                                children1[6].Focus();
                            }
                            else if (children1[3].IsVisible)
                            {
                                children1[3].Focus();
                            }
                        }
                    }
                }
                else if (Keyboard.IsKeyDown(Key.Down))
                {
                    // Down moves to the next visible box below inside the row; when none is left,
                    // current records the column and focus goes to the next row.
                    e.Handled = true;

                    if (mzTextBox.Tag is ModifiableSaleProduct modifiableSaleProduct)
                    {
                        var i = _observedModifiableSaleProducts.IndexOf(modifiableSaleProduct);

                        var children =
                            ControlHelper.GetChildObjects<TextBox>(ModifyProductListBox.ItemContainerGenerator
                                .ContainerFromItem(ModifyProductListBox.Items[i]));

                        // Example: on the count with only peel shown, Down goes to box 7, then box
                        // 9 if basket is shown, otherwise to the next row with current 7.
                        Int32 current = 0;
                        if (children[0] == mzTextBox)
                        {
                            if (children[5].IsVisible)
                            {
                                children[5].Focus();
                                return;
                            }

                            if (children[7].IsVisible)
                            {
                                children[7].Focus();
                                return;
                            }

                            if (children[9].IsVisible)
                            {
                                children[9].Focus();
                                return;
                            }

                            current = 0;
                        }
                        else if (children[1] == mzTextBox || children[2] == mzTextBox)
                        {
                            if (children[6].IsVisible)
                            {
                                children[6].Focus();
                                return;
                            }

                            if (children[8].IsVisible)
                            {
                                children[8].Focus();
                                return;
                            }

                            if (children[10].IsVisible)
                            {
                                children[10].Focus();
                                return;
                            }

                            current = children[1] == mzTextBox ? 1 : 2;
                        }
                        else if (children[3] == mzTextBox)
                        {
                            if (children[6].IsVisible)
                            {
                                children[6].Focus();
                                return;
                            }

                            if (children[8].IsVisible)
                            {
                                children[8].Focus();
                                return;
                            }

                            if (children[10].IsVisible)
                            {
                                children[10].Focus();
                                return;
                            }

                            current = 3;
                        }
                        else if (children[4] == mzTextBox)
                        {
                            // Box 4 of an Sz row has nothing below it, so it always moves to the
                            // next row.
                            current = 4;
                        }
                        else if (children[5] == mzTextBox)
                        {
                            if (children[7].IsVisible)
                            {
                                children[7].Focus();
                                return;
                            }

                            if (children[9].IsVisible)
                            {
                                children[9].Focus();
                                return;
                            }

                            current = 5;
                        }
                        else if (children[6] == mzTextBox)
                        {
                            if (children[8].IsVisible)
                            {
                                children[8].Focus();
                                return;
                            }

                            if (children[10].IsVisible)
                            {
                                children[10].Focus();
                                return;
                            }

                            current = 6;
                        }
                        else if (children[7] == mzTextBox)
                        {
                            if (children[9].IsVisible)
                            {
                                children[9].Focus();
                                return;
                            }

                            current = 7;
                        }
                        else if (children[8] == mzTextBox)
                        {
                            if (children[10].IsVisible)
                            {
                                children[10].Focus();
                                return;
                            }

                            current = 8;
                        }
                        else if (children[9] == mzTextBox)
                        {
                            current = 9;
                        }
                        else if (children[10] == mzTextBox)
                        {
                            current = 10;
                        }

                        // With a single row nothing happens; from the last row Down wraps to row
                        // 0.
                        Int32 sizeCount = _observedModifiableSaleProducts.Count;

                        if (sizeCount == 1)
                        {
                            return;
                        }

                        if (i == sizeCount - 1)
                        {
                            i = 0;
                        }
                        else
                        {
                            i++;
                        }

                        var children1 =
                            ControlHelper.GetChildObjects<TextBox>(ModifyProductListBox.ItemContainerGenerator
                                .ContainerFromItem(ModifyProductListBox.Items[i]));

                        // In the next row, Sz rows get box 4; Ty rows get box 0 for left-hand
                        // columns (0, 1, 2, 5, 7, 9) and the price box 3 for the others.
                        if (_observedModifiableSaleProducts[i].SaleProduct.IsSz)
                        {
                            children1[4].Focus();
                        }
                        else if (_observedModifiableSaleProducts[i].SaleProduct.IsTy)
                        {
                            if (current == 0 || current == 1 || current == 2 || current == 5 ||
                                current == 7 || current == 9)
                            {
                                children1[0].Focus();
                            }
                            else
                            {
                                children1[3].Focus();
                            }
                        }
                        else
                        {
                            // Product rows map columns 0, 5, 7 and 9 to the count first, columns
                            // 1, 2 and 6 to a weight box first, and columns 3, 4, 8 and 10 to the
                            // price.
                            if (current == 0 || current == 5 || current == 7 || current == 9)
                            {
                                if (children1[0].IsVisible)
                                {
                                    children1[0].Focus();
                                }
                                else if (children1[1].IsVisible)
                                {
                                    children1[1].Focus();
                                }
                                else if (children1[2].IsVisible)
                                {
                                    children1[2].Focus();
                                }
                            }
                            else if (current == 6 || current == 1 || current == 2)
                            {
                                if (children1[1].IsVisible)
                                {
                                    children1[1].Focus();
                                }
                                else if (children1[2].IsVisible)
                                {
                                    children1[2].Focus();
                                }
                                else if (children1[0].IsVisible)
                                {
                                    children1[0].Focus();
                                }
                            }
                            else if (current == 3 || current == 8 || current == 10 || current == 4)
                            {
                                children1[3].Focus();
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Any failure while navigating, such as a missing TextBox index in a row's
                // template, is only logged and focus stays where it was.
                App.log.Error(exception.Message);
                App.log.Error(exception.StackTrace);
            }
        }
    }
}
