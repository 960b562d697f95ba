/*
 * Carries one purchase document between the server and the pages: supplier and employee fields,
 * money totals, quantities, balances, product lines and payments. Two read-only properties turn
 * stored values into display text, one for the paid amount and one for the payment modes.
 */
using System.Collections.Generic;
using BririRia.common.byenum;
using BririRia.common.model;
using BririRia.common.utils;
using BririRia.pay.model;

namespace BririRia.supply.model
{
    /// <summary>
    /// 进货单 and the supplier's account documents, as the server returns them.
    /// </summary>
    public class Supply : OrderBaseModel
    {
        public string Id { get; set; }

        public string SupplyCode { get; set; }

        public string SupplierId { get; set; }
        public string SupplierCode { get; set; }
        public string SupplierName { get; set; }
        public string SupplierMobilePhone { get; set; }

        public string EmployeeName { get; set; }
        public string EmployeeCode { get; set; }

        /// <summary>
        /// 车号
        /// </summary>
        public string CarNo { get; set; }

        /// <summary>
        /// 支付方式编码，多个用逗号分隔
        /// </summary>
        public string PayModes { get; set; }

        public byte? State { get; set; }

        /// <summary>
        /// Position of the document in the list that shows it.
        /// </summary>
        public long Index { get; set; }

        /// <summary>
        /// All money fields are nullable, so a value the server leaves out stays null rather than
        /// zero.
        /// </summary>
        public decimal? TotalMoney { get; set; }
        public decimal? RealMoney { get; set; }
        public decimal? ActualPaidMoney { get; set; }
        public decimal? PayDiscountMoney { get; set; }
        /// <summary>
        /// 抹零
        /// </summary>
        public decimal? MlMoney { get; set; }
        /// <summary>
        /// 结算中扣减的金额
        /// </summary>
        public decimal? MinusMoney { get; set; }

        public decimal? TotalCount { get; set; }
        public decimal? TotalWeight { get; set; }

        /// <summary>
        /// 欠款、已结欠款和实际欠款
        /// </summary>
        public decimal? QkMoney { get; set; }
        public decimal? QkPaidMoney { get; set; }
        public decimal? ActualQkMoney { get; set; }

        /// <summary>
        /// 单据前后的往来余额
        /// </summary>
        public decimal? BalanceBefore { get; set; }
        public decimal? BalanceAfter { get; set; }

        /// <summary>
        /// SupplyOrderPage shows these lines as they are, and before editing it fills in a missing
        /// SupplyMode on these same objects.
        /// </summary>
        public List<SupplyProduct> ProductList { get; set; }
        public List<Pay> PayList { get; set; }

        /// <summary>
        /// A missing ActualPaidMoney is formatted as 0; the value is rounded to two decimals.
        /// </summary>
        public string ActualPaidMoneyAsString => MathCalculateUtil.RoundAsStringWithDecimalExactly(ActualPaidMoney.GetValueOrDefault(), 2);

        /// <summary>
        /// Computed on every read from both the payment lines and the comma-separated PayModes
        /// codes, so it is never stored or sent.
        /// </summary>
        public string ZFFS => PayModeEnum.ToZffs(PayList, PayModes);
    }
}
