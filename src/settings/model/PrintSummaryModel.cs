/*
 * Holds summary figures as display strings: product count, product weight, real money, money
 * received and money returned. Each setter stores the text as given and raises a change
 * notification under the property's name. Nothing here parses or calculates, so whoever fills the
 * model must compute and format the values first.
 */
using BririRia.common.model;

namespace BririRia.settings.model
{
    public class PrintSummaryModel : NotifyPropertyChangedModel
    {
        private string _returnedMoney;

        public string ProductCount
        {
            get { return _productCount; }
            set
            {
                _productCount = value;
                // The name passed must match the property exactly, or bound views miss the update.
                OnPropertyChanged("ProductCount");
            }
        }

        public string ProductWeight
        {
            get { return _productWeight; }
            set
            {
                _productWeight = value;
                OnPropertyChanged("ProductWeight");
            }
        }

        public string RealMoney
        {
            get { return _realMoney; }
            set
            {
                _realMoney = value;
                OnPropertyChanged("RealMoney");
            }
        }

        public string ReceivedMoney
        {
            get { return _receivedMoney; }
            set
            {
                _receivedMoney = value;
                OnPropertyChanged("ReceivedMoney");
            }
        }

        public string ReturnedMoney
        {
            get { return _returnedMoney; }
            set
            {
                _returnedMoney = value;
                OnPropertyChanged("ReturnedMoney");
            }
        }

        private string _receivedMoney;

        private string _realMoney;

        private string _productCount;
        private string _productWeight;
    }
}
