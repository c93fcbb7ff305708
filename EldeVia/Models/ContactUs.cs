/*
 * Plain holder of contact title, text, phone, email and address strings.
 */
namespace EldeVia.Models
{
	public class ContactUs
	{
		public string Title { get; set; }
		public string TextBlock { get; set; }
		public string Phone { get; set; }
		public string Email { get; set; }
		public string AddressBlock { get; set; }
	}
}
