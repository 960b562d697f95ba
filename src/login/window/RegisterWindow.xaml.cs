/*
 * Drives a WPF registration form whose fields are checked as they lose focus, with the verdicts
 * written as tip text and colour into a bound notify-property model. Username and mobile phone
 * first pass local rules and are then checked against the server, while the password pair and the
 * six-character code are checked only locally. A field counts as passed only when its tip reads
 * exactly "OK", and both the code request and the final submit re-read those tips. A successful
 * code request stores the captcha id and starts a countdown timer, and the submit later sends that
 * id with the typed code. Closing the window exits the process, unless GoBack closes it and hands
 * control back to the owner window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using BririRia.app;
using BririRia.common;
using BririRia.common.utils;
using BririRia.confirm.window;
using BririRia.Properties;
using BririRia.result;
using BririRia.system.model;
using BririRia.tenant.model;

namespace BririRia.login.window
{
    /// <summary>
    /// RegisterWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RegisterWindow
    {
        /// <summary>
        /// Binding source for MainPanel, set in the constructor; its tip strings double as the
        /// pass/fail state read by IsTenantInfoOk and RegisterButton_OnClick.
        /// </summary>
        private readonly RegisterModel _registerModel = new RegisterModel();
        /// <summary>
        /// Id returned by a successful code request and sent with the typed code on register; it
        /// stays null until a code has been requested.
        /// </summary>
        private string _captchaId;
        /// <summary>
        /// Countdown timer for the resend button; replaced on each new request and stopped when
        /// leaving through GoBack.
        /// </summary>
        private DispatcherTimer _timer;

        /// <summary>
        /// The owner is the window to return to, and this window takes its exact size and position
        /// so the switch looks seamless.
        /// </summary>
        public RegisterWindow(Window owner)
        {
            InitializeComponent();

            Owner = owner;
            Width = owner.Width;
            Height = owner.Height;
            Left = owner.Left;
            Top = owner.Top;

            MainPanel.DataContext = _registerModel;

            // The background is decoded at the window's pixel size rather than the full image
            // size, and Freeze makes the bitmap immutable so WPF can share it without change
            // tracking.
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.UriSource =
                new Uri("pack://application:,,,/Resources/background/1920/login.jpg");
            bitmapImage.DecodePixelWidth = (int) Width;
            bitmapImage.DecodePixelHeight = (int) Height;
            bitmapImage.EndInit();
            bitmapImage.Freeze();
            Background = new ImageBrush(bitmapImage);

            Username.Focus();
        }

        /// <summary>
        /// Lets the user drag the borderless window by its header.
        /// </summary>
        private void HeaderGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Restores the owner at this window's current position, so a window moved here reappears
        /// in the same place.
        /// </summary>
        private void GoBack(object sender, RoutedEventArgs e)
        {
            Owner.Activate();
            Owner.Top = Top;
            Owner.Left = Left;
            Owner.Show();

            if (_timer != null)
            {
                _timer.Stop();
                _timer = null;
            }

            // Unhooking the handler first means this Close returns to the owner instead of running
            // Environment.Exit; any other way of closing still ends the process.
            Closed -= RegisterWindow_OnClosed;
            Close();
        }

        /// <summary>
        /// Marking the event handled drops any typed text that fails the letter-or-digit check, so
        /// it never reaches the box.
        /// </summary>
        private void Username_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !InputCheck.NatureNumberAndLetterCheck(e.Text);
        }

        /// <summary>
        /// Called only after the local length and pattern checks pass; it asks the server whether
        /// the name is free and sets the tip from the reply code.
        /// </summary>
        private async void ValidateUsername()
        {
            string url = "/platform/tenant/exist-account?username=" + Username.Text;
            Result<object> resultR = ByHttpClient.Get<object>(url, null, false);

            // Code "1" means the name is free, so the tip becomes "OK", which IsTenantInfoOk reads
            // as passed.
            if (resultR.Code == "1")
            {
                _registerModel.UsernameTip = @"OK";
                _registerModel.UsernameBrush = Brushes.Green;
            }
            else if (resultR.Code == "register.000004")
            {
                _registerModel.UsernameTip = @"用户名已存在";
                _registerModel.UsernameBrush = Brushes.Red;
            }
            else
            {
                // Any other code goes to the shared error handler, and the tip is left as it was.
                ByHttpClient.HandleErrorMessage(resultR, this, true);
            }
        }

        /// <summary>
        /// Same flow as ValidateUsername, but for the phone number, with "register.000005" meaning
        /// the number is already registered.
        /// </summary>
        private async void ValidateMobilePhone()
        {
            string url = "/platform/tenant/exist-phone?mobilePhone=" + MobilePhone.Text;
            Result<object> resultR = ByHttpClient.Get<object>(url, null, false);

            if (resultR.Code == "1")
            {
                _registerModel.MobilePhoneTip = @"OK";
                _registerModel.MobilePhoneBrush = Brushes.Green;
            }
            else if (resultR.Code == "register.000005")
            {
                _registerModel.MobilePhoneTip = @"手机号已存在";
                _registerModel.MobilePhoneBrush = Brushes.Red;
            }
            else
            {
                ByHttpClient.HandleErrorMessage(resultR, this, true);
            }
        }

        /// <summary>
        /// One handler serves three boxes, picked by reference comparison against the named
        /// controls; a box matching none of them is ignored.
        /// </summary>
        private void TextBox_OnLostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox) sender;

            string text = textBox.Text;
            if (textBox == Username)
            {
                // Checks run in order and the first failure wins; for example a five-letter name
                // fails on length before the pattern check runs, so only text of 6 to 20
                // characters that passes UserNameCheck triggers the server call.
                if (string.IsNullOrWhiteSpace(text))
                {
                    _registerModel.UsernameTip = @"账号不能为空";
                    _registerModel.UsernameBrush = Brushes.Red;
                }
                else if (text.Length < 6)
                {
                    _registerModel.UsernameTip = @"不能少于6个字符";
                    _registerModel.UsernameBrush = Brushes.Red;
                }
                else if (text.Length > 20)
                {
                    _registerModel.UsernameTip = @"不能多于20个字符";
                    _registerModel.UsernameBrush = Brushes.Red;
                }
                else if (!InputCheck.UserNameCheck(text))
                {
                    _registerModel.UsernameTip = @"账号必须为字母开头+数字组合";
                    _registerModel.UsernameBrush = Brushes.Red;
                }
                else
                {
                    ValidateUsername();
                }
            }
            else if (textBox == MobilePhone)
            {
                // Only a number that passes MobilePhoneCheck reaches the server, so a malformed
                // one never triggers a network call.
                if (string.IsNullOrWhiteSpace(text))
                {
                    _registerModel.MobilePhoneTip = @"手机号不能为空";
                    _registerModel.MobilePhoneBrush = Brushes.Red;
                }
                else if (!InputCheck.MobilePhoneCheck(text))
                {
                    _registerModel.MobilePhoneTip = @"手机号格式不正确";
                    _registerModel.MobilePhoneBrush = Brushes.Red;
                }
                else
                {
                    ValidateMobilePhone();
                }
            }
            else if (textBox == ValidationCode)
            {
                // Only the length is checked here, so any six characters get "OK"; whether the
                // code is right is decided by the server on register.
                if (string.IsNullOrWhiteSpace(text))
                {
                    _registerModel.ValidationCodeTip = @"验证码不能为空";
                    _registerModel.ValidationCodeBrush = Brushes.Red;
                }
                else if (text.Length != 6)
                {
                    _registerModel.ValidationCodeTip = @"请输入正确的验证码";
                    _registerModel.ValidationCodeBrush = Brushes.Red;
                }
                else
                {
                    _registerModel.ValidationCodeTip = @"OK";
                    _registerModel.ValidationCodeBrush = Brushes.Green;
                }
            }
        }

        /// <summary>
        /// Keeps typed characters to digits only, like the username filter above.
        /// </summary>
        private void MobilePhone_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !InputCheck.NatureNumberCheck(e.Text);
        }

        /// <summary>
        /// Both password boxes share this handler; note that inside it `password` is always the
        /// value of the box that lost focus.
        /// </summary>
        private void PasswordBox_OnLostFocus(object sender, RoutedEventArgs e)
        {
            PasswordBox passwordBox = (PasswordBox) sender;
            string password = passwordBox.Password;
            if (passwordBox == Password)
            {
                // The main password only has to be non-blank and at least 6 characters long.
                if (string.IsNullOrWhiteSpace(password))
                {
                    _registerModel.PasswordTip = @"密码不能为空";
                    _registerModel.PasswordBrush = Brushes.Red;
                }
                else if (password.Length < 6)
                {
                    _registerModel.PasswordTip = @"不能少于6个字符";
                    _registerModel.PasswordBrush = Brushes.Red;
                }
                else
                {
                    _registerModel.PasswordTip = @"OK";
                    _registerModel.PasswordBrush = Brushes.Green;
                }

                // The confirm field is re-checked whenever the main password changes, but only
                // once something has been typed there, so an untouched confirm box keeps its hint.
                string confirmPassword = ConfirmPassword.Password;
                if (!string.IsNullOrWhiteSpace(confirmPassword))
                {
                    if (password != confirmPassword)
                    {
                        _registerModel.ConfirmPasswordTip = @"密码和确认密码不一致";
                        _registerModel.ConfirmPasswordBrush = Brushes.Red;
                    }
                    else
                    {
                        _registerModel.ConfirmPasswordTip = @"OK";
                        _registerModel.ConfirmPasswordBrush = Brushes.Green;
                    }
                }
            }
            else if (passwordBox == ConfirmPassword)
            {
                // In this branch `password` holds the confirm value and `securePassword` the main
                // one; each early return leaves the first failing reason as the tip.
                string securePassword = Password.Password;
                if (string.IsNullOrWhiteSpace(password))
                {
                    _registerModel.ConfirmPasswordTip = @"确认密码不能为空";
                    _registerModel.ConfirmPasswordBrush = Brushes.Red;
                    return;
                }
                if (password.Length < 6)
                {
                    _registerModel.ConfirmPasswordTip = @"不能少于6个字符";
                    _registerModel.ConfirmPasswordBrush = Brushes.Red;
                    return;
                }

                if (securePassword != password)
                {
                    _registerModel.ConfirmPasswordTip = @"密码和确认密码不一致";
                    _registerModel.ConfirmPasswordBrush = Brushes.Red;
                    return;
                }

                _registerModel.ConfirmPasswordTip = @"OK";
                _registerModel.ConfirmPasswordBrush = Brushes.Green;
            }
        }

        #region 是否通过租户信息验证

        /// <summary>
        /// Checks the four account fields in on-screen order and puts focus on the first one whose
        /// tip is not exactly "OK", so a field never visited still shows its grey hint and fails.
        /// </summary>
        private bool IsTenantInfoOk()
        {
            if (_registerModel.UsernameTip != @"OK")
            {
                SetTextFocus(Username);
                return false;
            }
            if (_registerModel.PasswordTip != @"OK")
            {
                SetPasswordFocus(Password);
                return false;
            }
            if (_registerModel.ConfirmPasswordTip != @"OK")
            {
                SetPasswordFocus(ConfirmPassword);
                return false;
            }
            if (_registerModel.MobilePhoneTip != @"OK")
            {
                SetTextFocus(MobilePhone);
                return false;
            }

            return true;
        }

        #endregion

        #region 获取验证码

        /// <summary>
        /// A code is only requested once all account fields have passed, since the request uses the
        /// phone number typed in.
        /// </summary>
        private void RetrieveValidationCode_OnClick(object sender, RoutedEventArgs e)
        {
            if (!IsTenantInfoOk()) return;

            RetrieveValidationCode();
        }

        /// <summary>
        /// On success it keeps the returned id for DoRegister, disables the send button and shows a
        /// confirmation before the countdown starts.
        /// </summary>
        private async void RetrieveValidationCode()
        {
            string mobilePhone = MobilePhone.Text;
            Result<string> resultR = ByHttpClient.Get<string>("/captcha/phone?operateType=REG&mobilePhone=" + mobilePhone, null, false);

            if (resultR.Code == "1")
            {
                SendCode.IsEnabled = false;
                _captchaId = resultR.Data;

                new MessageWindow("验证码发送成功！", false, false, this, MessageType.Success)
                    .ShowDialog(true);

                // The countdown shows 60 at once, and each one-second tick lowers it, so the label
                // reads 59, 58 and so on down to 0; the tick after 0 restores the label and
                // enables the button, about 61 seconds in all.
                int i = 60;
                SendCode.Content = string.Format("重新发送(" + i + ")");

                // Stops any earlier timer before making a new one, so two countdowns never write
                // to the same button.
                if (_timer != null)
                {
                    _timer.Stop();
                    _timer = null;
                }

                _timer = new DispatcherTimer();
                _timer.Interval = TimeSpan.FromMilliseconds(1000);
                // The lambda captures the local `i`, so each timer counts its own copy down from
                // 60.
                _timer.Tick += (sender, args) =>
                {
                    if (i > 0)
                    {
                        i -= 1;
                        SendCode.Content = string.Format("重新发送(" + i + ")");
                    }
                    else
                    {
                        SendCode.Content = "获取验证码";
                        SendCode.IsEnabled = true;
                        _timer.Stop();
                    }
                };
                _timer.Start();
            }
            else
            {
                ByHttpClient.HandleErrorMessage(resultR, this, true);
            }
        }

        #endregion

        /// <summary>
        /// Focusing alone would leave the caret at the start, so it is moved to the end of the
        /// existing text.
        /// </summary>
        private void SetTextFocus(TextBox textBox)
        {
            textBox.Focus();
            textBox.SelectionStart = textBox.Text.Length;
        }

        private void SetPasswordFocus(PasswordBox passwordBox)
        {
            passwordBox.Focus();
        }

        #region 注册

        /// <summary>
        /// View model for the form: each field has a tip string and a brush, starting as a grey
        /// hint and set to red or green by the focus handlers, while the three booleans hold how
        /// the user heard of the software.
        /// </summary>
        private class RegisterModel : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            private bool _fromNetwork;
            private bool _fromFriend;
            private bool _fromReferrer;

            public bool FromNetwork
            {
                get => _fromNetwork;
                set
                {
                    _fromNetwork = value;
                    OnPropertyChanged();
                }
            }

            public bool FromFriend
            {
                get => _fromFriend;
                set
                {
                    _fromFriend = value;
                    OnPropertyChanged();
                }
            }

            public bool FromReferrer
            {
                get => _fromReferrer;
                set
                {
                    _fromReferrer = value;
                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// The starting hint is never "OK", so a field the user never leaves fails
            /// IsTenantInfoOk.
            /// </summary>
            private string _usernameTip = @"以字母开头+数字，6-20个字符";

            public string UsernameTip
            {
                get => _usernameTip;
                set
                {
                    _usernameTip = value;
                    OnPropertyChanged();
                }
            }

            private Brush _usernameBrush = Brushes.DarkGray;

            public Brush UsernameBrush
            {
                get => _usernameBrush;
                set
                {
                    _usernameBrush = value;
                    OnPropertyChanged();
                }
            }

            private string _passwordTip = @"6-20个字符，使用字母数字组成";

            public string PasswordTip
            {
                get => _passwordTip;
                set
                {
                    _passwordTip = value;
                    OnPropertyChanged();
                }
            }

            private Brush _passwordBrush = Brushes.DarkGray;

            public Brush PasswordBrush
            {
                get => _passwordBrush;
                set
                {
                    _passwordBrush = value;
                    OnPropertyChanged();
                }
            }

            private string _confirmPasswordTip = @"再次输入密码";

            public string ConfirmPasswordTip
            {
                get => _confirmPasswordTip;
                set
                {
                    _confirmPasswordTip = value;
                    OnPropertyChanged();
                }
            }

            private Brush _confirmPasswordBrush = Brushes.DarkGray;

            public Brush ConfirmPasswordBrush
            {
                get => _confirmPasswordBrush;
                set
                {
                    _confirmPasswordBrush = value;
                    OnPropertyChanged();
                }
            }

            private string _mobilePhoneTip = @"输入有效手机号码";

            public string MobilePhoneTip
            {
                get => _mobilePhoneTip;
                set
                {
                    _mobilePhoneTip = value;
                    OnPropertyChanged();
                }
            }

            private Brush _mobilePhoneBrush = Brushes.DarkGray;

            public Brush MobilePhoneBrush
            {
                get => _mobilePhoneBrush;
                set
                {
                    _mobilePhoneBrush = value;
                    OnPropertyChanged();
                }
            }

            private string _validationCodeTip = @"填写收到的验证码";

            public string ValidationCodeTip
            {
                get => _validationCodeTip;
                set
                {
                    _validationCodeTip = value;
                    OnPropertyChanged();
                }
            }

            private Brush _validationCodeBrush = Brushes.DarkGray;

            public Brush ValidationCodeBrush
            {
                get => _validationCodeBrush;
                set
                {
                    _validationCodeBrush = value;
                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// CallerMemberName fills in the calling property's name, so each setter raises the
            /// event for itself without passing a string.
            /// </summary>
            [NotifyPropertyChangedInvocator]
            protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Gatekeeper for submission: account fields, then the code, then the licence box, then the
        /// source choice, with focus or a message for the first failure and DoRegister called only
        /// when every check passes.
        /// </summary>
        private void RegisterButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (!IsTenantInfoOk()) return;

            if (_registerModel.ValidationCodeTip != @"OK")
            {
                SetTextFocus(ValidationCode);
                return;
            }

            if (LicenseCheckBox.IsChecked != true)
            {
                new MessageWindow("请先阅读并同意软件使用许可协议！", false, false, this, MessageType.Info).ShowDialog(true);
                return;
            }

            // At least one of the three source flags must be set, and choosing a referrer also
            // needs a selection in the combo box.
            if (!_registerModel.FromFriend && !_registerModel.FromNetwork && !_registerModel.FromReferrer)
            {
                new MessageWindow("请选择软件获知方式！", false, false, this, MessageType.Info).ShowDialog(true);
                return;
            }

            if (_registerModel.FromReferrer && ReferrerComboBox.SelectedItem == null)
            {
                new MessageWindow("请选择推荐人！", false, false, this, MessageType.Info).ShowDialog(true);
                return;
            }

            DoRegister();
        }

        /// <summary>
        /// Builds the tenant record from the form and posts it together with the stored captcha id
        /// and the typed code; on success the form grid is hidden and the success grid shown.
        /// </summary>
        private async void DoRegister()
        {
            // The password is sent as its Md5Utils hash, not as typed, and Device is "P@" followed
            // by the "mac" system parameter.
            TenantInfo tenantInfo = new TenantInfo
            {
                Username = Username.Text,
                Password = Md5Utils.Md5Encrypt(Password.Password),
                MobilePhone = MobilePhone.Text,
                Device = "P@" + SystemParam.Get("mac"),
                Rt = (byte?) (_registerModel.FromReferrer ? 1 : _registerModel.FromNetwork ? 2 : 3),
                Referrer = _registerModel.FromReferrer ? (string) ReferrerComboBox.SelectedValue : null
            };

            string captcha = ValidationCode.Text;
            string url = "platform/tenant/register?captchaId=" + _captchaId + "&captcha=" + captcha;

            Result<int?> resultR = ByHttpClient.Post<int?>(url, tenantInfo, null, false);

            if (resultR.Code == "1")
            {
                RegisterGrid.Visibility = Visibility.Hidden;
                RegisterOkGrid.Visibility = Visibility.Visible;
            }
            else
            {
                ByHttpClient.HandleErrorMessage(resultR, this, true);
            }
        }

        #endregion

        /// <summary>
        /// Uses the same return path as the back button; GoBack does not read its arguments, so
        /// nulls are passed.
        /// </summary>
        private void RegisterOkButton_OnClick(object sender, RoutedEventArgs e)
        {
            GoBack(null, null);
        }

        /// <summary>
        /// Opens the licence text as a modal window owned by this one.
        /// </summary>
        private void LicenseButton_OnClick(object sender, RoutedEventArgs e)
        {
            new LicenseWindow(this).ShowDialog();
        }

        //这里是取推荐人列表
        private void Referrer_OnChecked(object sender, RoutedEventArgs e)
        {
            // The list is fetched only once; if the combo already has items, checking the option
            // again does nothing.
            if (ReferrerComboBox.HasItems)
            {
                return;
            }

            string url = "";
            string referrerUrl = "";

            // Reads optional "url" and "referrer_url" elements from config.xml in the app folder;
            // a missing file, bad XML or blank element just leaves the empty defaults, and errors
            // are only logged.
            try
            {
                XDocument doc = XDocument.Load(AppDomain.CurrentDomain.BaseDirectory + "config.xml");

                if (doc.Root != null)
                {
                    XElement urlElement = doc.Root.Element("url");
                    if (urlElement != null)
                    {
                        string value = urlElement.Value;
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            url = value;
                        }
                    }

                    XElement referrerUrlElement = doc.Root.Element("referrer_url");
                    if (referrerUrlElement != null)
                    {
                        string value = referrerUrlElement.Value;
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            referrerUrl = value;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                App.log.Error(exception.Message);
                App.log.Error(exception.StackTrace);
            }

            // With no configured base address the built-in one is used.
            if (string.IsNullOrWhiteSpace(url))
            {
                url = "https://portal.example";
            }

            // The server's "register_referrer_url" overrides any value from config.xml; if the key
            // is missing, the dictionary indexer throws, the error is caught and logged, and the
            // earlier value is kept.
            try
            {
                Result<Dictionary<string, string>> urlsResultR = ByHttpClient.GetWithoutToken<Dictionary<string, string>>(url + "/api/platform/urls", null);
                if (urlsResultR.Code == "1")
                {
                    referrerUrl = urlsResultR.Data["register_referrer_url"];
                }
            }
            catch (Exception exception)
            {
                App.log.Error(exception.Message);
                App.log.Error(exception.StackTrace);
            }

            // Order of precedence for the list address: server reply first, then config.xml, then
            // this built-in default.
            if (string.IsNullOrWhiteSpace(referrerUrl))
            {
                referrerUrl = "https://admin.example/api/platform/users/referrers";
            }

            // Fetched without a token because the user is not logged in yet; on a failed reply the
            // combo stays empty, so the next check tries again.
            Result<System.Collections.Generic.List<ReferrerModel>> resultR =
                ByHttpClient.GetWithoutToken<System.Collections.Generic.List<ReferrerModel>>(
                    referrerUrl, null);

            if (resultR.Code == "1")
            {
                ReferrerComboBox.ItemsSource = resultR.Data;
            }
        }

        /// <summary>
        /// Shape of one item in the referrer list; only UserCode is read from the reply.
        /// </summary>
        private class ReferrerModel
        {
            public string UserCode { get; set; }
        }

        /// <summary>
        /// Any close other than GoBack, such as the window's own close button, ends the whole
        /// application with exit code 0.
        /// </summary>
        private void RegisterWindow_OnClosed(object sender, EventArgs e)
        {
            Environment.Exit(0);
        }
    }
}
