/*
 * Standing-order cart line that only adds automation text: name, quantity, the normalized
 * frequency and any inventory message.
 */
namespace EldeVia.Models
{
	public class StandingOrder : CartItem
	{
		public override string AutomationText
		{
			get
			{
				string automationText = $"Standing Order Item: {Name} . quantity: {Qty}. Frequency: {this.Frequency}";
				if (ShowInventoryStatusMsg)
				{
					automationText += $" . {InventoryStatusMsg}";
				}
				return automationText;
			}
		}
	}
}
