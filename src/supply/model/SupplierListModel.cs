/*
 * Holds a supplier count, Yfye, Yfqk and a search keyword for a supplier list, and raises
 * PropertyChanged with the property's name on every set so that bound WPF elements refresh.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using BririRia.Properties;

namespace BririRia.supply.model
{
    public class SupplierListModel : INotifyPropertyChanged
    {
        private string _yfye;
        private string _yfqk;
        private string _keyword;
        private long _supplierCount;

        public long SupplierCount
        {
            get { return _supplierCount; }
            set
            {
                _supplierCount = value;
                // Raised even when the new value equals the old one, because no comparison is made
                // first.
                OnPropertyChanged("SupplierCount");
            }
        }

        public string Yfye
        {
            get { return _yfye; }
            set
            {
                _yfye = value;
                OnPropertyChanged("Yfye");
            }
        }

        public string Yfqk
        {
            get { return _yfqk; }
            set
            {
                _yfqk = value;
                OnPropertyChanged("Yfqk");
            }
        }

        public string Keyword
        {
            get { return _keyword; }
            set
            {
                _keyword = value;
                OnPropertyChanged("Keyword");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Copying to a local means the null check and the call use the same delegate even if a
            // handler unsubscribes in between.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
