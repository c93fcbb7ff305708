/*
 * Holds cart update details: customer status, the NDIsSkipped flag, item details, a message and an
 * optional quantity.
 */
namespace EldeVia.Models
{
    public class UpdateCartConfirmation
    {
        public string CustomerStatus { get; set; }
        public bool NDIsSkipped { get; set; }
        public ItemDetails ItemData { get; set; }
        public string UpdateMsg { get; set; }
        public int? UpdateQty { get; set; }
    }
}
