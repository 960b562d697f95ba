/*
 * Checks a remote service for unread announcements and fetches the announcement list, using URLs
 * read from system parameters and requests sent without a token. Both methods use the stored
 * last_notice_time: HasNew sends it as the lt query value, and QueryAnnouncement moves it forward
 * to the newest fetched entry, so calling QueryAnnouncement changes what a later HasNew sends.
 */
using BririRia.common;
using BririRia.common.utils;
using BririRia.result;
using BririRia.sale.model;
using BririRia.system.model;
using System;
using System.Collections.Generic;

namespace BririRia.sale.service
{
    public static class AnnouncementService
    {
        public static bool HasNew()
        {
            String readTime = SystemParam.Get("last_notice_time");
            // With no stored read time the lt part is left off. If announcement_count_url is blank
            // but a read time exists, the URL starts with "?lt=" and the http check below rejects
            // it.
            String countUrl = SystemParam.Get("announcement_count_url") + (String.IsNullOrWhiteSpace(readTime) ? "" : "?lt=" + DateTimeUtils.ConvertDateTimeToInt(Convert.ToDateTime(readTime)));
            if (String.IsNullOrWhiteSpace(countUrl) || !countUrl.ToLower().StartsWith("http"))
                return false;
            Result<int> rt1 = ByHttpClient.GetWithoutToken<int>(countUrl, null);
            // True only when the call reports code "1" and a count above zero; any failed call
            // reads as nothing new.
            if (rt1.Code == "1")
            {
                if (rt1.Data > 0)
                    return true;
                else
                    return false;
            }
            else
            {
                return false;
            }
        }

        public static List<Announcement> QueryAnnouncement()
        {
            String viewUrl = SystemParam.Get("announcement_url");
            if (String.IsNullOrWhiteSpace(viewUrl) || !viewUrl.ToLower().StartsWith("http"))
                return null;
            Result<List<Announcement>> rt = ByHttpClient.GetWithoutToken<List<Announcement>>(viewUrl, null);
            if (rt.Code == "1")
            {
                List<Announcement> rtList = rt.Data;
                String readTime = SystemParam.Get("last_notice_time");
                if (String.IsNullOrWhiteSpace(readTime))
                    readTime = "2018-10-01 00:00:00";
                long _time = DateTimeUtils.ConvertDateTimeToInt(Convert.ToDateTime(readTime));
                if (rtList != null && rtList.Count > 0)
                {
                    // Only the first and last entries are compared, so the newest is found when
                    // the list is ordered by time in either direction; e.g. first at 10:00 and
                    // last at 09:00 makes 10:00 the maximum.
                    DateTime minTime = rtList[0].CreatedTime;
                    DateTime maxTime = rtList[rtList.Count - 1].CreatedTime;
                    long minTimeLong = DateTimeUtils.ConvertDateTimeToInt(rtList[0].CreatedTime);
                    long maxTimeLong = DateTimeUtils.ConvertDateTimeToInt(rtList[rtList.Count - 1].CreatedTime);
                    if (minTimeLong > maxTimeLong)
                    {
                        maxTimeLong = minTimeLong;
                        maxTime = minTime;
                    }
                    // The stored time only moves forward, saved in a form Convert.ToDateTime reads
                    // back.
                    if (maxTimeLong > _time)
                    {
                        SystemParam.Set("last_notice_time", maxTime.ToString("yyyy-MM-dd HH:mm:ss"));
                    }

                }
                // The list is returned even when null or empty; null also means a bad URL or a
                // failed call.
                return rt.Data;
            }
            else
            {
                return null;
            }
        }
    }
}
