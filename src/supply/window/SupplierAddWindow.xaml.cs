/*
 * A WPF dialog for creating a supplier: on load it asks the server for a generated supplier code,
 * then binds the model so the form shows it. OK validates the bound fields, builds a request and
 * posts it in DoSave. Success closes the dialog, and when the original parent is a
 * SupplierListWindow the new supplier is handed back to it. ShowDialog places a ShadeWindow
 * between the parent and this dialog, and DoClose relies on that chain (Owner is the shade,
 * Owner.Owner the parent).
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using BririRia.common;
using BririRia.confirm.window;
using BririRia.main.window;
using BririRia.result;
using BririRia.supply.model;

namespace BririRia.supply.window
{
    public partial class SupplierAddWindow
    {
        /// <summary>
        /// Form fields bind to this model once it becomes the DataContext; validation and the
        /// request read from it.
        /// </summary>
        private readonly AddSupplierModel _addSupplierModel; //新增用的对象
        /// <summary>
        /// Kept apart from Owner because ShowDialog replaces Owner with the shade window; DoSave
        /// uses it to decide whether to pass the supplier back.
        /// </summary>
        private readonly Window _ownerWindow;                //父窗口

        /// <summary>
        /// Blocks a second DoSave while a post is running; cleared in DoSave's finally.
        /// </summary>
        private volatile bool _onSaving;                     //标记是否正在保存中
        private ShadeWindow _shadeWindow;                    //父窗体上的遮罩层

        public SupplierAddWindow(Window owner)
        {
            InitializeComponent();

            //设置父窗口
            Owner = _ownerWindow = owner;

            //设置弹出窗体的大小
            var defaultFont = (double)Application.Current.Resources["LFontSize2"];
            // Size scales with the font resource, e.g. a font size of 14 gives a width of 448 and
            // a height of 537.6.
            var defaultWidth = defaultFont * 32;
            var defaultHeight = defaultWidth * 1.2;

            Width = defaultWidth;
            Height = defaultHeight;

            //设置位置居中
            Left = (SystemParameters.PrimaryScreenWidth - defaultWidth) / 2;
            // Centred on the primary screen, not on the owner window.
            Top = (SystemParameters.PrimaryScreenHeight - Height) / 2;

            _addSupplierModel = new AddSupplierModel();
        }

        //加载窗体
        private async void SupplierAddWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadingWindow.Current.Show(this);

                // The HTTP call runs on a pool thread so the UI stays responsive; a Code of "1"
                // means success.
                var gencodeResult =
                    await Task.Run(() => ByHttpClient.Get<string>("/tenant/codes/gencode?codeType=SUPPLIER"));
                LoadingWindow.Current.Hide();

                if (gencodeResult.Code != "1")
                {
                    ByHttpClient.HandleErrorMessage(gencodeResult, this);
                    return;
                }

                //生成新的编号
                _addSupplierModel.SupplierCode = gencodeResult.Data;
            }
            catch (Exception)
            {
            }
            finally
            {
                LoadingWindow.Current.Hide();
            }

            // Set after the code request so the generated code shows through the binding; it is
            // also set when the request fails or throws, leaving the code blank for manual entry.
            DataContext = _addSupplierModel;
        }

        //确定保存
        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            //编号校验
            if (string.IsNullOrWhiteSpace(_addSupplierModel.SupplierCode))
            {
                new MessageWindow("编号不能为空！", false, false, this).ShowDialog();
                VipCodeTextBox.Focus();
                VipCodeTextBox.SelectAll();
                return;
            }

            // Only the length is checked, so "123" is rejected while "12345" or "abcd" passes.
            if (_addSupplierModel.SupplierCode.Length < 4)
            {
                new MessageWindow("编号必须为4位数字！", false, false, this).ShowDialog();
                VipCodeTextBox.Focus();
                VipCodeTextBox.SelectAll();
                return;
            }

            //校验名称
            if (string.IsNullOrWhiteSpace(_addSupplierModel.SupplierName))
            {
                new MessageWindow("名称不能为空！", false, false, this).ShowDialog();
                VipNameTextBox.Focus();
                VipNameTextBox.SelectAll();
                return;
            }

            if (!InputCheck.NameCheck(_addSupplierModel.SupplierName))
            {
                new MessageWindow("名称只能为汉字，字母和数字！", false, false, this).ShowDialog();
                VipNameTextBox.Focus();
                VipNameTextBox.SelectAll();
                return;
            }

            //校验手机号
            if (!string.IsNullOrWhiteSpace(_addSupplierModel.MobilePhone)
                && !InputCheck.MobilePhoneCheck(_addSupplierModel.MobilePhone))
            {
                new MessageWindow("手机号码不正确！", false, false, this).ShowDialog();
                MobilePhoneTextBox.Focus();
                MobilePhoneTextBox.SelectAll();
                return;
            }

            // A blank phone is sent as null rather than whitespace, and new suppliers are always
            // created enabled.
            var postSupplier = new PostSupplier
            {
                SupplierCode = _addSupplierModel.SupplierCode,
                SupplierName = _addSupplierModel.SupplierName,
                MobilePhone = string.IsNullOrWhiteSpace(_addSupplierModel.MobilePhone)
                    ? null
                    : _addSupplierModel.MobilePhone,
                Tag = _addSupplierModel.Tag,
                EnableFlag = true
            };

            DoSave(postSupplier);
        }

        //保存
        private async void DoSave(PostSupplier postSupplier)
        {
            // A second OK click during a save returns here without posting again.
            if (_onSaving) return;
            _onSaving = true;

            Supplier supplier = null;

            try
            {
                LoadingWindow.Current.Show(this);

                var savePromise =
                    await Task<Result<Supplier>>.Run(() => ByHttpClient.Post<Supplier>("/tenant/suppliers", postSupplier));
                LoadingWindow.Current.Hide();

                if (savePromise.Code == "1")
                {
                    supplier = savePromise.Data;

                    // The returned object's fields are overwritten with the posted values, and the
                    // balance starts at zero.
                    supplier.AccountBalance = 0;
                    supplier.SupplierCode = postSupplier.SupplierCode;
                    supplier.SupplierName = postSupplier.SupplierName;
                    supplier.MobilePhone = postSupplier.MobilePhone;
                    supplier.Tag = postSupplier.Tag;
                }
                else
                {
                    ByHttpClient.HandleErrorMessage(savePromise, this);
                }
            }
            finally
            {
                LoadingWindow.Current.Hide();

                // Only a successful save closes the window; on failure it stays open so the user
                // can correct input.
                if (supplier != null)
                {
                    //如果是从列表中新增供应商，则应该选中供应商关闭弹出窗
                    if (_ownerWindow is SupplierListWindow)
                    {
                        // The dialog and shade close before the list window receives the new
                        // supplier.
                        DoClose();
                        ((SupplierListWindow)_ownerWindow).SelectSupplierAndClose(supplier);
                    }
                    else
                    {
                        DoClose();
                    }
                }

                _onSaving = false;
            }
        }

        //标题头的拖动
        private void Header_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        //关闭弹出窗
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        //显示弹出窗体
        public void ShowDialog()
        {
            //在父窗体上添加遮罩层
            _shadeWindow = new ShadeWindow { Owner = Owner };
            _shadeWindow.Show();
            // Reassigning Owner after the shade is shown keeps this dialog above the shade.
            Owner = _shadeWindow;

            //显示弹出窗
            base.ShowDialog();
        }

        //关闭弹出窗体
        private void DoClose()
        {
            // Detaches the bindings from the model before the window closes.
            DataContext = null;

            // Owner.Owner is the original parent; it is activated before the dialog and shade
            // close so focus returns there.
            Owner.Owner.Activate();
            Close();
            Owner.Close();
        }
    }
}
