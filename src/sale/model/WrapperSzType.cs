/*
 * Wraps a fixed SzType with an Index that raises change notification, so a view can bind both.
 */
#region

using BririRia.common.model;
using BririRia.sz.model;

#endregion

namespace BririRia.sale.model
{
    public class WrapperSzType : NotifyPropertyChangedModel
    {
        private readonly SzType _szType;

        public SzType SzType
        {
            get
            {
                return _szType;
            }
        }

        private int _index;

        public WrapperSzType(SzType szType)
        {
            this._szType = szType;
        }

        public int Index
        {
            get
            {
                return _index;
            }

            set
            {
                // Notifies on every assignment, even when the value is unchanged.
                _index = value;
                OnPropertyChanged("Index");
            }
        }
    }
}
