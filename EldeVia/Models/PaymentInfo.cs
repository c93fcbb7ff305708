/*
 * Cardholder name, card number, type and expiry, all kept as strings, together with a billing
 * address.
 */
namespace EldeVia.Models
{
    public class PaymentInfo
    {
        public string NameOnCard { get; set; }
        public string CardNumber { get; set; }
        public string CardType { get; set; }
        public string ExpMonth { get; set; }
        public string ExpYear { get; set; }
        public string Addr1 { get; set; }
        public string Addr2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Postal { get; set; }
    }
}
