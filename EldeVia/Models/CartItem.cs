/*
 * Cart line item model layered on Item. It holds the quantity as a string chosen from AllowedQty,
 * plus a free-typed quantity, a delivery frequency, display state and the commands a view binds
 * to. The price strings are computed on each read from the unit prices and the current quantity,
 * so the Qty and TypedQty setters announce both price strings to keep bound labels current.
 * Frequency input is normalized on set. AnalyticsAction is rebuilt from the two enum properties,
 * whose setters announce it.
 */
#region

using System.Collections.Generic;
using Xamarin.Forms;

#endregion

namespace EldeVia.Models
{
	public class CartItem : Item
	{
		#region Fields

		string _qty;
		string _typedQty;
		string imgUrl80;
		string _frequency;

		#endregion

		#region Properties

		/// <summary>
		/// These are display choices. The Frequency setter stores "Every Other Week" as "EOW", so
		/// the chosen label and the stored value differ. A new list is built on every read.
		/// </summary>
		public List<string> AllowedFqy { get { return new List<string> { "Every Other Week", "Weekly" }; } }


		public string ImgUrl80
		{
			get { return imgUrl80; }
			set
			{
				if (imgUrl80 == value) return;
				imgUrl80 = value;
				OnPropertyChanged(nameof(ImgUrl80));
			}
		}
		Color bkColor;
		public Color BkColor
		{
			get { return bkColor; }
			set
			{
				if (bkColor == value) return;
				bkColor = value;
				OnPropertyChanged(nameof(BkColor));
			}
		}

		/// <summary>
		/// Returns Qty times FullPrice as a currency string in the current culture. When Qty is
		/// "More", TypedQty supplies the count; if the count in either field can't be parsed, the
		/// price of one unit is shown. Example: Qty "3" with FullPrice 2.50 gives 7.50, shown as
		/// $7.50 under a US culture; Qty "More" with TypedQty "abc" shows 2.50.
		/// </summary>
		public override string FullPriceWithDollarSign
		{
			get
			{
				if (!string.IsNullOrWhiteSpace(Qty))
				{
					if (Qty.Equals("More"))
					{
						if (decimal.TryParse(TypedQty, out var needdCount))
						{
							return string.Format("{0:C}", FullPrice * needdCount);
						}
						else
						{
							return string.Format("{0:C}", FullPrice);
						}
					}

					if (decimal.TryParse(Qty, out var reg))
					{
						return string.Format("{0:C}", FullPrice * reg);
					}
					else
					{
						return string.Format("{0:C}", FullPrice);
					}
				}

				return string.Format("{0:C}", FullPrice);
			}
		}

		/// <summary>
		/// Applies the same rules to Price. Qty "0" parses, so it yields a zero amount rather than
		/// the unit price.
		/// </summary>
		public override string PriceWithDollarSign
		{
			get
			{
				if (!string.IsNullOrWhiteSpace(Qty))
				{
					if (Qty.Equals("More"))
					{
						if (decimal.TryParse(TypedQty, out var needdCount))
						{
							return string.Format("{0:C}", Price * needdCount);
						}
						else
						{
							return string.Format("{0:C}", Price);
						}
					}

					if (decimal.TryParse(Qty, out var reg))
					{
						return string.Format("{0:C}", Price * reg);
					}
					else
					{
						return string.Format("{0:C}", Price);
					}
				}

				return string.Format("{0:C}", Price);
			}
		}

		bool? isOdd;
		public bool? IsOdd
		{
			get { return isOdd; }
			set
			{
				if (IsOdd == value)
				{
					return;
				}
				isOdd = value;
				OnPropertyChanged(nameof(IsOdd));
			}
		}


		bool isND = true;
		public bool IsND
		{
			get { return isND; }
			set
			{
				if (isND == value) return;
				isND = value;
				OnPropertyChanged(nameof(IsND));
			}
		}

		public string Qty
		{
			get { return _qty; }
			set
			{
				if (_qty == value)
				{
					return;
				}

				// A null value is ignored and the previous quantity is kept. Both price strings
				// and QtyInND are derived from Qty, so they are announced along with it.
				if (value != null && _qty != value)
				{
					_qty = value;
					OnPropertyChanged(nameof(FullPriceWithDollarSign));
					OnPropertyChanged(nameof(PriceWithDollarSign));
					OnPropertyChanged(nameof(QtyInND));
					OnPropertyChanged(nameof(Qty));
				}
			}
		}


		/// <summary>
		/// Holds "0" through "10" followed by "More", 12 entries in all. Choosing "More" makes the
		/// price strings read TypedQty instead. The list is rebuilt on every read.
		/// </summary>
		public List<string> AllowedQty
		{
			get
			{
				List<string> list = new List<string>();
				for (int i = 0; i < 11; i++)
				{
					list.Add(i.ToString());
				}
				list.Add("More");
				return list;
			}
		}

