/*
 * Maps a duty shift to table t_shift through ByTable attributes: a string primary key, on-duty and
 * off-duty times, and the creating user.
 */
using System;
using BririRia.common.annotation;
using BririRia.system.model;

namespace BririRia.shift.model;

[ByTable(Table = "t_shift")]
public class Shift
{
    [ByTable(Column = "id", PrimaryKey = true)]
    public string Id { get; set; }

    [ByTable(Column = "on_duty_time")] public DateTime OnDutyTime { get; set; }

    [ByTable(Column = "off_duty_time")] public DateTime OffDutyTime { get; set; }

    [ByTable(Column = "created_user")] public string CreatedUser { get; set; }
}
