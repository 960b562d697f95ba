/*
 * Asks for an order code, a description and a print choice, checks the code, and then passes all
 * three to ConfirmButtonClick before closing. The code is rejected when it is blank, when it trims
 * to 0 or 00, or when t_pending_sale already has a row with state 1 and the same sale_code. Each
 * rejection opens a MessageWindow whose confirm puts focus back in the code box. ShowDialog opens
 * a ShadeWindow first and makes it the owner, and DoClose closes that shade too. The print
 * checkbox reflects and updates the print_gd setting in PrintConfig.
 */
using System;
using System.Data.SQLite;
using System.Windows;
using System.Windows.Input;
using BririRia.main.window;
using BririRia.common;
using BririRia.print.model;

namespace BririRia.confirm.window
{
    /// <summary>
    /// PendingSaleOrderConfirmWindow.xaml 的交互逻辑
    /// </summary>
    /// 

    public partial class PendingSaleOrderConfirmWindow : Window
    {
        #region 构造函数

        public PendingSaleOrderConfirmWindow(Window owner)
        {
            InitializeComponent();
            Owner = owner;

            var basicFontSize = (Double)Application.Current.Resources["BasicFontSize"];

            Width = basicFontSize * 20;
            Height = basicFontSize * 14;
            OrderCode.Focus();
            InitPrintAppCode();

        }

        #endregion

        #region Fields

        /// <summary>
        /// Receives the code as typed, the description text and the checkbox state; an
        /// indeterminate checkbox is passed as false.
        /// </summary>
        public delegate void ConfirmButtonClickEvent(string orderCode,string description,bool isPrint);

        public ConfirmButtonClickEvent ConfirmButtonClick;

        private ShadeWindow _shadeWindow;

        #endregion

        #region Events

        /// <summary>
        ///   关闭按钮Click事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        /// <summary>
        ///   窗口拖动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HeaderGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        ///   确定按钮Click事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RightButton_Click(object sender, RoutedEventArgs e)
        {
            string code = OrderCode.Text;

            if (string.IsNullOrWhiteSpace(code))
            {
                // At this point Owner is the shade window, so the message box opens its own shade
                // above it. Its confirm callback puts focus back in the code box.
                var messageWindow = new MessageWindow("请输入单号！", false, false, Owner, MessageType.Info);
                messageWindow.ConfirmButtonClick += DoCodeFocus;
                messageWindow.ShowDialog(false, true, 0);
                return;
            }

            // Because of Trim, input such as " 0 " also fails this check.
            if (code.Trim() == "0")
            {
                var messageWindow = new MessageWindow("单号不能为0！", false, false, Owner, MessageType.Info);
                messageWindow.ConfirmButtonClick += DoCodeFocus;
                messageWindow.ShowDialog(false, true, 0);
                return;
            }

            if (code.Trim() == "00")
            {
                var messageWindow = new MessageWindow("单号不能为00！", false, false, Owner, MessageType.Info);
                messageWindow.ConfirmButtonClick += DoCodeFocus;
                messageWindow.ShowDialog(false, true, 0);
                return;
            }

            //新加的判断单据是否存在
            object execute = SqliteHelper.Instance.ExecuteScalar("select sale_code from t_pending_sale where state = 1 and sale_code = @code",
                new[] { new SQLiteParameter("@code", code) });
            // ExecuteScalar yields null when no row matches, and IsNullOrWhiteSpace treats that as
            // a free code. A non-empty sale_code means the code is already pending.
            if (!string.IsNullOrWhiteSpace((string)execute))
            {
                //存在
                var messageWindow = new MessageWindow("单号已存在  请重新输入！", false, false, Owner, MessageType.Info);
                messageWindow.ConfirmButtonClick += DoCodeFocus;
                messageWindow.ShowDialog(false, true, 0);
                return;
            }

            // Unlike in MessageWindow, the callback runs before DoClose, while this dialog and its
            // shade are still open.
            if (ConfirmButtonClick != null)
            {
                ConfirmButtonClick(code, Description.Text, PrintCheckBox.IsChecked.GetValueOrDefault());
            }

            DoClose();
        }

        /// <summary>
        ///   取消按钮Click事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LeftButton_Click(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        #endregion

        #region Method

        public void ShowDialog()
        {
            _shadeWindow = new ShadeWindow();
            _shadeWindow.Owner = Owner;

            _shadeWindow.Show();
            Owner = _shadeWindow;
            base.ShowDialog();
        }

        /// <summary>
        /// Relies on ShowDialog having made Owner the shade window. The shade's owner, which is the
        /// caller's window, gets activation and focus back, then this dialog and the shade close.
        /// If ShowDialog was not used, Owner.Close would close the caller's window instead.
        /// </summary>
        private void DoClose()
        {
            var app = Owner.Owner;
            if (app != null)
            {
                app.Activate();
                app.Focus();
            }
            Close();
            Owner.Close();
        }

        private void DoCodeFocus()
        {
            OrderCode.Focus();
        }
        #endregion

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Enter submits exactly as the confirm button does, with all the same checks.
            if (Keyboard.IsKeyDown(Key.Return))
            {
                RightButton_Click(null, null);
            }
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // CanExecute is left at its default of false and the query is marked handled, so any
            // command bound to this handler reports as unavailable.
            e.Handled = true;
        }

        private void PrintTenantWmCode_OnClick(object sender, RoutedEventArgs e)
        {
            ResetPrintAppCode();
        }

        private void InitPrintAppCode()
        {
        }

        private void ResetPrintAppCode()
        {
        }

        #region 界面设定

        private void PendingSaleOrderConfirmWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            InitPrint();
        }

        //初始化打印配置
        private void InitPrint()
        {
            // The checkbox starts from the stored print_gd setting. The handlers are attached only
            // after this, so the initial assignment does not write the value back.
            PrintCheckBox.IsChecked = PrintConfig.IsPrintFunc("print_gd");
            PrintCheckBox.Checked += PrintCheckBox_OnChecked;
            PrintCheckBox.Unchecked += PrintCheckBox_OnUnchecked;

        }

        private void PrintCheckBox_OnChecked(object sender, RoutedEventArgs e)
        {
            PrintConfig.Set("print_gd", "1");
        }

        private void PrintCheckBox_OnUnchecked(object sender, RoutedEventArgs e)
        {
            PrintConfig.Set("print_gd", "0");
        }

        #endregion
    }
}
