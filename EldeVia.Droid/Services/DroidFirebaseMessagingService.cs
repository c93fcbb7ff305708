/*
 * Receives the messaging token each time Firebase issues a new one and saves it in Settings for
 * later registration.
 */
using Android.App;
using Android.Content;
using Firebase.Messaging;

namespace EldeVia.Droid.Services
{
    [Service(Exported = false)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class DroidFirebaseMessagingService : FirebaseMessagingService
    {
        public override void OnNewToken(string token)
        {
            base.OnNewToken(token);
            Settings.NotificationToken = token;
        }
    }
}
