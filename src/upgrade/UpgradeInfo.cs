/*
 * Upgrade description holding a version code and name, release date, AppPath and Muv. StableFlag
 * is private and cannot be reached from other classes.
 */
using System;

namespace BririRia.upgrade
{
    public class UpgradeInfo
    {
        public int VersionCode { get; set; }
        public string VersionName { get; set; } 
        public DateTime? ReleaseDate { get; set; } 
        private byte? StableFlag { get; set; }
        public string AppPath { get; set; }
        public int Muv { get; set; }
    }

}
