/*
 * Holds the bindable state of an amount-entry form and raises PropertyChanged from every setter so
 * bound controls refresh. The constructor starts BdTime and CurrentTime on the same day and
 * disables the BdTime picker when the Bd permission check fails. Setting BdTime recomputes IsBd by
 * comparing it with CurrentTime. Money normalizes its text and caps it at 9999999.99.
 */
namespace BririRia.sz.model
{
    using common;
    using common.byenum;
    using Properties;
    using System;
    using System.Runtime.CompilerServices;
    using System.ComponentModel;

    public class SzModel : INotifyPropertyChanged
    {
        private string _money;
        private string _description;
        private string _szNameTitle = "支出名称:";
        private string _szMoneyTitle = "支出金额:";
        private DateTime _bdTime;
        private bool _isBdContinuous;
        private bool _isBd;
        private DateTime _currentTime;
        private bool _isBdDatePickerEnabled = true;

        public SzModel()
        {
            // Formatting to a date-only string and parsing it back drops the time of day, so both
            // values start at midnight of the same day, compare equal, and IsBd starts false.
            _bdTime = _currentTime = DateTime.Parse(TimeInterval.GetInstance().CurrentTime().ToString("yyyy-MM-dd"));
            // Fields are set directly here rather than through the setters, so no change events
            // fire during construction.
            if (!PermissionEnum.Check(PermissionEnum.Bd, null, false))
            {
                _isBdDatePickerEnabled = false;
            }
        }

        public DateTime CurrentTime
        {
            get => _currentTime;
            set
            {
                // Changing CurrentTime does not re-evaluate IsBd; only the BdTime setter performs
                // the comparison.
                _currentTime = value;
                OnPropertyChanged();
            }
        }

        public DateTime BdTime
        {
            get => _bdTime;
            set
            {
                _bdTime = value;
                // The comparison includes the time of day, so a BdTime on the same day but not at
                // midnight still counts as different and sets IsBd. Picking a date one day earlier
                // sets IsBd to true.
                if (_bdTime != _currentTime)
                {
                    IsBd = true;
                }
                else
                {
                    // Returning to the current date clears both flags, so IsBdContinuous cannot
                    // remain set without IsBd.
                    IsBd = false;
                    IsBdContinuous = false;
                }
                OnPropertyChanged();
            }
        }

        public bool IsBd
        {
            get => _isBd;
            set
            {
                _isBd = value;
                OnPropertyChanged();
            }
        }

        public bool IsBdContinuous
        {
            get => _isBdContinuous;
            set
            {
                _isBdContinuous = value;
                OnPropertyChanged();
            }
        }

        public bool IsBdDatePickerEnabled
        {
            get => _isBdDatePickerEnabled;
            set
            {
                _isBdDatePickerEnabled = value;
                OnPropertyChanged();
            }
        }

        public string Money
        {
            get => _money;
            set
            {
                // This compares the raw incoming text before normalization, so an identical
                // assignment skips both the work and the notification.
                if (_money == value)
                {
                    return;
                }

                decimal temp = 0;
                // Text that is blank after normalization is stored as-is without conversion.
                // Otherwise Convert.ToDecimal must be able to parse the normalized text, or the
                // setter throws.
                value = InputCheck.MakeDoubleValue(value);
                if (!string.IsNullOrWhiteSpace(value))
                {
                    temp = Convert.ToDecimal(value);
                    // Amounts above the cap are clamped, and the text is replaced too, so the
                    // bound field shows the capped value. For example, entering 12345678 results
                    // in the text 9999999.99.
                    if (temp > 9999999.99m)
                    {
                        temp = 9999999.99m;
                        value = Convert.ToString(temp);
                    }
                }

                _money = value;
                OnPropertyChanged();
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                OnPropertyChanged();
            }
        }

        public string SzNameTitle
        {
            get => _szNameTitle;
            set
            {
                _szNameTitle = value;
                OnPropertyChanged();
            }
        }

        public string SzMoneyTitle
        {
            get => _szMoneyTitle;
            set
            {
                _szMoneyTitle = value;
                OnPropertyChanged();
            }
        }

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
