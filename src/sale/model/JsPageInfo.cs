using BririRia.common;

namespace BririRia.sale.model
{
    /// <summary>
    /// Page state for the settlement, top-up and refund lists, with the sums of the listed
    /// documents.
    /// </summary>
    public class JsPageInfo : ByPage
    {
        private decimal _totalMoney;
        private decimal _totalPaidMoney;
        private decimal _totalPayDiscountMoney;

        // 应结合计
        public decimal TotalMoney
        {
            get { return _totalMoney; }
            set { _totalMoney = value; OnPropertyChanged(nameof(TotalMoney)); }
        }
        // 实结合计
        public decimal TotalPaidMoney
        {
            get { return _totalPaidMoney; }
            set { _totalPaidMoney = value; OnPropertyChanged(nameof(TotalPaidMoney)); }
        }
        // 优惠合计
        public decimal TotalPayDiscountMoney
        {
            get { return _totalPayDiscountMoney; }
            set { _totalPayDiscountMoney = value; OnPropertyChanged(nameof(TotalPayDiscountMoney)); }
        }
    }
}
