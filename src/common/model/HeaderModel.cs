/*
 * Holds a date range and a search keyword, and raises change notifications for each. Both dates
 * start as today's date with no time of day, taken from TimeInterval's current time. Setting
 * either date keeps start no later than end by moving the other date to match. Reset returns both
 * dates to today and empties the keyword.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using BririRia.Properties;

namespace BririRia.common.model
{
    public class HeaderModel : INotifyPropertyChanged
    {
        private DateTime _startTime;
        private DateTime _endTime;
        private string _keyword;

        public HeaderModel()
        {
            // Formatting to "yyyy-MM-dd" and parsing it back drops the time of day, so 14:30
            // becomes midnight of the same day.
            _startTime = DateTime.Parse(TimeInterval.GetInstance().CurrentTime().ToString("yyyy-MM-dd"));

            _endTime = _startTime;
        }

        /// <summary>
        ///     开始时间
        /// </summary>
        public DateTime StartTime
        {
            get { return _startTime; }
            set
            {
                _startTime = value;
                // A start later than the end pulls the end up to it. The nested EndTime setter
                // then finds the two equal, so it stops after one step.
                if (DateTime.Compare(_startTime, _endTime) > 0)
                {
                    EndTime = _startTime;
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        ///     结束时间
        /// </summary>
        public DateTime EndTime
        {
            get { return _endTime; }
            set
            {
                _endTime = value;
                // This mirrors StartTime: an end earlier than the start pulls the start back to
                // it.
                if (DateTime.Compare(_startTime, _endTime) > 0)
                {
                    StartTime = _endTime;
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        ///     搜索关键字
        /// </summary>
        public string Keyword
        {
            get { return _keyword; }
            set
            {
                _keyword = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///     清空
        /// </summary>
        public void Reset()
        {
            // EndTime is assigned first. A start later than today is pulled back by that setter,
            // and StartTime is then set to the same value.
            StartTime = EndTime = DateTime.Parse(TimeInterval.GetInstance().CurrentTime().ToString("yyyy-MM-dd"));
            Keyword = "";
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The handler is copied first so that a subscriber removed after the null check cannot
            // cause a null call.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
