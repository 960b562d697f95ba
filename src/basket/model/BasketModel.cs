/*
 * Editable input for a new basket entry. Count and price arrive as text, are clamped and parsed,
 * and each change recomputes Money as Count times Price, rounded to two decimals. OppositeMoney
 * always carries the negated Money for views that need the other sign.
 */
using System.Windows.Media;
using BririRia.common;
using BririRia.common.model;
using BririRia.common.utils;

namespace BririRia.basket.model
{
	public class BasketModel : NotifyPropertyChangedModel
	{
		private string _vipName = "临时客户";
		private Brush _vipNameForeground = Brushes.DarkGray;
		public string VipName
		{
			get { return _vipName; }
			set
			{
				_vipName = value;
				OnPropertyChanged("VipName");
			}
		}

		/// <summary>
		/// Set only through CountAsString, together with Money; assigning it directly leaves Money
		/// stale.
		/// </summary>
		public int Count { get; set; }

		public decimal Price { get; set; }

		private string _countAsString;

		public string CountAsString
		{
			get { return _countAsString; }
			set
			{
				if (_countAsString == value) {
					return;
				}

				// Empty input counts as 0. Convert.ToInt32 throws on non-integer text, because
				// this setter does no InputCheck cleaning.
				int countAsInt = 0;
				if (!string.IsNullOrWhiteSpace(value)) { 
					countAsInt = System.Convert.ToInt32(value);
					// Caps the count at 99999 and rewrites the text to match.
					if (countAsInt > 99999) {
						countAsInt = System.Convert.ToInt32(99999);
						value = MathCalculateUtil.ToString(countAsInt, "0.##");
					}
				} 
				_countAsString = value;
				Count = countAsInt;
				// 金额改变
				Money = MathCalculateUtil.Round(Count * Price, 2);
				OnPropertyChanged("CountAsString");
			}
		}

		private string _priceAsString;

		public string PriceAsString
		{
			get { return _priceAsString; }
			set
			{
				// The unchanged-value check compares the raw text, before InputCheck cleans it.
				if (_priceAsString == value) {
					return;
				}
				value = InputCheck.MakeDoubleValue(value);
				decimal decimalValue = 0;
				if (!string.IsNullOrWhiteSpace(value)) {
					decimalValue = System.Convert.ToDecimal(value);
					// Caps the price at 9999.99 and rewrites the text to match.
					if (decimalValue > 9999.99m) {
						decimalValue = 9999.99m;
						value = System.Convert.ToString(9999.99m);
					}
				} 
				Price = decimalValue;
				_priceAsString = value;
				// 金额改变
				Money = MathCalculateUtil.Round(Count * Price, 2);
				OnPropertyChanged("PriceAsString");
			}
		}

		private string _countPlaceHolder = "填写押筐个数";

		public string CountPlaceHolder
		{
			get { return _countPlaceHolder; }
			set
			{
				_countPlaceHolder = value;
				OnPropertyChanged("CountPlaceHolder");
			}
		}

		private string _pricePlaceHolder = "填写押筐单价";

		public string PricePlaceHolder
		{
			get { return _pricePlaceHolder; }
			set
			{
				_pricePlaceHolder = value;
				OnPropertyChanged("PricePlaceHolder");
			}
		}

		private decimal _money;
		private decimal _oppositeMoney;

		public Brush VipNameForeground
		{
			get { return _vipNameForeground; }
			set
			{
				_vipNameForeground = value;
				OnPropertyChanged("VipNameForeground");
			}
		}

		public decimal Money
		{
			get { return _money; }
			set
			{
				_money = value;
				// Updated here rather than through its setter, so both notifications can be raised
				// together.
				_oppositeMoney = -_money;
				OnPropertyChanged("Money");
				OnPropertyChanged("OppositeMoney");
			}
		}

		public decimal OppositeMoney
		{
			get { return _oppositeMoney; }
			private set { _oppositeMoney = value; }
		}

	}
}
