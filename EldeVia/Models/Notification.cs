/*
 * Three nullable on/off settings; null leaves a setting unstated, which is distinct from false.
 */
namespace EldeVia.Models
{
    public class Notification
    {
        public bool? DeliveryNotificationsOn { get; set; }
        public bool? ProductAndPromoNotificationsOn { get; set; }
        public bool? AccountAndOrderNoficationsOn { get; set; }
    }
}
