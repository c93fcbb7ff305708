/*
 * Plain customer profile record: name, email, two phones with their types, postal address, route
 * fields, residence type, delivery instructions, a referral answer and message strings. It holds
 * no logic, so any checking or formatting is done by the code that fills it.
 */
namespace EldeVia.Models
{
	public class CustomerInfo
	{
		public string CustomerName { get; set; }
		public string Email { get; set; }
		public string Phone1 { get; set; }
		public string Phone1Type { get; set; }
		public string Phone2 { get; set; }
		public string Phone2Type { get; set; }
		public string Addr1 { get; set; }
		public string Addr2 { get; set; }
		public string City { get; set; }
		public string State { get; set; }
		public string Postal { get; set; }
		public string Milkman { get; set; }
		public string RouteDay { get; set; }
		public string MilkmanRouteDayMsg { get; set; }
		public string MovingMsg { get; set; }
		public string ResidenceTypeName { get; set; }
		public string DeliveryInstructions { get; set; }
		public string HowDidYouHear { get; set; }
		public string UpdateMsg { get; set; }
	}
}
