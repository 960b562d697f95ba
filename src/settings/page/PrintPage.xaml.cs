/*
 * Backs the printer tab of the settings window: it lists local print queues, loads saved print
 * settings from t_print_config into a PrintSettingsModel, and binds that model to the printer
 * grid. The copy-count and orientation buttons write into the same model and mark the chosen
 * button with the red-border style, while the others get the gray one. The preview button opens a
 * horizontal, vertical or wide preview window according to the model. The test button prints a
 * fixed sample sale once a printer name is saved.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.Linq;
using System.Printing;
using System.Runtime;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using BririRia.common;
using BririRia.confirm.window;
using BririRia.customize;
using BririRia.print.model;
using BririRia.print.utils;
using BririRia.sale.model;
using BririRia.settings.model;
using BririRia.settings.window;

namespace BririRia.settings.page
{
    /// <summary>
    /// PrintPage.xaml 的交互逻辑
    /// </summary>
    public partial class PrintPage : Page
    {
        private readonly SettingsWindow _settingsWindow;
        /// <summary>
        /// Printer choices for PrinterComboBox; each queue's Name is used as both Id and Name.
        /// </summary>
        private readonly ObservableCollection<PrintConfigModel> _printConfigModels = new ObservableCollection<PrintConfigModel>();
        /// <summary>
        /// Shared state for the grid binding, the button handlers and the preview windows, which
        /// all receive this same instance.
        /// </summary>
        private readonly PrintSettingsModel _printSettingsModel = new PrintSettingsModel();

        public PrintPage(SettingsWindow settingsWindow)
        {
            _settingsWindow = settingsWindow;
            InitializeComponent();
            // PageLoad is queued to the UI thread from a pool thread, so the constructor returns
            // before the lists and styles are set.
            Task.Run(() => { Dispatcher.Invoke(PageLoad); });
        }

        private void PageLoad()
        {
            // 查询机器打印机
            var printServer = new LocalPrintServer();
            // Only queues installed on this machine are enumerated; printer connections are not
            // requested.
            var printQueues = printServer.GetPrintQueues(new[] {EnumeratedPrintQueueTypes.Local});
            foreach (var printQueue in printQueues)
            {
                // Skips virtual outputs: XPS and Fax are matched case-sensitively on the full
                // name, while onenote and pdf are matched after ToLower, so a queue whose name
                // contains "PDF" in any casing is dropped.
                if (printQueue.FullName.Contains("XPS")
                    || printQueue.FullName.Contains("Fax")
                    || printQueue.FullName.ToLower().Contains("onenote")
                    || printQueue.FullName.ToLower().Contains("pdf")
                )
                    continue;
                var name = printQueue.Name;
                _printConfigModels.Add(new PrintConfigModel {Id = name, Name = name});
            }

            // 查本地配置
            var printConfigList = SqliteHelper.Instance.Query<PrintConfig>("select * from t_print_config");

            // 初始化settingsModel
            _printSettingsModel.SetDefaultFromPrintConfigList(printConfigList);

            // 渲染下拉列表选项
            PrinterComboBox.ItemsSource = _printConfigModels;
            // Paper-size choices come from static sources on PrintConfig, not from the selected
            // printer.
            PrintSizeComboBox.ItemsSource = PrintConfig.PrintSizeSource;
            PrintWideSizeComboBox.ItemsSource = PrintConfig.PrintWideSizeSource;

            // Bound after SetDefaultFromPrintConfigList has filled the model, so the grid shows
            // the saved values on first render.
            PrinterGrid.DataContext = _printSettingsModel;

            // 渲染打印份数及打印方向按钮样式
            if (_printSettingsModel.PrintTimes == "2")
            {
                PrintTimes2.Style = (Style) Application.Current.Resources["ButtonRedBorderStyle"];
                PrintTimes2.BorderThickness = new Thickness(2);
            }
            else if (_printSettingsModel.PrintTimes == "3")
            {
                PrintTimes3.Style = (Style) Application.Current.Resources["ButtonRedBorderStyle"];
                PrintTimes3.BorderThickness = new Thickness(2);
            }
            else
            {
                // Reached for any value other than "2" or "3", including null or empty, so one
                // copy is the displayed default.
                PrintTimes1.Style = (Style) Application.Current.Resources["ButtonRedBorderStyle"];
                PrintTimes1.BorderThickness = new Thickness(2);
            }

            // Only the selected orientation is restyled here; the other button keeps the style set
            // in markup.
            if (_printSettingsModel.PrintHorizontal)
            {
                PrintModeHorizontal.Style = (Style) Application.Current.Resources["ButtonRedBorderStyle"];
                PrintModeHorizontal.BorderThickness = new Thickness(2);
            }
            else
            {
                PrintModeVertical.Style = (Style) Application.Current.Resources["ButtonRedBorderStyle"];
                PrintModeVertical.BorderThickness = new Thickness(2);
            }
        }

        private void SetPrintSize(string value)
        {
            if (!String.IsNullOrWhiteSpace(value))
            {
                if (value == "3")
                {
                }
                else if (value == "2")
                {
                }
            }
        }

        private void PrintSizeComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void PrintFontSizeComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void PrintButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Test printing needs a saved printer_name; a blank or whitespace value shows a prompt
            // and prints nothing.
            if (String.IsNullOrWhiteSpace(PrintConfig.Get("printer_name")))
            {
                new MessageWindow("请先选择打印机！", false, false, _settingsWindow, MessageType.Info)
                    .ShowDialog(false, true, 0);
                return;
            }

            // The sample totals are consistent: the first line is weight 20 × 6.00 = 120.00 and
            // the second is count 3 × 50.00 = 150.00. Together they make the 270.0 sale, real and
            // received money with nothing returned, and TotalCount 5 = 2 + 3.
            Sale sale = new Sale
            {
                DocumentType = "XS",
                SaleCode = "XS-20190301090828020001",
                CreatedTime = DateTime.Parse("2019-03-01 09:08:28"),
                Description = "上午11点送货到老地方",
                VipCode = "1001",
                VipName = "示例客户",
                SaleMoney = 270.0M,
                RealMoney = 270.0M,
                ReceivedMoney = 270.0M,
                ReturnedMoney = 0.0M,
                TotalCount = 5,
                TotalWeight = 20,
                PayModes = "XJ",
                VipMobilePhone = "138*****000",
                EmployeeCode = "0000",
                EmployeeName = "超级管理员",
                ProductList = new List<SaleProduct>()
                {
                    new SaleProduct
                    {
                        SaleMode = 1,
                        ProductCode = "1001",
                        ProductName = "苹果",
                        ProductPackageName = "纸箱",
                        ProductSpec = "1*90",
                        ProductCount = 2,
                        ProductWeight = 20,
                        ProductPrice = 6.00M,
                        SaleMoney = 120.00M,
                    },
                    new SaleProduct
                    {
                        SaleMode = 2,
                        ProductCode = "1002",
                        ProductName = "柚子",
                        ProductPackageName = "网袋",
                        ProductSpec = "1*160",
                        ProductCount = 3,
                        ProductPrice = 50.00M,
                        SaleMoney = 150.00M,
                    }
                }
            };

            PrintUtils.PrintSaleTest(sale, 0);
        }

        private void ToggleButton_OnChecked(object sender, RoutedEventArgs e)
        {
        }

        private void ToggleButton_OnUnchecked(object sender, RoutedEventArgs e)
        {
        }


        private void ToggleButtonXp_OnChecked(object sender, RoutedEventArgs e)
        {
        }


        private void ToggleButtonWide_OnChecked(object sender, RoutedEventArgs e)
        {
        }


        /// <summary>
        /// Keeps PrintTimes as one of "1", "2" or "3" and restyles all three buttons so exactly one
        /// carries the red border at thickness 2, with the others gray at thickness 1. Clicking the
        /// button that is already selected returns without change.
        /// </summary>
        private void PrintTimes_OnClick(object sender, RoutedEventArgs e)
        {
            // The cast throws InvalidCastException if the handler is wired to a control that is
            // not a ByButton.
            var printTimesButton = (ByButton)sender;

            if (printTimesButton == PrintTimes2)
            {
                if (_printSettingsModel.PrintTimes=="2")
                {
                    return;
                }
                else
                {
                    _printSettingsModel.PrintTimes="2";
                    PrintTimes2.Style = (Style) Application.Current.Resources["ButtonRedBorderStyle"];
                    PrintTimes2.BorderThickness = new Thickness(2);
                    PrintTimes1.Style = (Style) Application.Current.Resources["ButtonGrayBorderStyle"];
                    PrintTimes1.BorderThickness = new Thickness(1);
                    PrintTimes3.Style = (Style) Application.Current.Resources["ButtonGrayBorderStyle"];
                    PrintTimes3.BorderThickness = new Thickness(1);
                    return;
                }
            }

            if (printTimesButton == PrintTimes3)
            {


                if (_printSettingsModel.PrintTimes == "3")
                {
                    return;
                }
                else
                {
                    _printSettingsModel.PrintTimes="3";
                    PrintTimes3.Style = (Style) Application.Current.Resources["ButtonRedBorderStyle"];
                    PrintTimes3.BorderThickness = new Thickness(2);
                    PrintTimes1.Style = (Style) Application.Current.Resources["ButtonGrayBorderStyle"];
                    PrintTimes1.BorderThickness = new Thickness(1);
                    PrintTimes2.Style = (Style) Application.Current.Resources["ButtonGrayBorderStyle"];
                    PrintTimes2.BorderThickness = new Thickness(1);
                    return;
                }
            }
            // Reached for PrintTimes1 or any other sender that is neither PrintTimes2 nor
            // PrintTimes3.
            if (_printSettingsModel.PrintTimes == "1")
            {
                return;
            }
            else
            {
                _printSettingsModel.PrintTimes="1";
                PrintTimes1.Style = (Style) Application.Current.Resources["ButtonRedBorderStyle"];
                PrintTimes1.BorderThickness = new Thickness(2);
                PrintTimes2.Style = (Style) Application.Current.Resources["ButtonGrayBorderStyle"];
                PrintTimes2.BorderThickness = new Thickness(1);
                PrintTimes3.Style = (Style) Application.Current.Resources["ButtonGrayBorderStyle"];
                PrintTimes3.BorderThickness = new Thickness(1);
            }




        }

        /// <summary>
        /// Follows the same pattern for orientation: the horizontal button sets PrintHorizontal,
        /// and any other sender sets PrintVertical. The clicked button gets the red style and the
        /// other gets gray; a click on the orientation already set returns early.
        /// </summary>
        private void PrintModeVH_OnClick(object sender, RoutedEventArgs e)
        {
            var printModeButton = (ByButton)sender;
            if (printModeButton == PrintModeHorizontal)
            {
                if (_printSettingsModel.PrintHorizontal)
                {
                    return;
                }
                else
                {
                    _printSettingsModel.PrintHorizontal=true;
                    PrintModeHorizontal.Style = (Style) Application.Current.Resources["ButtonRedBorderStyle"];
                    PrintModeHorizontal.BorderThickness = new Thickness(2);
                    PrintModeVertical.Style = (Style) Application.Current.Resources["ButtonGrayBorderStyle"];
                    PrintModeVertical.BorderThickness = new Thickness(1);
                    return;
                }
            }
            // Reached for PrintModeVertical or any other sender.
            if (_printSettingsModel.PrintVertical)
            {
                return;
            }
            else
            {
                _printSettingsModel.PrintVertical=true;
                PrintModeVertical.Style = (Style) Application.Current.Resources["ButtonRedBorderStyle"];
                PrintModeVertical.BorderThickness = new Thickness(2);
                PrintModeHorizontal.Style = (Style) Application.Current.Resources["ButtonGrayBorderStyle"];
                PrintModeHorizontal.BorderThickness = new Thickness(1);
            }
        }

        /// <summary>
        /// PrintNormal chooses between the wide preview and the two normal ones, and orientation
        /// matters only for normal paper. A wide setting therefore opens PrintPreviewWide whatever
        /// PrintHorizontal holds. Each preview receives the live model, so it reflects the choices
        /// made on this page.
        /// </summary>
        private void PrintPreview_OnClick(object sender, RoutedEventArgs e)
        {
            if (_printSettingsModel.PrintNormal)
            {
                if (_printSettingsModel.PrintHorizontal)
                {
                    new PrintPreviewHorizontal(_settingsWindow,_printSettingsModel).ShowDialog();
                }
                else
                {
                    new PrintPreviewVertical(_settingsWindow, _printSettingsModel).ShowDialog();


                }
            }
            else
            {
                new PrintPreviewWide(_settingsWindow, _printSettingsModel).ShowDialog();
            }



                }

        private void PrintHelp_OnClick(object sender, RoutedEventArgs e)
        {
            // Opened modeless with Show, so the settings window stays usable while the help is
            // open.
            new PrintHelpWindow(_settingsWindow).Show();
        }
    }
}
