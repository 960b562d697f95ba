/*
 * Name/value pair holder with two string properties and no behavior.
 */
namespace BririRia.tenant.model
{
    public class TenantConfigBe
    {
        public string Name { get; set; }
        public string Val { get; set; }
    }
}
