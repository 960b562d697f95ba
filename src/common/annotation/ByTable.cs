/*
 * Attribute whose public fields hold a table name, a column name and three flags, all empty or
 * false by default.
 */
using System;

namespace BririRia.common.annotation {
    /// <summary>
    /// 映射表和实体
    /// </summary>
    class ByTable : Attribute {

        public String Table = "";

        public String Column = "";

        public bool PrimaryKey = false;

        public bool IgnoreUpdate = false;

        public bool IgnoreAdd = false;

    }
}
