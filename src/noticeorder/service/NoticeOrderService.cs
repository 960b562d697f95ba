/*
 * Deletes an order's detail rows, then its head row, as two separate statements; the returned
 * count comes from the head delete only.
 */
using System.Data.SQLite;
using BririRia.common;

namespace BririRia.noticeorder.service
{
    public static class NoticeOrderService
    {
        /// <summary>
        /// Deletes the order and its lines.
        /// </summary>
        public static int DeleteById(string id)
        {
            SqliteHelper.Instance.ExecuteNonQuery("DELETE FROM t_notice_order_detail WHERE order_id = @id",
                new SQLiteParameter("@id", id));
            return SqliteHelper.Instance.ExecuteNonQuery("DELETE FROM t_notice_order WHERE id = @id",
                new SQLiteParameter("@id", id));
        }
    }
}
