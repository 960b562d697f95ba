/*
 * Shows one basket document (押筐单 or 来筐单) and lets the user print it, void it, or edit its rows and
 * send the edit on to a cashier window. InitBasket fills the read-only list and the summary
 * control. The XG click checks the document and asks the server whether it may change, then copies
 * each row into an editable ModifiableBasketItem and switches panels through ResetModify. The
 * cashier click checks the edits, builds a new Basket and opens BasketCashierWindow.
 * ResetAfterModify takes the outcome back and either reloads through _outInterface or swaps in the
 * returned basket.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using BririRia.app;
using BririRia.basket.control;
using BririRia.basket.model;
using BririRia.basket.window;
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.cache;
using BririRia.common.interface1;
using BririRia.common.utils;
using BririRia.confirm.window;
using BririRia.customize;
using BririRia.pay.model;
using BririRia.print.utils;
using BririRia.result;
using BririRia.vip.model;
using BririRia.vip.service;
using Newtonsoft.Json;
using MessageBox = System.Windows.MessageBox;

namespace BririRia.basket.page {
    public partial class BasketOrderPage : Page {
        
        
        #region 字段和构造函数

        /// <summary>
        /// 可变的，不使用readonly修饰。订单单据（押筐单或来筐单），不为null时表示查看详情
        /// </summary>
        private Basket _observedBasket = null;

        /// <summary>
        /// Backs BasketItemListBox. InitBasket and ResetAfterModify refill it, numbering Index2
        /// from 1 in list order.
        /// </summary>
        private readonly ObservableCollection<BasketItem> _observedBasketItems =
                new ObservableCollection<BasketItem>();

        /// <summary>
        /// Backs ModifyProductListBox and is filled only by the XG click. Its order is the order of
        /// the list box Items, so an index found here is used directly to find that row's container
        /// when moving focus.
        /// </summary>
        private readonly ObservableCollection<ModifiableBasketItem> _observedModifiableBasketItems =
                new ObservableCollection<ModifiableBasketItem>();

        /// <summary>
        /// Set to true for TY and XTTY and to false for SY and XSSY. Any other type keeps the
        /// previous value. When true, it picks the 来筐 message texts and negates counts and money in
        /// the posted basket.
        /// </summary>
        private bool _isTy;
        private readonly Window _ownerWindow;
        private readonly IOrderPageOutInterface<Basket> _outInterface;
        /// <summary>
        /// Set while DoZf runs, so a second void request that arrives before the first finishes
        /// returns at once.
        /// </summary>
        private volatile bool _onZf = false;

        /// <summary>
        /// The item sources are bound once here. Both collections are readonly and only cleared and
        /// refilled, so the list boxes never need to be rebound.
        /// </summary>
        public BasketOrderPage(Window ownerWindow, IOrderPageOutInterface<Basket> outInterface) {
            InitializeComponent();
            _ownerWindow = ownerWindow;
            _outInterface = outInterface;
            BasketItemListBox.ItemsSource = _observedBasketItems;
            ModifyProductListBox.ItemsSource = _observedModifiableBasketItems;
        }

        #endregion

        /// <summary>
        /// Reports whether the edit panel is shown. ResetModify toggles that panel's Visibility,
        /// and WPF's IsVisible is also false while the page itself is not displayed.
        /// </summary>
        public bool OnModifyMode() {
            return this.ModifyDockPanel.IsVisible;
        }

        /// <summary>
        /// The summary control and both lists are reset first, so passing null leaves an empty page
        /// with no observed basket.
        /// </summary>
        public void InitBasket(Basket basket) {
            _observedBasket = basket;
            BasketSummaryControl.Basket = basket;
            _observedBasketItems.Clear();
            _observedModifiableBasketItems.Clear();
            
            if (basket==null) {
                return;
            }
            // Document types other than these four leave _isTy and the count label as they were.
            if (_observedBasket.DocumentType == "SY" ||
                   _observedBasket.DocumentType == "XSSY") {
                _isTy = false;
            }
            else if (_observedBasket.DocumentType == "TY" ||
                     _observedBasket.DocumentType == "XTTY") {
                _isTy = true;
                ModifyBasketCountTextBlock.Text = "来筐:";
            }

            // For three items, Index2 becomes 1, 2 and 3. The items are added to the view as they
            // are numbered.
            var i = 1;
            foreach (var basketItem in _observedBasket.BasketItemList) {
                basketItem.Index2 = i;
                i++;
                _observedBasketItems.Add(basketItem);
            }
        }

        /// <summary>
        /// Needs a loaded basket and PrintUtils.CanPrint. The VIP account balance is looked up on
        /// the calling thread, and the result is passed to the print.
        /// </summary>
        private void BasketSummaryControl_OnPrintClick(object sender, RoutedEventArgs e) {
            if (_observedBasket == null) {
                return;
            }
            if (!PrintUtils.CanPrint(_ownerWindow)) {
                return;
            }

            PrintUtils.PrintBasket(_observedBasket, VipService.SelectAccountBalance(_observedBasket.VipId), false);
        }

        /// <summary>
        /// The confirm window is modal. Its SubmitButtonClick callback hands the typed description
        /// to DoZf, which runs the void request.
        /// </summary>
        private void BasketSummaryControl_OnZFClick(object sender, RoutedEventArgs e) {
            if (_observedBasket == null) {
                return;
            }
            var confirmWithDescriptionWindow
                    = new ConfirmWithDescriptionWindow("确认作废该单据吗？", _ownerWindow);
            confirmWithDescriptionWindow.SubmitButtonClick += (desc) => {
                DoZf(desc);
            };
            confirmWithDescriptionWindow.ShowDialog();
        }

        /// <summary>
        /// Sends a delete for the current basket and maps the reply to one of three outcomes for
        /// _outInterface: ZfSuccess, ReloadEntity, or nothing. The finally block hides the loading
        /// window and clears _onZf even when the request throws.
        /// </summary>
        private async void DoZf(string desc) {
            bool onSucc = false;
            bool isFreshZt = false;
            if (_onZf) {
                return;
            }
            try {
                _onZf = true;
                // Only the Id and the trimmed description are sent. A blank description becomes
                // null.
                PostBasket postBasket = new PostBasket();
                postBasket.Id = _observedBasket.Id;
                postBasket.Description = StringUtils.GetNullIfNullOrWhiteSpaceAndTrim(desc);
                LoadingWindow.Current.Show(_ownerWindow);
                // The HTTP delete runs on a worker thread, so the UI thread can keep drawing the
                // loading window while it waits.
                Result<Basket> result =
                        await Task.Run(() => ByHttpClient.Delete<Basket>("/tenant/baskets", postBasket, null, true));
                LoadingWindow.Current.Hide();
               
                // A Code of "1" is treated as success. The success message is shown before
                // ZfSuccess runs in the finally block.
                if (result.Code == "1") {
                    var messageWindow = new MessageWindow(
                            "作废成功！", false,
                            false,
                            _ownerWindow, MessageType.Success);
                    messageWindow.ShowDialog(false);
                    onSucc = true;
                }
                else {
                    
                     // For the "sync.000001" code, Others["state"] is read through
                     // Convert.ToString and then Convert.ToInt32. State 0 counts as success. State
                     // 9 asks for a reload. Any other value, or a conversion error (which is
                     // logged), leads to neither.
                     if ("sync.000001" == result.Code
                         && result.Others != null 
                         && result.Others.ContainsKey("state")) {
                        var obj = result.Others["state"];
                                
                        try {
                            int state = Convert.ToInt32(Convert.ToString(obj));
                            if (state == 0) {
                                //处理中
                                onSucc = true;
                            }

                            else if (state == 9) {
                                isFreshZt = true;
                            }
                        }
                        catch (Exception e) {
                            App.log.Error(e.Message);
                            App.log.Error(e.StackTrace);
                        }
                    }
                    // Runs for every non-"1" code, including the state 0 and 9 cases, so the user
                    // still sees the server message.
                    ByHttpClient.HandleErrorMessage(result, _ownerWindow, false);
                }
            }
            finally {
                // Hides the loading window again in case the await threw before the earlier Hide.
                // onSucc takes priority over isFreshZt.
                LoadingWindow.Current.Hide();
                if (onSucc) {
                    _outInterface.ZfSuccess(false);
                }
                else if (isFreshZt) {
                    _outInterface.ReloadEntity();
                }
                _onZf = false;
            }
        }

        /// <summary>
        /// Cancel leaves edit mode and drops all unsaved row edits.
        /// </summary>
        private void ButtonQX_OnClick(object sender, RoutedEventArgs e) {
            ResetModify(false);
        }
        
       
       /// <summary>
       /// Returns false for a null list or for any item that lacks UnitBasketPrice or BasketCount.
       /// An empty list passes. For example, items with price 2 and count 3, then price 2 and no
       /// count, give false at the second item.
       /// </summary>
       private bool IsBasketItemValidBeforeModify(List<BasketItem> basketItems) {
           if (basketItems == null) {
               return false;
           }
           foreach (BasketItem basketItem in basketItems) {
                if (!basketItem.UnitBasketPrice.HasValue) {
                        return false;
                }
                if (!basketItem.BasketCount.HasValue) {
                      return false;
                }
                
           }
           return true;
       }

        /// <summary>
        /// Entering edit mode needs, in order: a loaded basket; a type other than XSSY or XTTY;
        /// complete rows, a VipId and a CreatedTime; and a "1" reply from CheckCanModify. Only
        /// after all of these are the rows copied into the editable list.
        /// </summary>
        private async void BasketSummaryControl_OnXGClick(object sender, RoutedEventArgs e) {
            try {
                if (_observedBasket != null) {
                    if (_observedBasket.DocumentType == "XSSY") {
                        //销售来筐单
                        MessageWindow messageWindow = new MessageWindow("该单据关联销售单据，此处不能修改！", false, false, _ownerWindow, MessageType.Info);
                        messageWindow.ShowDialog(false);
                        return;
                    }

                    if (_observedBasket.DocumentType == "XTTY") {
                        //销售退押筐单
                        MessageWindow messageWindow = new MessageWindow("该单据关联退货单据，此处不能修改！", false, false, _ownerWindow, MessageType.Info);
                        messageWindow.ShowDialog(false);
                        return;
                    }
                    // Any row without a price or count, a blank VipId, or a missing CreatedTime
                    // shows the same 数据异常 message and stays in view mode.
                    if (!IsBasketItemValidBeforeModify(_observedBasket.BasketItemList)
                        || string.IsNullOrWhiteSpace(_observedBasket.VipId)
                        || !_observedBasket.CreatedTime.HasValue) {
                        MessageWindow messageWindow = new MessageWindow("数据异常！", false, false, _ownerWindow, MessageType.Info);
                        messageWindow.ShowDialog(false);
                        return;
                    }
                    try {
                        LoadingWindow.Current.Show(_ownerWindow);
                        // The server check runs off the UI thread. A non-"1" code shows the server
                        // message. An exception is only logged, and the page stays in view mode.
                        var result = await Task.Run(() => CheckCanModify());
                        LoadingWindow.Current.Hide();
                        if (result.Code != "1") {
                            ByHttpClient.HandleErrorMessage(result, _ownerWindow, false);
                            return;
                        }
                    }
                    catch (Exception exception) {
                        App.log.Error(exception.Message);
                        App.log.Error(exception.StackTrace);
                        return;
                    }
                    finally {
                        LoadingWindow.Current.Hide();
                    }
                  
                   

                    // ResetModify(true) must run before the loop, because it clears
                    // _observedModifiableBasketItems. Adding rows first would leave the list
                    // empty.
                    DescriptionTextBox.Text = _observedBasket.Description;
                    var basketItems = _observedBasket.BasketItemList;
                    ResetModify(true);
                    foreach (var basketItem in basketItems) {
                        _observedModifiableBasketItems.Add(new ModifiableBasketItem(basketItem));
                    }

                    // Fills the edit totals once now. After that, Count_TextChanged keeps them
                    // current.
                    ResetModifyTotalInfo();
                }
            }
            catch (Exception exception) {
                App.log.Error(exception.Message);
                App.log.Error(exception.StackTrace);
            }
        }

        /// <summary>
        /// Always clears the editable rows. true shows the edit panel and hides the summary
        /// buttons. false does the reverse.
        /// </summary>
        private void ResetModify(bool isModify) {
            
            _observedModifiableBasketItems.Clear();
            NormalDockPanel.Visibility = isModify ? Visibility.Collapsed : Visibility.Visible;
            ModifyDockPanel.Visibility = isModify ? Visibility.Visible : Visibility.Collapsed;
            BasketSummaryControl.ShowHideButtons(!isModify);
            
        }

        /// <summary>
        /// Builds the check URL from DocumentType and Id. It is called through Task.Run from the XG
        /// click, so it runs off the UI thread.
        /// </summary>
        private Result<Dictionary<string, Object>> CheckCanModify() {
            return ByHttpClient.Get<Dictionary<string, Object>>
                    ($"/tenant/docs/{_observedBasket.DocumentType}/{_observedBasket.Id}/check/9",
                     null, true);
        }

        /// <summary>
        /// Sums every row's Count and TotalMoney. For example, rows with count 2 and money 10.50
        /// and count 3 and money 4.25 give a count of 5 and money of 14.75. These are formatted
        /// with "0.##" and with two decimals.
        /// </summary>
        private void ResetModifyTotalInfo() {
            Decimal totalCount = 0;
            Decimal totalMoney = 0;
            foreach (var modifiableBasketItem in _observedModifiableBasketItems) {
                totalCount += modifiableBasketItem.Count;
                totalMoney += modifiableBasketItem.TotalMoney;
            }

            ModifyTotalCount.Text = MathCalculateUtil.ToString(totalCount, "0.##");
            ModifyTotalMoney.Text = MathCalculateUtil.RoundAsStringWithDecimalExactly(totalMoney, 2);
        }

        /// <summary>
        /// Checks run in this order: the sale permission, at least one row, a count and price in
        /// every row, a real change, the money limit, and then the VIP balance for non-"0000"
        /// customers. Only then is the posted basket built and the cashier window opened.
        /// </summary>
        private void ButtonCashier_OnClick(object sender, RoutedEventArgs e) {
            if (!PermissionEnum.Check(PermissionEnum.Sale, _ownerWindow, true)) {
                return;
            }

            if (_observedModifiableBasketItems.Count == 0) {
                //无押筐，提醒
                MessageWindow messageWindow =
                        new MessageWindow("无押筐！", false, false, _ownerWindow, MessageType.Info);
                messageWindow.ShowDialog();
                return;
            }

            //检查用户输入;来判断 押筐信息是否无修改，种类不同或有种类的数量或单价不同
            int i = 0;
            // flg starts true when the number of rows differs from the original, so the per-row
            // comparison below is skipped.
            bool flg = !(_observedModifiableBasketItems.Count == _observedBasket.BasketItemList.Count);
            foreach (var modifiableBasketItem in _observedModifiableBasketItems) {
                // The first row that fails a check shows its message, moves focus to that row's
                // box, and ends the method.
                if (!CheckCount(modifiableBasketItem, i, _isTy ? "请填写来筐个数！" : "请填写押筐个数！",
                                _isTy ? "来筐个数不能为0！" : "押筐个数不能为0！")) {
                    return;
                }

                if (!CheckPrice(modifiableBasketItem, i)) {
                    return;
                }

                // i is advanced only after both checks, so it always matches the row being checked
                // for the focus lookup.
                i++;

                // A row counts as changed if its price or count differs from the original, or if
                // the original value is missing.
                if (!flg) {
                    if (modifiableBasketItem.BasketItem.UnitBasketPrice != modifiableBasketItem.Price
                        || !modifiableBasketItem.BasketItem.UnitBasketPrice.HasValue) {
                        flg = true;
                    }
                    else if (modifiableBasketItem.BasketItem.BasketCount != modifiableBasketItem.Count
                             || !modifiableBasketItem.BasketItem.BasketCount.HasValue) {
                        flg = true;
                    }
                }
            }

            //押筐信息是否无修改
            if (flg == false) {
                // The trimmed text is compared with the stored description, with null replaced by
                // "" on _observedBasket itself. For example, a stored null and text of "  " both
                // give "", so the 无修改 message appears.
                var itemDescText = DescriptionTextBox.Text.Trim();
                if (_observedBasket.Description == null) {
                    _observedBasket.Description = "";
                }

                if (itemDescText == _observedBasket.Description) {
                    MessageWindow messageWindow =
                            new MessageWindow(_isTy ? "来筐信息无修改！" : "押筐信息无修改！",
                                              false, false, _ownerWindow, MessageType.Info);
                    messageWindow.ShowDialog();
                    return;
                }
            }
            //看总押筐金额是否过大
            Decimal totalMoneyM = Convert.ToDecimal(ModifyTotalMoney.Text);
            if (totalMoneyM > 9999999.99m) {
                MessageWindow messageWindow =
                        new MessageWindow("金额过大  请分步操作！",
                                          false, false, _ownerWindow, MessageType.Info);
                messageWindow.ShowDialog();
                return;
            }
            //是否是散户
            bool isNotSh = _observedBasket.VipCode != "0000";
            Vip vip = null;
            if (isNotSh) {
                //如果非散户,重新查询账户余额  看账户余额是否够押筐

                Result<Vip> result = ByHttpClient.Get<Vip>(string.Concat("/tenant/vips/",_observedBasket.VipId), null,
                                                           true);
                if (result.Code == "1") {
                    // If the server now reports "0000" for this VipId, vip stays null even though
                    // the document's code differed.
                    if (result.Data.VipCode == "0000") {
                        //散户
                    }
                    else {
                        //非散户
                        vip = result.Data;
                        //将之前单据的预存与充值加在一起
                        if (_observedBasket.PayList != null) {
                            // YE and SZ payments already on this document are added back to the
                            // fetched balance and rounded to two places. For example, a balance of
                            // 100, YE 20 and SZ 5 gives 125.
                            foreach (var pay in _observedBasket.PayList) {
                                if (pay.PayMode == PayModeEnum.YE.Code
                                    || pay.PayMode == PayModeEnum.SZ.Code) {
                                    vip.AccountBalance = MathCalculateUtil.Round(
                                        vip.AccountBalance.GetValueOrDefault() +
                                        pay.Money.GetValueOrDefault(), 2);
                                }
                            }
                        }
                    }
                }
                else {
                    //获取会员余额失败
                    return;
                }
            }
            // Id, DocumentType, BasketCode and RecordedTime come from the shown document. The
            // money and rows come from the edits, and the sign is negated for TY documents.
            Basket postBasket = new Basket() {
                    Id = _observedBasket.Id,
                    DocumentType = _observedBasket.DocumentType,
                    BasketItemList = new List<BasketItem>(),
                    TotalMoney = _isTy ? -totalMoneyM : totalMoneyM,
                    Description = StringUtils.GetNullIfNullOrWhiteSpaceAndTrim(DescriptionTextBox.Text),
                    BasketCode = _observedBasket.BasketCode,
                    RecordedTime = _observedBasket.RecordedTime,
            };

            int totalCountM = 0;
            foreach (var modifiableBasketItem in _observedModifiableBasketItems) {
                //创建押筐单用到的坎筐物品集合
                var basketItem = modifiableBasketItem.BasketItem;
                // For a TY document, a row with count 3 and money 6 is posted as BasketCount -3
                // and BasketMoney -6. The unit price keeps its sign.
                BasketItem pbBasketItem = new BasketItem() {
                        ProductId = basketItem.ProductId,
                        BasketCount = _isTy ? -modifiableBasketItem.Count : modifiableBasketItem.Count,
                        UnitBasketPrice = modifiableBasketItem.Price,
                        BasketMoney = _isTy ? -modifiableBasketItem.TotalMoney : modifiableBasketItem.TotalMoney
                };
                totalCountM += modifiableBasketItem.Count;
                postBasket.BasketItemList.Add(pbBasketItem);
            }

            // The total count is built from the same rows as the items, with the same sign rule.
            // Three rows of 1 each give -3 for TY and 3 otherwise.
            postBasket.TotalCount = _isTy ? -totalCountM : totalCountM;
            // The window is opened without a modal dialog, so this method returns while the
            // cashier step is still open.
            new BasketCashierWindow(_ownerWindow, this, postBasket, vip, true, null).Show();
        }

       
        /// <summary>
        /// 检查输入的数量
        /// </summary>
        /// <param name="modifiableBasketItem"></param>
        /// <param name="i"></param>
        /// <param name="msg1"></param>
        /// <param name="msg2"></param>
        /// <returns></returns>
        private bool CheckCount(ModifiableBasketItem modifiableBasketItem, int i, string msg1, string msg2) {
            // Index 0 of the row's TextBoxes is the count box. If focusing it fails, that is only
            // logged, and the check still returns false.
            if (String.IsNullOrWhiteSpace(modifiableBasketItem.CountAsString)) {
                MessageWindow messageWindow
                        = new MessageWindow(msg1, false, false, _ownerWindow, MessageType.Info);
                messageWindow.ShowDialog();
                try {
                    var contentPresenter =
                            ModifyProductListBox.ItemContainerGenerator.ContainerFromItem(
                                          ModifyProductListBox.Items[i]);
                    List<TextBox> textBoxes = ControlHelper.GetChildObjects<TextBox>(contentPresenter, "");
                    textBoxes[0].Focus();
                }
                catch (Exception e) {
                    App.log.Error(e.StackTrace);
                    App.log.Error(e.Message);
                }

                return false;
            }

            // Zero or negative counts are rejected with msg2 after the blank-text check passes.
            if (modifiableBasketItem.Count <= 0) {
                MessageWindow messageWindow
                        = new MessageWindow(msg2, false, false, _ownerWindow, MessageType.Info);
                messageWindow.ShowDialog();
                try {
                    var contentPresenter =
                            ModifyProductListBox.ItemContainerGenerator.ContainerFromItem(
                                          ModifyProductListBox.Items[i]);
                    List<TextBox> textBoxes = ControlHelper.GetChildObjects<TextBox>(contentPresenter, "");
                    textBoxes[0].Focus();
                }
                catch (Exception e) {
                    App.log.Error(e.StackTrace);
                    App.log.Error(e.Message);
                }

                return false;
            }

            return true;
        }
        /// <summary>
        /// 检查输入的单价
        /// </summary>
        /// <param name="modifiableBasketItem"></param>
        /// <param name="i"></param>
        /// <returns></returns>
        private bool CheckPrice(ModifiableBasketItem modifiableBasketItem, int i) {
            // Only blank input is rejected here. Index 1 of the row's TextBoxes is the price box,
            // and a zero price passes.
            if (String.IsNullOrWhiteSpace(modifiableBasketItem.PriceAsString)) {
                MessageWindow messageWindow
                        = new MessageWindow(_isTy ? "请填写来筐单价！" : "请填写押筐单价！",
                                            false, false, _ownerWindow, MessageType.Info);
                messageWindow.ShowDialog();
                try {
                    var contentPresenter =
                            ModifyProductListBox.ItemContainerGenerator.ContainerFromItem(
                                    ModifyProductListBox.Items[i]);
                    List<TextBox> textBoxes = ControlHelper.GetChildObjects<TextBox>(contentPresenter, "");
                    textBoxes[1].Focus();
                }
                catch (Exception e) {
                    App.log.Error(e.StackTrace);
                    App.log.Error(e.Message);
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Recomputes the edit totals on every text change, so ModifyTotalMoney is current when the
        /// cashier click reads it.
        /// </summary>
        private void Count_TextChanged(object sender, TextChangedEventArgs e) {
            ResetModifyTotalInfo();
        }

        /// <summary>
        /// The flags are checked in priority order: isZf, then isFresh, then isReset. Only when
        /// none is set is the returned basket merged in, and only if it is not null.
        /// </summary>
        public void ResetAfterModify(Basket modifiedResultBasket, bool isZf, bool isFresh, bool isReset) {
            _ownerWindow.Activate();
            _ownerWindow.Focus();
            if (isZf) {
                _outInterface.RemoveCurrentAndReload();
            }
            else if (isFresh) {
                ResetModify(false);
                _outInterface.ReloadEntity();
            
            }
            else if (isReset) {
                return;
            }
            else {
                //比如点了收银未操作返回
                if (modifiedResultBasket == null) {
                    // With no returned basket, the page stays in edit mode with the user's edits
                    // intact.
                    return;
                }
                ResetModify(false);
                // VIP and creation fields are taken from the basket being replaced, and employee
                // fields from TenantInfoCache, before the returned basket replaces
                // _observedBasket.
                modifiedResultBasket.VipId = this._observedBasket.VipId;
                modifiedResultBasket.CreatedTime = this._observedBasket.CreatedTime;
                modifiedResultBasket.VipCode = this._observedBasket.VipCode;
                modifiedResultBasket.VipName = this._observedBasket.VipName;
                modifiedResultBasket.VipMobilePhone = this._observedBasket.VipMobilePhone;
                modifiedResultBasket.EmployeeCode = TenantInfoCache.Employee.EmployeeCode;
                modifiedResultBasket.EmployeeName = TenantInfoCache.Employee.EmployeeName;

                // Rebuilds the read-only rows from the returned basket with fresh Index2 numbers
                // starting at 1.
                _observedBasketItems.Clear();
                var i = 1;
                foreach (var basketItem in modifiedResultBasket.BasketItemList) {
                    basketItem.Index2 = i;
                    _observedBasketItems.Add(basketItem);
                    i++;
                }

                _observedBasket = modifiedResultBasket;
                BasketSummaryControl.Basket = null;
                BasketSummaryControl.Basket = _observedBasket;
                // _outInterface receives the merged basket after the page and summary already show
                // it.
                _outInterface.EntityUpdated(_observedBasket);
            }
        }

        /// <summary>
        /// Space is swallowed. Enter or Tab moves from a row's count box to its price box, and from
        /// a price box to the next row's count box, wrapping from the last row to row 0. Up and
        /// Down keep the same column and wrap at either end. With a single row, Up and Down do
        /// nothing.
        /// </summary>
        private void TextBox_OnKeyDown(object sender, KeyEventArgs e) {
            try {
                if (e.Key == Key.Space) {
                    e.Handled = true;
                    return;
                }

                TextBox textBox = (TextBox) sender;
                if (Keyboard.IsKeyDown(Key.Enter) || Keyboard.IsKeyDown(Key.Tab)) {
                    e.Handled = true;
                    var modifiableBasketItem = textBox.Tag as ModifiableBasketItem;
                    if (modifiableBasketItem == null) {
                        return;
                    }

                    // The row is found through the TextBox Tag. The same index is used on
                    // ModifyProductListBox.Items, which relies on both lists sharing one order.
                    int i = _observedModifiableBasketItems.IndexOf(modifiableBasketItem);
                    var contentPresenter =
                            ModifyProductListBox.ItemContainerGenerator.ContainerFromItem(
                                ModifyProductListBox.Items[i]);
                    List<TextBox> textBoxes = ControlHelper.GetChildObjects<TextBox>(contentPresenter, "");

                    if (textBoxes[0] == textBox) {
                        textBoxes[1].Focus();
                    }
                    else {
                        if (i != _observedModifiableBasketItems.Count - 1) {
                            i += 1;
                            contentPresenter =
                                    ModifyProductListBox.ItemContainerGenerator.ContainerFromItem(
                                   ModifyProductListBox.Items[i]);
                            textBoxes = ControlHelper.GetChildObjects<TextBox>(contentPresenter, "");
                            textBoxes[0].Focus();
                        } else {
                            contentPresenter =
                                    ModifyProductListBox.ItemContainerGenerator.ContainerFromItem(
                                                                              ModifyProductListBox.Items[0]);
                            textBoxes = ControlHelper.GetChildObjects<TextBox>(contentPresenter, "");
                           textBoxes[0].Focus();
                        }
                    }

                    return;
                }

                if (Keyboard.IsKeyDown(Key.Up)) {
                    e.Handled = true;
                    if (_observedModifiableBasketItems.Count == 1) {
                        return;
                    }
                    var modifiableBasketItem = textBox.Tag as ModifiableBasketItem;
                    if (modifiableBasketItem == null) {
                        return;
                    }

                    int i = _observedModifiableBasketItems.IndexOf(modifiableBasketItem);
                    var contentPresenter =
                            ModifyProductListBox.ItemContainerGenerator.ContainerFromItem(
                                ModifyProductListBox.Items[i]);
                    List<TextBox> textBoxes = ControlHelper.GetChildObjects<TextBox>(contentPresenter, "");

                    int index = 0;
                    // index records whether the focused box is the count (0) or the price (1), so
                    // the move keeps the same column.
                    if (textBoxes[1] == textBox) {
                        index = 1;
                    }

                    // Up from row 0 goes to the last row. For example, with 4 rows, i becomes 3.
                    if (i == 0) {
                        i = _observedModifiableBasketItems.Count - 1;
                        contentPresenter = ModifyProductListBox.ItemContainerGenerator.ContainerFromItem(
                                                               ModifyProductListBox.Items[i]);
                        textBoxes = ControlHelper.GetChildObjects<TextBox>(contentPresenter, "");
                        textBoxes[index].Focus();
                    }
                    else {
                        contentPresenter =
                                ModifyProductListBox.ItemContainerGenerator.ContainerFromItem(
                                                                         ModifyProductListBox.Items[i - 1]);
                        textBoxes = ControlHelper.GetChildObjects<TextBox>(contentPresenter, "");
                        textBoxes[index].Focus();
                    }

                    return;
                }

                if (Keyboard.IsKeyDown(Key.Down)) {
                    e.Handled = true;
                    if (_observedModifiableBasketItems.Count == 1) {
                        return;
                    }
                    var modifiableBasketItem = textBox.Tag as ModifiableBasketItem;
                    if (modifiableBasketItem != null) {
                        int i = _observedModifiableBasketItems.IndexOf(modifiableBasketItem);
                        var contentPresenter =
                                ModifyProductListBox.ItemContainerGenerator.ContainerFromItem(
                                               ModifyProductListBox.Items[i]);
                        List<TextBox> textBoxes = ControlHelper.GetChildObjects<TextBox>(contentPresenter, "");

                        int index = 0;
                        if (textBoxes[1] == textBox) {
                            index = 1;
                        }

                        // Down from the last row goes back to row 0.
                        if (i == _observedModifiableBasketItems.Count - 1) {
                            i = 0;
                            contentPresenter =
                                    ModifyProductListBox.ItemContainerGenerator.ContainerFromItem(
                                                                             ModifyProductListBox.Items[i]);
                            textBoxes = ControlHelper.GetChildObjects<TextBox>(contentPresenter, "");
                           textBoxes[index].Focus();
                        }
                        else {
                            contentPresenter =
                                    ModifyProductListBox.ItemContainerGenerator.ContainerFromItem(
                                            ModifyProductListBox.Items[i + 1]);
                            textBoxes = ControlHelper.GetChildObjects<TextBox>(contentPresenter, "");
                           textBoxes[index].Focus();
                        }
                    }
                }
            }
            catch (Exception exception) {
                App.log.Error(exception.Message);
                App.log.Error(exception.StackTrace);
            }
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e) {
           
        }

        /// <summary>
        /// Marks the query handled without setting CanExecute, so it keeps its default of false.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.Handled = true;
        }
    }
}
