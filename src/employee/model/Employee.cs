/*
 * Maps one row of t_employee to an object through ByTable attributes: the class names the table
 * and each property names its column, with id marked as the primary key. Permissions stay one
 * unsplit string, and nothing here validates any field.
 */
using BririRia.common.annotation;
using BririRia.common.model;

namespace BririRia.employee.model
{
    /// <summary>
    /// 操作员
    /// </summary>
    [ByTable(Table = "t_employee")]
    public class Employee : EnableEntityBaseModel
    {
        [ByTable(Column = "id", PrimaryKey = true)]
        public string Id { get; set; }

        [ByTable(Column = "employee_code")]
        public string EmployeeCode { get; set; }

        [ByTable(Column = "employee_name")]
        public string EmployeeName { get; set; }

        [ByTable(Column = "password")]
        public string Password { get; set; }

        [ByTable(Column = "mobile_phone")]
        public string MobilePhone { get; set; }

        /// <summary>
        /// 权限，逗号分隔的权限编码
        /// </summary>
        [ByTable(Column = "permission")]
        public string Permission { get; set; }
    }
}
