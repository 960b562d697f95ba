/*
 * Wraps an existing BasketItem for editing. The constructor seeds count, price and their text as
 * magnitudes. Afterwards, each edit of the count or price text recomputes TotalMoney. Edits stay
 * in this wrapper and are never written back to the wrapped BasketItem.
 */
using System;
using BririRia.common;
using BririRia.common.model;
using BririRia.common.utils;

namespace BririRia.basket.model
{
	public class ModifiableBasketItem : NotifyPropertyChangedModel
	{
		public BasketItem BasketItem { get; private set; }

		public ModifiableBasketItem(BasketItem basketItem)
		{
			BasketItem = basketItem;
			// The backing fields are filled directly so that construction raises no notifications.
			// The count uses its absolute value, so a negative count of -4 shows as 4.
			_countAsString = MathCalculateUtil.ToString(Math.Abs(basketItem.BasketCount.GetValueOrDefault()), "0.##");
			_priceAsString = MathCalculateUtil.RoundAsStringWithDecimalExactly(basketItem.UnitBasketPrice.GetValueOrDefault(), 2);
			Count = Math.Abs(basketItem.BasketCount.GetValueOrDefault());
			Price = basketItem.UnitBasketPrice.GetValueOrDefault();
			// For example, count -4 at price 5 gives Count 4 and TotalMoney 20.
			TotalMoney = Math.Abs(MathCalculateUtil.Round(Count * Price, 2));
		}

		public string CountPlaceHolder { get; private set; }

		public string PricePlaceHolder { get; private set; }

		private string _countAsString;

		public string CountAsString
		{
			get { return _countAsString; }
			set {
				// Unlike BasketModel, there is no unchanged-value check. Clearing the text zeroes
				// Count and TotalMoney but keeps the empty text.
				if (string.IsNullOrWhiteSpace(value))
				{
					_countAsString = value;
					Count = 0;
					TotalMoney = 0;
				} else
				{
					int countAsInt = Convert.ToInt32(value);
					// Caps the count at 99999, rewriting the text to match.
					if (countAsInt > 99999)
					{
						countAsInt = Convert.ToInt32(99999);
						value = MathCalculateUtil.ToString(countAsInt, "0.##");
					}
					Count = countAsInt;
					TotalMoney = MathCalculateUtil.Round(countAsInt * Price, 2);

					_countAsString = value;
				}
				OnPropertyChanged("CountAsString");
			}
		}

		private string _priceAsString;

		public string PriceAsString
		{
			get { return _priceAsString; }
			set 
			{
				// Clearing the price zeroes Price and TotalMoney. Non-empty text is cleaned by
				// InputCheck, then parsed, and capped at 9999.99.
				if (string.IsNullOrWhiteSpace(value))
                {
					_priceAsString = value;
					Price = 0;
					TotalMoney = 0;
				} else {
					value = InputCheck.MakeDoubleValue(value);
					decimal tempPrice = Convert.ToDecimal(value);
					if (tempPrice > 9999.99m)
					{
						tempPrice = 9999.99m;
						value = MathCalculateUtil.RoundAsStringWithDecimalExactly(tempPrice, 2);
					}
					Price = tempPrice;
					TotalMoney = MathCalculateUtil.Round(tempPrice * Count, 2);
					_priceAsString = value;
				}
				OnPropertyChanged("PriceAsString");
			}
		}

		public decimal Price { get; private set; }

		public int Count { get; private set; }

		private decimal _totalMoney;

		public decimal TotalMoney
		{
			get { return _totalMoney; }
			set
			{
				_totalMoney = value;
				OnPropertyChanged("TotalMoney");
			}
		}
	}
}
