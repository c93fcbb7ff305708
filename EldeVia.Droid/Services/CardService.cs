using Card.IO;
using EldeVia.Droid.Services;
using EldeVia.Services.Sanner;

[assembly: Xamarin.Forms.Dependency(typeof(CardService))]
namespace EldeVia.Droid.Services
{
    /// <summary>The card scanned last (MainActivity stores the scanner's result here).</summary>
    public class InfoShareHelper
    {
        /// <summary>
        /// One holder is shared by the whole process; CardInfo stays null until a scan result is
        /// stored.
        /// </summary>
        public static InfoShareHelper Instance { get; } = new InfoShareHelper();

        public CreditCard CardInfo { get; set; }
    }

    /// <summary>
    /// Card scanning through card.io. This device has no camera, so it cannot scan; a card handed back to
    /// MainActivity (request code 101) is still read from InfoShareHelper.
    /// </summary>
    public class CardService : ICardService
    {
        /// <summary>
        /// Both checks always answer false, so callers that consult them never start a capture
        /// here.
        /// </summary>
        public bool CanScan() => false;

        public bool IsCameraAuthorized() => false;

        /// <summary>There is no camera to start.</summary>
        public void StartCapture()
        {
        }

        public string GetCardNumber() => InfoShareHelper.Instance.CardInfo?.CardNumber ?? string.Empty;

        public int GetCardholderExpMonth() => InfoShareHelper.Instance.CardInfo?.ExpiryMonth ?? 0;

        /// <summary>
        /// With no card stored, the defaults differ: an empty number, month 0 and year -1.
        /// </summary>
        public int GetCardholderExpYear() => InfoShareHelper.Instance.CardInfo?.ExpiryYear ?? -1;
    }
}
