using System;
using BririRia.common.byenum;
using BririRia.system.model;

namespace BririRia.common.model
{
    /// <summary>
    /// 补单（按过去的日期记账）
    /// </summary>
    public class BdModel : NotifyPropertyChangedModel
    {
        private DateTime _bdTime;
        private DateTime _currentTime;
        private DateTime _startTime;
        private bool _isBd;
        private bool _isBdContinuous;
        private bool _isBdDatePickerEnabled = true;

        public BdModel()
        {
            // The time of day is dropped so that BdTime and CurrentTime compare equal for today.
            _bdTime = _currentTime = DateTime.Parse(TimeInterval.GetInstance().CurrentTime().ToString("yyyy-MM-dd"));
            // Without the Bd permission the date picker is disabled, so BdTime stays on today.
            if (!PermissionEnum.Check(PermissionEnum.Bd, null, false))
            {
                _isBdDatePickerEnabled = false;
            }
            InitStartTime(null);
        }

        /// <summary>
        /// The earliest date allowed: js_reject_time days back (100 by default), or the given
        /// date when that is nearer.
        /// </summary>
        public void InitStartTime(DateTime? dateTime)
        {
            int rejectTime = 100;
            string day = SystemParam.Get("js_reject_time");
            if (!string.IsNullOrWhiteSpace(day))
            {
                try
                {
                    rejectTime = Convert.ToInt16(day);
                }
                catch
                {
                    rejectTime = 100;
                }
            }
            if (dateTime != null)
            {
                int days = (CurrentTime - DateTime.Parse(((DateTime)dateTime).ToString("yyyy-MM-dd"))).Days;
                if (days < rejectTime)
                {
                    rejectTime = days;
                }
            }
            StartTime = CurrentTime.AddDays(-rejectTime);
        }

        public DateTime StartTime
        {
            get => _startTime;
            set
            {
                _startTime = value;
                OnPropertyChanged();
            }
        }

        public DateTime CurrentTime
        {
            get => _currentTime;
            set
            {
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
                // Any date other than CurrentTime counts as back-dated. Going back to today also
                // clears IsBdContinuous.
                if (_bdTime != _currentTime)
                {
                    IsBd = true;
                }
                else
                {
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
    }
}
