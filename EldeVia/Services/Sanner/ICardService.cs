/*
 * Declares card capture plus reads of the card number and expiry, and scan and camera checks.
 */
namespace EldeVia.Services.Sanner
{
  public interface ICardService
  {
    void StartCapture();
    string GetCardNumber();
    int GetCardholderExpMonth();
    int GetCardholderExpYear();
    bool CanScan();
    bool IsCameraAuthorized();
  }
}
