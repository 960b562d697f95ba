/*
 * Row wrapper that pairs a sale with its member for a member-statement list. The caller fills the
 * text columns and the QkMoney and QkPaidMoney amounts. Debt and settlement text is computed from
 * either the wrapped Sale's document type and amounts or this object's own amounts. Most computed
 * properties return an empty string when Sale is null; StateAsString can return null. Only
 * Selected raises change notifications.
 */
using System;
using System.Collections.Generic;
using BririRia.common.model;
using BririRia.sale.model;
using BririRia.common.utils;

namespace BririRia.vip.model
{
    /// <summary>
    /// 销售单改装实体
    /// </summary>
    public class DzSale : NotifyPropertyChangedModel
    {
        /// <summary>
        /// 销售单
        /// </summary>
        public Sale Sale { get; private set; }

        /// <summary>
        /// 会员
        /// </summary>
        public Vip Vip { get; private set; }

        /// <summary>
        /// 定制销售单
        /// </summary>
        public DzSale(Sale sale, Vip vip)
        {
            // Sale and Vip can be set only here and are not checked for null. The computed
            // properties cope with a null Sale themselves.
            this.Sale = sale;
            this.Vip = vip;
        }

        /// <summary>
        /// 销售时间
        /// </summary>
        public string CreatedTime { get; set; }

        public string CreatedDate { get; set; }

        /// <summary>
        /// 单号
        /// </summary>
        public string OrderCode { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public string Count { get; set; }

        /// <summary>
        /// 重量
        /// </summary>
        public string Weight { get; set; }

        /// <summary>
        /// 总价
        /// </summary>
        public string Money { get; set; }

        /// <summary>
        /// 实收
        /// </summary>
        public string PayMoney { get; set; }

        /// <summary>
        /// 利润
        /// </summary>
        public string Lj { get; set; }

        /// <summary>
        /// 赊欠混合
        /// </summary>
        private decimal _qkMoney;
        /// <summary>
        /// The setter raises no notification, so QkMoneyAsString does not refresh on its own when
        /// this changes.
        /// </summary>
        public decimal QkMoney
        {
            get { return _qkMoney; }
            set
            {
                _qkMoney = value;
            }
        }

        /// <summary>
        /// 已结赊欠
        /// </summary>
        public decimal QkPaidMoney { get; set; }

        /// <summary>
        /// 赊欠
        /// </summary>
        public string QkMoneyAsString
        {
            get
            {
                // With no Sale, the result is blank even though QkMoney and QkPaidMoney live on
                // this wrapper.
                if (Sale == null)
                {
                    return "";
                }
                // Shows the amount still owed. For example, QkMoney 100 with QkPaidMoney 30 shows
                // 70.00.
                return MathCalculateUtil.RoundAsStringWithDecimalExactly(QkMoney - QkPaidMoney);
            }
        }

        private string _stateAsString;
        /// <summary>
        /// 显示结算状态
        /// </summary>
        public string StateAsString
        {
            get
            {
                // Once the settled text has been cached, it is returned without reading Sale
                // again. Outstanding-debt text is never cached and is rebuilt on each read.
                if (!string.IsNullOrWhiteSpace(_stateAsString))
                {
                    return _stateAsString;
                }

                if (Sale == null)
                {
                    return "";
                }

                // These four document types show no settlement state at all.
                if (Sale.DocumentType == "HYJS"
                    || Sale.DocumentType == "HYXDJS"
                    || Sale.DocumentType == "HYCZ"
                    || Sale.DocumentType == "HYTK")
                {
                    return "";
                }
                else
                {
                    //赊销订单，赊销单
                    if (Sale.ActualQkMoney.HasValue)
                    {
                        // Zero means fully paid. Only this case is stored in _stateAsString for
                        // later reads.
                        if (Sale.ActualQkMoney == 0)
                        {
                            _stateAsString = "已结清";
                        }
                        else
                        {
                            // Any nonzero amount, positive or negative, becomes the 赊欠: prefix
                            // followed by the amount formatted by MathCalculateUtil.
                            return "赊欠:" + MathCalculateUtil.RoundAsStringWithDecimalExactly(Sale.ActualQkMoney.GetValueOrDefault());
                        }
                    }
                }

                return _stateAsString;
            }
        }

        /// <summary>
        /// 显示支付订单是否有结算
        /// </summary>
        public string PayOrderStateAsString
        {
            get
            {
                if (Sale == null)
                {
                    return "";
                }
                //小票或者会员消费计算欠款
                if (Sale.DocumentType == "XS"
                    || Sale.DocumentType == "SY"
                    || Sale.DocumentType == "HYQK")
                {
                    // Reads the Sale's own amounts, not this wrapper's; null counts as 0. For
                    // example, 100 owed with 100 paid is settled, and 100 owed with 40 paid shows
                    // 已结 followed by 40. Any negative QkMoney also counts as settled.
                    if (Sale.QkMoney.GetValueOrDefault() == Sale.QkPaidMoney.GetValueOrDefault() || Sale.QkMoney < 0)
                    {
                        return "已结清";
                    }
                    return "已结" + MathCalculateUtil.RoundAsStringWithDecimalExactly(Sale.QkPaidMoney.GetValueOrDefault());
                }
                else if (Sale.DocumentType == "XT" || Sale.DocumentType == "TY")
                {
                    //退款单不计算欠款
                    return "已结清";
                }
                // Any other document type has no payment state to show.
                return "";
            }
        }

        /// <summary>
        /// 是否存在结算
        /// </summary>
        public bool HasJs
        {
            get
            {
                if (Sale == null)
                {
                    return false;
                }
                // Uses this wrapper's QkPaidMoney, not the Sale's. Any nonzero value counts,
                // including a negative one.
                return this.QkPaidMoney != 0;
            }
        }

        private bool _selected;
        public bool Selected
        {
            get { return _selected; }
            // The only property here that notifies, so selection checkboxes stay in sync.
            set { _selected = value; OnPropertyChanged("Selected"); }
        }

        public List<DzSaleItem> DzSaleItemList { get; set; }

        public int Index { get; set; }

        /// <summary>
        /// 销售类型
        /// </summary>
        public string DocumentTypeAsString { get; set; }
    }

    /// <summary>
    /// 定制子项
    /// </summary>
    public class DzSaleItem
    {
        public int Index { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public String Name { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public String Count { get; set; }
        /// <summary>
        /// 重量
        /// </summary>
        public String Weight { get; set; }
        /// <summary>
        /// 价格
        /// </summary>
        public String Price { get; set; }
        /// <summary>
        /// 总价
        /// </summary>
        public String Money { get; set; }
        /// <summary>
        /// 实收
        /// </summary>
        public String PayMoney { get; set; }
        /// <summary>
        /// 是否拆零
        /// </summary>
        public bool IsUnpack { get; set; }
        /// <summary>
        /// 是否个拆零
        /// </summary>
        public bool IsUnpackCount { get; set; }
        /// <summary>
        /// 是否重拆零
        /// </summary>
        public bool IsUnpackWeight { get; set; }

        /// <summary>
        /// 去皮信息
        /// </summary>
        public String PeelInfo { get; set; }

        /// <summary>
        /// 筐信息
        /// </summary>
        public String BasketInfo { get; set; }

        /// <summary>
        /// 额外费用信息
        /// </summary>
        public String ExtraInfo { get; set; }
    }
}
