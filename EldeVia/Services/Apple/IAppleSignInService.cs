namespace EldeVia.Services.Apple
{
	/// <summary>
	/// SignInAsync returns void, so callers cannot await it or read a result from it. Check
	/// IsAvailable first.
	/// </summary>
	public interface IAppleSignInService
	{
		/// <summary>
		/// Is Available on the current OS version
		/// </summary>
		bool IsAvailable { get; }

		/// <summary>
		/// Starts the authentication process
		/// </summary>
		void SignInAsync();
	}
}
