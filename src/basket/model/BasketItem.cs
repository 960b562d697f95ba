/*
 * A notifying row for one basket line, whose label and document code both follow the sign of
 * BasketCount.
 */
using System;
using BririRia.common.model;

namespace BririRia.basket.model
{
	public class BasketItem : NotifyPropertyChangedModel
	{
		private int? _index;
		private int? _index2;

		/// <summary>
		/// Index and Index2 raise notifications on every assignment, even when the value is
		/// unchanged; the remaining properties do not notify at all.
		/// </summary>
		public Basket Basket { get; set; }
		public int? Index {
			get { return _index; }
			set
			{
				_index = value;
				OnPropertyChanged("Index");
			}
		}
		public int? Index2
		{
			get { return _index2; }
			set
			{
				_index2 = value;
				OnPropertyChanged("Index2");
			}
		}
		public string ProductId { get; set; }
		public int? BasketCount { get; set; }
		public decimal? UnitBasketPrice { get; set; }
		public decimal? BasketMoney { get; set; }
		public string ProductName { get; set; }
		public String BasketName { 
			get
			{
				// A positive count gives the first label and a negative count gives the second;
				// zero or null gives an empty string.
				if (BasketCount > 0 && BasketCount != null)
				{
					return "押筐";
				} else if (BasketCount < 0 && BasketCount != null)
				{
					return "来筐";
				} else
				{
					return "";
				}
			} 
		}
		public String DocumentType { 
			get
			{
				// Follows the same sign rule: positive gives "SY", negative gives "TY", and zero
				// or null gives "".
				if (BasketCount > 0 && BasketCount != null)
				{
					return "SY";
				}
				else if (BasketCount < 0 && BasketCount != null)
				{
					return "TY";
				}
				else
				{
					return "";
				}
			}
		}
	}
}
