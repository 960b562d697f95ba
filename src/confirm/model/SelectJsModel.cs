using BririRia.common.model;

namespace BririRia.confirm.model
{
    /// <summary>
    /// 选单结算: the total of the chosen documents and the discount taken off it.
    /// </summary>
    public class SelectJsModel : NotifyPropertyChangedModel
    {
        private decimal _yh;

        public SelectJsModel(decimal money, int orderCount)
        {
            Money = money;
            OrderCount = orderCount;
        }

        public decimal Money { get; }

        public int OrderCount { get; }

        public decimal Yh
        {
            get { return _yh; }
            set
            {
                _yh = value;
                OnPropertyChanged();
            }
        }
    }
}
