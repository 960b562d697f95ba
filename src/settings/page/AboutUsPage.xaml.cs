/*
 * Code-behind for the about page: once the view is built it reads every row of t_system_param from
 * SQLite, copies selected keys into a new SettingsModel and makes that model the page's data
 * context.
 */
using System;
using System.Data.SQLite;
using System.Threading.Tasks;
using System.Windows.Controls;
using BririRia.app;
using BririRia.common;
using BririRia.common.cache;
using BririRia.print.model;
using BririRia.settings.model;
using BririRia.system.model;
using BririRia.tenant.model;

namespace BririRia.settings.page
{
    /// <summary>
    /// AboutUsPage.xaml 的交互逻辑
    /// </summary>
    public partial class AboutUsPage : Page
    {
        public AboutUsPage()
        {
            InitializeComponent();
            // The background task hands PageLoad straight back to the UI thread through
            // Dispatcher.Invoke, so the query still runs on that thread, once the constructor has
            // returned.
            Task.Run(() =>
            {
                Dispatcher.Invoke(PageLoad);
            });
        }

        private void PageLoad()
        {
            var settingsModel = new SettingsModel();
            var systemParams = SqliteHelper.Instance.Query<SystemParam>("select * from t_system_param");
            if (systemParams != null && systemParams.Count > 0)
            {
                var systemParamDictionary = new System.Collections.Generic.Dictionary<string, string>(systemParams.Count);
                foreach (SystemParam systemParam in systemParams)
                {
                    systemParamDictionary.Add(systemParam.Key, systemParam.Value);
                }
                // Lookups run in order, so a missing key throws and is logged; that field and
                // every later one stay unset, while earlier ones keep their values.
                try
                {
                    settingsModel.CompanyName = systemParamDictionary["company_name"];
                    settingsModel.Username = systemParamDictionary["username"];
                    settingsModel.CompanyTelphone = systemParamDictionary["telephone"];
                    settingsModel.CompanyQq = systemParamDictionary["qq"];
                    settingsModel.CompanyWechat = systemParamDictionary["wechat"];
                    settingsModel.CompanyEmail = systemParamDictionary["email"];
                    settingsModel.CompanyAddress = systemParamDictionary["address"];
                }
                catch (Exception e)
                {
                    App.log.Error(e.Message);
                    App.log.Error(e.StackTrace);
                }

            }
            // Assigned whether or not any parameters were found, so with an empty table the page
            // binds to a model whose fields are all null.
            DataContext = settingsModel;
        }
    }
}
