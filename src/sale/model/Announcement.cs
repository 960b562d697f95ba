/*
 * Holds one notice's title, body text and creation time as a plain data record.
 */
using System;

namespace BririRia.sale.model
{
    /// <summary>
    /// 公告
    /// </summary>
    public class Announcement
    {
        public string Title { get; set; }

        public string Content { get; set; }

        public DateTime CreatedTime { get; set; }
    }
}
