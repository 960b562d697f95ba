/*
 * Source is a single named choice, and the two collections fill themselves in their constructors
 * with fixed lists of choices. ProvinceSource holds 31 one-character province abbreviations and
 * CarNoSource holds 24 capital letters. Both derive from ObservableCollection, so a bound list
 * sees any item added or removed later. The items here are added before any handler can be
 * attached to CollectionChanged, so a view gets the full list when it binds. The lists are built
 * again for each new instance and are not shared between instances.
 */
using System.Collections.ObjectModel;

namespace BririRia.supply.model
{
    /// <summary>
    /// One entry of a choice list; Name is both the stored value and the text shown.
    /// </summary>
    public class Source
    {
        public Source()
        {
        }

        public string Name
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Keeps the abbreviations in the order they are added below, not sorted; a new entry shows up
    /// wherever its Add call is placed.
    /// </summary>
    public class ProvinceSource  : ObservableCollection<Source>
    {
        /// <summary>
        /// Adds the 31 abbreviations one by one; the count and order below are the whole list a
        /// bound picker offers.
        /// </summary>
        public ProvinceSource()
            : base()
        {
            this.Add(new Source
            {
                Name = "川"
            });
            this.Add(new Source
            {
                Name = "鄂"
            });
            this.Add(new Source
            {
                Name = "桂"
            });
            this.Add(new Source
            {
                Name = "甘"
            });
            this.Add(new Source
            {
                Name = "贵"
            });
            this.Add(new Source
            {
                Name = "赣"
            });
            this.Add(new Source
            {
                Name = "沪"
            });
            this.Add(new Source
            {
                Name = "黑"
            });
            this.Add(new Source
            {
                Name = "京"
            });
            this.Add(new Source
            {
                Name = "冀"
            });
            this.Add(new Source
            {
                Name = "吉"
            });
            this.Add(new Source
            {
                Name = "晋"
            });
            this.Add(new Source
            {
                Name = "津"
            });
            this.Add(new Source
            {
                Name = "辽"
            });
            this.Add(new Source
            {
                Name = "鲁"
            });
            this.Add(new Source
            {
                Name = "闽"
            });
            this.Add(new Source
            {
                Name = "蒙"
            });
            this.Add(new Source
            {
                Name = "宁"
            });
            this.Add(new Source
            {
                Name = "琼"
            });
            this.Add(new Source
            {
                Name = "青"
            });
            this.Add(new Source
            {
                Name = "陕"
            });
            this.Add(new Source
            {
                Name = "苏"
            });
            this.Add(new Source
            {
                Name = "皖"
            });
            this.Add(new Source
            {
                Name = "新"
            });
            this.Add(new Source
            {
                Name = "湘"
            });
            this.Add(new Source
            {
                Name = "云"
            });
            this.Add(new Source
            {
                Name = "渝"
            });
            this.Add(new Source
            {
                Name = "粤"
            });
            this.Add(new Source
            {
                Name = "豫"
            });
            this.Add(new Source
            {
                Name = "浙"
            });
            this.Add(new Source
            {
                Name = "藏"
            });
        }
    }

    public class CarNoSource : ObservableCollection<Source>
    {
        /// <summary>
        /// Adds the letters one by one; inserting a letter means adding a call at its place in the
        /// sequence.
        /// </summary>
        public CarNoSource()
            : base()
        {
            this.Add(new Source
            {
                Name = "A"
            });
            this.Add(new Source
            {
                Name = "B"
            });
            this.Add(new Source
            {
                Name = "C"
            });
            this.Add(new Source
            {
                Name = "D"
            });
            this.Add(new Source
            {
                Name = "E"
            });
            this.Add(new Source
            {
                Name = "F"
            });
            this.Add(new Source
            {
                Name = "G"
            });
            this.Add(new Source
            {
                Name = "H"
            });
            this.Add(new Source
            {
                Name = "J"
            });
            this.Add(new Source
            {
                Name = "K"
            });
            this.Add(new Source
            {
                Name = "L"
            });
            this.Add(new Source
            {
                Name = "M"
            });
            this.Add(new Source
            {
                Name = "N"
            });
            this.Add(new Source
            {
                Name = "P"
            });
            this.Add(new Source
            {
                Name = "Q"
            });
            this.Add(new Source
            {
                Name = "R"
            });
            this.Add(new Source
            {
                Name = "S"
            });
            this.Add(new Source
            {
                Name = "T"
            });
            this.Add(new Source
            {
                Name = "U"
            });
            this.Add(new Source
            {
                Name = "V"
            });
            this.Add(new Source
            {
                Name = "W"
            });
            this.Add(new Source
            {
                Name = "X"
            });
            this.Add(new Source
            {
                Name = "Y"
            });
            this.Add(new Source
            {
                Name = "Z"
            });
        }
    }
}
