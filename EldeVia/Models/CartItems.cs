/*
 * Bindable holder for a whole cart: the next-delivery, standing-order and pre-order item lists,
 * the next-delivery header texts and the order totals. Each setter skips an equal value, stores
 * the new one, and raises change notice for itself and for every formatted string or flag computed
 * from it. Views bound to the derived strings therefore refresh whenever a total changes.
 */
#region

using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
#endregion

namespace EldeVia.Models
{
	public class CartItems : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		List<NextDelivery> nextDelivery;
		List<StandingOrder> standingOrder;
		List<PreOrderItem> preOrder;
		string nDMessage;
		string nDTitle;
		string deliveryFeeMsg;
		bool nDIsSkipped;

		decimal? subTotal;
		decimal? appliedDiscount;
		decimal? shippingTotal;
		decimal? orderTotal;
		string _AppliedDiscountCode;

		public List<NextDelivery> NextDelivery
		{
			get => nextDelivery;
			set
			{
				// Equals on lists compares references. Assigning a new list with the same items
				// still notifies, but adding or removing items in the current list raises nothing
				// here.
				if (Equals(NextDelivery, value))
					return;

				nextDelivery = value;
				OnPropertyChanged();
			}
		}

		public List<StandingOrder> StandingOrder
		{
			get => standingOrder;
			set
			{
				if (Equals(StandingOrder, value))
					return;

				standingOrder = value;
				OnPropertyChanged();
			}
		}

		public List<PreOrderItem> PreOrder
		{
			get => preOrder;
			set
			{
				if (Equals(PreOrder, value))
					return;

				preOrder = value;
				OnPropertyChanged();
			}
		}

		public string NDMessage
		{
			get => nDMessage;
			set
			{
				if (string.Equals(nDMessage, value))
					return;

				nDMessage = value;
				OnPropertyChanged();
			}
		}

		public string NDTitle
		{
			get => nDTitle;
			set
			{
				if (string.Equals(nDTitle, value))
					return;

				nDTitle = value;
				OnPropertyChanged();
			}
		}


		public string DeliveryFeeMsg
		{
			get => deliveryFeeMsg;
			set
			{
				if (string.Equals(deliveryFeeMsg, value))
					return;

				deliveryFeeMsg = value;
				OnPropertyChanged();
			}
		}

		public bool NDIsSkipped
		{
			get => nDIsSkipped;
			set
			{
				if (nDIsSkipped == value)
					return;

				nDIsSkipped = value;
				OnPropertyChanged();
			}
		}

		public string AppliedDiscountCode
		{
			get => _AppliedDiscountCode;
			set
			{
				if (string.Equals(_AppliedDiscountCode, value))
					return;

				_AppliedDiscountCode = value;
				// ShowDiscountCode is computed from this code, so it is announced too.
				OnPropertyChanged(nameof(ShowDiscountCode));
				OnPropertyChanged();
			}
		}

		public decimal? SubTotal
		{
			get => subTotal;
			set
			{
				if (Equals(SubTotal, value))
					return;

				subTotal = value;
				OnPropertyChanged(nameof(SubTotalWithDollarSign));
				OnPropertyChanged();
			}
		}

		public decimal? AppliedDiscount
		{
			get => appliedDiscount;
			set
			{
				if (Equals(AppliedDiscount, value))
					return;

				appliedDiscount = value;
				OnPropertyChanged(nameof(AppliedDiscountWithDollarSign));
				OnPropertyChanged(nameof(ShowDiscount));
				OnPropertyChanged();
			}
		}

		public decimal? ShippingTotal
		{
			get => shippingTotal;
			set
			{
				if (Equals(ShippingTotal, value))
					return;

				shippingTotal = value;
				OnPropertyChanged(nameof(ShippingTotalWithDollarSign));
				OnPropertyChanged();
			}
		}

		public decimal? OrderTotal
		{
			get => orderTotal;
			set
			{
				if (Equals(OrderTotal, value))
					return;

				orderTotal = value;
				OnPropertyChanged(nameof(OrderTotalWithDollarSign));
				OnPropertyChanged();
			}
		}

		public string SubTotalWithDollarSign
		{
			get
			{
				// A null SubTotal formats as an empty string; 12.5 shows as $12.50 under a US
				// culture.
				return string.Format("{0:C}", SubTotal);
			}
		}

		public string AppliedDiscountWithDollarSign
		{
			get
			{
				return string.Format("{0:C}", AppliedDiscount);
			}
		}

		public string ShippingTotalWithDollarSign
		{
			get
			{
				// A null, zero or negative total fails the lifted comparison and shows "FREE";
				// 4.99 is formatted as currency.
				if (ShippingTotal > 0)
				{
					return string.Format("{0:C}", ShippingTotal);
				}
				return "FREE";
			}
		}

		public string OrderTotalWithDollarSign
		{
			get
			{
				if (OrderTotal == null)
				{
					return string.Empty;
				}
				return string.Format("{0:C}", OrderTotal);
			}
		}

		public bool ShowDiscount
		{
			get
			{
				// The comparison is lifted, so a null or zero discount gives false.
				return AppliedDiscount > 0;
			}
		}

		public bool ShowDiscountCode
		{
			get
			{
				return !string.IsNullOrWhiteSpace(AppliedDiscountCode);
			}
		}

		/// <summary>
		/// When no name is passed, CallerMemberName supplies the name of the calling setter's
		/// property.
		/// </summary>
		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
