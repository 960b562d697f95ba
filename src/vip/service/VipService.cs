/*
 * Static SQLite access to t_vip through SqliteHelper.Instance, passing values as bound parameters.
 * The single-member lookups return the first matching row or null. A blank id returns null or 0
 * without touching the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BririRia.common;
using BririRia.vip.model;
using System.Data.SQLite;

namespace BririRia.vip.service
{
    public static class VipService
    {
        /// <summary>
        /// 查询所有会员
        /// </summary>
        /// <returns></returns>
        public static List<Vip> SelectAll()
        {
            // In SQLite, rows with a NULL px sort first in ascending order.
            return SqliteHelper.Instance.Query<Vip>("select * from t_vip order by px asc");
        }

        /// <summary>
        /// 通过ID查找会员
        /// </summary>
        /// <param name="vipId"></param>
        /// <returns></returns>
        public static Vip SelectVipById(string vipId)
        {
            // A null, empty or whitespace id returns null without querying.
            if (string.IsNullOrWhiteSpace(vipId))
            {
                return null;
            }
            List<Vip> vipList = SqliteHelper.Instance.Query<Vip>("select * from t_vip where id = @vipId",  
                new SQLiteParameter("@vipId", vipId));

            // If several rows share the id, only the first is returned.
            if (vipList != null && vipList.Count > 0)
            {
                return vipList[0];
            }
            return null;
        }

        /// <summary>
        /// 通过会员编号查找会员，"0000" 为默认的临时客户
        /// </summary>
        public static Vip SelectVipByCode(string vipCode)
        {
            // There is no blank check. A null code binds as SQL NULL, and vip_code = NULL matches
            // no row, so the result is null.
            List<Vip> vipList = SqliteHelper.Instance.Query<Vip>("select * from t_vip where vip_code = @vipCode",
                new SQLiteParameter("@vipCode", vipCode));
            return vipList != null && vipList.Count > 0 ? vipList[0] : null;
        }

        /// <summary>
        /// 通过会员ID查询账户余额
        /// </summary>
        /// <param name="vipId"></param>
        /// <returns></returns>
        public static decimal SelectAccountBalance(string vipId)
        {
            // A blank id gives 0, which looks the same as a real zero balance.
            if (string.IsNullOrWhiteSpace(vipId))
            {
                return 0;
            }
            object val = SqliteHelper.Instance.ExecuteScalar("select account_balance from t_vip where id = @vipId",
                new SQLiteParameter("@vipId", vipId));
            // No matching row gives null and therefore 0, so a missing member also reads as a zero
            // balance.
            if (val != null)
            {
                return Convert.ToDecimal(val);
            }
            return 0;
        }



        /// <summary>
        /// 通过id删除会员信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static int DeleteById(string id)
        {
            // A blank id deletes nothing and reports 0 rows.
            if (string.IsNullOrWhiteSpace(id))
            {
                return 0;
            }

            // Returns the number of rows removed: 1 for an existing id and 0 when there is no such
            // member.
            return SqliteHelper.Instance.ExecuteNonQuery("DELETE FROM t_vip WHERE id = @id"
                , new SQLiteParameter("@id", id));
        }
    }
}
