/*
 * Bindable form state for adding a member. Each setter stores its value and then raises
 * OnPropertyChanged with the property's own name, so bound controls refresh. Every value is kept
 * exactly as entered, and nothing is checked or parsed here.
 */
using BririRia.common.model;

namespace BririRia.vip.model
{
    /**
	 * 添加会员需要绑定数据的model实体类
	 */
    public class AddVipModel : NotifyPropertyChangedModel
    {
        private string _vipCode;

        /**
         * 会员类型
         */
        public string VipCode
        {
            get { return _vipCode; }
            set
            {
                _vipCode = value;
                // The string passed must match the property name exactly, or bound controls will
                // not update.
                OnPropertyChanged("VipCode");
            }
        }

        private string _vipName;

        /**
        *  会员名称
        */
        public string VipName
        {
            get { return _vipName; }
            set
            {
                _vipName = value;
                OnPropertyChanged("VipName");
            }
        }

        private string _mobilePhone;

        /**
    * 手机号码
    */
        public string MobilePhone
        {
            get { return _mobilePhone; }
            set
            {
                _mobilePhone = value;
                OnPropertyChanged("MobilePhone");
            }
        }

        private string _tag;

        /**
      * 标签
      */
        public string Tag
        {
            get { return _tag; }
            set
            {
                _tag = value;
                OnPropertyChanged("Tag");
            }
        }

        /// <summary>
        /// Starts as true, so a new form opens with credit allowed before the user changes
        /// anything.
        /// </summary>
        private bool _allowCredit = true;

        /**
      * 是否允许记账
      */
        public bool AllowCredit
        {
            get { return _allowCredit; }
            set
            {
                _allowCredit = value;
                OnPropertyChanged("AllowCredit");
            }
        }

        /// <summary>
        /// Held as text, so any input, including non-numeric text, is accepted here. The rule about
        /// 0 and negative values in the comment is not checked in this class.
        /// </summary>
        private string _maxCredit;

        /**
      * 最大赊账金额（额度，0表示无额度，负整数表示无限额度）
      */
        public string MaxCredit
        {
            get { return _maxCredit; }
            set
            {
                _maxCredit = value;
                OnPropertyChanged("MaxCredit");
            }
        }
    }
}
