/*
 * Pre-order cart line that adds a formatted delivery date and a delivery message, both of which go
 * into its automation text.
 */
namespace EldeVia.Models
{
	public class PreOrderItem : CartItem
	{
		string preOrderDeliveryMsg;

		public string DysplayPreOrderDeliveryDate
		{
			get
			{
				var deliveryDate = PreOrderDeliveryDate;
				if (!deliveryDate.HasValue) return null;
				// "MMM dd" gives an abbreviated month and a zero-padded day, e.g. "Mar 05" under
				// an English culture; with no date the result is null.
				return deliveryDate.Value.ToString("MMM dd");
			}
		}

		public string PreOrderDeliveryMsg
		{
			get { return preOrderDeliveryMsg; }
			set
			{
				if (string.Equals(preOrderDeliveryMsg, value)) return;
				preOrderDeliveryMsg = value;
				// AutomationText includes this message, so it is announced too.
				OnPropertyChanged(nameof(AutomationText));
				OnPropertyChanged(nameof(PreOrderDeliveryMsg));
			}
		}

		public override string AutomationText
		{
			get
			{
				string automationText = $"Preorder Item: {Name} . quantity: {Qty}. Delivery day: {DysplayPreOrderDeliveryDate}";
				if (!string.IsNullOrWhiteSpace(PreOrderDeliveryMsg))
				{
					automationText += $" . {PreOrderDeliveryMsg}";
				}
				if (ShowInventoryStatusMsg)
				{
					automationText += $" . {InventoryStatusMsg}";
				}
				return automationText;
			}
		}
	}
}
