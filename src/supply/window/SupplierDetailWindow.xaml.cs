/*
 * Shows one supplier's details in a window, lets the user edit and save them, and opens follow-up
 * windows for settlement, statements, orders and refunds. The window keeps two copies of the data:
 * _supplier holds the last confirmed values, and _supplierDetailModel is the bound model the form
 * edits. Window_Loaded copies the supplier into the model, binds it, and subscribes to MQTT
 * messages; BackButton_Click unsubscribes before closing. Refreshes from the HTTP backend, the
 * local SQLite store or an MQTT push first update _supplier and then copy it into the model. Each
 * of these steps also recomputes whether the refund button is shown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Threading.Tasks;
using System.Windows.Input;
using BririRia.common;
using BririRia.common.cache;
using BririRia.common.utils;
using BririRia.confirm.window;
using BririRia.pay.model;
using BririRia.print.utils;
using BririRia.result;
using BririRia.supply.model;
using BririRia.supply.service;
using BririRia.common.byenum;

namespace BririRia.supply.window
{
    /// <summary>
    /// SupplierDetailWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SupplierDetailWindow
    {
        /// <summary>
        /// Confirmed supplier values. Cancelling an edit restores the model from this object, and a
        /// successful save updates it from the model.
        /// </summary>
        private readonly Supplier _supplier;
        /// <summary>
        /// Bound to MainGrid in Window_Loaded. Its ReadOnly flag tells view mode (true) from edit
        /// mode (false), and MQTT refreshes only apply in view mode.
        /// </summary>
        private readonly SupplierDetailModel _supplierDetailModel = new SupplierDetailModel();

        /// <summary>
        /// Stops a second save from starting while one is still waiting on the server. DoSave sets
        /// it before its first await and clears it in its finally block.
        /// </summary>
        private volatile bool _onSaving; // 默认无同步
        /// <summary>
        /// Does the same job for refund requests in DoTk, so a fast second click cannot send a
        /// second refund.
        /// </summary>
        private volatile bool _isOnSupplierTk = false; //收款一帧点击问题

        public SupplierDetailWindow(Window owner, Supplier supplier, bool selected)
        {
            InitializeComponent();
            Owner = owner;
            _supplier = supplier;
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // Removing the MQTT handler here stops the static MessageDealer event from keeping
            // this closed window alive and from sending it updates.
            Owner.Activate();
            ByMqttClient.MessageDealer -= MqttMsgReceived;
            MainGrid.DataContext = null;
            Close();
        }

        private void SelectOrUnSelectButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens when the supplier's code is "0000". Several other handlers below
            // return early for the same code.
            if (_supplier.SupplierCode == "0000")
            {
                return;
            }

            // Builds a partial update. Only fields that differ from _supplier are set, and
            // isChange records whether any field was set at all.
            var postSupplier = new PostSupplier();
            var isChange = false;
            if (_supplier.SupplierName != _supplierDetailModel.SupplierName)
            {
                // The name is checked only when it has changed. A blank name or one that fails
                // NameCheck stops the save, and the name box is focused and its text selected so
                // the user can correct it.
                if (string.IsNullOrWhiteSpace(_supplierDetailModel.SupplierName))
                {
                    new MessageWindow("名称不能为空！", false, false, this).ShowDialog();
                    SupplierNameText.Focus();
                    SupplierNameText.SelectAll();
                    return;
                }
                if (!InputCheck.NameCheck(_supplierDetailModel.SupplierName))
                {
                    new MessageWindow("名称只能为汉字，字母和数字！", false, false, this).ShowDialog();
                    SupplierNameText.Focus();
                    SupplierNameText.SelectAll();
                    return;
                }
                postSupplier.SupplierName = _supplierDetailModel.SupplierName;
                isChange = true;
            }
            if (_supplier.MobilePhone != _supplierDetailModel.MobilePhone)
            {
                // A phone number may be cleared to blank. A non-blank number must pass the format
                // check.
                if (!string.IsNullOrWhiteSpace(_supplierDetailModel.MobilePhone) && !InputCheck.MobilePhoneCheck(_supplierDetailModel.MobilePhone))
                {
                    new MessageWindow("手机号码不正确！", false, false, this).ShowDialog();
                    MobilePhoneText.Focus();
                    MobilePhoneText.SelectAll();
                    return;
                }
                postSupplier.MobilePhone = _supplierDetailModel.MobilePhone;
                isChange = true;
            }
            if (_supplier.Telephone != _supplierDetailModel.Telephone)
            {
                // The telephone follows the same rule as the mobile phone: blank is allowed, and
                // any other value must pass TelPhoneCheck.
                if (!string.IsNullOrWhiteSpace(_supplierDetailModel.Telephone) && !InputCheck.TelPhoneCheck(_supplierDetailModel.Telephone))
                {
                    new MessageWindow("电话号码不正确！", false, false, this).ShowDialog();
                    TelephoneText.Focus();
                    TelephoneText.SelectAll();
                    return;
                }
                isChange = true;
                postSupplier.Telephone = _supplierDetailModel.Telephone;
            }
            if (_supplier.Tag != _supplierDetailModel.Tag)
            {
                isChange = true;
                postSupplier.Tag = _supplierDetailModel.Tag;
            }
            if (_supplier.Address != _supplierDetailModel.Address)
            {
                isChange = true;
                postSupplier.Address = _supplierDetailModel.Address;
            }
            if (_supplier.Description != _supplierDetailModel.Description)
            {
                isChange = true;
                postSupplier.Description = _supplierDetailModel.Description;
            }
            // If no field changed, the user sees a message and no request is sent.
            if (!isChange)
            {
                new MessageWindow("供商信息无改动！", false, false, this).ShowDialog();
                return;
            }
            // Id is set last, so it identifies which record the partial PATCH updates.
            postSupplier.Id = _supplier.Id;

            DoSave(postSupplier);
        }

        /// <summary>
        /// Sends the PATCH on a worker thread so the UI does not freeze. Code "1" counts as
        /// success; any other code is passed to HandleErrorMessage.
        /// </summary>
        private async void DoSave(PostSupplier postSupplier)
        {
            // The guard runs on the UI thread before the first await. A click that arrives while
            // the request is pending therefore returns here.
            if (_onSaving)
            {
                return;
            }
            try
            {
                _onSaving = true;
                LoadingWindow.Current.Show(this);
                var result = await Task.Run(() => ByHttpClient.Patch<int>("/tenant/suppliers", postSupplier, null));
                LoadingWindow.Current.Hide();
                if (result.Code == "1")
                {
                    new MessageWindow("保存成功！", false, false, this, MessageType.Success).ShowDialog();
                    // Flips ReadOnly. A save made in edit mode therefore switches the form back to
                    // view mode, which the refund-button check below depends on.
                    _supplierDetailModel.ReadOnly = !_supplierDetailModel.ReadOnly;
                    //重新更新到供商信息表及界面中
                    BeanUtils.CopyProperties(_supplierDetailModel, _supplier);
                    // The refund button is visible only when balance clearing is not marked done
                    // (DidBalanceClear != 1), the balance is negative and the form is read-only.
                    // For example, a balance of -50 in view mode shows the button, while 0 or edit
                    // mode collapses it.
                    if (_supplier.DidBalanceClear != 1 && _supplierDetailModel.AccountBalance < 0 && _supplierDetailModel.ReadOnly == true)
                    {
                        _supplierDetailModel.TkButtonVisibility = Visibility.Visible;
                    }
                    else
                    {
                        _supplierDetailModel.TkButtonVisibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result, this);
                }
            }
            finally
            {
                // Hiding again in finally closes the loading overlay even if the request throws
                // before reaching the Hide call above.
                LoadingWindow.Current.Hide();
                _onSaving = false;
            }
        }

        /// <summary>
        /// Opens the SupplierYfWindow. It requires the SupplierJs permission and excludes the
        /// "0000" supplier.
        /// </summary>
        private void CzButton_Click(object sender, RoutedEventArgs e)
        {
            if (_supplier.SupplierCode == "0000")
            {
                return;
            }

            if (!PermissionEnum.Check(PermissionEnum.SupplierJs, this))
            {
                return;
            }
            new SupplierYfWindow(this, _supplier).Show();
        }

        private void JsButton_Click(object sender, RoutedEventArgs e)
        {
            if (_supplier.SupplierCode == "0000")
            {
                return;
            }

            if (!PermissionEnum.Check(PermissionEnum.SupplierJs, this))
            {
                return;
            }
            // Negating the balance means this returns when AccountBalance is zero or positive. For
            // example, 30 gives -30 >= 0 is false... no: a balance of -30 gives 30 >= 0, so it
            // returns with a message, while a positive balance such as 30 gives -30, which fails
            // the test and opens SupplierJsWindow.
            if (-_supplier.AccountBalance.GetValueOrDefault() >= 0)
            {
                new MessageWindow("无该供商【欠款】 无需结算！", false, false, this).ShowDialog();
                return;
            }
            new SupplierJsWindow(this, _supplier).Show();
        }

        private void EditButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (_supplier.SupplierCode == "0000")
            {
                return;
            }

            if (!PermissionEnum.Check(PermissionEnum.SupplierEdit, this))
            {
                return;
            }

            // Toggles between view and edit mode. Leaving edit mode without saving calls
            // CancelEdit, which throws away the unsaved changes.
            _supplierDetailModel.ReadOnly = !_supplierDetailModel.ReadOnly;
            if (_supplierDetailModel.ReadOnly)
            {
                CancelEdit();
                if (_supplier.DidBalanceClear != 1 && _supplierDetailModel.AccountBalance < 0 && _supplierDetailModel.ReadOnly == true)
                {
                    _supplierDetailModel.TkButtonVisibility = Visibility.Visible;
                }
                else
                {
                    _supplierDetailModel.TkButtonVisibility = Visibility.Collapsed;
                }
            }
            else
            {
                // In edit mode the refund button is Hidden rather than Collapsed. It becomes
                // invisible but keeps its space in the layout.
                _supplierDetailModel.TkButtonVisibility = Visibility.Hidden;
            }
            // Puts the caret at the end of the name so typing continues the existing text.
            SupplierNameText.Focus();
            SupplierNameText.SelectionStart = SupplierNameText.Text.Length;
        }

        /// <summary>
        /// Copies the six editable fields back from _supplier. The balance and other fields the
        /// form cannot edit are left as they are.
        /// </summary>
        private void CancelEdit()
        {
            _supplierDetailModel.SupplierName = _supplier.SupplierName;
            _supplierDetailModel.MobilePhone = _supplier.MobilePhone;
            _supplierDetailModel.Telephone = _supplier.Telephone;
            _supplierDetailModel.Tag = _supplier.Tag;
            _supplierDetailModel.Address = _supplier.Address;
            _supplierDetailModel.Description = _supplier.Description;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ByMqttClient.MessageDealer += MqttMsgReceived;
            // The copy must happen before DataContext is set, so the first binding already shows
            // the supplier's values. ResetSupplierInfoFromBe then replaces them with fresh data
            // from the server.
            BeanUtils.CopyProperties(_supplier, _supplierDetailModel);
            if (_supplier.DidBalanceClear != 1 && _supplierDetailModel.AccountBalance < 0 && _supplierDetailModel.ReadOnly == true)
            {
                _supplierDetailModel.TkButtonVisibility = Visibility.Visible;
            }
            else
            {
                _supplierDetailModel.TkButtonVisibility = Visibility.Collapsed;
            }
            MainGrid.DataContext = _supplierDetailModel;
            ResetSupplierInfoFromBe();
        }

        /// <summary>
        /// Fetches the supplier by Id from the backend and stores it in SQLite. It then updates
        /// _supplier first and the model second, which keeps both copies equal. DoTk also calls
        /// this method after a "sync.000000" error.
        /// </summary>
        public async void ResetSupplierInfoFromBe()
        {
            try
            {
                LoadingWindow.Current.Show(this);
                var result = await Task.Run(() => ByHttpClient.Get<Supplier>("/tenant/suppliers/" + _supplier.Id, null));
                LoadingWindow.Current.Hide();
                if (result.Code == "1")
                {
                    var slr = result.Data;
                    // A null Data with success code "1" leaves both copies unchanged, but the
                    // refund-button visibility is still recomputed.
                    if (slr != null)
                    {
                        SqliteHelper.Instance.InsertOrUpdate(slr);
                        BeanUtils.CopyProperties(slr, _supplier);
                        BeanUtils.CopyProperties(_supplier, _supplierDetailModel);
                    }
                    if (_supplier.DidBalanceClear != 1 && _supplierDetailModel.AccountBalance < 0 && _supplierDetailModel.ReadOnly == true)
                    {
                        _supplierDetailModel.TkButtonVisibility = Visibility.Visible;
                    }
                    else
                    {
                        _supplierDetailModel.TkButtonVisibility = Visibility.Collapsed;
                    }

                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result, this);
                }

                Focus();
            }
            finally
            {
                LoadingWindow.Current.Hide();
            }
        }

        /// <summary>
        /// Reloads the supplier from the local store through SupplierService rather than from the
        /// server. It is used when an MQTT "supplier" message names this supplier, and a null
        /// result leaves the window unchanged.
        /// </summary>
        private void ResetSupplierInfo()
        {
            var supplier = SupplierService.SelectById(_supplier.Id);
            if (supplier != null)
            {
                BeanUtils.CopyProperties(supplier, _supplier);
                BeanUtils.CopyProperties(_supplier, _supplierDetailModel);
                if (_supplier.DidBalanceClear != 1 && _supplierDetailModel.AccountBalance < 0 && _supplierDetailModel.ReadOnly == true)
                {
                    _supplierDetailModel.TkButtonVisibility = Visibility.Visible;
                }
                else
                {
                    _supplierDetailModel.TkButtonVisibility = Visibility.Collapsed;
                }
            }
            Focus();
        }

        /// <summary>
        /// Handles MQTT messages, which may arrive off the UI thread, so the work is sent to the
        /// dispatcher. Messages are dropped while the form is in edit mode, so a push cannot
        /// overwrite fields the user is typing in.
        /// </summary>
        private void MqttMsgReceived(string key, object o)
        {
            if (string.IsNullOrWhiteSpace(key) || o == null)
            {
                return;
            }
            // Lowercasing makes the key match the lowercase case labels below, whatever the case
            // of the incoming key.
            key = key.ToLower();
            if (!_supplierDetailModel.ReadOnly)
            {
                return;
            }
            Dispatcher.Invoke(() =>
            {
                switch (key)
                {
                    case "supplier":
                        if (_supplier != null)
                        {
                            var retailList = o as List<Supplier>;
                            if (retailList == null || retailList.Count == 0)
                            {
                                return;
                            }
                            // The loop does not stop at the first match. If the same Id appears
                            // more than once in the list, the reload runs once per match.
                            foreach (var supplier in retailList)
                            {
                                if (supplier.Id == _supplier.Id)
                                {
                                    ResetSupplierInfo();
                                }
                            }
                        }
                        break;
                    // The "tenantconfig" key is accepted but does nothing here.
                    case "tenantconfig":
                        break;
                }
            });
        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Escape works like the back button. The arguments are null because BackButton_Click
            // does not read them.
            if (Keyboard.IsKeyDown(Key.Escape))
            {
                BackButton_Click(null, null);
            }
        }

        private void MobilePhone_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event Handled drops any typed text that fails NatureNumberCheck, so the
            // character never reaches the mobile phone box.
            e.Handled = !InputCheck.NatureNumberCheck(e.Text);
        }

        private void Telephone_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !InputCheck.TelPhoneNumCheck(e.Text);
        }

        /// <summary>
        /// Runs a refund only while the balance is negative. The user must pass a permission check,
        /// then a password dialog, then a TkConfirmWindow that collects the mode, amount, note and
        /// print flag.
        /// </summary>
        private void TkButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (_supplier.AccountBalance.GetValueOrDefault() >= 0)
            {
                return;
            }
            if (!PermissionEnum.Check(PermissionEnum.SupplierJs, this))
            {
                return;
            }
            var passwordConfirmWindow = new PasswordConfirmWindow(this, null);
            passwordConfirmWindow.ConfirmButtonClick += (() =>
            {
                var tkConfirmWindow = new TkConfirmWindow(this, _supplierDetailModel.Yfye, false, _supplierDetailModel.Id);
                tkConfirmWindow.ConfirmButtonClick += ((payMode, payMoney, desc, isPrint) =>
                {
                    // A blank amount becomes 0. Any other text is converted with
                    // Convert.ToDecimal, which throws if the text is not a number.
                    DoTk(payMode, string.IsNullOrWhiteSpace(payMoney) ? 0 : Convert.ToDecimal(payMoney), desc, isPrint);
                });
                tkConfirmWindow.ShowDialog();
            });
            passwordConfirmWindow.ShowDialog();
        }

        /// <summary>
        /// Posts a GSTK supply document with one pay line. The entered amount is sent with its sign
        /// flipped, so an amount of 120.5 is posted as Money = -120.5.
        /// </summary>
        private async void DoTk(string payMode, decimal payMoney, string desc, bool isPrint)
        {
            if (_isOnSupplierTk)
            {
                return;
            }
            try
            {
                _isOnSupplierTk = true;
                var postSupply = new PostSupply
                {
                    DocumentType = DocumentTypeEnum.GSTK.Code,
                    SupplierId = _supplier.Id,
                    Description = string.IsNullOrWhiteSpace(desc) ? null : desc.Trim(),
                    PayList = new List<PostPay>
                    {
                        new PostPay
                        {
                            PayMode = payMode,
                            Money = -payMoney
                        }
                    }
                };
                LoadingWindow.Current.Show(this);

                var result = await Task.Run(() => ByHttpClient.Post<Supply>("/tenant/supplies", postSupply, null));

                LoadingWindow.Current.Hide();

                if (result.Code == "1")
                {
                    var supply = result.Data;
                    // Before printing, the returned supply is filled with the payment, supplier
                    // and employee details taken from the request and local state.
                    if (supply != null && isPrint)
                    {
                        supply.DocumentType = "GSTK";
                        supply.Description = postSupply.Description;
                        supply.ActualPaidMoney = postSupply.PayList[0].Money;
                        supply.PayModes = postSupply.PayList[0].PayMode;
                        supply.SupplierCode = _supplier.SupplierCode;
                        supply.SupplierName = _supplier.SupplierName;
                        supply.SupplierMobilePhone = _supplier.MobilePhone;
                        supply.EmployeeName = TenantInfoCache.Employee.EmployeeName;
                        supply.EmployeeCode = TenantInfoCache.Employee.EmployeeCode;
                        supply.SupplierId = _supplier.Id;
                        // The remaining balance printed on the receipt comes from
                        // Others["accountBalance"] in the response. It falls back to 0 when that
                        // key is missing.
                        var leftAccountBalance = 0m;
                        if (result.Others != null && result.Others.ContainsKey("accountBalance"))
                        {
                            leftAccountBalance = Convert.ToDecimal(result.Others["accountBalance"]);
                        }
                        PrintUtils.PrintSupplierJs(supply, leftAccountBalance, true);
                    }
                    new MessageWindow("退款成功！", false, false, this, MessageType.Success).ShowDialog();
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result, this);
                    //同步
                    if (result.Code == "sync.000000")
                    {
                        ResetSupplierInfoFromBe();
                    }
                }
            }
            finally
            {
                LoadingWindow.Current.Hide();
                _isOnSupplierTk = false;
            }
        }

        private void NameTextBox_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Blocks the space key in the name box. NameCheck on save only allows letters, digits
            // and Chinese characters.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// 选单结算
        /// </summary>
        private void SelectJsButton_Click(object sender, RoutedEventArgs e)
        {
            // Suppliers not marked as balance-cleared are sent away with a message: one text when
            // the balance is zero or positive, another when it is negative. The message window is
            // widened by 10% for the two-line text.
            if (_supplier.DidBalanceClear != 1)
            {
                if (_supplier.AccountBalance.GetValueOrDefault() >= 0)
                {
                    var messageWindow = new MessageWindow("因软件升级 需要结清供商【欠款】后 \r\n再使用【选单结算】功能！", false, false, this);
                    messageWindow.Width = messageWindow.Width * 1.1;
                    messageWindow.ShowDialog();
                }
                else
                {
                    var messageWindow = new MessageWindow("因软件升级 需要供商退回【预付】后 \r\n再使用【选单结算】功能！", false, false, this);
                    messageWindow.Width = messageWindow.Width * 1.1;
                    messageWindow.ShowDialog();
                }
                return;
            }

            if (!PermissionEnum.Check(PermissionEnum.SupplierJs, this))
            {
                return;
            }

            // Unlike the earlier check, the balance must be positive here to open
            // SupplierSzWindow. Zero or a negative balance shows a message instead.
            if (_supplier.AccountBalance.GetValueOrDefault() <= 0)
            {
                new MessageWindow("无该供商【欠款】 无需结算！", false, false, this).ShowDialog();
                return;
            }

            new SupplierSzWindow(this, _supplier).Show();
        }

        private void OpenSzWindow_Click(object sender, RoutedEventArgs e)
        {
            // Balance-cleared suppliers open SupplierSzWindow. All others open
            // SupplierDzWindowOld.
            if (_supplier.DidBalanceClear == 1)
            {
                new SupplierSzWindow(this, _supplier).Show();
            }
            else
            {
                new SupplierDzWindowOld(this, _supplier).Show();
            }
        }

        private void OpenOrderWindow_Click(object sender, RoutedEventArgs e)
        {
            new SupplierOrderWindow(this, _supplier).Show();
        }

        private void OpenMore_Click(object sender, RoutedEventArgs e)
        {
            MorePopup.IsOpen = true;
        }

        /// <summary>
        /// Opens the recharge order list. It passes only the supplier Id, not the whole supplier.
        /// </summary>
        private void SupplierJsOrderButton_OnClick(object sender, RoutedEventArgs e)
        {
            new SupplierRechargeOrderListWindow(this, _supplier.Id).Show();
        }
    }
}
