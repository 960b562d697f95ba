/*
 * Paging state for Sz lists that adds income and expense totals and counts to ByPage, each raising
 * a property-change notification when set.
 */
using BririRia.common;

namespace BririRia.sz.model
{
    public class SzPageInfo : ByPage
    {
        // 总收入金额
        private decimal _totalSrMoney;
        // 总支出金额
        private decimal _totalZcMoney;
        // 收入单数
        private long _inCount;
        // 支出单数
        private long _outCount;

        // 收入单数
        public long InCount
        {
            get => _inCount;
            set { _inCount = value; OnPropertyChanged(nameof(InCount)); }
        }
        // 支出单数
        public long OutCount
        {
            get => _outCount;
            set { _outCount = value; OnPropertyChanged(nameof(OutCount)); }
        }
        // 收入合计
        public decimal TotalSrMoney
        {
            get { return _totalSrMoney; }
            set { _totalSrMoney = value; OnPropertyChanged(nameof(TotalSrMoney)); }
        }
        // 支出合计
        public decimal TotalZcMoney
        {
            get { return _totalZcMoney; }
            set { _totalZcMoney = value; OnPropertyChanged(nameof(TotalZcMoney)); }
        }

        /// <summary>
        /// Declared with new, so it hides ByPage.Reset: only calls made through an SzPageInfo
        /// reference run it, and it does not call the base version. It zeroes Count and the four
        /// totals.
        /// </summary>
        public new void Reset()
        {
            this.Count = 0;
            this.TotalSrMoney = 0;
            this.TotalZcMoney = 0;
            this.InCount = 0;
            this.OutCount = 0;
        }
    }
}
