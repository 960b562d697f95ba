/*
 * Extends the entity base with a nullable flag bound to the enable_flag column.
 */
using BririRia.common.annotation;

namespace BririRia.common.model
{
    public class EnableEntityBaseModel : EntityBaseModel
    {
        [ByTable(Column = "enable_flag")]
        public byte? EnableFlag { get; set; }
    }
}
