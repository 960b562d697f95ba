/*
 * Adds the description and creation fields to EntityBaseModel, each mapped by ByTable to its
 * column name.
 */
using System;
using BririRia.common.annotation;

namespace BririRia.common.model
{
    /// <summary>
    /// Columns shared by the stored orders, as in SQL.BaseCreate.
    /// </summary>
    public class BaseModel : EntityBaseModel
    {
        [ByTable(Column = "description")]
        public String Description { get; set; }
        /// <summary>
        /// Nullable, so an order without a stored time holds null, not DateTime.MinValue.
        /// </summary>
        [ByTable(Column = "created_time")]
        public DateTime? CreatedTime { get; set; }
        [ByTable(Column = "created_timestamp")]
        public long? CreatedTimestamp { get; set; }
        [ByTable(Column = "created_user")]
        public String CreatedUser { get; set; }
    }
}
