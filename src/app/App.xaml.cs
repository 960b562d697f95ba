/*
 * Loads the log4net setup once, before App is first used. At startup it hooks both
 * unhandled-exception paths, UI dispatcher and other threads, into LogException, which writes
 * message and stack trace as two error entries.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using BririRia.common;
using BririRia.login.window;
using BririRia.system.model;
using log4net;
using log4net.Config;

namespace BririRia.app
{
    public partial class App : Application
    {
        public static readonly ILog log = LogManager.GetLogger(typeof(App));

        static App()
        {
            // The path is built from the program's base directory, so log4net.config is found
            // whatever the working directory is.
            XmlConfigurator.Configure(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log4net.config")));
        }

        /// <summary>
        /// Creates the local database, stores this machine's MAC and opens the login window.
        /// </summary>
        private void App_OnStartup(object sender, StartupEventArgs e)
        {
            // ExceptionObject need not be an Exception; the as-cast then gives null, which
            // LogException skips.
            AppDomain.CurrentDomain.UnhandledException += (s, args) => LogException(args.ExceptionObject as Exception);
            SqliteHelper.Instance.Init();
            var macs = SystemInfo.GetMacByNetworkInterface();
            // With no MAC reported, the "mac" parameter is not written.
            if (macs.Count > 0)
            {
                SystemParam.Set("mac", macs[0]);
            }
            new LoginWindow().Show();
        }

        private void App_OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            LogException(e.Exception);
            // Marking it handled keeps the application running after a UI-thread exception.
            e.Handled = true;
        }

        private static void LogException(Exception e)
        {
            if (e == null)
            {
                return;
            }
            log.Error(e.Message);
            log.Error(e.StackTrace);
        }
    }
}
