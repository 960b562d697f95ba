/*
 * A confirmation window that shows a message and collects free text, always displayed over a
 * ShadeWindow. ShowDialog shows the shade and makes it this window's Owner. DoClose then activates
 * the shade's owner and closes both windows. Submitting closes the windows and passes the
 * description text to SubmitButtonClick; the cancel and close buttons only close.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BririRia.main.window;

namespace BririRia.confirm.window
{
    /// <summary>
    /// ConfirmWithDescriptionWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ConfirmWithDescriptionWindow : Window
    {
        public delegate void SubmitButtonClickEvent(string desc);

        /// <summary>
        /// The callback receives the description text as it stands at submit, which may be empty.
        /// </summary>
        public SubmitButtonClickEvent SubmitButtonClick;

        private ShadeWindow _shadeWindow;

        /// <summary>
        /// 带说明的确认窗体
        /// </summary>
        /// <param name="confirmMessage"></param>
        /// <param name="owner"></param>
        public ConfirmWithDescriptionWindow(string confirmMessage, Window owner)
        {
            InitializeComponent();

            ConformMsgTextBlock.Text = confirmMessage;

            Owner = owner;

            double basicFontSize = (double)Application.Current.Resources["BasicFontSize"];

            // For example, a BasicFontSize of 16 gives a 320 by 256 window.
            this.Width = basicFontSize * 20;
            this.Height = basicFontSize * 16;

            DescriptionTextBox.Focus();
        }

        /// <summary>
        /// 鼠标在窗体标题栏按下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HeaderGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// 取消按钮的按下事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LeftButton_Click(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        private void RightButton_Click(object sender, RoutedEventArgs e)
        {
            // DoClose runs before the callback, so the handler runs with both windows already
            // closed.
            DoClose();

            if (SubmitButtonClick != null)
            {
                SubmitButtonClick(DescriptionTextBox.Text);
            }
        }

        /// <summary>
        /// 带遮罩以模态方式显示窗体
        /// </summary>
        public void ShowDialog()
        {
            _shadeWindow = new ShadeWindow();
            _shadeWindow.Owner = Owner;
            _shadeWindow.Show();
            // This swap is what lets DoClose treat Owner as the shade and Owner.Owner as the
            // caller's window.
            Owner = _shadeWindow;

            base.ShowDialog();
        }

        private void DoClose()
        {
            Owner.Owner?.Activate();
            Close();
            Owner.Close();
        }

        /// <summary>
        /// 关闭按钮按下事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        private void Window_OnLoaded(object sender, RoutedEventArgs e)
        {
        }



        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Return, including while typing in the description box, submits the current
            // text.
            if (Keyboard.IsKeyDown(Key.Return))
            {
                RightButton_Click(null, null);
            }
        }
    }
}
