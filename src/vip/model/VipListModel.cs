using BririRia.common.model;

namespace BririRia.vip.model
{
    /// <summary>
    /// The member list's header: the search text, the member count and the sums of top-up
    /// balance (充值余额) and money owed (应收欠款).
    /// </summary>
    public class VipListModel : NotifyPropertyChangedModel
    {
        private string _keyword;
        private long _vipCount;
        private string _czye;
        private string _ysqk;

        public string Keyword
        {
            get { return _keyword; }
            set { _keyword = value; OnPropertyChanged(); }
        }

        public long VipCount
        {
            get { return _vipCount; }
            set { _vipCount = value; OnPropertyChanged(); }
        }

        public string Czye
        {
            get { return _czye; }
            set { _czye = value; OnPropertyChanged(); }
        }

        public string Ysqk
        {
            get { return _ysqk; }
            set { _ysqk = value; OnPropertyChanged(); }
        }
    }
}
