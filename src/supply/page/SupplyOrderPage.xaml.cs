/*
 * Shows one purchase document and runs its void and edit flows against the server, reporting each
 * outcome to the hosting window through IOrderPageOutInterface. InitSupply fills the read-only
 * line list; the modify button checks the document, asks the server whether editing is allowed,
 * then copies the lines into editable rows and switches panels. Typing and deleting rows recompute
 * the totals and the amount due. Submit sends a PUT, merges the reply with fields kept from the
 * old document, leaves edit mode and reloads the page from the merged document. Two volatile flags
 * stop a second void or submit from starting while one is awaited.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using BririRia.app;
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.cache;
using BririRia.common.interface1;
using BririRia.common.utils;
using BririRia.confirm.window;
using BririRia.print.utils;
using BririRia.product.service;
using BririRia.result;
using BririRia.supply.model;
using BririRia.supply.service;

namespace BririRia.supply.page
{
    /// <summary>
    /// One purchase document (JH/JT) inside SupplyOrderWindow or SupplyOrderWindowMaximized: view,
    /// print, void, and modify the lines and the payment of a JH.
    /// </summary>
    public partial class SupplyOrderPage
    {
        /// <summary>
        /// The document on screen; every action reads its Id, DocumentType and lines, and a
        /// successful edit replaces it.
        /// </summary>
        private Supply _observedSupply;

        /// <summary>
        /// Bound to the read-only list; refilled only by InitSupply.
        /// </summary>
        private readonly ObservableCollection<SupplyProduct> _observedSupplyProducts =
            new ObservableCollection<SupplyProduct>();

        /// <summary>
        /// Bound to the edit list; filled when editing starts and cleared whenever edit mode is
        /// entered, left or the page is re-initialised.
        /// </summary>
        private readonly ObservableCollection<ModifiableSupplyProduct> _observedModifiableSupplyProducts =
            new ObservableCollection<ModifiableSupplyProduct>();

        /// <summary>
        /// Holds the amount due and the amount paid for the edit panel; ResetModifyTotalInfo keeps
        /// its Bcyf equal to the line total.
        /// </summary>
        private readonly ModifyPayModel _modifyPayModel = new ModifyPayModel();
        private readonly Window _ownerWindow;
        /// <summary>
        /// The host window's callbacks: void success, reload, update, edit-mode change and the
        /// print decision after an edit.
        /// </summary>
        private readonly IOrderPageOutInterface<Supply> _outInterface;

        /// <summary>
        /// Set while a void or a modification is in flight.
        /// </summary>
        private volatile bool _onZf;
        /// <summary>
        /// Set from the moment a submit passes validation until its finally block, so a second
        /// click while the PUT is awaited returns at once.
        /// </summary>
        private volatile bool _onSubmit;

        public SupplyOrderPage(Window ownerWindow, IOrderPageOutInterface<Supply> outInterface)
        {
            InitializeComponent();
            _ownerWindow = ownerWindow;
            _outInterface = outInterface;
            // The bindings are set once here; later code only changes the collections' contents,
            // never the sources.
            ProductListBox.ItemsSource = _observedSupplyProducts;
            ModifyProductListBox.ItemsSource = _observedModifiableSupplyProducts;
            PayPanel.DataContext = _modifyPayModel;
            // Only these four modes can be chosen for the payment of an edited document.
            PayModeComboBox.ItemsSource = new List<PayModeEnum> { PayModeEnum.XJ, PayModeEnum.WZF, PayModeEnum.ZFB, PayModeEnum.YLK };
        }

        public bool OnModifyMode()
        {
            // IsVisible is false while the page is not displayed, so this reports edit mode only
            // while the page is shown.
            return ModifyDockPanel.IsVisible;
        }

        /// <summary>
        /// A null document empties the page.
        /// </summary>
        public void InitSupply(Supply supply)
        {
            _observedSupply = supply;
            // The summary control receives the document even when it is null, so it is cleared
            // along with the lists.
            SupplySummaryControl.SupplyOrder = supply;
            _observedSupplyProducts.Clear();
            // Clearing the edit rows does not switch panels; callers that leave edit mode call
            // ResetModify themselves.
            _observedModifiableSupplyProducts.Clear();
            if (supply == null || supply.ProductList == null)
            {
                return;
            }
            foreach (var supplyProduct in supply.ProductList)
            {
                _observedSupplyProducts.Add(supplyProduct);
            }
        }

        private void SupplySummaryControl_OnPrintClick(object sender, RoutedEventArgs e)
        {
            if (_observedSupply == null)
            {
                return;
            }
            // The print gate gets the window so it can show its own message; nothing is printed
            // when it refuses.
            if (!PrintUtils.CanPrint(_ownerWindow))
            {
                return;
            }
            // The supplier's balance is read synchronously on the UI thread just before printing.
            PrintUtils.PrintSupply(_observedSupply, SupplierService.SelectAccountBalance(_observedSupply.SupplierId), false);
        }

        private void SupplySummaryControl_OnZFClick(object sender, RoutedEventArgs e)
        {
            if (_observedSupply == null)
            {
                return;
            }
            // Voiding needs the Zf permission; the check shows its own message when it is denied.
            if (!PermissionEnum.Check(PermissionEnum.Zf, _ownerWindow, true))
            {
                return;
            }
            // The wording depends on whether the document is a return (JT) or a purchase; the
            // reason typed in arrives in DoZf as desc.
            var confirmWithDescriptionWindow = new ConfirmWithDescriptionWindow(
                _observedSupply.DocumentType == "JT" ? "确认作废退货单据吗？" : "确认作废进货单据吗？", _ownerWindow);
            confirmWithDescriptionWindow.SubmitButtonClick += DoZf;
            confirmWithDescriptionWindow.ShowDialog();
        }

        /// <summary>
        /// DELETE /tenant/supplies. As on the other order pages, "sync.000001" with state 0 counts
        /// as voided and state 9 reloads the document.
        /// </summary>
        private async void DoZf(string desc)
        {
            var zfSuccess = false;
            var reloadEntity = false;
            // A second confirmation while a void is in flight is ignored.
            if (_onZf)
            {
                return;
            }
            try
            {
                _onZf = true;
                var postSupply = new PostSupply
                {
                    Id = _observedSupply.Id,
                    Description = desc.GetNullIfNullOrWhiteSpaceAndTrim()
                };
                LoadingWindow.Current.Show(_ownerWindow);
                var result = await Task.Run(() => ByHttpClient.Delete<Supply>("/tenant/supplies", postSupply));
                LoadingWindow.Current.Hide();
                if (result.Code == "1")
                {
                    new MessageWindow("作废成功！", false, false, _ownerWindow, MessageType.Success).ShowDialog(false, true);
                    zfSuccess = true;
                }
                else
                {
                    // Even when this branch marks the void as done or asks for a reload, the
                    // server's error message is still shown below.
                    if (result.Code == "sync.000001" && result.Others != null && result.Others.ContainsKey("state"))
                    {
                        try
                        {
                            // The state value is read through its string form; a value that does
                            // not convert is logged and both flags stay false, so nothing more
                            // happens.
                            var state = Convert.ToInt32(Convert.ToString(result.Others["state"]));
                            if (state == 0)
                            {
                                zfSuccess = true;
                            }
                            else if (state == 9)
                            {
                                reloadEntity = true;
                            }
                        }
                        catch (Exception exception)
                        {
                            App.log.Error(exception.Message);
                            App.log.Error(exception.StackTrace);
                        }
                    }
                    ByHttpClient.HandleErrorMessage(result, _ownerWindow);
                }
            }
            finally
            {
                // The host callbacks run only after the loading window is hidden, and _onZf is
                // cleared after them, so a void cannot start again while the host reacts.
                LoadingWindow.Current.Hide();
                if (zfSuccess)
                {
                    _outInterface.ZfSuccess(false);
                }
                else if (reloadEntity)
                {
                    _outInterface.ReloadEntity();
                }
                _onZf = false;
            }
        }

        /// <summary>
        /// A blocking GET built from the document type and id; it is always run through Task.Run so
        /// it does not block the UI thread.
        /// </summary>
        private Result<Dictionary<string, object>> CheckModify()
        {
            return ByHttpClient.Get<Dictionary<string, object>>(
                $"/tenant/docs/{_observedSupply.DocumentType}/{_observedSupply.Id}/check/9");
        }

        /// <summary>
        /// Only a JH whose lines all carry a product and a price can be modified, once the server
        /// allows it. Lines without a supply mode take it from the local product.
        /// </summary>
        private async void SupplySummaryControl_OnXGClick(object sender, RoutedEventArgs e)
        {
            // Any exception from the checks, the lookups or building the edit rows is logged and
            // the page stays as it was.
            try
            {
                if (_observedSupply == null)
                {
                    return;
                }
                if (_observedSupply.DocumentType == "JT")
                {
                    new MessageWindow("退货单不允许修改！", false, false, _ownerWindow, MessageType.Info).ShowDialog(false, true);
                    return;
                }
                // For example, a line with no ProductId or a null SupplyPrice stops editing before
                // any permission check or server call.
                if (_observedSupply.ProductList == null || _observedSupply.ProductList.Count == 0 ||
                    _observedSupply.ProductList.Exists(p => string.IsNullOrWhiteSpace(p.ProductId) || p.SupplyPrice == null))
                {
                    new MessageWindow("数据异常！", false, false, _ownerWindow, MessageType.Info).ShowDialog(false, true);
                    return;
                }
                if (!PermissionEnum.Check(PermissionEnum.OrderEdit, _ownerWindow, true))
                {
                    return;
                }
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
                finally
                {
                    // Hides the loading window even when CheckModify throws; the outer catch then
                    // logs the exception.
                    LoadingWindow.Current.Hide();
                }

                var productIds = _observedSupply.ProductList.ConvertAll(p => p.ProductId);
                // All product ids are looked up in one call; a null result is handled like a
                // product not found.
                var products = ProductService.SelectByIds(productIds);
                foreach (var supplyProduct in _observedSupply.ProductList)
                {
                    if (supplyProduct.SupplyMode != null)
                    {
                        continue;
                    }
                    var product = products == null ? null : products.Find(p => p.Id == supplyProduct.ProductId);
                    // Returning here leaves the page in view mode, but SupplyMode values already
                    // filled in on earlier lines stay on the document.
                    if (product == null)
                    {
                        new MessageWindow("请同步数据后重试！", false, false, _ownerWindow, MessageType.Info).ShowDialog(false, true);
                        return;
                    }
                    supplyProduct.SupplyMode = product.SupplyMode;
                }

                // Entering edit mode first clears any old edit rows, then one editable row is
                // built per document line.
                ResetModify(true);
                foreach (var supplyProduct in _observedSupply.ProductList)
                {
                    _observedModifiableSupplyProducts.Add(new ModifiableSupplyProduct(supplyProduct));
                }
                DescriptionTextBox.Text = _observedSupply.Description;
                // Totals are computed before the payment is set, so the amount due is already the
                // line total when FkjeAsString is assigned.
                ResetModifyTotalInfo();
                // The payment starts from what the document paid; the setter caps it at the total.
                _modifyPayModel.FkjeAsString = MathCalculateUtil.RoundAsStringWithDecimalExactly(_observedSupply.ActualPaidMoney.GetValueOrDefault(), 2);
            }
            catch (Exception exception)
            {
                App.log.Error(exception.Message);
                App.log.Error(exception.StackTrace);
            }
        }

        /// <summary>
        /// Either way the edit rows are dropped; the summary buttons show only outside edit mode.
        /// </summary>
        private void ResetModify(bool isModify)
        {
            _observedModifiableSupplyProducts.Clear();
            NormalDockPanel.Visibility = isModify ? Visibility.Collapsed : Visibility.Visible;
            ModifyDockPanel.Visibility = isModify ? Visibility.Visible : Visibility.Collapsed;
            SupplySummaryControl.ShowHideButtons(!isModify);
            _outInterface.IsOnModify(isModify);
        }

        /// <summary>
        /// Pieces count only on lines by package; a line by weight carries its weight in the count
        /// box. A new total resets the payment, as ModifyPayModel.Bcyf does.
        /// </summary>
        private void ResetModifyTotalInfo()
        {
            // Example: a package line with count 3 and weight 20 and a weight line with count 15
            // give a count of 3 and a weight of 35.
            decimal totalCount = 0;
            decimal totalWeight = 0;
            decimal totalMoney = 0;
            foreach (var line in _observedModifiableSupplyProducts)
            {
                if (line.SupplyProduct.IsSupplyByPackage.GetValueOrDefault())
                {
                    totalCount += line.ProductCount;
                    totalWeight += line.ProductWeight;
                }
                else
                {
                    totalWeight += line.ProductCount;
                }
                totalMoney += line.TotalMoney;
            }
            ModifyTotalCount.Text = MathCalculateUtil.ToString(totalCount, "0.##");
            ModifyTotalWeight.Text = MathCalculateUtil.ToString(totalWeight, "0.##");
            ModifyTotalMoney.Text = MathCalculateUtil.RoundAsStringWithDecimalExactly(totalMoney, 2);
            // Assigning only on change avoids resetting the payment when a keystroke leaves the
            // total the same.
            if (_modifyPayModel.Bcyf != totalMoney)
            {
                _modifyPayModel.Bcyf = totalMoney;
            }
        }

        private void Count_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs on every text change in a row, so the totals follow each keystroke.
            ResetModifyTotalInfo();
        }

        private void DeleteProduct_Click(object sender, RoutedEventArgs e)
        {
            // The row to drop is taken from the Tag of the clicked element; anything else is
            // ignored.
            var line = ((FrameworkElement)sender).Tag as ModifiableSupplyProduct;
            if (line == null)
            {
                return;
            }
            _observedModifiableSupplyProducts.Remove(line);
            ResetModifyTotalInfo();
        }

        private void ButtonQX_OnClick(object sender, RoutedEventArgs e)
        {
            // Cancelling only discards the edit rows; the document and the read-only list stay
            // unchanged.
            ResetModify(false);
        }

        /// <summary>
        /// PUT /tenant/supplies with the edited lines and payment. Every line needs a count above 0
        /// and a price.
        /// </summary>
        private async void ButtonSubmit_OnClick(object sender, RoutedEventArgs e)
        {
            // Validation stops at the first bad line, e.g. a count of 0 shows that product's
            // message and nothing is sent.
            if (_observedModifiableSupplyProducts.Count == 0)
            {
                new MessageWindow("无商品！", false, false, _ownerWindow, MessageType.Info).ShowDialog(false, true);
                return;
            }
            foreach (var line in _observedModifiableSupplyProducts)
            {
                string message = null;
                if (string.IsNullOrWhiteSpace(line.ProductCountAsString))
                {
                    message = "请填写" + line.SupplyProduct.ProductName + "的数量！";
                }
                else if (line.ProductCount <= 0)
                {
                    message = line.SupplyProduct.ProductName + "的数量不能为0！";
                }
                else if (string.IsNullOrWhiteSpace(line.ProductPriceAsString))
                {
                    message = "请填写" + line.SupplyProduct.ProductName + "的单价！";
                }
                if (message != null)
                {
                    new MessageWindow(message, false, false, _ownerWindow, MessageType.Info).ShowDialog(false, true);
                    return;
                }
            }
            // The flag is checked only after validation, so an invalid form never sets it.
            if (_onSubmit)
            {
                return;
            }
            _onSubmit = true;
            var isFresh = false;
            try
            {
                // The rows are copied so the request and FillSupply work on a fixed set of lines.
                var lines = new List<ModifiableSupplyProduct>(_observedModifiableSupplyProducts);
                var postSupply = PostSupply.FromLines(lines, _modifyPayModel, ((PayModeEnum)PayModeComboBox.SelectedItem).Code);
                postSupply.Id = _observedSupply.Id;
                postSupply.SupplierId = _observedSupply.SupplierId;
                postSupply.CarNo = _observedSupply.CarNo;
                // The supplier, car number and creation time come from the old document, not from
                // the edit panel.
                postSupply.CreatedTime = _observedSupply.CreatedTime;
                postSupply.Description = DescriptionTextBox.Text.GetNullIfNullOrWhiteSpaceAndTrim();

                LoadingWindow.Current.Show(_ownerWindow);
                var result = await Task.Run(() => ByHttpClient.Put<Supply>("/tenant/supplies", postSupply));
                LoadingWindow.Current.Hide();
                if (result.Code != "1")
                {
                    ByHttpClient.HandleErrorMessage(result, _ownerWindow);
                    // A sync.000000 reply sets isFresh, so the finally block leaves edit mode and
                    // asks the host to reload the document.
                    isFresh = result.Code == "sync.000000";
                    return;
                }

                // The reply may be empty or partial: id, code, recorded time and state come from
                // the reply when present and otherwise from the old document.
                var supply = result.Data ?? new Supply();
                supply.Id = supply.Id ?? _observedSupply.Id;
                supply.SupplyCode = supply.SupplyCode ?? _observedSupply.SupplyCode;
                supply.RecordedTime = supply.RecordedTime ?? _observedSupply.RecordedTime;
                supply.State = supply.State ?? _observedSupply.State;
                // Creation time and supplier details always come from the old document; the
                // employee is the one logged in now.
                supply.CreatedTime = _observedSupply.CreatedTime;
                supply.SupplierId = _observedSupply.SupplierId;
                supply.SupplierCode = _observedSupply.SupplierCode;
                supply.SupplierName = _observedSupply.SupplierName;
                supply.SupplierMobilePhone = _observedSupply.SupplierMobilePhone;
                supply.EmployeeCode = TenantInfoCache.Employee.EmployeeCode;
                supply.EmployeeName = TenantInfoCache.Employee.EmployeeName;
                postSupply.FillSupply(supply, lines);

                // Edit mode ends before InitSupply so the read-only list is refilled while the
                // normal panel is shown again.
                ResetModify(false);
                InitSupply(supply);
                // The host is told about the new document before it is asked whether to print.
                _outInterface.EntityUpdated(supply);
                if (_outInterface.IsPrint())
                {
                    // The balance in the reply is preferred; without it the supplier's balance is
                    // queried.
                    var accountBalance = result.Others != null && result.Others.ContainsKey("accountBalance")
                        ? Convert.ToDecimal(result.Others["accountBalance"])
                        : SupplierService.SelectAccountBalance(supply.SupplierId);
                    PrintUtils.PrintSupply(supply, accountBalance, true);
                }
                new MessageWindow("修改成功！", false, false, _ownerWindow, MessageType.Success).ShowDialog(false, true);
            }
            catch (Exception exception)
            {
                App.log.Error(exception.Message);
                App.log.Error(exception.StackTrace);
            }
            finally
            {
                LoadingWindow.Current.Hide();
                // Runs on every path, including returns and caught exceptions, so the loading
                // window is hidden and the next submit is allowed.
                _onSubmit = false;
                if (isFresh)
                {
                    ResetModify(false);
                    _outInterface.ReloadEntity();
                }
            }
        }
    }
}
