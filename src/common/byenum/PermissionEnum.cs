using System.Linq;
using System.Windows;
using BririRia.common.cache;
using BririRia.confirm.window;

namespace BririRia.common.byenum {

    /// <summary>
    /// 员工权限. The employee's Permission holds the granted codes separated by commas.
    /// </summary>
    public class PermissionEnum {

        /// <summary>
        /// These instances are not collected in a list, so there is no lookup by code.
        /// </summary>
        private PermissionEnum(string code, string name) {
            Code = code;
            Name = name;
        }

        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; }

        public static readonly PermissionEnum Sale = new PermissionEnum("Sale", "销售");
        public static readonly PermissionEnum Zf = new PermissionEnum("Zf", "作废");
        public static readonly PermissionEnum VipJs = new PermissionEnum("VipJs", "会员结算");
        public static readonly PermissionEnum SupplierJs = new PermissionEnum("SupplierJs", "供商结算");
        public static readonly PermissionEnum Sz = new PermissionEnum("Sz", "收支");
        public static readonly PermissionEnum Bd = new PermissionEnum("Bd", "补单");
        public static readonly PermissionEnum VipEdit = new PermissionEnum("VipEdit", "会员编辑");
        public static readonly PermissionEnum SupplierEdit = new PermissionEnum("SupplierEdit", "供商编辑");
        public static readonly PermissionEnum ProductPriceEdit = new PermissionEnum("ProductPriceEdit", "商品改价");
        public static readonly PermissionEnum OrderEdit = new PermissionEnum("OrderEdit", "单据修改");
        public static readonly PermissionEnum Logoff = new PermissionEnum("Logoff", "注销");

        /// <summary>
        /// Whether the given permission list holds the code.
        /// </summary>
        public static bool Has(string permission, PermissionEnum p) {
            if (string.IsNullOrWhiteSpace(permission) || p == null) {
                return false;
            }
            // Codes match whole after trimming. "Sale, VipJs" grants VipJs; "VipJsX" does not.
            return permission.Split(',').Any(c => c.Trim() == p.Code);
        }

        /// <summary>
        /// 检查当前员工的权限；没有权限且有 owner 时提示
        /// </summary>
        public static bool Check(PermissionEnum p, Window owner = null, bool shadowInOwner = false) {
            // When no employee is logged in, the result is the same as lacking the permission.
            var employee = TenantInfoCache.Employee;
            if (employee != null && Has(employee.Permission, p)) {
                return true;
            }
            // Without an owner the refusal is silent. Callers that want a warning pass their
            // window.
            if (owner != null) {
                new MessageWindow("没有" + p.Name + "权限！", false, false, owner, MessageType.Warning).ShowDialog(shadowInOwner);
            }
            return false;
        }
    }
}
