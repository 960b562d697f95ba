/*
 * Turns automatic start on or off for the running executable by adding or deleting its value under
 * the Run key in the 32-bit view of HKEY_LOCAL_MACHINE. SetMeStart names the entry after the main
 * module without .exe and stores the quoted full path. SetAutoStart writes only when the requested
 * state differs from what IsExistKey finds, and SelfRunning does the write or delete. Any
 * exception in SelfRunning is logged and returned as false.
 */
using System;
using System.Diagnostics;
using BririRia.app;
using Microsoft.Win32;

namespace BririRia.common.utils
{
    public class AutoStartUtils
    {
        /// <summary>
        /// 设置开机自启动
        /// </summary>
        /// <param name="onOff">true表示开机启动，否则为不自动启动</param>
        public static bool SetMeStart(bool onOff)
        {
            bool retFlag = false;
            string name = Process.GetCurrentProcess().MainModule.ModuleName;
            if (name.EndsWith(".exe"))
            {
                // A module name of app.exe gives the entry name app.
                name = name.Substring(0, name.Length - 4);
            }

            // The quotes keep a path that contains spaces together as one command.
            string path = '"' + Process.GetCurrentProcess().MainModule.FileName + '"';
            retFlag = SetAutoStart(onOff, name, path);
            return retFlag;
        }

        /// <summary>
        /// 设置应用程序跟随电脑一起启动（电脑启动则应用程序就自动运行起.）
        /// </summary>
        /// <param name="onOff">true表示开机启动，否则为不自动启动</param>
        /// <param name="appName">应用程序的名称（自定义）.</param>
        /// <param name="appPath">应用程序的位置.</param>
        public static bool SetAutoStart(bool onOff, string appName, string appPath)
        {
            // Returns true without touching the registry when the entry already matches the
            // request, for example onOff true with an entry present.
            bool retFlag = true;
            if (!IsExistKey(appName) && onOff != false)
            {
                retFlag = SelfRunning(onOff, appName, appPath);
            }
            else if (IsExistKey(appName) && onOff != true)
            {
                retFlag = SelfRunning(onOff, appName, appPath);
            }

            return retFlag;
        }

        /// <summary>
        /// 判断注册表启动项中是否已存在该应用程序
        /// </summary>
        /// <param name="keyName">应用程序的名称（自定义）.</param>
        public static bool IsExistKey(string keyName)
        {
            // Any error is reported as "not present".
            try
            {
                bool retFlag = false;
                var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                var key = hklm.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", false);
                if (key == null)
                {
                    // If the Run key can't be opened, a chain of subkeys under WOW6432Node is
                    // created (CreateSubKey opens the parts that already exist) and searched
                    // instead.
                    key = hklm.CreateSubKey("SOFTWARE")
                        .CreateSubKey("WOW6432Node")
                        .CreateSubKey("Microsoft")
                        .CreateSubKey("Windows")
                        .CreateSubKey("CurrentVersion")
                        .CreateSubKey("Run");
                }

                // Value names are compared case-insensitively, so an entry written as APP matches
                // app.
                string[] runs = key.GetValueNames();
                foreach (var run in runs)
                {
                    if (run.ToUpper() == keyName.ToUpper())
                    {
                        retFlag = true;
                        return retFlag;
                    }
                }

                return retFlag;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 通过修改注册表方式，实现开机自启动
        /// </summary>
        /// <returns>成功返回true，失败返回false</returns>
        private static bool SelfRunning(bool isStart, string exeName, string path)
        {
            try
            {
                var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                var key = hklm.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
                if (key == null)
                {
                    hklm.CreateSubKey(@"SOFTWARE//Microsoft//Windows//CurrentVersion//Run");
                }

                // Enabling writes or overwrites the value with the quoted path. Disabling deletes
                // it only when a value of the same name, ignoring case, is present.
                if (isStart)
                {
                    key.SetValue(exeName, path);
                    key.Close();
                }
                else
                {
                    string[] runs = key.GetValueNames();
                    foreach (var run in runs)
                    {
                        if (run.ToUpper() == exeName.ToUpper())
                        {
                            key.DeleteValue(exeName);
                            key.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the message and stack trace, then reports failure.
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
                return false;
            }

            return true;
        }
    }
}
