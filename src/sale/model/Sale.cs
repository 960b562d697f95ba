using System;
using System.Collections.Generic;
using BririRia.basket.model;
using BririRia.common.byenum;
using BririRia.common.model;
using BririRia.common.utils;
using BririRia.pay.model;

namespace BririRia.sale.model
{
    /// <summary>
    /// 销售单, as the server returns it: the sale with its lines, crates, expenses and payments.
    /// </summary>
    public class Sale : OrderBaseModel
    {
        public string Id { get; set; }

        /// <summary>
        /// 水单单号
        /// </summary>
        public string SaleCode { get; set; }

        public string VipId { get; set; }
        public string VipCode { get; set; }
        public string VipName { get; set; }
        public string VipMobilePhone { get; set; }

        public string EmployeeCode { get; set; }
        public string EmployeeName { get; set; }

        /// <summary>
        /// 支付方式编码，多个用逗号分隔
        /// </summary>
        public string PayModes { get; set; }

        /// <summary>
        /// 1 when posted back-dated: CreatedTime is then the day it is booked on.
        /// </summary>
        public byte? Bd { get; set; }

        public byte? State { get; set; }

        /// <summary>
        /// Position of the sale in the list that shows it.
        /// </summary>
        public long Index { get; set; }

        /// <summary>
        /// 商品金额
        /// </summary>
        public decimal? SaleMoney { get; set; }
        /// <summary>
        /// 商品实收金额
        /// </summary>
        public decimal? RealMoney { get; set; }
        /// <summary>
        /// 总额（商品、押筐、其他和收支）
        /// </summary>
        public decimal? TotalSaleMoney { get; set; }
        /// <summary>
        /// 应收总额
        /// </summary>
        public decimal? TotalRealMoney { get; set; }
        public decimal? ReceivedMoney { get; set; }
        public decimal? ReturnedMoney { get; set; }
        public decimal? ActualPaidMoney { get; set; }
        public decimal? PayDiscountMoney { get; set; }
        /// <summary>
        /// 抹零
        /// </summary>
        public decimal? MlMoney { get; set; }

        public decimal? TotalCount { get; set; }
        public decimal? TotalWeight { get; set; }
        public decimal? UnpackTotalCount { get; set; }
        public decimal? UnpackTotalWeight { get; set; }
        public int? PeelTotalCount { get; set; }
        public decimal? PeelTotalWeight { get; set; }

        /// <summary>
        /// 押筐合计（商品押筐加退押）和附加费件数
        /// </summary>
        public int? BasketTotalCount { get; set; }
        public decimal? BasketTotalMoney { get; set; }
        public int? ExtraTotalCount { get; set; }

        public int? ProductBasketCount { get; set; }
        public decimal? ProductBasketMoney { get; set; }
        public int? BackBasketCount { get; set; }
        public decimal? BackBasketMoney { get; set; }
        public decimal? ExtraTotalMoney { get; set; }
        public decimal? SzTotalMoney { get; set; }

        /// <summary>
        /// 欠款、已结欠款和实际欠款
        /// </summary>
        public decimal? QkMoney { get; set; }
        public decimal? QkPaidMoney { get; set; }
        public decimal? ActualQkMoney { get; set; }
        public decimal? BalanceAfter { get; set; }

        public List<SaleProduct> ProductList { get; set; }
        public List<BasketItem> BasketItemList { get; set; }
        public List<VipSzItem> SzList { get; set; }
        public List<Pay> PayList { get; set; }

        /// <summary>
        /// Whether crates, extras or expenses were charged beside the goods.
        /// </summary>
        public bool HasOthers =>
            (ProductBasketMoney ?? 0) != 0 || (BackBasketMoney ?? 0) != 0 || (ExtraTotalMoney ?? 0) != 0 || (SzTotalMoney ?? 0) != 0;

        public string ActualPaidMoneyAsString => MathCalculateUtil.RoundAsStringWithDecimalExactly(ActualPaidMoney.GetValueOrDefault(), 2);

        public string ZFFS => PayModeEnum.ToZffs(PayList, PayModes);
    }
}
