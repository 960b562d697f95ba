/*
 * Represents one selectable settings entry: an identifier and display text, plus a selection flag,
 * which is the only member that raises a change notification.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using BririRia.Properties;

namespace BririRia.settings.model
{
    public class SettingsItem : INotifyPropertyChanged
    {
        public SettingsItem()
        {
        }

        public SettingsItem(string uid, string text)
        {
            _uid = uid;
            _text = text;
        }

        public string Uid
        {
            get { return _uid; }
            // Uid and Text raise no notification, so changing them after binding does not refresh
            // a view.
            set { _uid = value; }
        }

        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }


        private string _uid;
        private string _text;
        private bool _isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName would let a setter omit the name, but the explicit strings passed here
        /// must match the property names.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
