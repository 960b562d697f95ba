/*
 * Replaces a sale's payment list with the first posted payment, adding the second only when it
 * exists and its amount, with null read as zero, is non-zero.
 */
using System.Collections.Generic;
using BririRia.pay.model;
using BririRia.sale.model;

namespace BririRia.sale.util
{
    public static class SaleUtil
    {
        public static void RefactorPay(Sale sale, PostPay pay1, PostPay pay2)
        {
            sale.PayList = new List<Pay> { new Pay{ PayMode = pay1.PayMode, Money = pay1.Money } };
            if (pay2 == null || pay2.Money.GetValueOrDefault() == 0)
                return;
            sale.PayList.Add(new Pay { PayMode = pay2.PayMode, Money = pay2.Money });
        }
    }
}
