/*
 * Builds duty shifts from the login_time and last_request_time system parameters, stores them
 * locally in t_shift and uploads them. MakeShift returns an unsaved shift for the current session.
 * SaveLastShift turns a previous session's stored times into a saved shift and clears both
 * parameters. UploadShift posts every local shift and deletes those whose ids the server returns.
 * A shift's id is its off-duty time converted to a number by DateTimeUtils.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using BririRia.common;
using BririRia.common.cache;
using BririRia.common.utils;
using BririRia.shift.model;
using BririRia.system.model;

namespace BririRia.shift.service;

public static class ShiftService
{
    /// <summary>
    /// 生成班次
    /// </summary>
    public static Shift MakeShift()
    {
        var loginTime = SystemParam.Get("login_time");
        // With no recorded login there is no open session, so no shift is built.
        if (string.IsNullOrWhiteSpace(loginTime)) return null;
        var on = DateTime.Parse(loginTime);
        var off = TimeInterval.GetInstance().CurrentTime();
        var lastRequestTime = ParamCacheUtils.Get("last_request_time", "t_system_param");
        var lastSessionTime = DateTime.Parse(lastRequestTime);
        var compareTo = off.CompareTo(lastSessionTime);
        // If the last request time is later than the current time, the off-duty time uses it
        // instead; for example, a current time of 10:00 and a last request at 10:05 give an
        // off-duty time of 10:05.
        if (compareTo < 0)
            //上次接口请求时间不能大于系统时间，大于则用接口请求时间为准
            off = lastSessionTime;
        //下线时间不能小于上线时间
        if (on.CompareTo(off) > 0) return null;
        var id = Convert.ToString(DateTimeUtils.ConvertDateTimeToInt(off));
        var shift = new Shift
        {
            Id = id,
            OnDutyTime = on,
            OffDutyTime = off,
            CreatedUser = ParamCacheUtils.Get("employee_id", "t_system_param")
        };
        return shift;
    }

    /// <summary>
    /// 保存上次SaaS挂掉的时间做班次
    /// </summary>
    public static void SaveLastShift()
    {
        var onDutyTime = ParamCacheUtils.Get("login_time", "t_system_param");
        var offDutyTime = ParamCacheUtils.Get("last_request_time", "t_system_param");
        
        // Both times are required; if either is missing, nothing is saved and both parameters keep
        // their values.
        if (string.IsNullOrWhiteSpace(onDutyTime) || string.IsNullOrWhiteSpace(offDutyTime)) return;
        //删除登录时间和接口请求时间
        SystemParam.Set("login_time", "");
        SystemParam.Set("last_request_time", "");
        var on = DateTime.Parse(onDutyTime);
        var off = DateTime.Parse(offDutyTime);
        var id = Convert.ToString(DateTimeUtils.ConvertDateTimeToInt(off));
        var shift = new Shift
        {
            Id = id,
            OnDutyTime = on,
            OffDutyTime = off,
            CreatedUser = ParamCacheUtils.Get("employee_id", "t_system_param")
        };
        SqliteHelper.Instance.Insert(shift);
    }

    /// <summary>
    /// 上传本地班次
    /// </summary>
    public static void UploadShift()
    {
        var shifts = SqliteHelper.Instance.Query<Shift>("select * from t_shift");
        if (shifts == null || shifts.Count == 0) return;
        var result = ByHttpClient.Post<List<long?>>("/tenant/shifts", shifts);
        // Rows are deleted only when Code is "1", and only those whose ids appear in Data; other
        // local shifts stay for a later upload.
        if (result.Code == "1")
            foreach (var id in result.Data)
                SqliteHelper.Instance.ExecuteNonQuery("delete from t_shift where id = @id", new SQLiteParameter("@id", id));
    }
}
