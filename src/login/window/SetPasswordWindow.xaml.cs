/*
 * Validates the two password boxes, then closes itself and its shade before calling the callback
 * with the hashed password. ShowDialog(bool) puts a ShadeWindow between the caller's window and
 * this dialog, and DoClose relies on that chain: Owner is the shade and Owner.Owner is the
 * caller's window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using BririRia.common.utils;
using BririRia.confirm.window;
using BririRia.main.window;

namespace BririRia.login.window
{
    /// <summary>
    /// Asks for a new account password when the mobile number is already bound to another
    /// account; the MD5 of it goes to the callback.
    /// </summary>
    public partial class SetPasswordWindow
    {
        private readonly Action<string> _confirm;
        private ShadeWindow _shadeWindow;

        public SetPasswordWindow(Window owner, Action<string> confirm)
        {
            InitializeComponent();
            Owner = owner;
            _confirm = confirm;
            PasswordBox1.Focus();
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            // Whitespace-only input counts as blank, and the second box is compared only once the
            // first box is filled.
            if (string.IsNullOrWhiteSpace(PasswordBox1.Password))
            {
                new MessageWindow("请输入密码！", false, false, this).ShowDialog(false);
                PasswordBox1.Focus();
                return;
            }
            if (PasswordBox1.Password != PasswordBox2.Password)
            {
                new MessageWindow("两次输入的密码不一致！", false, false, this).ShowDialog(false);
                PasswordBox2.Focus();
                return;
            }
            var password = Md5Utils.Md5Encrypt(PasswordBox1.Password);
            // Closing first means the callback runs with the dialog and shade already gone, so
            // anything it opens is not stacked behind them.
            DoClose();
            _confirm(password);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        private void HeaderGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // The handler ignores its sender and args, so null is passed for both.
                ConfirmButton_Click(null, null);
            }
        }

        /// <summary>
        /// Shows the dialog over a shade that covers the owner only, or the whole screen.
        /// </summary>
        public void ShowDialog(bool shadowInOwner)
        {
            _shadeWindow = new ShadeWindow { Owner = Owner };
            if (shadowInOwner)
            {
                _shadeWindow.Left = Owner.Left;
                _shadeWindow.Top = Owner.Top;
                _shadeWindow.Width = Owner.Width;
                _shadeWindow.Height = Owner.Height;
            }
            _shadeWindow.Show();
            // Re-owning the dialog to the shade keeps it above the shade, while the shade keeps
            // the caller's window as its own Owner.
            Owner = _shadeWindow;
            base.ShowDialog();
        }

        private void DoClose()
        {
            // The caller's window is activated first, then the dialog is closed before the shade
            // that owns it.
            Owner.Owner?.Activate();
            Close();
            Owner.Close();
        }
    }
}
