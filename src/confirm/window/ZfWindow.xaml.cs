using System.Windows;
using System.Windows.Input;
using BririRia.main.window;

namespace BririRia.confirm.window
{
    /// <summary>
    /// ZfWindow.xaml: confirms voiding a sale with a reason, and lets the cashier take the voided
    /// sale back into the till ("reuse").
    /// </summary>
    public partial class ZfWindow : Window
    {
        public delegate void ZfButtonClickEvent(string desc, bool reuse);

        public ZfButtonClickEvent ZfButtonClick;

        private ShadeWindow _shadeWindow;

        public ZfWindow(string confirmMessage, Window owner)
        {
            InitializeComponent();

            ConformMsgTextBlock.Text = confirmMessage;

            Owner = owner;

            var basicFontSize = (double) Application.Current.Resources["BasicFontSize"];
            Width = basicFontSize * 20;
            Height = basicFontSize * 18;

            DescriptionTextBox.Focus();
        }

        private void HeaderGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void LeftButton_Click(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        /// <summary>
        /// Closes first, then passes the reason and the reuse choice to the callback.
        /// </summary>
        private void RightButton_Click(object sender, RoutedEventArgs e)
        {
            DoClose();

            ZfButtonClick?.Invoke(DescriptionTextBox.Text, ReuseCheckBox.IsChecked ?? false);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        /// <summary>
        /// 带遮罩以模态方式显示窗体
        /// </summary>
        public new void ShowDialog()
        {
            // DoClose relies on Owner being the shade, so the window must be opened here.
            _shadeWindow = new ShadeWindow {Owner = Owner};
            _shadeWindow.Show();
            Owner = _shadeWindow;

            base.ShowDialog();
        }

        private void DoClose()
        {
            Owner.Owner?.Activate();
            Close();
            Owner.Close();
        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Escape))
            {
                DoClose();
            }
            else if (Keyboard.IsKeyDown(Key.Return))
            {
                RightButton_Click(null, null);
            }
        }
    }
}
