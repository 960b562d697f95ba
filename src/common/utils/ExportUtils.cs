using System;
using System.IO;

namespace BririRia.common.utils
{
    public static class ExportUtils
    {
        /// <summary>
        /// Exported files are kept in "export" beside the program for this many days.
        /// </summary>
        private const int KeepDays = 30;

        /// <summary>
        /// Deletes exported files older than KeepDays before the given time.
        /// </summary>
        public static void RemoveExpired(DateTime now)
        {
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "export");
            if (!Directory.Exists(folder))
            {
                return;
            }
            foreach (var file in Directory.GetFiles(folder))
            {
                if (File.GetLastWriteTime(file) < now.AddDays(-KeepDays))
                {
                    File.Delete(file);
                }
            }
        }
    }
}
