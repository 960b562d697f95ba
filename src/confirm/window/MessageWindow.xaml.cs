/*
 * Shows a modal message box whose icon, button layout and close button are chosen by its
 * constructors, optionally behind a shade window. ShowDialog(bool, bool, double) creates a
 * ShadeWindow over the caller's owner and then makes that shade this dialog's owner; DoClose
 * reverses this by activating the shade's owner and closing both windows. The confirm button, the
 * cancel button and the Enter key all go through DoClose first, and only after that is the
 * matching callback invoked, if one is set. The dialog's size comes from the application resource
 * BasicFontSize, first in the constructor and again once the message label has been laid out.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using BririRia.customize;
using BririRia.main.window;
using BririRia.common;

namespace BririRia.confirm.window
{
    /// <summary>
    /// MessageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MessageWindow : Window
    {
        #region Fields

        private static Brush _info = new SolidColorBrush(Color.FromRgb(64, 158, 255));
        private static Brush _warning = new SolidColorBrush(Color.FromRgb(230, 162, 60));
        private static Brush _error = new SolidColorBrush(Color.FromRgb(245, 108, 108));
        private static Brush _success = new SolidColorBrush(Color.FromRgb(103, 194, 58));
        private static Brush _choice = new SolidColorBrush(Color.FromRgb(140, 35, 50));

        public delegate void CancelButtonClickEvent();

        /// <summary>
        /// Invoked with no arguments when the cancel button is clicked, after the dialog has
        /// closed; the close X does not call it. Callers attach with += and may leave it null.
        /// </summary>
        public CancelButtonClickEvent CancelButtonClick;

        public delegate void ConfirmButtonClickEvent();

        /// <summary>
        /// Invoked after the dialog has closed when the confirm button is clicked or Enter is
        /// pressed; a null value means nothing more happens.
        /// </summary>
        public ConfirmButtonClickEvent ConfirmButtonClick;
        /// <summary>
        /// Records which button grid is visible, so SetConfirmButtonStyle styles the confirm button
        /// the user actually sees.
        /// </summary>
        private readonly bool _showCancel;

        /// <summary>
        /// Compared against the requested type in SetMessageType; the shown code never reassigns
        /// it, so it stays Info.
        /// </summary>
        private MessageType _messageType = MessageType.Info;

        /// <summary>
        /// Set by ShowDialog and read by DoClose to decide whether Owner is a shade window that
        /// must also be closed.
        /// </summary>
        private bool _showShadow = true;

        private ShadeWindow _shadeWindow;

        #endregion

        #region Constructor

        /// <summary>
        /// </summary>
        /// <param name="message"></param>
        /// <param name="showCancel">是否显示取消按钮</param>
        /// <param name="showClose">是否显示关闭的X号</param>
        /// <param name="owner"></param>
        /// <param name="messageType"></param>
        public MessageWindow(string message, bool showCancel, bool showClose,
            Window owner, MessageType messageType = MessageType.Info)
            : this(owner, messageType)
        {
            _showCancel = showCancel;
            Message = message;
            // There are two button grids, one with a cancel button and one without, and each has
            // its own confirm button; exactly one grid is made visible.
            GridWithCancel.Visibility = showCancel ? Visibility.Visible : Visibility.Collapsed;
            GridWithoutCancel.Visibility = showCancel ? Visibility.Collapsed : Visibility.Visible;
            CloseButton.Visibility = showClose ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// </summary>
        /// <param name="message"></param>
        /// <param name="showCancel">是否显示取消按钮</param>
        /// <param name="showClose">是否显示关闭的X号</param>
        /// <param name="owner"></param>
        /// <param name="messageType"></param>
        public MessageWindow(string title, string message, bool showCancel, bool showClose,
            Window owner, MessageType messageType)
            : this(owner, messageType)
        {
            Title1 = title;
            Message = message;
            _showCancel = showCancel;
            GridWithCancel.Visibility = showCancel ? Visibility.Visible : Visibility.Collapsed;
            GridWithoutCancel.Visibility = showCancel ? Visibility.Collapsed : Visibility.Visible;
            CloseButton.Visibility = showClose ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Requesting Info returns at once and leaves the default icon as it is. Any other type
        /// collapses the Info icon and shows the icon for that type, and a value not listed here
        /// leaves no icon visible.
        /// </summary>
        private void SetMessageType(MessageType messageType)
        {
            if (messageType == _messageType)
            {
                return;
            }
            InfoMessageIcon.Visibility = Visibility.Collapsed;

            switch (messageType)
            {
                case MessageType.Info:
                    break;
                case MessageType.Success:
                    SuccessMessageIcon.Visibility = Visibility.Visible;
                    break;
                case MessageType.Warning:
                    WarningMessageIcon.Visibility = Visibility.Visible;
                    break;
                case MessageType.Error:
                    ErrorMessageIcon.Visibility = Visibility.Visible;
                    break;
                case MessageType.Choice:
                    ChoiceMessageIcon.Visibility = Visibility.Visible;
                        break;
                default:
                break;
            }
        }

        /// <summary>
        /// Shared base for both public constructors. It builds the XAML tree, which must happen
        /// before any named control is touched, then sets the owner and sizes the window from
        /// BasicFontSize. That resource must hold a boxed double, or the unboxing cast throws. For
        /// example, with BasicFontSize 14 the width is 294, and both Height and MinHeight are 168.
        /// </summary>
        private MessageWindow(Window owner, MessageType messageType)
        {
            InitializeComponent();
            Owner = owner;

            var basicFontSize = (Double)Application.Current.Resources["BasicFontSize"];
            this.Width = basicFontSize*21;

            this.Height = this.MinHeight = basicFontSize * 12;

            SetMessageType(messageType);
        }

        #endregion

        #region  Fields

        private string Title1
        {
            set { TitleLabel.Text = value; }
        }

        /// <summary>
        /// Write-only. A null or whitespace value leaves the label's XAML text in place. Anything
        /// longer than 100 characters is cut to its first 100, so a 150-character message shows
        /// only characters 0 to 99.
        /// </summary>
        private string Message
        {
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    if (value.Length > 100)
                    {
                        value = value.Substring(0, 100);
                    }
                    MessageLabel.Text = value;
                }
            }
        }

        /// <summary>
        ///   设置取消按钮显示文本
        /// </summary>
        public string CancelButtonText
        {
            set
            {
                CancelButton.Content = value;
            }
        }

        /// <summary>
        ///   设置取消按钮显示样式
        /// </summary>
        public void SetCancelButtonStyle(Style style)
        {
            CancelButton.Style= style;
        }

        /// <summary>
        /// Only the confirm button inside the visible grid gets the style; the hidden one keeps its
        /// XAML style.
        /// </summary>
        public void SetConfirmButtonStyle(Style style)
        {
            if (_showCancel)
            {
                ConfirmButton1.Style = style;
            }
            else
            {
                ConfirmButton.Style = style;
            }
        }

        /// <summary>
        ///   设置确定按钮显示内容
        /// </summary>
        public string ConfirmButtonText
        {
            // Both confirm buttons get the text, so the label is right whichever grid the
            // constructor made visible.
            set
            {
                ConfirmButton.Content = value;
                ConfirmButton1.Content = value;
            }
        }
        #endregion

        #region  Events
        /// <summary>
        ///   取消按钮Click事件
        /// </summary>
        private void LeftButton_Click(object sender, RoutedEventArgs e)
        {
            // DoClose runs before the callback, so by the time CancelButtonClick executes, Close
            // has already been called on this dialog and, when shaded, on its shade window.
            DoClose();
            if (CancelButtonClick != null)
            {
                CancelButtonClick();
            }
        }

        /// <summary>
        ///   确定按钮Click事件
        /// </summary>
        private void RightButton_Click(object sender, RoutedEventArgs e)
        {
            DoClose();
            if (ConfirmButtonClick != null)
            {
                ConfirmButtonClick();
            }
        }

        /// <summary>
        ///   窗口拖动
        /// </summary>
        private void HeaderGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        ///   关闭按钮Click事件
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        /// <summary>
        ///   关闭窗口
        /// </summary>
        public void DoClose()
        {
            // When shaded, Owner is the ShadeWindow set in ShowDialog, so Owner.Owner is the
            // window the caller passed in. That window is activated before both windows close, so
            // focus goes back to it.
            if (_showShadow)
            {
                var app = Owner.Owner;
                app?.Activate();
                Close();
                Owner.Close();

            }
            else
            {
                // Without a shade, the owner is the caller's window and it stays open; only this
                // dialog closes.
                Owner?.Activate();
                Close();
            }
        }

        #endregion

        /// <summary>
        /// With showShadow, a ShadeWindow owned by the current owner is opened and becomes this
        /// dialog's owner. With shadowInOwner, the shade is sized to the owner instead. For
        /// example, an owner at left 100, top 200, sized 800 by 600, with shadowGap 20, gives a
        /// shade at left 85, top 185, sized 780 by 580.
        /// </summary>
        public void ShowDialog(bool shadowInOwner = false, bool showShadow = true, double shadowGap = 0)
        {
            _showShadow = showShadow;
            if (showShadow)
            {
                _shadeWindow = new ShadeWindow();
                _shadeWindow.Owner = Owner;
                if (shadowInOwner)
                {
                    _shadeWindow.WindowState = WindowState.Normal;
                    _shadeWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    _shadeWindow.Top = Owner.Top - 5 - shadowGap/2;
                    _shadeWindow.Left = Owner.Left - 5 - shadowGap/2;
                    _shadeWindow.Width = Owner.Width - 10 - shadowGap/2;
                    _shadeWindow.Height = Owner.Height - 10 - shadowGap/2;
                    WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }

                // WPF only accepts a window as an owner once it has been shown, so the shade is
                // shown before the swap below.
                _shadeWindow.Show();

                // After this swap, DoClose depends on Owner being the shade window.
                Owner = _shadeWindow;
            }
            base.ShowDialog();
        }

        private void Window_OnLoaded(object sender, RoutedEventArgs e)
        {
            var basicFontSize = (Double)Application.Current.Resources["BasicFontSize"];
            // Recomputes the height once the message label has its laid-out size. With
            // BasicFontSize 14 and a label 40 high, the requested height is 159, but the MinHeight
            // of 168 set in the constructor keeps the window at 168.
            this.Height = basicFontSize * 8.5 + MessageLabel.ActualHeight;
        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Enter acts like the confirm button, and every key event, Enter or not, is marked
            // handled here.
            if (Keyboard.IsKeyDown(Key.Return))
            {
                RightButton_Click(null, null);
            }
            e.Handled = true;
        }
    }
}
