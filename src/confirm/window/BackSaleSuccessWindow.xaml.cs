/*
 * A modal notice window, sized from the BasicFontSize resource, that can place a ShadeWindow
 * between itself and its caller's window. ShowDialog records whether a shade is used, creates and
 * shows the shade, and then makes the shade this window's Owner. Because of that swap, DoClose
 * uses the shadow flag to decide whether Owner is the shade or the caller's window. The confirm
 * button and the Return key both close the window first and then invoke ConfirmButtonClick.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BririRia.customize;
using BririRia.main.window;

namespace BririRia.confirm.window
{
    /// <summary>
    /// BackSaleSuccessWindow.xaml 的交互逻辑
    /// </summary>
    public partial class BackSaleSuccessWindow : Window
    {
        /// <summary>
        /// Collapsed rather than Hidden, so a hidden close button takes no layout space.
        /// </summary>
        public BackSaleSuccessWindow(bool showClose,Window owner) :this(owner)
        {
            CloseButton.Visibility = showClose ? Visibility.Visible : Visibility.Collapsed;

        }
        /// <summary>
        /// Title1 is set after the chained constructor has run InitializeComponent, so TitleLabel
        /// already exists.
        /// </summary>
        public BackSaleSuccessWindow(string title,bool showClose, Window owner) :this(owner)
        {
            Title1 = title;
            CloseButton.Visibility = showClose ? Visibility.Visible : Visibility.Collapsed;
        }

        public delegate void ConfirmButtonClickEvent();

        /// <summary>
        /// Optional callback; when it is null, confirming only closes the window.
        /// </summary>
        public ConfirmButtonClickEvent ConfirmButtonClick;

        private ShadeWindow _shadeWindow;

        /// <summary>
        /// ShowDialog overwrites this value; DoClose reads it to know whether Owner is the shade
        /// window or the caller's window.
        /// </summary>
        private bool _showShadow = true;

        /// <summary>
        /// 退货成功提示窗体
        /// </summary>
        /// <param name="owner"></param>
        private BackSaleSuccessWindow( Window owner)
        {
            InitializeComponent();

            Owner = owner;

           // The cast throws if the resource is missing or is not a double. For example, a value
           // of 16 gives a 336 by 200 window.
           double basicFontSize = (double)Application.Current.Resources["BasicFontSize"];

            this.Width = basicFontSize * 21;
            this.Height = basicFontSize * 12.5;
        }

        #region 外部调用
        /// <summary>
        /// 设置标题
        /// </summary>
        public string Title1
        {
            set { TitleLabel.Text = value; }
        }
        #endregion

        private void RightButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing comes before the callback, so the handler runs with this window and any
            // shade already closed.
            DoClose();

            if (ConfirmButtonClick != null)
            {
                ConfirmButtonClick();
            }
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
        /// 关闭按钮按下事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        private void DoClose()
        {
            // With a shade, Owner is the shade and Owner.Owner is the caller's window, which is
            // activated before both windows close.
            if (_showShadow)
            {
                Owner.Owner?.Activate();
                Close();
                Owner.Close();
            }
            else
            {
                // Without a shade, Owner is still the caller's window, so only this window closes.
                Owner?.Activate();
                Close();
            }
        }

        /// <summary>
        /// 以模态方式显示窗体
        /// </summary>
        /// <param name="shadowInOwner">遮罩是否只覆盖父窗体，默认是false</param>
        /// <param name="showShadow">是否需要遮罩，默认是true</param>
        public void ShowDialog(bool shadowInOwner = false, bool showShadow = true)
        {
            _showShadow = showShadow;
            if (showShadow)
            {
                _shadeWindow = new ShadeWindow();
                _shadeWindow.Owner = Owner;

                // When true, the shade covers only the owner's bounds; otherwise it keeps the
                // state and size it was created with.
                if (shadowInOwner)
                {
                    _shadeWindow.WindowState = WindowState.Normal;
                    _shadeWindow.Top = Owner.Top;
                    _shadeWindow.Left = Owner.Left;
                    _shadeWindow.Width = Owner.Width;
                    _shadeWindow.Height = Owner.Height;
                }

                _shadeWindow.Show();

                // Making the shade the owner keeps this dialog above the shade. DoClose depends on
                // this swap.
                Owner = _shadeWindow;
            }

            base.ShowDialog();
        }

        private void Window_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Only the vertical position is set, centered on the primary screen; a 200-high window
            // on a 1080-high screen gets Top 440.
            Top = (SystemParameters.PrimaryScreenHeight - this.Height) / 2;
        }



        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            // This checks the live state of Return rather than e.Key. Every key, Return or not, is
            // then marked handled.
            if (Keyboard.IsKeyDown(Key.Return))
            {
                RightButton_Click(null, null);
            }
            e.Handled = true;
        }
    }
}
