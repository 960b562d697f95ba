/*
 * Describes one product line for a printed receipt. Code, name, package name, spec, sale mode and
 * the half-border flag are plain auto-properties, while count, weight, price, real money and the
 * combined count-with-weight text raise change notifications when set. IsWeightSale is derived
 * from SaleMode and ProductUnit is looked up from tenant configuration on every read, so neither
 * value is stored or notified.
 */
using BririRia.common.model;
using BririRia.tenant.model;

namespace BririRia.settings.model
{
    public class SettingsPrintProduct : NotifyPropertyChangedModel
    {
        public int? SaleMode { get; set; }
        /// <summary>
        /// Only a SaleMode of 1 counts as sold by weight: 1 gives true, while 2 or null gives
        /// false.
        /// </summary>
        public bool IsWeightSale { get { return SaleMode == 1; } }
        public string ProductCode { get; set; }
        public string ProductCount
        {
            get { return _productCount; }
            set
            {
                _productCount = value;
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

        public string ProductPrice
        {
            get { return _productPrice; }
            set
            {
                _productPrice = value;
                OnPropertyChanged("ProductPrice");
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

        public string ProductCountWithWeight
        {
            get { return _productCountWithWeight; }
            set
            {
                _productCountWithWeight = value;
                OnPropertyChanged("ProductCountWithWeight");
            }
        }

        /// <summary>
        /// 重量的单位
        /// </summary>
        public string ProductUnit
        {
            get
            {
                return TenantConfig.GetProductWeightUnit();
            }
        }

        public string ProductName { get; set; }

        public string ProductPackageName { get; set; }
        public string ProductSpec { get; set; }
        public bool ShowHalfBorder { get; set; }

        private string _productCount;

        private string _productWeight;

        private string _productPrice;

        private string _realMoney;

        private string _productCountWithWeight;
    }
}
