/*
 * Decides whether a VIP or a supplier may take part in an operation dated dateTime. A blank id is
 * always allowed, and an id that can't be found is refused. Otherwise the party is refused when
 * its LastBalanceClearTime is set, differs from the fixed timestamp string in the comparison, and
 * is not earlier than dateTime.
 */
using System;
using BririRia.supply.service;
using BririRia.vip.service;

namespace BririRia.common.utils
{
    public static class DocumentUtils
    {
        /// <summary>
        /// 会员是否能进行这个系列操作
        /// </summary>
        public static bool VipCanDo(string vipId, DateTime dateTime)
        {
            if (string.IsNullOrWhiteSpace(vipId))
            {
                return true;
            }

            var vip = VipService.SelectVipById(vipId);
            if (vip == null)
            {
                return false;
            }

            // The VIP whose code is "0000" skips the clear-time check and is allowed.
            if (vip.VipCode != "0000")
            {
                var time = vip.LastBalanceClearTime;
                if (time != null)
                {
                    // A clear time equal to dateTime gives a tick difference of 0 and is refused,
                    // so only operations dated after the last clear pass.
                    if (time.Value.ToString("yyyy-MM-dd HH:mm:ss") != "1970-01-01 00:00:00"
                        && time.Value.Ticks - dateTime.Ticks >= 0)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// 供应商是否能进行这个系列操作
        /// </summary>
        public static bool SupplierCanDo(string supplierId, DateTime dateTime)
        {
            if (string.IsNullOrWhiteSpace(supplierId))
            {
                return true;
            }

            var vip = SupplierService.SelectById(supplierId);
            if (vip == null)
            {
                return false;
            }

            // Suppliers get the same clear-time check, with no code exemption.
            var time = vip.LastBalanceClearTime;
            if (time != null)
            {
                if (time.Value.ToString("yyyy-MM-dd HH:mm:ss") != "1970-01-01 00:00:00"
                    && time.Value.Ticks - dateTime.Ticks >= 0)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
