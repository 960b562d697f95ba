/*
 * Holds one SQL statement together with the SQLiteParameter array bound to it.
 */
using System.Data.SQLite;

namespace BririRia.common
{
    public class TransModel
    {
        public string Sql { get; set; }
        public SQLiteParameter[] SqLiteParameters { get; set; }
    }
}
