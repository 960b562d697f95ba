/*
 * Shows one customer record and lets the user edit its name, phone, tag, address and description,
 * with buttons that open top-up, settlement, arrears, history and refund windows. Two copies of
 * the data are kept: _vip holds the last known values, and _vipDetailModel is the bound model the
 * form edits. Window_Loaded copies the record into the model and binds it, then refreshes from the
 * server. Saving sends only the changed fields, and while the form is read-only, MQTT "vip"
 * messages for this customer reload it from local data. After each load, save or edit toggle, the
 * refund button's visibility is recomputed from the balance-clear flag, the balance and ReadOnly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using BririRia.app;
using BririRia.common;
using BririRia.confirm.window;
using BririRia.common.byenum;
using BririRia.common.interface1;
using BririRia.common.utils;
using BririRia.pay.model;
using BririRia.print.utils;
using BririRia.result;
using BririRia.sale.window;
using BririRia.common.cache;
using BririRia.sale.model;
using BririRia.vip.model;
using BririRia.vip.service;

namespace BririRia.vip.window
{
    /// <summary>
    /// 客户详情窗口
    /// </summary>
    public partial class VipDetailWindow : IClosableWindow
    {
        /// <summary>
        /// Record passed in by the caller. It is overwritten in place by server and local reloads
        /// and by successful saves, and it is the object handed to every child window opened here.
        /// </summary>
        private readonly Vip _vip;

        /// <summary>
        /// Set for the duration of DoSave so that a second click cannot start another PATCH while
        /// one is still awaiting its response.
        /// </summary>
        private volatile bool _onSaving;

        /// <summary>
        /// Same re-entry guard as _onSaving, but for the refund request in DoTk.
        /// </summary>
        private volatile bool _isOnVipTk;

        /// <summary>
        /// Bound form model. Its ReadOnly flag separates viewing from editing and decides whether
        /// MQTT updates are applied.
        /// </summary>
        private readonly VipDetailModel _vipDetailModel = new VipDetailModel();

        /// <summary>
        /// 初始化一个<see cref="VipDetailWindow"/>类型的新实例
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="vip"></param>
        /// <param name="selected"></param>
        public VipDetailWindow(Window owner, Vip vip, bool selected)
        {
            InitializeComponent();
            Owner = owner;
            _vip = vip;

            // Registers with the sale window so it can close this window through DoClose.
            // BackButton_Click removes the registration again.
            SaleWindow.Current.AddClosableWindow(this);
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            SaleWindow.Current.RemoveClosableWindow(this);

            Owner.Activate();
            // MessageDealer is a static event, so without this removal it would keep a reference
            // to this window and keep calling MqttMsgReceived after the window is closed.
            ByMqttClient.MessageDealer -= MqttMsgReceived;
            MainGrid.DataContext = null;
            Close();
        }

        private void SelectOrUnSelectButton_Click(object sender, RoutedEventArgs e)
        {
            // Builds a PostVip that holds only the fields differing between _vip and the model,
            // plus Id, and passes it to DoSave. For example, if only Address changed, only Id and
            // Address are set. On any validation failure a message is shown, the bad box is
            // focused and selected, and nothing is sent.
            var vip = new PostVip();
            var change = false;

            if (_vip.VipName != _vipDetailModel.VipName)
            {
                // The name is checked only when it differs from the stored one; an unchanged name
                // is not validated again.
                if (string.IsNullOrWhiteSpace(_vipDetailModel.VipName))
                {
                    new MessageWindow("名称不能为空！", false, false, this).ShowDialog(false);
                    VipNameText.Focus();
                    VipNameText.SelectAll();
                    return;
                }
                if (!InputCheck.NameCheck(_vipDetailModel.VipName))
                {
                    new MessageWindow("名称只能为汉字，字母和数字！", false, false, this).ShowDialog(false);
                    VipNameText.Focus();
                    VipNameText.SelectAll();
                    return;
                }
                vip.VipName = _vipDetailModel.VipName;
                change = true;
            }

            if (_vip.MobilePhone != _vipDetailModel.MobilePhone)
            {
                // A blank phone number passes and is sent as the new value. A non-blank one must
                // pass MobilePhoneCheck.
                if (!string.IsNullOrWhiteSpace(_vipDetailModel.MobilePhone) &&
                    !InputCheck.MobilePhoneCheck(_vipDetailModel.MobilePhone))
                {
                    new MessageWindow("手机号码不正确！", false, false, this).ShowDialog(false);
                    MobilePhoneText.Focus();
                    MobilePhoneText.SelectAll();
                    return;
                }
                vip.MobilePhone = _vipDetailModel.MobilePhone;
                change = true;
            }

            if (_vip.Tag != _vipDetailModel.Tag)
            {
                change = true;
                vip.Tag = _vipDetailModel.Tag;
            }
            if (_vip.Address != _vipDetailModel.Address)
            {
                change = true;
                vip.Address = _vipDetailModel.Address;
            }
            if (_vip.Description != _vipDetailModel.Description)
            {
                change = true;
                vip.Description = _vipDetailModel.Description;
            }

            // Nothing is sent when no field differs; the user is told there are no changes.
            if (!change)
            {
                new MessageWindow("客户信息无改动！", false, false, this).ShowDialog(false);
                return;
            }
            vip.Id = _vip.Id;
            DoSave(vip);
        }

        private async void DoSave(PostVip vip)
        {
            // A save already in flight makes this call return at once, so the extra click is
            // dropped rather than queued.
            if (_onSaving)
            {
                return;
            }
            try
            {
                _onSaving = true;
                LoadingWindow.Current.Show(this);
                // The HTTP call runs on a worker thread. After the await, the code continues on
                // the UI thread, where it can touch windows and the bound model.
                var result = await Task.Run(() => ByHttpClient.Patch<int>("/tenant/vips", vip));

                LoadingWindow.Current.Hide();

                // Code "1" is the success value that every request in this window checks.
                if (result.Code == "1")
                {
                    new MessageWindow("保存成功！", false, false, this, MessageType.Success).ShowDialog(false);
                    // Toggling ReadOnly ends edit mode. Copying the model into _vip then makes the
                    // saved values the baseline for later change checks and for CancelEdit.
                    _vipDetailModel.ReadOnly = !_vipDetailModel.ReadOnly;
                    BeanUtils.CopyProperties(_vipDetailModel, _vip);

                    // Refund button rule used after every load: collapsed when DidBalanceClear is
                    // 1; visible only when the balance is above zero and the form is read-only;
                    // collapsed otherwise. For example, flag 0 with balance 50 while read-only
                    // shows it, and balance -20 hides it.
                    if (_vip.DidBalanceClear == 1)
                    {
                        _vipDetailModel.TkButtonVisibility = Visibility.Collapsed;
                    }
                    else if (_vipDetailModel.AccountBalance > 0 && _vipDetailModel.ReadOnly)
                    {
                        _vipDetailModel.TkButtonVisibility = Visibility.Visible;
                    }
                    else
                    {
                        _vipDetailModel.TkButtonVisibility = Visibility.Collapsed;
                    }

                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result, this);
                }
            }
            finally
            {
                // Runs even if the request throws, so the loading overlay is removed and the guard
                // is released.
                LoadingWindow.Current.Hide();
                _onSaving = false;
            }
        }

        /// <summary>
        /// 显示充值窗口
        /// </summary>
        private void CzButton_Click(object sender, RoutedEventArgs e)
        {
            // Top-up is gated by the same VipJs permission as settlement.
            if (!PermissionEnum.Check(PermissionEnum.VipJs, this))
            {
                return;
            }
            new VipCzWindow(this, _vip).Show();
        }

        /// <summary>
        /// 显示结算窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void JsButton_Click(object sender, RoutedEventArgs e)
        {
            //检查权限
            if (!PermissionEnum.Check(PermissionEnum.VipJs, this))
            {
                return;
            }

            // A null balance counts as 0. Only a negative balance means there is debt to settle:
            // -30 opens the settlement window, while 0 or 15 shows the "no debt" message.
            if (_vip.AccountBalance.GetValueOrDefault() >= 0)
            {
                new MessageWindow("客户无【欠款】 无需结算！", false, false, this).ShowDialog(false);
                return;
            }
            new VipJsWindow(this, _vip).Show();
        }

        private void SelectJsButton_Click(object sender, RoutedEventArgs e)
        {
            // Order-based settlement is blocked until DidBalanceClear is 1. A balance of 0 or less
            // (or null) asks the user to clear the debt first; a positive balance asks them to
            // refund it. The dialog is widened by 10% to fit the two-line text.
            if (_vip.DidBalanceClear != 1)
            {
                if (_vip.AccountBalance.GetValueOrDefault() <= 0)
                {
                    var wd1 = new MessageWindow("因软件升级 需要结清客户【欠款】后 \r\n再使用【选单结算】功能！", false, false, this);
                    wd1.Width = wd1.Width * 1.1;
                    wd1.ShowDialog(false);
                }
                else
                {
                    var wd2 = new MessageWindow("因软件升级 需要退回客户【余额】后 \r\n再使用【选单结算】功能！", false, false, this);
                    wd2.Width = wd2.Width * 1.1;
                    wd2.ShowDialog(false);
                }
                return;
            }
            //检查权限
            if (!PermissionEnum.Check(PermissionEnum.VipJs, this))
            {
                return;
            }

            // Same negative-balance requirement as JsButton_Click, checked only after the clear
            // flag and the permission check pass.
            if (_vip.AccountBalance.GetValueOrDefault() >= 0)
            {
                new MessageWindow("客户无【欠款】 无需结算！", false, false, this).ShowDialog(false);
                return;
            }

            new VipSzWindow(this, _vip).Show();
        }

        private void EditButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (!PermissionEnum.Check(PermissionEnum.VipEdit, this))
            {
                return;
            }
            // Each click flips between viewing and editing. Returning to read-only runs
            // CancelEdit, so unsaved edits are discarded.
            _vipDetailModel.ReadOnly = !_vipDetailModel.ReadOnly;
            if (_vipDetailModel.ReadOnly)
            {
                CancelEdit();
                if (_vip.DidBalanceClear == 1)
                {
                    _vipDetailModel.TkButtonVisibility = Visibility.Collapsed;
                }
                else if (_vipDetailModel.AccountBalance > 0 && _vipDetailModel.ReadOnly)
                {
                    _vipDetailModel.TkButtonVisibility = Visibility.Visible;

                }
                else
                {
                    _vipDetailModel.TkButtonVisibility = Visibility.Collapsed;
                }
            }
            else
            {
                // In edit mode the refund button is Hidden rather than Collapsed, so it keeps its
                // layout space while invisible.
                _vipDetailModel.TkButtonVisibility = Visibility.Hidden;
            }

            VipNameText.Focus();
            // Places the caret after the existing name instead of selecting it.
            VipNameText.SelectionStart = VipNameText.Text.Length;
        }

        private void CancelEdit()
        {
            // Restores only the five editable fields from _vip; the other model properties are
            // left as they are.
            _vipDetailModel.VipName = _vip.VipName;
            _vipDetailModel.MobilePhone = _vip.MobilePhone;
            _vipDetailModel.Tag = _vip.Tag;
            _vipDetailModel.Address = _vip.Address;
            _vipDetailModel.Description = _vip.Description;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribes before the first copy so updates can arrive as soon as the window is
            // shown. MqttMsgReceived still ignores them while editing.
            ByMqttClient.MessageDealer += MqttMsgReceived;
            BeanUtils.CopyProperties(_vip, _vipDetailModel);

            if (_vipDetailModel.DidBalanceClear == 1)
            {
                _vipDetailModel.TkButtonVisibility = Visibility.Collapsed;
            }
            else if (_vipDetailModel.AccountBalance > 0 && _vipDetailModel.ReadOnly)
            {
                _vipDetailModel.TkButtonVisibility = Visibility.Visible;
            }
            else
            {
                _vipDetailModel.TkButtonVisibility = Visibility.Collapsed;
            }

            // The model is bound with the locally held data first, so the form shows content
            // before the server answers.
            MainGrid.DataContext = _vipDetailModel;

            // This is an async void call, so Loaded returns immediately, and the server data later
            // overwrites the model.
            ResetVipInfoFromBe();
        }

        /// <summary>
        /// 重置客户信息 从服务器
        /// </summary>
        public async void ResetVipInfoFromBe()
        {
            // Fetches this customer by Id. On success it stores the result in the local SQLite
            // store, then copies server data into _vip and _vip into the model so both agree. If
            // Data is null, only the refund button is recomputed. DoTk also calls this after a
            // "sync.000000" error.
            LoadingWindow.Current.Show(this);
            var result = await Task.Run(() => ByHttpClient.Get<Vip>($"/tenant/vips/{_vip.Id}"));

            try
            {
                LoadingWindow.Current.Hide();
                if (result.Code == "1")
                {
                    var vip = result.Data;
                    if (vip != null)
                    {
                        SqliteHelper.Instance.InsertOrUpdate(vip);
                        BeanUtils.CopyProperties(vip, _vip);
                        BeanUtils.CopyProperties(_vip, _vipDetailModel);
                    }

                    if (_vip.DidBalanceClear == 1)
                    {
                        _vipDetailModel.TkButtonVisibility = Visibility.Collapsed;
                    }
                    else if (_vipDetailModel.AccountBalance > 0 && _vipDetailModel.ReadOnly)
                    {
                        _vipDetailModel.TkButtonVisibility = Visibility.Visible;
                    }
                    else
                    {
                        _vipDetailModel.TkButtonVisibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result, this);
                }

            }
            finally
            {
                LoadingWindow.Current.Hide();
                // Returns keyboard focus to this window after the overlay goes away, so key
                // handling such as Escape keeps working.
                Focus();
            }
        }
        private void ResetVipInfo()
        {
            // Reloads from the local service instead of the server. If no record is found, the
            // data is left untouched and only focus is restored.
            var vip = VipService.SelectVipById(_vip.Id);
            if (vip != null)
            {
                BeanUtils.CopyProperties(vip, _vip);
                BeanUtils.CopyProperties(_vip, _vipDetailModel);
                if (_vipDetailModel.DidBalanceClear == 1)
                {
                    _vipDetailModel.TkButtonVisibility = Visibility.Collapsed;
                }
                else if (_vipDetailModel.AccountBalance > 0 && _vipDetailModel.ReadOnly)
                {
                    _vipDetailModel.TkButtonVisibility = Visibility.Visible;
                }
                else
                {
                    _vipDetailModel.TkButtonVisibility = Visibility.Collapsed;
                }
            }
            Focus();
        }

        private void MqttMsgReceived(string key, object o)
        {
            if (string.IsNullOrWhiteSpace(key) || o == null)
            {
                return;
            }
            // Lower-casing the key lets the switch below match it regardless of the sender's
            // casing.
            key = key.ToLower();

            // Updates are skipped while the user is editing, so incoming data cannot overwrite
            // unsaved input.
            if (!_vipDetailModel.ReadOnly)
            {
                return;
            }


            // Invoke runs the update synchronously on the window's dispatcher thread, which owns
            // the bound model and controls.
            Dispatcher.Invoke(new Action(
                () =>
                {
                    switch (key)
                    {
                        case "vip":
                            var vips = o as List<Vip>;
                            if (vips == null || vips.Count == 0)
                            {
                                break;
                            }

                            // Acts as an "any matching Id" test. Even if several entries in the
                            // list match, ResetVipInfo runs once. For example, with three entries
                            // of which one matches, it runs once.
                            foreach (var vip in vips.Where(vip => vip.Id == _vip.Id))
                            {
                                ResetVipInfo();
                                break;
                            }
                            break;
                        // Tenant configuration messages are accepted but cause no change here.
                        case "tenantconfig":
                            break;
                    }
                }));
        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Reads the live keyboard state rather than e.Key. The null arguments are fine because
            // BackButton_Click does not use them.
            if (Keyboard.IsKeyDown(Key.Escape))
            {
                BackButton_Click(null, null);
            }
        }

        private void MobilePhone_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects any typed text that NatureNumberCheck does not accept, keeping the phone box
            // to digits.
            e.Handled = !InputCheck.NatureNumberCheck(e.Text);
        }

        private void TkButton_OnClick(object sender, RoutedEventArgs e)
        {
            // A refund needs a positive balance; zero, a negative value or null does nothing.
            if (_vipDetailModel.AccountBalance.GetValueOrDefault() <= 0)
            {
                return;
            }

            //检查权限
            if (!PermissionEnum.Check(PermissionEnum.VipJs, this))
            {
                return;
            }

            // Two dialogs run in sequence. Password confirmation comes first, and only its confirm
            // callback opens the refund dialog. That dialog is prefilled with the balance rounded
            // to two decimals, e.g. 123.456 becomes "123.46". A blank amount is passed to DoTk as
            // 0.
            var window = new PasswordConfirmWindow(this);
            window.ConfirmButtonClick += () =>
            {
                var passwordConfirmWindow = new TkConfirmWindow(this,
                    MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(_vip.AccountBalance.GetValueOrDefault()), 2), true, _vip.Id);
                passwordConfirmWindow.ConfirmButtonClick += (string payMode, string payMoney, string desc, bool isPrint) =>
                {
                    DoTk(payMode, string.IsNullOrWhiteSpace(payMoney) ? 0 : Convert.ToDecimal(payMoney), desc, isPrint);
                };
                passwordConfirmWindow.ShowDialog();
            };
            window.ShowDialog();
        }

        private async void DoTk(string payMode, decimal payMoney, string desc, bool isPrint)
        {
            if (_isOnVipTk)
            {
                return;
            }
            try
            {

                _isOnVipTk = true;

                // The refund is posted as a sale with document type HYTK and one payment line
                // whose amount is negated. For example, a refund of 80 is sent as Money -80.
                var postSale = new PostSale
                {
                    DocumentType = DocumentTypeEnum.HYTK.Code,
                    VipId = _vip.Id,
                    Description = StringUtils.GetNullIfNullOrWhiteSpaceAndTrim(desc),
                    PayList =
                        new List<PostPay>
                        {
                            new PostPay {PayMode = payMode, Money = -payMoney}
                        }
                };
                LoadingWindow.Current.Show(this);
                var result = await Task.Run(() => ByHttpClient.Post<Sale>("/tenant/sales", postSale));

                LoadingWindow.Current.Hide();

                if (result.Code == "1")
                {
                    var sale = result.Data;
                    try
                    {
                        // A receipt is printed only when the server returned the sale and the user
                        // asked for printing. Its fields come from the request, the customer and
                        // the cached employee.
                        if (sale != null && isPrint)
                        {
                            //打印退货单小票
                            sale.DocumentType = "HYTK";
                            sale.Description = postSale.Description;
                            sale.ReceivedMoney = postSale.PayList[0].Money;
                            sale.PayModes = postSale.PayList[0].PayMode;
                            sale.VipCode = _vip.VipCode;
                            sale.VipName = _vip.VipName;
                            sale.VipMobilePhone = _vip.MobilePhone;

                            sale.EmployeeName = TenantInfoCache.Employee.EmployeeName;
                            sale.EmployeeCode = TenantInfoCache.Employee.EmployeeCode;
                            sale.VipId = _vip.Id;

                            var vipBalance = 0M;

                            // The printed balance comes from the response's "accountBalance" entry
                            // and falls back to 0 when that entry is absent.
                            if (result.Others != null && result.Others.ContainsKey("accountBalance"))
                            {
                                vipBalance = Convert.ToDecimal(result.Others["accountBalance"]);
                            }

                            PrintUtils.PrintVipJs(sale, vipBalance, true);
                        }
                    }
                    catch (Exception e)
                    {
                        // Print failures are only logged, so the refund still reports success; it
                        // has already been accepted by the server.
                        App.log.Error(e.Message);
                        App.log.Error(e.StackTrace);
                    }

                    new MessageWindow("退款成功！", false, false, this, MessageType.Success).ShowDialog(false);
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result, this);
                    // After showing the error, a "sync.000000" code triggers a reload from the
                    // server so the form reflects the current record.
                    if (result.Code == "sync.000000")
                    {
                        ResetVipInfoFromBe();
                    }
                }
            }
            finally
            {
                LoadingWindow.Current.Hide();
                _isOnVipTk = false;
            }
        }

        private void NameTextBox_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Blocks the Space key in the name box, so names cannot be typed with spaces.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        private void QkButton_OnClick(object sender, RoutedEventArgs e)
        {
            //检查权限
            if (!PermissionEnum.Check(PermissionEnum.VipJs, this))
            {
                return;
            }
            new VipQkWindow(this, _vip).Show();
        }

        private void OpenSzWindow_Click(object sender, RoutedEventArgs e)
        {
            // With DidBalanceClear set to 1, the statement opens in VipSzWindow; otherwise
            // VipDzWindowOld is used.
            if (_vip.DidBalanceClear == 1)
            {
                new VipSzWindow(this, _vip).Show();
            }
            else
            {
                new VipDzWindowOld(this, _vip).Show();
            }
        }

        private void OpenOrderWindow_Click(object sender, RoutedEventArgs e)
        {
            new VipOrderWindow(this, _vip).Show();
        }

        private void OpenMore_Click(object sender, RoutedEventArgs e)
        {
            // Opens the popup that holds the extra actions.
            MorePopup.IsOpen = true;
        }

        private void QkHistoryButton_OnClick(object sender, RoutedEventArgs e)
        {
            // History is looked up by the customer's name, not by Id.
            new VipHistorySzListWindow(this, _vip.VipName).Show();
        }

        public void DoClose()
        {
            // Lets the sale window close this window through the same path as the back button,
            // including unsubscribing and deregistering.
            BackButton_Click(null, null);
        }

        private void VipJsOrderButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Lists recharge orders for this customer by Id.
            new VipRechargeOrderListWindow(this, _vip.Id).Show();
        }
    }
}
