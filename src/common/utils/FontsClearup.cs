using System;
using System.IO;
using Microsoft.Win32;

namespace BririRia.common.utils
{
    /// <summary>
    /// WPF reads every font listed in the registry when it first lays out text, and a listed font
    /// whose file is gone makes that fail. This removes such entries before anything is printed.
    /// </summary>
    public static class FontsClearup
    {
        private const string FontsKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts";

        /// <summary>
        /// Deletes the font entries of the machine and of the user whose file does not exist.
        /// Entries hold a file name inside fontsFolder (null means the Windows font folder) or a
        /// full path. A hive the program may not write to is left as it is.
        /// </summary>
        public static void FixRegistryFonts(string fontsFolder)
        {
            if (fontsFolder == null)
            {
                fontsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
            }
            foreach (var hive in new[] { Registry.LocalMachine, Registry.CurrentUser })
            {
                try
                {
                    using (var key = hive.OpenSubKey(FontsKey, true))
                    {
                        if (key == null)
                        {
                            continue;
                        }
                        foreach (var name in key.GetValueNames())
                        {
                            if (IsBroken(fontsFolder, key.GetValue(name) as string))
                            {
                                key.DeleteValue(name, false);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // 没有注册表写权限（非管理员运行）时不修复
                }
            }
        }

        private static bool IsBroken(string fontsFolder, string file)
        {
            try
            {
                return string.IsNullOrWhiteSpace(file) || !File.Exists(Path.Combine(fontsFolder, file));
            }
            catch (ArgumentException)
            {
                return true;
            }
        }
    }
}
