/*
 * A plain line of a statement row, carrying its index, name and the count, weight, price, money
 * and paid money already formatted as text, with no logic and no change notification.
 */
using System;

namespace BririRia.supply.model
{
    public class DzSupplyItem
    {
        public int Index
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string Count
        {
            get;
            set;
        }

        public string Weight
        {
            get;
            set;
        }

        public string Price
        {
            get;
            set;
        }

        public string Money
        {
            get;
            set;
        }

        public string PayMoney
        {
            get;
            set;
        }

        
    }
}
