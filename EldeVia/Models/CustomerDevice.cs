/*
 * Plain record of device, operating system and app build details, plus a notification token; it
 * holds no logic.
 */
#region


#endregion

namespace EldeVia.Models
{
	public class CustomerDevice
	{
		public string ID { get; set; }
		public string Model { get; set; }
		public string Manufacturer { get; set; }
		public string OSVersion { get; set; }
		public string Platform { get; set; }
		public string DeviceType { get; set; }
		public string AppVersion { get; set; }
		public string AppBuild { get; set; }
		public string NotificationToken { get; set; }
	}
}
