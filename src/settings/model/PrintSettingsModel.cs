/*
 * Holds the receipt-printing options shown in settings. Each option lives in a private field, and
 * each setter writes the new value through PrintConfig.Set under a fixed key before raising a
 * change notification. SetDefaultFromPrintConfigList goes the other way: it fills the fields
 * straight from stored key/value pairs without writing back or notifying, so it belongs before the
 * model is bound. Several setters are coupled: horizontal and vertical are kept opposite, wide and
 * normal ticket modes exclude each other, choosing a print size also sets the font size, and the
 * Wm code flag carries the Sk code flag with it. Static members build image paths under the
 * application base directory and report whether those files exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BririRia.common.cache;
using BririRia.common.model;
using BririRia.print.model;

namespace BririRia.settings.model
{
    public class PrintSettingsModel : NotifyPropertyChangedModel
    {

        /// <summary>
        /// 打印小票数量
        /// </summary>
        private string _printTimes = "1";
        /// <summary>
        /// 打印大小
        /// </summary>
        private string _printSize = "3";

        /// <summary>
        /// Width value persisted under "print_wide_size"; nothing in this class derives it from
        /// other settings or feeds it into them.
        /// </summary>
        private string _printWideSize = "15";

        /// <summary>
        /// The default "15" matches the font that PrintSize assigns for its default "3", so the
        /// pair starts consistent.
        /// </summary>
        private string _printFontSize = "15";

        /// <summary>
        /// 打印租户地址
        /// </summary>
        private bool _printTenantAddress = true;

        private bool _printTenantTelephone = true;

        private bool _printTenantMobilePhone = true;

        /// <summary>
        /// Defaults to true while _printVertical defaults to false, so the two start as opposites,
        /// as their setters keep them.
        /// </summary>
        private bool _printHorizontal = true;
        private bool _printTenantSkCode = true;
        private bool _printTenantWmCode = true;
        /// <summary>
        /// Static cache shared by all instances; it is filled on the first WmImageSource read that
        /// finds a non-blank URL and is not rebuilt after that.
        /// </summary>
        private static string _wmImageSource;
        public static string SkImageSource
        {
            get
            {
                // Rebuilt on every read from the tenant's DefaultSkLink, so it follows changes to
                // the cached tenant info; string concatenation yields a non-null path even when
                // the link is null.
                string path = AppDomain.CurrentDomain.BaseDirectory + "Resources/images/" + TenantInfoCache.TenantInfo.DefaultSkLink;
                return path;

            }
        }
        public static string WmImageSource
        {
            get
            {
                // A null cache means either first use or an earlier read that found a blank URL,
                // so a later read tries again once the URL is present.
                if (_wmImageSource == null)
                {
                    string wxacodeUrl = TenantInfoCache.TenantInfo.WxacodeUrl;
                    if (!string.IsNullOrWhiteSpace(wxacodeUrl))
                    {
                        // Keeps only the text after the last slash: for "a/b/code.png" lastIndexOf
                        // is 3 and the file name is "code.png"; with no slash lastIndexOf is -1
                        // and Substring(0) keeps the whole string.
                        int lastIndexOf = wxacodeUrl.LastIndexOf("/", StringComparison.Ordinal);
                        _wmImageSource = AppDomain.CurrentDomain.BaseDirectory + "Resources/wxacode/" + wxacodeUrl.Substring(lastIndexOf + 1);
                    }
                }
                return _wmImageSource;
            }
        }

        public static bool IsSkCodeExist
        {
            get
            {
                // Checks the file system on every read, so the result reflects whether the file is
                // present at that moment.
                if (SkImageSource != null && File.Exists(SkImageSource))
                {
                    return true;
                }
                return false;
            }
        }

        public static bool IsWmCodeExist
        {
            get
            {
                // False while the Wm URL is blank, because WmImageSource is then null.
                if (WmImageSource != null && File.Exists(WmImageSource))
                {
                    return true;
                }
                return false;
            }
        }

        public bool PrintTenantAddress
        {
            get { return _printTenantAddress; }
            set
            {
                _printTenantAddress = value;
                // Booleans are persisted as "1" or "0", and the loader treats only "1" as true.
                PrintConfig.Set("print_tenant_address", _printTenantAddress ? "1" : "0");
                OnPropertyChanged("PrintTenantAddress");
            }
        }

        public bool PrintHorizontal
        {
            get { return _printHorizontal; }
            set
            {
                // Both fields and both keys are written so the stored and in-memory values stay
                // opposite; both names are raised so each bound control refreshes.
                _printHorizontal = value;
                _printVertical = !value;
                PrintConfig.Set("print_horizontal", _printHorizontal ? "1" : "0");
                PrintConfig.Set("print_vertical", _printHorizontal ? "0" : "1");
                OnPropertyChanged("PrintHorizontal");
                OnPropertyChanged("PrintVertical");
            }
        }

        private bool _printVertical;

        public bool PrintVertical
        {
            get { return _printVertical; }
            set
            {
                // Mirror of the PrintHorizontal setter with the roles swapped.
                _printVertical = value;
                _printHorizontal = !value;
                PrintConfig.Set("print_vertical", _printVertical ? "1" : "0");
                PrintConfig.Set("print_horizontal", _printVertical ? "0" : "1");
                OnPropertyChanged("PrintHorizontal");
                OnPropertyChanged("PrintVertical");
            }
        }

        public bool PrintTenantTelephone
        {
            get { return _printTenantTelephone; }
            set
            {
                _printTenantTelephone = value;
                PrintConfig.Set("print_tenant_telephone", _printTenantTelephone ? "1" : "0");
                OnPropertyChanged("PrintTenantTelephone");
            }
        }

        public bool PrintTenantMobilePhone
        {
            get { return _printTenantMobilePhone; }
            set
            {
                _printTenantMobilePhone = value;
                PrintConfig.Set("print_tenant_mobile_phone", _printTenantMobilePhone ? "1" : "0");
                OnPropertyChanged("PrintTenantMobilePhone");
            }
        }

        public bool PrintTenantSkCode
        {
            get { return _printTenantSkCode; }
            set
            {
                _printTenantSkCode = value;
                PrintConfig.Set("print_tenant_sk_code", _printTenantSkCode ? "1" : "0");
                OnPropertyChanged("PrintTenantSkCode");
            }
        }

        public bool PrintTenantWmCode
        {
            get { return _printTenantWmCode; }
            set
            {
                _printTenantWmCode = value;
                PrintConfig.Set("print_tenant_wm_code", _printTenantWmCode ? "1" : "0");
                OnPropertyChanged("PrintTenantWmCode");
                // Assigning through the property rather than the field persists
                // "print_tenant_sk_code" and raises its notification, so switching the Wm code on
                // or off switches the Sk code the same way.
                PrintTenantSkCode = PrintTenantWmCode;
            }
        }

        /// <summary>
        /// Defaults to true with _printWide false, so normal ticket mode is the starting choice.
        /// </summary>
        private bool _printNormal = true;

        private bool _printSaleCount = true;

        public bool PrintSaleCount
        {
            get { return _printSaleCount; }
            set
            {
                _printSaleCount = value;
                PrintConfig.Set("print_sale_count", _printSaleCount ? "1" : "0");
                OnPropertyChanged("PrintSaleCount");
            }
        }

        private bool _printSalePrice = true;

        public bool PrintSalePrice
        {
            get { return _printSalePrice; }
            set
            {
                _printSalePrice = value;
                PrintConfig.Set("print_sale_price", _printSalePrice ? "1" : "0");
                OnPropertyChanged("PrintSalePrice");
            }
        }
        private bool _printSaleMoney = true;
        public bool PrintSaleMoney
        {
            get { return _printSaleMoney; }
            set
            {
                _printSaleMoney = value;
                PrintConfig.Set("print_sale_money", _printSaleMoney ? "1" : "0");
                OnPropertyChanged("PrintSaleMoney");
            }
        }

        private bool _doPrint;
        public bool DoPrint
        {
            get { return _doPrint; }
            set
            {
                _doPrint = value;
                // Stored under "do_print"; this class only records the flag and does nothing else
                // when it changes.
                PrintConfig.Set("do_print", _doPrint ? "1" : "0");
                OnPropertyChanged("DoPrint");
            }
        }

        private string _printerName;
        public string PrinterName
        {
            get { return _printerName; }
            set
            {
                _printerName = value;
                // The name is handed to PrintConfig.Set as given, null included.
                PrintConfig.Set("printer_name", _printerName);
                OnPropertyChanged("PrinterName");
            }
        }
        public string PrintSize
        {
            get { return _printSize; }
            set
            {
                // Returning early on an unchanged value skips the font reset below, so a font size
                // chosen by hand survives re-selecting the same print size.
                if (_printSize == value)
                {
                    return;
                }
                _printSize = value;
                // Each known size resets the font through PrintFontSize, which persists
                // "print_font_size": "1" gives "12", "2" gives "13.5" and "3" gives "15"; any
                // other size leaves the font as it was.
                if (_printSize == "1")
                {
                    PrintFontSize = "12";
                }
                else if (_printSize == "2")
                {
                    PrintFontSize = "13.5";
                }
                else if (_printSize == "3")
                {
                    PrintFontSize = "15";
                }
                PrintConfig.Set("print_size", _printSize);
                OnPropertyChanged("PrintSize");
            }
        }
        public string PrintWideSize
        {
            get { return _printWideSize; }
            set
            {
                if (_printWideSize == value)
                {
                    return;
                }
                _printWideSize = value;
                PrintConfig.Set("print_wide_size", _printWideSize);
                OnPropertyChanged("PrintWideSize");
            }
        }
        public string PrintTimes
        {
            get { return _printTimes; }
            set
            {
                // Unlike PrintSize and PrintWideSize there is no equality check, so every
                // assignment persists and notifies.
                _printTimes = value;
                PrintConfig.Set("print_times", _printTimes);
                OnPropertyChanged("PrintTimes");
            }
        }
        private bool _printWide ;

        public bool PrintWide
        {
            get { return _printWide; }
            set
            {
                _printWide = value;
                // Only switching on persists a mode: true writes "w" and clears normal, while
                // false changes this flag alone, writes nothing and leaves _printNormal as it was.
                if (_printWide)
                {
                    PrintConfig.Set("print_ticket_mode", "w");
                    _printNormal = false;
                }
                OnPropertyChanged("PrintWide");
                // Both names are raised because the field behind PrintNormal may have changed
                // without its setter running.
                OnPropertyChanged("PrintNormal");
            }
        }
        public bool PrintNormal
        {
            get { return _printNormal; }
            set
            {
                _printNormal = value;
                // Same rule as PrintWide, with "n" as the stored mode.
                if (_printNormal)
                {
                    PrintConfig.Set("print_ticket_mode", "n");
                    _printWide = false;
                }
                OnPropertyChanged("PrintNormal");
                OnPropertyChanged("PrintWide");
            }
        }
        public string PrintFontSize
        {
            get { return _printFontSize; }
            set
            {
                _printFontSize = value;
                PrintConfig.Set("print_font_size", _printFontSize);
                OnPropertyChanged("PrintFontSize");
            }
        }
        /// <summary>
        /// 设置默认值
        /// </summary>
        /// <param name="printConfigs"></param>
        public void SetDefaultFromPrintConfigList(List<PrintConfig> printConfigs)
        {
            // Null or empty input leaves every current value in place.
            if (printConfigs == null || printConfigs.Count == 0)
            {
                return;
            }
            // Entries are applied in list order, so when a key appears twice the later value wins.
            foreach (PrintConfig printConfig in printConfigs)
            {
                SetValueFromPrintConfig(printConfig);
            }
        }


        /// <summary>
        /// 设置默认值通过PrintConfig
        /// </summary>
        /// <param name="printConfig"></param>
        private void SetValueFromPrintConfig(PrintConfig printConfig)
        {
            if (printConfig == null)
            {
                return;
            }
            // Writes fields directly and bypasses the setters, so loading neither writes back
            // through PrintConfig.Set, nor raises notifications, nor applies the size-to-font
            // pairing; unknown keys fall through to default and are ignored.
            switch (printConfig.Key)
            {
                case "do_print":
                    _doPrint = printConfig.Value == "1";
                    break;
                case "print_vertical":
                    _printVertical = printConfig.Value == "1";
                    break;
                case "print_horizontal":
                    _printHorizontal = printConfig.Value == "1";
                    break;
                case "print_tenant_address":
                    _printTenantAddress = printConfig.Value == "1";
                    break;
                case "print_tenant_telephone":
                    _printTenantTelephone = printConfig.Value == "1";
                    break;
                case "print_tenant_mobile_phone":
                    _printTenantMobilePhone = printConfig.Value == "1";
                    break;
                case "print_tenant_sk_code":
                    _printTenantSkCode = printConfig.Value == "1";
                    break;
                case "print_tenant_wm_code":
                    _printTenantWmCode = printConfig.Value == "1";
                    break;
                case "print_sale_count":
                    _printSaleCount = printConfig.Value == "1";
                    break;
                case "print_sale_price":
                    _printSalePrice = printConfig.Value == "1";
                    break;
                case "print_sale_money":
                    _printSaleMoney = printConfig.Value == "1";
                    break;
                case "print_times":
                    _printTimes = printConfig.Value;
                    break;
                case "print_size":
                    _printSize = printConfig.Value;
                    break;
                case "printer_name":
                    _printerName = printConfig.Value;
                    break;
                case "print_font_size":
                    _printFontSize = printConfig.Value;
                    break;
                case "print_wide_size":
                    _printWideSize = printConfig.Value;
                    break;
                case "print_ticket_mode":
                    // Only "w" selects wide; any other value, null included, selects normal, so
                    // the two flags end up opposite after this key.
                    if (printConfig.Value == "w")
                    {
                        _printWide = true;
                        _printNormal = false;
                    }
                    else
                    {
                        _printWide = false;
                        _printNormal = true;

                    }
                    break;
                default:
                    break;
            }
        }
    }
}