		public override string Frequency
		{
			get
			{
				return _frequency;
			}
			set
			{
				if (_frequency == value) return;
				// Null is ignored. "Every Other Week" or "eow" in any casing is stored as "EOW",
				// "Wkly" and "Weekly" become "Weekly", and any other text is stored unchanged.
				if (value != null)
				{
					if (value.Equals("Every Other Week") || value.ToLower().Equals("eow"))
					{
						_frequency = "EOW";
						OnPropertyChanged(nameof(Frequency));
					}
					else if (value.Equals("Wkly") || value.Equals("Weekly"))
					{
						_frequency = "Weekly";
						OnPropertyChanged(nameof(Frequency));
					}
					else
					{
						_frequency = value;
						OnPropertyChanged(nameof(Frequency));
					}
				}
			}
		}


		/// <summary>
		/// Returns Qty as is, even when it is "More". The Qty setter is what announces this
		/// property.
		/// </summary>
		public override string QtyInND
		{
			get { return Qty; }
		}

		public string TypedQty
		{
			get { return _typedQty; }
			set
			{
				if (_typedQty == value) return;
				// Blank or null input is stored as an empty string. The price strings can't parse
				// that, so they fall back to pricing one unit.
				_typedQty = string.IsNullOrWhiteSpace(value) ? string.Empty : value;
				OnPropertyChanged(nameof(FullPriceWithDollarSign));
				OnPropertyChanged(nameof(PriceWithDollarSign));
				OnPropertyChanged(nameof(TypedQty));
			}
		}

		CartItemAction cartItemAction;
		public CartItemAction CartItemAction
		{
			get { return cartItemAction; }
			set {
				if (cartItemAction == value) return;
				cartItemAction = value;
				// AnalyticsAction is derived from this property and CartItemType, so it is
				// announced as well.
				OnPropertyChanged(nameof(AnalyticsAction));
				OnPropertyChanged(nameof(CartItemAction));
			} 
		}

		CartItemType cartItemType;
		public CartItemType CartItemType
		{
			get { return cartItemType; }
			set
			{
				if (cartItemType == value) return;
				cartItemType = value;
				OnPropertyChanged(nameof(AnalyticsAction));
				OnPropertyChanged(nameof(CartItemType));
			}
		}
		/// <summary>
		/// Joins the two enum names, type first, with no separator.
		/// </summary>
		public string AnalyticsAction => CartItemType.ToString() + CartItemAction.ToString();

		string backupQty;
		public string BackupQty
		{
			get { return backupQty; }
			set
			{
				if (string.Equals(backupQty, value)) return;
				backupQty = value;
				OnPropertyChanged(nameof(BackupQty));
			}
		}

		bool customerOrderIsLocked;
		public bool CustomerOrderIsLocked
		{
			get { return customerOrderIsLocked; }
			set
			{
				if (customerOrderIsLocked == value) return;
				customerOrderIsLocked = value;
				OnPropertyChanged(nameof(CustomerOrderIsLocked));
			}
		}
		public System.Windows.Input.ICommand SelectedCommand
		{
			get { return selectedCommand; }
			set
			{
				if (object.Equals(selectedCommand, value)) return;
				selectedCommand = value;
				OnPropertyChanged(nameof(SelectedCommand));
			}
		}

		public System.Windows.Input.ICommand QtyChangedCommand
		{
			get { return quantityChangedCommand; }
			set
			{
				if (object.Equals(quantityChangedCommand, value)) return;
				quantityChangedCommand = value;
				OnPropertyChanged(nameof(QtyChangedCommand));
			}
		}
		public System.Windows.Input.ICommand DoneTypingCommand
		{
			get { return doneTypingCommand; }
			set
			{
				if (object.Equals(doneTypingCommand, value)) return;
				doneTypingCommand = value;
				OnPropertyChanged(nameof(DoneTypingCommand));
			}
		}
		System.Windows.Input.ICommand selectedCommand;
		System.Windows.Input.ICommand quantityChangedCommand;
		System.Windows.Input.ICommand doneTypingCommand;
		System.Windows.Input.ICommand frequencyChangedCommand;

		public System.Windows.Input.ICommand FrequencyChangedCommand
		{
			get { return frequencyChangedCommand; }
			set
			{
				if (object.Equals(frequencyChangedCommand, value)) return;
				frequencyChangedCommand = value;
				OnPropertyChanged(nameof(FrequencyChangedCommand));
			}
		}

		#endregion

		#region Constructor

		public CartItem()
		{
		}

		#endregion
	}
}
