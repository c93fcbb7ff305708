// Stand-in for Plugin.DeviceInfo (CrossDeviceInfo.Current: GenerateAppId, Platform, Version): an Android 10 phone.
using System;
using Plugin.DeviceInfo.Abstractions;

namespace Plugin.DeviceInfo.Abstractions
{
    public enum Platform { Unknown, iOS, Android, WindowsPhone, Windows }

    public interface IDeviceInfo
    {
        string GenerateAppId(bool usingPhoneId = false, string prefix = null, string suffix = null);
        string Id { get; }
        Platform Platform { get; }
        string Version { get; }
    }
}

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static IDeviceInfo Current { get; } = new PhoneInfo();

        sealed class PhoneInfo : IDeviceInfo
        {
            /// <summary>
            /// A fixed id, unlike Plugin.DeviceInfo, which reads it from the device.
            /// </summary>
            public string Id => "android-0000000000000001";
            public Platform Platform => Platform.Android;
            public string Version => "10";

            public string GenerateAppId(bool usingPhoneId = false, string prefix = null, string suffix = null)
                => prefix + (usingPhoneId ? Id : Guid.NewGuid().ToString("N")) + suffix;
        }
    }
}
