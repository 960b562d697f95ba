using BririRia.common;
using BririRia.sale.window;

namespace BririRia.vip.model
{
    /// <summary>
    /// 销售分页信息
    /// </summary>
    public class SalePageInfo : ByPage
    {
        /// <summary>
        /// 额外费用名称
        /// </summary>
        public string ExtraName
        {
            // Read fresh from SaleWindow.Current on each get, which must be non-null then. No
            // change notification is raised for it.
            get { return SaleWindow.Current.GetExtraName(); }
        }

        /// <summary>
        /// Separate from IsSummaryOpen. Nothing in this class links the two flags.
        /// </summary>
        private bool _showSummary;
        /// <summary>
        /// 是否显示汇总信息
        /// </summary>
        public bool ShowSummary
        {
            // Returns the stored flag.
            get { return _showSummary; }
            set
            {
                // Raises ShowSummary so bound summary areas react.
                _showSummary = value;
                OnPropertyChanged("ShowSummary");
            }
        }

        /// <summary>
        /// A second flag, independent of ShowSummary.
        /// </summary>
        private bool _isSummaryOpen;
        /// <summary>
        /// 汇总信息是否开启
        /// </summary>
        public bool IsSummaryOpen
        {
            get { return _isSummaryOpen; }
            set
            {
                // Raises IsSummaryOpen after storing the value.
                _isSummaryOpen = value;
                OnPropertyChanged("IsSummaryOpen");
            }
        }

        /// <summary>
        /// 总数量
        /// </summary>
        private string _productCountAsString;
        /// <summary>
        /// Total count held as preformatted text. The caller does the formatting.
        /// </summary>
        public string ProductCountAsString
        {
            get
            {
                return _productCountAsString;
            }
            set
            {
                _productCountAsString = value;
                // Notifies the count text.
                OnPropertyChanged("ProductCountAsString");
            }
        }

        /// <summary>
        /// 所有重量
        /// </summary>
        private string _productWeightAsString;
        /// <summary>
        /// Total weight, also as preformatted text.
        /// </summary>
        public string ProductWeightAsString
        {
            get
            {
                return _productWeightAsString;
            }
            set
            {
                _productWeightAsString = value;
                // Notifies the weight text.
                OnPropertyChanged("ProductWeightAsString");
            }
        }

        /// <summary>
        /// 总额
        /// </summary>
        private decimal _productMoney;
        /// <summary>
        /// Goods total. Nothing here derives TotalMoney, ExtraMoney or QkMoney from it.
        /// </summary>
        public decimal ProductMoney
        {
            get
            {
                return _productMoney;
            }
            set
            {
                _productMoney = value;
                // Notifies the goods total.
                OnPropertyChanged("ProductMoney");
            }
        }

        /// <summary>
        /// 单据总额
        /// </summary>
        private decimal _totalMoney;
        /// <summary>
        /// Document total, set independently of ProductMoney.
        /// </summary>
        public decimal TotalMoney
        {
            get
            {
                return _totalMoney;
            }
            set
            {
                _totalMoney = value;
                // Notifies the document total.
                OnPropertyChanged("TotalMoney");
            }
        }


        /// <summary>
        /// 附加费
        /// </summary>
        private decimal _extraMoney;
        /// <summary>
        /// Surcharge total. Its label comes from the ExtraName property above.
        /// </summary>
        public decimal ExtraMoney
        {
            get
            {
                return _extraMoney;
            }
            set
            {
                _extraMoney = value;
                // Notifies the surcharge total.
                OnPropertyChanged("ExtraMoney");
            }
        }

        /// <summary>
        /// 赠出
        /// </summary>
        private decimal _zcMoney;
        /// <summary>
        /// Total given away, set by the caller.
        /// </summary>
        public decimal ZcMoney
        {
            get
            {
                return _zcMoney;
            }
            set
            {
                _zcMoney = value;
                // Notifies that total.
                OnPropertyChanged("ZcMoney");
            }
        }

        /// <summary>
        /// 欠款
        /// </summary>
        private decimal _qkMoney;
        /// <summary>
        /// Debt total, set from outside.
        /// </summary>
        public decimal QkMoney
        {
            get
            {
                return _qkMoney;
            }
            set
            {
                _qkMoney = value;
                // Notifies the debt total.
                OnPropertyChanged("QkMoney");
            }
        }

        /// <summary>
        /// 舍零
        /// </summary>
        private string _syInfo;
        /// <summary>
        /// Rounding-off summary, held as text.
        /// </summary>
        public string SyInfo
        {
            get
            {
                return _syInfo;
            }
            set
            {
                _syInfo = value;
                // Notifies that text.
                OnPropertyChanged("SyInfo");
            }
        }

        /// <summary>
        /// 退零
        /// </summary>
        private string _tyInfo;
        /// <summary>
        /// Refund-rounding summary, also text.
        /// </summary>
        public string TyInfo
        {
            get
            {
                return _tyInfo;
            }
            set
            {
                _tyInfo = value;
                // Notifies that text.
                OnPropertyChanged("TyInfo");
            }
        }

        /// <summary>
        /// 选择的数量
        /// </summary>
        private int _selectedCount;
        /// <summary>
        /// Set from outside. This class does not count the selected rows itself.
        /// </summary>
        public int SelectedCount
        {
            get
            {
                return _selectedCount;
            }
            set
            {
                _selectedCount = value;
                // Notifies the count.
                OnPropertyChanged("SelectedCount");
            }
        }
        /// <summary>
        /// 选中单据的欠款
        /// </summary>
        private decimal _selectedQkMoney;
        /// <summary>
        /// Debt of the selected documents, set from outside alongside SelectedCount.
        /// </summary>
        public decimal SelectedQkMoney
        {
            get
            {
                return _selectedQkMoney;
            }
            set
            {
                _selectedQkMoney = value;
                // Notifies the amount. The four Selected*Sale* totals below raise nothing when
                // they change.
                OnPropertyChanged("SelectedQkMoney");
            }
        }
        /// <summary>
        /// 选中的总量
        /// </summary>
        public decimal SelectedSaleCount { get; set; }
        /// <summary>
        /// 选中的总重量
        /// </summary>
        public decimal SelectedSaleWeight { get; set; }
        /// <summary>
        /// 选中的总拆零量
        /// </summary>
        public decimal SelectedUnpackSaleCount { get; set; }
        /// <summary>
        /// 选中的总拆零重量
        /// </summary>
        public decimal SelectedUnpackSaleWeight { get; set; }

        /// <summary>
        /// 支付
        /// </summary>
        private decimal _payMoney;
        /// <summary>
        /// Paid total for the page.
        /// </summary>
        public decimal PayMoney
        {
            get
            {
                return _payMoney;
            }
            set
            {
                _payMoney = value;
                // Notifies the paid total.
                OnPropertyChanged("PayMoney");
            }
        }

        /// <summary>
        /// 支付优惠请况
        /// </summary>
        private decimal _payDiscountMoney;
        /// <summary>
        /// Discount given at payment, set independently of PayMoney.
        /// </summary>
        public decimal PayDiscountMoney
        {
            get
            {
                return _payDiscountMoney;
            }
            set
            {
                _payDiscountMoney = value;
                // Notifies the discount.
                OnPropertyChanged("PayDiscountMoney");
            }
        }
    }
}
