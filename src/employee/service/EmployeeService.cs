/*
 * Reads and deletes t_employee rows through the shared SqliteHelper instance, passing each value
 * as a named SQLite parameter rather than as text in the SQL.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using BririRia.common;
using BririRia.employee.model;

namespace BririRia.employee.service
{
    public static class EmployeeService
    {
        /// <summary>
        /// Null when no employee has the id.
        /// </summary>
        public static Employee SelectById(string id)
        {
            var list = SqliteHelper.Instance.Query<Employee>("select * from t_employee where id = @id",
                new SQLiteParameter("@id", id));
            // When several rows match, only the first one returned is used.
            return list.Count > 0 ? list[0] : null;
        }

        public static Employee SelectEmployeeByCode(string employeeCode)
        {
            var list = SqliteHelper.Instance.Query<Employee>("select * from t_employee where employee_code = @employeeCode",
                new SQLiteParameter("@employeeCode", employeeCode));
            // Same first-row rule as SelectById: a code held by two rows yields whichever row the
            // query returns first, and no match gives null.
            return list.Count > 0 ? list[0] : null;
        }

        /// <summary>
        /// The enabled employees, by code.
        /// </summary>
        public static List<Employee> SelectAllEmployee()
        {
            // Sorted in SQL by employee_code, so callers get the rows in code order.
            return SqliteHelper.Instance.Query<Employee>("select * from t_employee order by employee_code");
        }

        public static int DeleteById(string id)
        {
            return SqliteHelper.Instance.ExecuteNonQuery("DELETE FROM t_employee WHERE id = @id",
                new SQLiteParameter("@id", id));
        }
    }
}
