/*
 * Holds the current tenant and the logged-in employee for the process. The tenant is loaded lazily
 * from the first row of t_tenant_info and then cached. An empty table returns null and is queried
 * again on the next access. Clear resets both values, and EmployeeNameWithCode gives "Name(Code)"
 * and needs Employee to be set.
 */
using System.Data.SQLite;
using BririRia.employee.model;
using BririRia.tenant.model;

namespace BririRia.common.cache
{
    public class TenantInfoCache
    {
        private static TenantInfo _tenantInfo;

        public static void Clear()
        {
            TenantInfo = null;
            Employee = null;
        }

        public static TenantInfo TenantInfo
        {
            get
            {
                if (_tenantInfo == null)
                {
                    var list = SqliteHelper.Instance.Query<TenantInfo>(
                        "select * from t_tenant_info");
                    if (list == null || list.Count == 0)
                    {
                        return null;
                    }
                    _tenantInfo = list[0];
                }
                return _tenantInfo;
            }
            set
            {
                _tenantInfo = value;
            }
        }

        public static string EmployeeNameWithCode => Employee.EmployeeName + '(' + Employee.EmployeeCode + ')';

        public static Employee Employee { get; set; }
    }
}
