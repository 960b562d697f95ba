/*
 * Holds the checkout state for a basket payment screen and keeps dependent fields in step as they
 * are set. RealMoney drives its two-decimal display string and whether split payment is offered.
 * The two split amounts, PayMoney1 and PayMoney2, refill each other so that together they cover
 * RealMoney. Most setters skip unchanged values before raising a change notification, so bindings
 * refresh only on real changes. RealMoney must be set before the split amounts, because each split
 * setter caps its input at RealMoney and works out the other share from it.
 */
using System;
using System.Windows;
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.model;
using BririRia.common.utils;

namespace BririRia.basket.model
{
	public class BasketCashierModel : NotifyPropertyChangedModel
	{
		/// <summary>
		/// Amount due. Its setter raises no notification of its own; views see it through
		/// RealMoneyAsString and MultiEnabled.
		/// </summary>
		private decimal _realMoney;
		private Visibility _singlePayModeVisibility;
		private PayModeEnum _payMode1;
		private PayModeEnum _payMode2;
		private bool _multiChecked;
		private string _cashierCodeLink;
		private Visibility _cashierCodeLinkVisibility;
		private bool _multiEnabled;
		private bool _initMultiEnabled;
		/// <summary>
		/// Re-entry guards that stop the PayMoney1 and PayMoney2 setters from calling each other
		/// without end.
		/// </summary>
		private bool _payMoney1Updating;
		private bool _payMoney2Updating;
		private string _mlString;
		private string _realMoneyAsString = "";
		private Visibility _multiPayModeVisibility = Visibility.Hidden;
		/// <summary>
		/// Single-payment mode starts as XJ; the split modes PayMode1 and PayMode2 start at the
		/// enum's default value.
		/// </summary>
		private PayModeEnum _payMode = PayModeEnum.XJ;
		private string _payMoney = "";
		private string _payMoney1 = "";
		private string _payMoney2 = "";
		private bool _payMoneyEnabled = true;
		private bool _payMoney1Enabled = true;
		private bool _payMoney2Enabled = true;
		private string _returnedMoney = "0.00";
		private bool _allowXj = true;
		private bool _allowSz = true;
		private bool _allowYe = true;
		private string _mlMoney = "0.00";

		/// <summary>
		/// Plain auto-property with no change notification.
		/// </summary>
		public decimal VipYe { get; set; }

		public BasketCashierModel()
		{
			// RealMoney is still 0 here, so MultiEnabled stays false until a positive amount is
			// set.
			InitMultiEnabled = true;
		}

		public Visibility CashierCodeLinkVisibility
		{
			get { return _cashierCodeLinkVisibility; }
			set
			{
				_cashierCodeLinkVisibility = value;
				OnPropertyChanged("CashierCodeLinkVisibility");
			}
		}

		public string CashierCodeLink
		{
			get { return _cashierCodeLink; }
			set
			{
				_cashierCodeLink = value;
				// A null or whitespace-only link hides the link; any other text shows it.
				if (string.IsNullOrWhiteSpace(_cashierCodeLink))
				{
					CashierCodeLinkVisibility = Visibility.Hidden;
				}
				else
				{
					CashierCodeLinkVisibility = Visibility.Visible;
				}
				OnPropertyChanged("CashierCodeLink");
			}
		}

		public decimal RealMoney
		{
			get { return _realMoney; }
			set
			{
				_realMoney = value;
				// RealMoneyAsString raises its notification only when the formatted text actually
				// changes.
				RealMoneyAsString = MathCalculateUtil.RoundAsStringWithDecimalExactly(value, 2);
				// The assignment is made only to raise the MultiEnabled notification; the getter
				// recomputes the same condition.
				MultiEnabled = RealMoney > 0 && InitMultiEnabled;
			}
		}

		public string RealMoneyAsString
		{
			get { return _realMoneyAsString; }
			set
			{
				if (_realMoneyAsString == value)
				{
					return;
				}
				_realMoneyAsString = value;
				OnPropertyChanged("RealMoneyAsString");
			}
		}

		public bool PayMoneyEnabled
		{
			get { return _payMoneyEnabled; }
			set
			{
				if (_payMoneyEnabled == value)
				{
					return;
				}
				_payMoneyEnabled = value;
				OnPropertyChanged("PayMoneyEnabled");
			}
		}

		public bool PayMoney1Enabled
		{
			get { return _payMoney1Enabled; }
			set
			{
				if (_payMoney1Enabled == value)
				{
					return;
				}
				_payMoney1Enabled = value;
				OnPropertyChanged("PayMoney1Enabled");
			}
		}

		public bool PayMoney2Enabled
		{
			get { return _payMoney2Enabled; }
			set
			{
				if (_payMoney2Enabled == value)
				{
					return;
				}
				_payMoney2Enabled = value;
				OnPropertyChanged("PayMoney2Enabled");
			}
		}

		public Visibility MultiPayModeVisibility
		{
			get { return _multiPayModeVisibility; }
			set
			{
				if (_multiPayModeVisibility == value)
				{
					return;
				}
				_multiPayModeVisibility = value;
				OnPropertyChanged("MultiPayModeVisibility");
			}
		}

		public Visibility SinglePayModeVisibility
		{
			get { return _singlePayModeVisibility; }
			set
			{
				if (_singlePayModeVisibility == value)
				{
					return;
				}
				_singlePayModeVisibility = value;
				OnPropertyChanged("SinglePayModeVisibility");
			}
		}

