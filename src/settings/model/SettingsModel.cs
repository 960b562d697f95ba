/*
 * Carries the company and account details shown on the about page, plus the software version. Each
 * writable property stores its value and raises PropertyChanged with its own name, so a page can
 * fill the model after binding it and the view still updates. Nothing here loads or saves the
 * values; AboutUsPage copies them in from system parameters.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using BririRia.Properties;

namespace BririRia.settings.model
{
    public class SettingsModel : INotifyPropertyChanged
    {
        public string Ip
        {
            get { return ip; }
            set
            {
                ip = value;
                OnPropertyChanged("Ip");
            }
        }

        public string Username
        {
            get { return _username; }
            set
            {
                _username = value;
                OnPropertyChanged("Username");
            }
        }

        public string CompanyName
        {
            get { return _companyName; }
            set
            {
                _companyName = value;
                OnPropertyChanged("CompanyName");
            }
        }

        public string CompanyTelphone
        {
            get { return _companyTelphone; }
            set
            {
                _companyTelphone = value;
                OnPropertyChanged("CompanyTelphone");
            }
        }

        public string CompanyQq
        {
            get { return _companyQq; }
            set
            {
                _companyQq = value;
                OnPropertyChanged("CompanyQq");
            }
        }

        public string CompanyWechat
        {
            get { return _companyWechat; }
            set
            {
                _companyWechat = value;
                OnPropertyChanged("CompanyWechat");
            }
        }

        public string CompanyEmail
        {
            get { return _companyEmail; }
            set
            {
                _companyEmail = value;
                OnPropertyChanged("CompanyEmail");
            }
        }

        public string CompanyAddress
        {
            get { return _companyAddress; }
            set
            {
                _companyAddress = value;
                OnPropertyChanged("CompanyAddress");
            }
        }

        /// <summary>
        /// Read-only and fixed in code, so it never raises a change notification; changing the
        /// reported version means editing this getter.
        /// </summary>
        public string SoftwareVersion
        {
            get { return "2.5.6"; }
        }

        /// <summary>
        /// Fields start null, so any detail that is never supplied stays null in the bound model.
        /// </summary>
        private string ip ;

        private string _username ;

        private string _companyName;

        private string _companyTelphone;

        private string _companyQq;

        private string _companyWechat;

        private string _companyEmail;

        private string _companyAddress;
        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
