/*
 * Hosts the settings pages in a Frame, switched by a column of SettingsItemControl entries matched
 * by Uid. Pages are created on first visit and cached in fields until the window is closed with
 * Back or Escape. Loaded must run before any item click, because it sets the initial selection
 * that the click handler later unselects. The share entry opens its own modal window without
 * changing the selection.
 */
using System.Windows;
using System.Windows.Input;
using BririRia.main.control;
using BririRia.main.window;
using BririRia.settings.page;

namespace BririRia.settings.window
{
    public partial class SettingsWindow
    {
        /// <summary>
        /// Set in OnLoaded; the click handler calls SetSelected(false) on it without a null check.
        /// </summary>
        private SettingsItemControl _selectedSettingsItem;
        private AccountPage _accountPage;
        private PrintPage _printPage;
        private AboutUsPage _aboutUsPage;

        public SettingsWindow(Window owner)
        {
            InitializeComponent();
            Owner = owner;
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // Drops the cached pages before closing, then hands focus back to the owner.
            _accountPage = null;
            _printPage = null;
            _aboutUsPage = null;
            Owner.Activate();
            Close();
        }

        private void SettingsWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Starts on the account page and marks its entry selected, so exactly one entry is
            // selected from then on.
            AccountManager.SetSelected(true);
            _selectedSettingsItem = AccountManager;
            Frame.Content = _accountPage = new AccountPage(this);
        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Escape))
            {
                // The back handler ignores its arguments, so passing nulls is enough.
                BackButton_Click(null, null);
            }
        }

        private void SettingHelp_OnClick(object sender, RoutedEventArgs e)
        {
            new SettingsHelpWindow(this).Show();
        }

        private void SettingsItemControl_OnClick(object sender, RoutedEventArgs e)
        {
            var control = (SettingsItemControl) sender;
            // Handled before the selection logic, so opening the share window leaves the current
            // page and highlight as they are.
            if (control.Uid == "ShareOrder")
            {
                new WeChatShareWindow(this).ShowDialog();
                return;
            }
            // Clicking the current entry again does nothing, so its page is not reloaded.
            if (_selectedSettingsItem == control) return;
            _selectedSettingsItem.SetSelected(false);
            control.SetSelected(true);
            _selectedSettingsItem = control;
            // If a Uid matches none of the three pages, the highlight still moves but the Frame
            // keeps its previous page.
            if (control.Uid == "AccountManager")
            {
                if (_accountPage == null)
                {
                    _accountPage = new AccountPage(this);
                }
                Frame.Content = _accountPage;
                return;
            }
            if (control.Uid == "PrintSettings")
            {
                if (_printPage == null)
                {
                    _printPage = new PrintPage(this);
                }
                Frame.Content = _printPage;
                return;
            }
            if (control.Uid == "AboutUs")
            {
                if (_aboutUsPage == null)
                {
                    _aboutUsPage = new AboutUsPage();
                }
                Frame.Content = _aboutUsPage;
            }
        }
    }
}
