/*
 * Keeps paging state for a WPF view. Setting Count derives TotalPage from PageSize, and setting
 * TotalPage or PageIndex clamps the index through SetPage, recomputes the previous/next flags and
 * rebuilds the Page text as "current/total". Show is Visible only while there is more than one
 * page. Change notices are raised for the flags, Count, Page and Show, but not for TotalPage,
 * PageIndex or PageSize. PageSize has to be set before Count, because Count divides by it.
 */
#region

using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using BririRia.Properties;

#endregion

namespace BririRia.common
{
    public class ByPage : INotifyPropertyChanged
    {
        public int PageSize
        {
            get { return _pageSize; }
            set
            {
                _pageSize = value;
                // A size of zero falls back to 15, so the division in Count never divides by zero.
                // Negative sizes are kept as given.
                if (_pageSize == 0)
                {
                    _pageSize = 15;
                }
            }
        }
        public bool HasPreviousPage
        {
            get { return _hasPreviousPage; }
            set
            {
                _hasPreviousPage = value;
                OnPropertyChanged("HasPreviousPage");
            }
        }

        public bool HasNextPage
        {
            get { return _hasNextPage; }
            set
            {
                _hasNextPage = value;
                OnPropertyChanged("HasNextPage");
            }
        }

        public long Count
        {
            get { return _count; }
            set
            {
                _count = value;
                // Rounds up so a partial last page still counts: Count 31 with PageSize 15 gives 2
                // plus 1, so 3 pages; Count 30 gives exactly 2.
                if (value % PageSize == 0)
                {
                    TotalPage = (value) / PageSize;
                }
                else
                {
                    TotalPage = (value) / PageSize + 1;
                }
                OnPropertyChanged("Count");
            }
        }
        public long TotalPage
        {
            get { return _totalPage; }
            set
            {
                _totalPage = value;
                if (value > 1)
                {
                    Show = Visibility.Visible;
                }
                else
                {
                    Show = Visibility.Hidden;
                }
                SetPage();
                // The index is zero-based, but the text shows it one-based: index 0 of 3 pages
                // reads "1/3".
                Page = (_pageIndex + 1) + "/" + value;
            }
        }

        public long PageIndex
        {
            get { return _pageIndex; }
            set
            {

                _pageIndex = value;
                SetPage();
                Page = (_pageIndex + 1) + "/" + TotalPage;
            }
        }

        public string Page
        {
            get { return _page; }
            set
            {
                _page = value;
                OnPropertyChanged("Page");
            }
        }

        public Visibility Show
        {
            get { return _show; }
            set
            {
                _show = value;
                OnPropertyChanged("Show");
            }
        }

        private void SetPage()
        {
            // Clamps the index into the page range before the flags are worked out: index 5 with 3
            // pages becomes 2.
            if (_pageIndex <= 0)
            {
                _pageIndex = 0;
            }
            else if (_pageIndex + 1 >= TotalPage)
            {
                _pageIndex = TotalPage - 1;
            }
            HasPreviousPage = true;
            HasNextPage = true;
            // With no pages, both buttons are disabled, and the method returns before the
            // first-page and last-page checks.
            if (_totalPage == 0)
            {
                HasPreviousPage = false;
                HasNextPage = false;
                return;
            }
            if (_pageIndex == 0)
            {
                HasPreviousPage = false;
            }
            if (_pageIndex == (TotalPage - 1))
            {
                HasNextPage = false;
            }

            if (_pageIndex == 0 && TotalPage == 1)
            {
                HasPreviousPage = false;
                HasNextPage = false;
            }
        }


        [NotifyPropertyChangedInvocator]
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private long _count;
        private long _totalPage;
        private long _pageIndex;
        private string _page;
        /// <summary>
        /// Starts Hidden, so the pager stays out of view until TotalPage is set above 1.
        /// </summary>
        private Visibility _show = Visibility.Hidden;
        private bool _hasPreviousPage;
        private bool _hasNextPage;
        private int _pageSize = 15;
    }
}