		public string PayMoney
		{
			get { return _payMoney; }
			// Stores the value without notifying, so bound views are not told when code changes
			// it.
			set { _payMoney = value; }
		}

		public string PayMoney1
		{
			get { return _payMoney1; }
			set
			{
				try
				{
					// Skips unchanged text, and returns at once when reached from inside the
					// PayMoney2 setter, which ends the back-and-forth.
					if (_payMoney1 == value || _payMoney1Updating)
					{
						return;
					}
					_payMoney1Updating = true;
					decimal amount = 0;
					// The input is cleaned by InputCheck before Convert.ToDecimal parses it.
					value = InputCheck.MakeDoubleValue(value);
					if (!string.IsNullOrWhiteSpace(value))
					{
						amount = Convert.ToDecimal(value);
						// Caps overpayment. For example, with RealMoney 100 and input 150, this
						// field becomes 100 at two decimals and PayMoney2 gets 0.
						if (amount > RealMoney)
						{
							amount = RealMoney;
							value = MathCalculateUtil.RoundAsStringWithDecimalExactly(amount, 2);
						}
						// 另一种支付方式补足剩余金额
						PayMoney2 = MathCalculateUtil.RoundAsStringWithDecimalExactly(RealMoney - amount, 2);
					}
					else
					{
						// Empty input hands the whole amount due to the other field.
						PayMoney2 = RealMoneyAsString;
					}
					// Stored only after PayMoney2 is updated. For example, with RealMoney 100 and
					// input 30, PayMoney2 gets 70. Its setter calls back into PayMoney1, which
					// meets the guard and returns, and then 30 is stored here.
					_payMoney1 = value;
					OnPropertyChanged("PayMoney1");
				}
				finally
				{
					// Runs on every exit, including an exception from Convert.ToDecimal, so bad
					// input does not leave the guard set.
					_payMoney1Updating = false;
				}
			}
		}

		public string PayMoney2
		{
			get { return _payMoney2; }
			set
			{
				try
				{
					// Mirrors PayMoney1: it applies the same cap at RealMoney, and PayMoney1
					// receives the remainder.
					if (_payMoney2 == value || _payMoney2Updating)
					{
						return;
					}
					_payMoney2Updating = true;
					decimal amount = 0;
					value = InputCheck.MakeDoubleValue(value);
					if (!string.IsNullOrWhiteSpace(value))
					{
						amount = Convert.ToDecimal(value);
						if (amount > RealMoney)
						{
							amount = RealMoney;
							value = MathCalculateUtil.RoundAsStringWithDecimalExactly(amount, 2);
						}
						// 另一种支付方式补足剩余金额
						PayMoney1 = MathCalculateUtil.RoundAsStringWithDecimalExactly(RealMoney - amount, 2);
					}
					else
					{
						PayMoney1 = RealMoneyAsString;
					}
					_payMoney2 = value;
					OnPropertyChanged("PayMoney2");
				}
				finally
				{
					_payMoney2Updating = false;
				}
			}
		}

		public string ReturnedMoney
		{
			get { return _returnedMoney; }
			set
			{
				if (_returnedMoney == value)
				{
					return;
				}
				_returnedMoney = value;
				OnPropertyChanged("ReturnedMoney");
			}
		}

		public bool MultiChecked
		{
			get { return _multiChecked; }
			set
			{
				if (_multiChecked == value)
				{
					return;
				}
				_multiChecked = value;
				OnPropertyChanged("MultiChecked");
			}
		}

		public bool InitMultiEnabled
		{
			private get { return _initMultiEnabled; }
			set
			{
				_initMultiEnabled = value;
				// Re-checks the same rule as the RealMoney setter whenever this flag changes.
				MultiEnabled = RealMoney > 0 && InitMultiEnabled;
			}
		}

		public bool MultiEnabled
		{
			// Derived on every read, so split payment is offered only when there is something to
			// pay and the flag allows it.
			get { return RealMoney > 0 && InitMultiEnabled; }
			set
			{
				_multiEnabled = value;
				OnPropertyChanged("MultiEnabled");
			}
		}

		public PayModeEnum PayMode
		{
			get { return _payMode; }
			set
			{
				if (_payMode == value)
				{
					return;
				}
				_payMode = value;
				OnPropertyChanged("PayMode");
			}
		}

		public PayModeEnum PayMode1
		{
			get { return _payMode1; }
			set
			{
				if (_payMode1 == value)
				{
					return;
				}
				_payMode1 = value;
				OnPropertyChanged("PayMode1");
			}
		}

		public PayModeEnum PayMode2
		{
			get { return _payMode2; }
			set
			{
				if (_payMode2 == value)
				{
					return;
				}
				_payMode2 = value;
				OnPropertyChanged("PayMode2");
			}
		}

		public bool AllowXj
		{
			get { return _allowXj; }
			set
			{
				if (_allowXj == value)
				{
					return;
				}
				_allowXj = value;
				OnPropertyChanged("AllowXj");
			}
		}

		public bool AllowSz
		{
			get { return _allowSz; }
			set
			{
				if (_allowSz == value)
				{
					return;
				}
				_allowSz = value;
				OnPropertyChanged("AllowSz");
			}
		}

		public bool AllowYe
		{
			get { return _allowYe; }
			set
			{
				if (_allowYe == value)
				{
					return;
				}
				_allowYe = value;
				OnPropertyChanged("AllowYe");
			}
		}
	}
}
