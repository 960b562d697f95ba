/*
 * Collects settlement details: a pay mode picked from a row of buttons, Money and Yh values held
 * in a SelectJsModel built from the amount and order count, a description and a print choice. The
 * model becomes MainPanel's DataContext on load, and confirm reads Money and Yh back from it. A
 * zero Money is refused with a MessageWindow that names the selected pay mode. ShowDialog puts a
 * ShadeWindow between the caller and this window, and DoClose closes both. The isVip flag chooses
 * between two print settings and replaces the Yh field's title and placeholder.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using BririRia.common.byenum;
using BririRia.confirm.model;
using BririRia.customize;
using BririRia.main.window;
using BririRia.print.model;

namespace BririRia.confirm.window
{
    /// <summary>
    /// SelectJsWindow.xaml 的交互逻辑
    /// </summary>
    /// 

    public partial class SelectJsWindow : Window
    {

        #region 构造函数

        /// <summary>
        /// PayModeXj starts selected, so _selectPayModeButton is never null once the window is
        /// built.
        /// </summary>
        public SelectJsWindow(Window owner, decimal money, int orderCount, bool isVip)
        {
            InitializeComponent();
            Owner = owner;
            var basicFontSize = (Double)Application.Current.Resources["BasicFontSize"];
            _isVip = isVip;
            Width = basicFontSize * 28;
            Height = basicFontSize * 26;
            _selectJsModel = new SelectJsModel(money, orderCount);

            _selectPayModeButton = this.PayModeXj;
            _selectPayModeButton.BorderBrush = SelectedBorderBrush;
            _selectPayModeButton.Background = SelectedBackground;
            if (!isVip)
            {
                YhTitleTextBlock.Text = "抹零金额";
                YhTitleTextBox.PlaceHolder = "填写抹零";
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// payMode is the Uid of the selected pay mode button, money and yh come from the model,
        /// and isPrint is false for an indeterminate checkbox.
        /// </summary>
        public delegate void ConfirmButtonClickEvent(string payMode, decimal money, decimal yh, string desc, bool isPrint);

        public ConfirmButtonClickEvent ConfirmButtonClick;


        /// <summary>
        /// The button currently drawn with the selected brushes; its Uid is the pay mode code
        /// reported on confirm.
        /// </summary>
        private ByButton _selectPayModeButton;

        private ShadeWindow _shadeWindow;

        private static readonly SolidColorBrush SelectedBorderBrush = new SolidColorBrush(Color.FromRgb(253, 88, 96));
        private static readonly SolidColorBrush SelectedBackground = new SolidColorBrush(Color.FromRgb(255, 237, 238));
        private static readonly SolidColorBrush UnSelectedBorderBrush = new SolidColorBrush(Color.FromRgb(192, 192, 192));
        private static readonly SolidColorBrush UnSelectedBackground = new SolidColorBrush(Color.FromRgb(254, 254, 254));
        private readonly bool _isVip;
        private readonly SelectJsModel _selectJsModel;

        #endregion

        #region Events

        /// <summary>
        /// 窗口拖动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HeaderGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// 取消按钮Click事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LeftButton_Click(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        /// <summary>
        /// 确定按钮Click事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RightButton_Click(object sender, RoutedEventArgs e)
        {
            // A zero amount opens a message owned by this window, which names the pay mode found
            // from the button's Uid, and the dialog stays open.
            if (_selectJsModel.Money == 0)
            {
                string pmName = PayModeEnum.FromCode(_selectPayModeButton.Uid).Name;
                var msg = new MessageWindow(string.Format("{0}不能为0！", pmName), false, false, this, MessageType.Info);
                msg.ShowDialog();
                return;
            }
            // Closes first and then invokes the callback, so the caller runs with this dialog and
            // its shade already closed.
            DoClose();
            if (ConfirmButtonClick != null)
            {
                ConfirmButtonClick(_selectPayModeButton.Uid, _selectJsModel.Money, _selectJsModel.Yh, DescriptionTextBox.Text, PrintCheckBox.IsChecked.GetValueOrDefault());
            }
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
        /// After ShowDialog, Owner is the shade, so Owner.Owner is the caller's window. It is
        /// activated before this dialog and the shade close.
        /// </summary>
        private void DoClose()
        {
            var app = Owner.Owner;
            app?.Activate();
            Close();
            Owner.Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        private void PayMode_Button_Click(object sender, RoutedEventArgs e)
        {
            // sender must be a ByButton or the cast throws. Clicking the button that is already
            // selected changes nothing.
            ByButton buttonThis = (ByButton)sender;
            if (_selectPayModeButton == buttonThis)
            { return; }

            // Highlights the new choice, resets the previous button to the unselected brushes, and
            // then remembers the new one.
            buttonThis.BorderBrush = SelectedBorderBrush;
            buttonThis.Background = SelectedBackground;
            _selectPayModeButton.BorderBrush = UnSelectedBorderBrush;
            _selectPayModeButton.Background = UnSelectedBackground;
            _selectPayModeButton = buttonThis;

        }

        #endregion

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Return))
            {
                // Enter goes through the same zero check as the confirm button.
                RightButton_Click(null, null);
            }
        }
        private void ConfirmWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The model is attached on load; confirm later reads Money and Yh from this same
            // instance.
            MainPanel.DataContext = _selectJsModel;
            InitPrint();
        }

        //初始化打印配置
        private void InitPrint()
        {
            // VIP settlements and supplier settlements keep separate print settings. The handlers
            // are attached after the initial value is set, so loading does not write it back.
            PrintCheckBox.IsChecked = PrintConfig.IsPrintFunc(_isVip ? "print_vip_js" : "print_supplier_js");
            PrintCheckBox.Checked += PrintCheckBox_OnChecked;
            PrintCheckBox.Unchecked += PrintCheckBox_OnUnchecked;

        }

        private void PrintCheckBox_OnChecked(object sender, RoutedEventArgs e)
        {
            PrintConfig.Set(_isVip ? "print_vip_js" : "print_supplier_js", "1");
        }

        private void PrintCheckBox_OnUnchecked(object sender, RoutedEventArgs e)
        {
            PrintConfig.Set(_isVip ? "print_vip_js" : "print_supplier_js", "0");
        }

        /// <summary> 数字输入框的复制粘贴 </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // CanExecute stays false and the query is marked handled, so commands routed here
            // report as unavailable.
            e.Handled = true;
        }
    }
}
