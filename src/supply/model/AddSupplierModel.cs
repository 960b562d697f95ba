/*
 * Holds the supplier code, name, mobile phone and tag for a supplier being added, and each setter
 * raises a change notification under the property's own name so a bound view refreshes.
 */
namespace BririRia.supply.model
{
    public class AddSupplierModel : BririRia.common.model.NotifyPropertyChangedModel
    {
        private string _supplierCode;
        private string _supplierName;
        private string _mobilePhone;
        private string _tag;

        /// <summary>
        /// Each of these setters raises the notification even when the new value equals the old
        /// one.
        /// </summary>
        public string Tag
        {
            get { return _tag; }
            set
            {
                _tag = value;
                OnPropertyChanged("Tag");
            }
        }

        public string MobilePhone
        {
            get { return _mobilePhone; }
            set
            {
                _mobilePhone = value;
                OnPropertyChanged("MobilePhone");
            }
        }

        public string SupplierCode
        {
            get { return _supplierCode; }
            set
            {
                _supplierCode = value;
                OnPropertyChanged("SupplierCode");
            }
        }

        public string SupplierName
        {
            get { return _supplierName; }
            set
            {
                _supplierName = value;
                OnPropertyChanged("SupplierName");
            }
        }
    }
}
