// Stand-in for Plugin.GoogleClient (CrossGoogleClient.Current: IGoogleClientManager with ActiveToken, LoginAsync,
// Logout, OnLogin; GoogleUser; GoogleActionStatus): no Google here. LoginAsync raises OnLogin with the user a test
// put in CrossGoogleClient.User beforehand (Completed), or Canceled when none is set.
// GoogleClientManager.Initialize / OnAuthCompleted belong to the Android side.
using System;
using System.Threading.Tasks;
using Plugin.GoogleClient.Shared;

namespace Plugin.GoogleClient.Shared
{
    public enum GoogleActionStatus { Canceled, Unauthorized, Completed, Error }

    public class GoogleUser
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string GivenName { get; set; }
        public string FamilyName { get; set; }
        public string Email { get; set; }
        public Uri Picture { get; set; }
    }

    public class GoogleClientResultEventArgs<T> : EventArgs
    {
        public GoogleClientResultEventArgs(T data, GoogleActionStatus status, string message = null) { Data = data; Status = status; Message = message; }
        public T Data { get; }
        public GoogleActionStatus Status { get; }
        public string Message { get; }
    }

    public interface IGoogleClientManager
    {
        string ActiveToken { get; }
        event EventHandler<GoogleClientResultEventArgs<GoogleUser>> OnLogin;
        Task<GoogleClientResultEventArgs<GoogleUser>> LoginAsync();
        void Logout();
    }
}

namespace Plugin.GoogleClient
{
    public static class CrossGoogleClient
    {
        /// <summary>Test hook: the account the next LoginAsync signs in with; null means the user cancels.</summary>
        public static GoogleUser User { get; set; }

        public static IGoogleClientManager Current { get; } = new Client();

        sealed class Client : IGoogleClientManager
        {
            public string ActiveToken { get; private set; }
            public event EventHandler<GoogleClientResultEventArgs<GoogleUser>> OnLogin;

            public Task<GoogleClientResultEventArgs<GoogleUser>> LoginAsync()
            {
                var user = User;
                ActiveToken = user == null ? null : "google-token-" + user.Id;
                var args = new GoogleClientResultEventArgs<GoogleUser>(user, user == null ? GoogleActionStatus.Canceled : GoogleActionStatus.Completed);
                OnLogin?.Invoke(this, args);
                return Task.FromResult(args);
            }

            public void Logout() { ActiveToken = null; }
        }
    }
}
