/*
 * Holds the login window's view state: four mutually exclusive sign-in modes, flags derived from
 * them, a title and try-account panel flags, all reported to bindings through PropertyChanged.
 * Switching a mode on through its setter clears the other three and then announces every derived
 * flag, so the view sees a single mode at a time.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using BririRia.Properties;

namespace BririRia.login.model
{
    public class LoginModel : System.ComponentModel.INotifyPropertyChanged
    {
        private bool _isShowTryAccountPanel;
        private bool _isQrLogin;
        private bool _isCaptchaLogin;
        private bool _isUsernameLogin;
        private bool _isEmployeeLogin;
        private string _loginTitle = "登录";
        private bool _isTryAccountNotFilled = true;

        public bool IsQrLogin
        {
            get { return _isQrLogin; }
            set
            {
                // The field is stored and announced before ResetVisibility runs, so the derived
                // flags it refreshes already read the new value.
                _isQrLogin = value; OnPropertyChanged();
                if (value)
                {
                    ResetVisibility(3);
                }
            }
        }
        public bool IsEmployeeLogin
        {
            get { return _isEmployeeLogin; }
            set
            {
                _isEmployeeLogin = value; OnPropertyChanged();
                if (value)
                {
                    ResetVisibility(4);
                }
            }
        }
        public bool IsCaptchaLogin
        {
            get { return _isCaptchaLogin; }
            set
            {
                _isCaptchaLogin = value; OnPropertyChanged();
                if (value)
                {
                    ResetVisibility(2);
                }
            }
        }

        public bool IsUsernameLogin
        {
            get { return _isUsernameLogin; }
            set
            {
                _isUsernameLogin = value; OnPropertyChanged();
                if (value)
                {
                    ResetVisibility(1);
                }
            }
        }

        /// <summary>
        /// Code 1 is username and password, 2 captcha, 3 QR code and 4 employee ID; it clears the
        /// three other modes, whose setters receive false and so never call back here, then raises
        /// change notices for the five derived flags. Any other code only raises those notices.
        /// </summary>
        private void ResetVisibility(int code)
        {
            if (code == 1) // 帐号密码登录
            {
                IsCaptchaLogin = false;
                IsEmployeeLogin = false;
                IsQrLogin = false;
            }
            else if (code == 2) // 验证码登录
            {
                IsUsernameLogin = false;
                IsEmployeeLogin = false;
                IsQrLogin = false;
            }
            else if (code == 4) // 工号登录
            {
                IsUsernameLogin = false;
                IsCaptchaLogin = false;
                IsQrLogin = false;
            }
            else if (code == 3) // 二维码登录
            {
                IsUsernameLogin = false;
                IsCaptchaLogin = false;
                IsEmployeeLogin = false;
            }
            // The derived flags have no setters, so they are refreshed only here, that is only
            // when some mode is turned on; turning a mode off by itself notifies just that mode.
            OnPropertyChanged(nameof(IsTenantLogin));
            OnPropertyChanged(nameof(IsShowPasswordLoginButton));
            OnPropertyChanged(nameof(IsShowQrLoginButton));
            OnPropertyChanged(nameof(IsShowCaptchaLoginButton));
            OnPropertyChanged(nameof(IsShowPassword));
        }

        /// <summary>
        /// For example, with captcha mode on, IsTenantLogin and IsShowPasswordLoginButton are true
        /// while IsShowQrLoginButton, IsShowCaptchaLoginButton and IsShowPassword are false.
        /// </summary>
        public bool IsTenantLogin => IsCaptchaLogin || IsUsernameLogin;
        public bool IsShowPasswordLoginButton => IsCaptchaLogin || IsQrLogin;
        public bool IsShowQrLoginButton => IsEmployeeLogin;
        public bool IsShowCaptchaLoginButton => IsUsernameLogin;
        public bool IsShowPassword => IsUsernameLogin || IsEmployeeLogin;
        public string LoginTitle { get { return _loginTitle; } private set { _loginTitle = value; OnPropertyChanged(); } }

        public bool IsShowTryAccountPanel
        {
            get { return _isShowTryAccountPanel; }
            set { _isShowTryAccountPanel = value; OnPropertyChanged(); }
        }

        public bool IsTryAccountNotFilled
        {
            get { return _isTryAccountNotFilled; }
            set { _isTryAccountNotFilled = value; OnPropertyChanged(); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscriber the null check skips the call; the name defaults to the calling
            // property through CallerMemberName.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
