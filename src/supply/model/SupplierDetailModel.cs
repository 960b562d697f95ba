/*
 * Adds the detail view state on top of Supplier. The ReadOnly setter switches edit mode and also
 * sets the button text and the text box background. The view starts read-only, with the text "编辑",
 * a transparent background and TkButtonVisibility collapsed.
 */
using System.Windows;
using System.Windows.Media;

namespace BririRia.supply.model
{
    public class SupplierDetailModel : Supplier
    {
        private bool _readOnly =true;
        private string _editButtonText="编辑";
        private Brush _textBoxBg=Brushes.Transparent;
        private Visibility _tkButtonVisibility = Visibility.Collapsed;

        public Visibility TkButtonVisibility
        {
            get { return _tkButtonVisibility; }
            set
            {
                _tkButtonVisibility = value;
                this.OnPropertyChanged("TkButtonVisibility");
            }
        }

        public string EditButtonText
        {
            get { return _editButtonText; }
            set { _editButtonText = value; this.OnPropertyChanged("EditButtonText"); }
        }

        public bool ReadOnly
        {
            get { return _readOnly; }
            set { 
                _readOnly = value;
                // Editable shows "取消" on a white background, and read-only restores "编辑" on a
                // transparent one; both are notified through their own setters before ReadOnly
                // itself, even when the value is unchanged.
                if (!value)
                {
                    EditButtonText = "取消";
                    TextBoxBg = Brushes.White;
                }
                else
                {
                    EditButtonText = "编辑";
                    TextBoxBg = Brushes.Transparent;
                }
                this.OnPropertyChanged("ReadOnly"); 
            }
        }

        public Brush TextBoxBg
        {
            get { return _textBoxBg; }
            set { _textBoxBg = value; this.OnPropertyChanged("TextBoxBg"); }
        }
    }
}
