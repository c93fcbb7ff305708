/*
 * Next-delivery cart line built on CartItem. Its displayed frequency depends on the global
 * Settings.Status rather than on the inherited stored frequency. Reading Frequency also sets
 * ShowFreq and ColSpan, so layout bound to those two reflects the status as of the last read.
 * SOFrequency carries the standing-order frequency shown under the three listed statuses.
 */
#region namespace EldeVia.Models


using Prism.Events;

using EldeVia.ViewModels;

#endregion namespace EldeVia.Models

namespace EldeVia.Models
{
	public class NextDelivery : CartItem
	{
		#region Properties 

		public bool ShowDiscountedSubTotal
		{
			get
			{
				var price = Price;
				var fullPrice = FullPrice;
				// True only when both prices are present and Price is below FullPrice.
				return price < fullPrice && price != null && fullPrice != null;
			}
		}

		string soFrequency;
		public string SOFrequency
		{
			get { return soFrequency; }
			set
			{
				if (string.Equals(soFrequency, value)) return;
				soFrequency = value;
				OnPropertyChanged(nameof(Frequency));
				OnPropertyChanged(nameof(SOFrequency));
			}
		}

		int colSpan = 2;

		public int ColSpan
		{
			get { return colSpan; }
			set
			{
				if (colSpan == value) return;
				colSpan = value;
				OnPropertyChanged(nameof(ColSpan));
			}
		}

		bool showFreq;
		public bool ShowFreq
		{
			get { return showFreq; }
			set
			{
				if (showFreq == value) return;
				showFreq = value;
				OnPropertyChanged(nameof(ShowFreq));
			}
		}

		public override string Frequency
		{
			get
			{
                // Only these three status strings show the frequency. In that case SOFrequency is
                // normalized in place to "EOW" or "Weekly", the span drops to 1 and SOFrequency is
                // returned. Any other status returns "NDOnly" with a span of 2. Once the value is
                // normalized, the SOFrequency setter's equality check stops the re-reads set off
                // by its own change notice.
                if (Settings.Status.Equals("Get Started-Delivery Zip Complete") ||
                (Settings.Status.Equals("Get Started-Delivery Address Complete")) ||
                (Settings.Status.Equals("Get Started-Payment Info Complete")))
                {
                    if (SOFrequency != null)
                    {
                        if (SOFrequency.Equals("Every Other Week") || SOFrequency.ToLower().Equals("eow"))
                        {
                            SOFrequency = "EOW";
                        }
                        else if (SOFrequency.Equals("Wkly") || SOFrequency.Equals("Weekly"))
                        {
                            SOFrequency = "Weekly";
                        }
                    }
                    ShowFreq = true;
					ColSpan = 1;
                    return SOFrequency;
                }
                ShowFreq = false;
				ColSpan = 2;
				return "NDOnly";
			}
		}

		public override string AutomationText
		{
			get
			{
				// Automation text. A discounted item lists both totals; any other item lists only
				// PriceWithDollarSign.
				string automationText = $"Next delivery Item: {Name}. Quantity: {QtyInND}";
				if (HasDiscount)
				{
					automationText += $" . Item has discounted price. this item Total Full Price: {FullPriceWithDollarSign}, item Total Discounted price: {PriceWithDollarSign}. ";
				}
				else
				{
					automationText += $" . This item Total Price: {PriceWithDollarSign}. ";
				}
				if (ShowInventoryStatusMsg)
				{
					automationText += $" . {InventoryStatusMsg}";
				}
				return automationText;
			}
		}
        #endregion Properties
    }
}
