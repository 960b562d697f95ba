using BririRia.common.model;

namespace BririRia.confirm.model
{
    /// <summary>
    /// 选单结算: the total of the chosen documents and the discount taken off it. Money is what
    /// the chosen pay mode pays, the total less the discount; the discount lies between 0 and the
    /// total (as VipJsModel caps it by the balance).
    /// </summary>
    public class SelectJsModel : NotifyPropertyChangedModel
    {
        private readonly decimal _total;
        private decimal _money;
        private decimal _yh;

        public SelectJsModel(decimal money, int orderCount)
        {
            _total = money;
            _money = money;
            OrderCount = orderCount;
        }

        public decimal Money
        {
            get { return _money; }
            private set
            {
                _money = value;
                OnPropertyChanged();
            }
        }

        public int OrderCount { get; }

        public decimal Yh
        {
            get { return _yh; }
            set
            {
                if (value < 0)
                {
                    value = 0;
                }
                if (value > _total)
                {
                    value = _total;
                }
                _yh = value;
                Money = _total - value;
                OnPropertyChanged();
            }
        }
    }
}
