// Stand-in for Plugin.FacebookClient (CrossFacebookClient.Current: IFacebookClient with IsLoggedIn, Logout,
// RequestUserDataAsync, OnUserData; FBEventArgs; FacebookActionStatus): no Facebook here. RequestUserDataAsync
// raises OnUserData with the JSON a test put in CrossFacebookClient.UserData beforehand (Completed), or Canceled
// when none is set. FacebookClientManager.Initialize / OnActivityResult belong to the Android side.
using System;
using System.Threading.Tasks;

namespace Plugin.FacebookClient
{
    public enum FacebookActionStatus { Canceled, Unauthorized, Completed, Error }

    public class FBEventArgs<T> : EventArgs
    {
        public FBEventArgs(T data, FacebookActionStatus status, string message = "") { Data = data; Status = status; Message = message; }
        public T Data { get; }
        public FacebookActionStatus Status { get; }
        public string Message { get; }
    }

    public interface IFacebookClient
    {
        bool IsLoggedIn { get; }
        event EventHandler<FBEventArgs<string>> OnUserData;
        Task<FBEventArgs<string>> RequestUserDataAsync(string[] fieldsRequested, string[] permissions);
        void Logout();
    }

    public static class CrossFacebookClient
    {
        /// <summary>Test hook: the profile JSON (e.g. {"id":"1","email":"a@b.c","first_name":"A","last_name":"B"})
        /// the next RequestUserDataAsync returns; null means the user cancels.</summary>
        public static string UserData { get; set; }

        public static IFacebookClient Current { get; } = new Client();

        sealed class Client : IFacebookClient
        {
            public bool IsLoggedIn { get; private set; }
            public event EventHandler<FBEventArgs<string>> OnUserData;

            public Task<FBEventArgs<string>> RequestUserDataAsync(string[] fieldsRequested, string[] permissions)
            {
                var data = UserData;
                IsLoggedIn = data != null;
                var args = new FBEventArgs<string>(data, data == null ? FacebookActionStatus.Canceled : FacebookActionStatus.Completed);
                OnUserData?.Invoke(this, args);
                return Task.FromResult(args);
            }

            public void Logout() { IsLoggedIn = false; }
        }
    }
}
