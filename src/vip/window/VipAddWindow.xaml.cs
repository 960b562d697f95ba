/*
 * Lets the user add a member record. On load it asks the server for a generated member code, then
 * binds the form to an AddVipModel. On OK it checks the fields, posts them, and hands the new Vip
 * to the owning list window. The window is meant to be opened through its own ShowDialog, which
 * puts a ShadeWindow between the caller and this window. DoClose relies on that chain when it
 * closes the window.
 */
using BririRia.common;
using BririRia.confirm.window;
using BririRia.main.window;
using BririRia.vip.model;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace BririRia.vip.window
{
    /// <summary>
    /// VipAddWindow.xaml 的交互逻辑
    /// </summary>
    public partial class VipAddWindow : Window
    {
        /// <summary>
        /// Holds the form input. It becomes the DataContext only after the code fetch in the Loaded
        /// handler.
        /// </summary>
        private readonly AddVipModel _addVipModel;
        /// <summary>
        /// Kept apart from Owner because ShowDialog replaces Owner with the shade window, yet
        /// DoSave still needs the caller to decide which list receives the new member.
        /// </summary>
        private readonly Window _ownerWindow;
        /// <summary>
        /// Re-entry guard for DoSave, so a second OK click while a post is running does nothing.
        /// </summary>
        private volatile bool _onSaving;

        /// <summary>
        /// Created in ShowDialog and closed through Owner.Close in DoClose.
        /// </summary>
        private ShadeWindow _shadeWindow;

        public VipAddWindow(Window owner)
        {
            InitializeComponent();
            Owner = _ownerWindow = owner;

            // Size scales with the font resource: a LFontSize2 of 20 gives 640 wide and 768 high,
            // centred on the primary screen.
            double fontSize = (double) Application.Current.Resources["LFontSize2"];
            var width = fontSize * 32;
            var height = width * 1.2;
            Width = width;
            Height = height;
            Left = (SystemParameters.PrimaryScreenWidth - width) / 2;
            Top = (SystemParameters.PrimaryScreenHeight - Height) / 2;

            _addVipModel = new AddVipModel();
        }

        #region pageLoaded

        private async void VipAddWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadingWindow.Current.Show(this);

                // The request runs on a worker thread so the UI stays responsive. A Code of "1"
                // means success, and Data is then the generated code.
                var result = await Task.Run(() => ByHttpClient.Get<string>("/tenant/codes/gencode?codeType=VIP"));
                LoadingWindow.Current.Hide();
                if(result.Code!="1")
                {
                    ByHttpClient.HandleErrorMessage(result, this);
                }
                else
                {
                    _addVipModel.VipCode = result.Data;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Repeats Hide for the exception path, where the Hide above is skipped.
                LoadingWindow.Current.Hide();
            }
            // Set after the fetch, whatever its outcome, so the first binding already shows the
            // generated code, or an empty field if the fetch failed.
            DataContext = _addVipModel;
        }

        #endregion pageLoaded

        #region save

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(_addVipModel.VipCode))
            {
                new MessageWindow("编号不能为空！", false, false, this, MessageType.Info).ShowDialog(false, true);
                VipCodeTextBox.Focus();
                VipCodeTextBox.SelectAll();
                return;
            }
            // Only the length is tested here: "123" is rejected, while "12345" passes.
            if(_addVipModel.VipCode.Length<4)
            {
                new MessageWindow("编号必须为4位数字！", false, false, this, MessageType.Info).ShowDialog(false, true);
                VipCodeTextBox.Focus();
                VipCodeTextBox.SelectAll();
                return;
            }
            if (string.IsNullOrWhiteSpace(_addVipModel.VipName))
            {
                new MessageWindow("名称不能为空！", false, false, this, MessageType.Info).ShowDialog(false, true);
                VipNameTextBox.Focus();
                VipNameTextBox.SelectAll();
                return;
            }
            if (!InputCheck.NameCheck(_addVipModel.VipName))
            {
                new MessageWindow("名称只能为汉字，字母和数字！", false, false, this, MessageType.Info).ShowDialog(false, true);
                VipNameTextBox.Focus();
                VipNameTextBox.SelectAll();
                return;
            }
            // The phone is optional and is validated only when something was typed.
            if (!string.IsNullOrWhiteSpace(_addVipModel.MobilePhone) && !InputCheck.MobilePhoneCheck(_addVipModel.MobilePhone))
            {
                new MessageWindow("手机号码不正确！", false, false, this, MessageType.Info).ShowDialog(false, true);
                MobilePhoneTextBox.Focus();
                MobilePhoneTextBox.SelectAll();
                return;
            }
            // A blank credit limit becomes 0; anything else goes through Convert.ToDecimal with
            // the current culture.
            decimal maxCredit = 0;
            if(!string.IsNullOrWhiteSpace(_addVipModel.MaxCredit))
            {
                maxCredit = Convert.ToDecimal(_addVipModel.MaxCredit);
            }
            // A blank phone is sent as null rather than as whitespace.
            var postVip = new PostVip()
            {
                VipCode=_addVipModel.VipCode,
                VipName = _addVipModel.VipName,
                MobilePhone = string.IsNullOrWhiteSpace(_addVipModel.MobilePhone)?null: _addVipModel.MobilePhone,
                AllowCredit = _addVipModel.AllowCredit,
                MaxCredit = maxCredit,
                Tag = _addVipModel.Tag,
                EnableFlag =true
            };
            DoSave(postVip);
        }

        private async void DoSave(PostVip postVip)
        {
            // The flag is read and set on the UI thread before the first await, so a second click
            // is turned away here.
            if (_onSaving)
            {
                return;
            }
            _onSaving = true;

            Vip vip = null;
            try
            {
                LoadingWindow.Current.Show(this);
                //调用接口
                var result = await Task.Run(() => ByHttpClient.Post<Vip>("/tenant/vips", postVip));
                LoadingWindow.Current.Hide();
                if(result.Code== "1")
                {
                    vip = result.Data;
                    // The returned record is overwritten with the submitted values so the list
                    // shows exactly what was entered. The bool credit flag becomes byte 1 or 0,
                    // and the new member starts with a zero balance.
                    vip.AllowCredit = postVip.AllowCredit == true ? (byte) 1 : (byte) 0;
                    vip.MaxCredit = postVip.MaxCredit;
                    vip.MobilePhone = postVip.MobilePhone;
                    vip.VipCode = postVip.VipCode;
                    vip.VipName = postVip.VipName;
                    vip.Tag = postVip.Tag;
                    vip.AccountBalance = 0;
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(result, this);
                }
            }
            finally
            {
                LoadingWindow.Current.Hide();
                // The window closes only after a successful save; on failure it stays open so the
                // input can be corrected.
                if(vip!=null)
                {
                    if (_ownerWindow is VipListWindow)
                    {
                        // This dialog and its shade close first, then the list selects the new
                        // member and closes itself.
                        DoClose();
                        ((VipListWindow)_ownerWindow).SelectVipAndClose(vip);
                    }
                    else if (_ownerWindow is VipListPopupWindow)
                    {
                        DoClose();
                        ((VipListPopupWindow)_ownerWindow).SelectVipAndClose(vip);
                    }
                    else
                    {
                        DoClose();
                    }
                }
                // Cleared in finally so a failed or thrown save still allows another attempt.
                _onSaving = false;
            }
        }

        #endregion save

        #region common

        private void Header_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        /// <summary>
        /// Hides Window.ShowDialog. The shade is owned by the caller, then becomes this window's
        /// owner so the dialog stacks above the dimmed caller.
        /// </summary>
        public void ShowDialog()
        {
            _shadeWindow = new ShadeWindow
            {
                Owner = Owner
            };
            _shadeWindow.Show();
            Owner = _shadeWindow;
            base.ShowDialog();
        }

        private void DoClose()
        {
            // Detaches the bindings from the model before the window goes away.
            DataContext = null;
            // Owner.Owner is the original caller only when the window was opened through
            // ShowDialog above. It is activated first so focus returns to it rather than to the
            // closing shade.
            Owner.Owner.Activate();
            Close();
            // Closes the shade window created in ShowDialog.
            Owner.Close();
        }

        #endregion common
    }
}
