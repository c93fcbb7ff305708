/*
 * Plain Exception subclass with the four usual constructors. The one taking only an inner
 * exception passes an empty message, and the device-update helpers catch this type in its own
 * handler.
 */
using System;

namespace EldeVia.Exceptions
{
    public class NoConnectivityException : Exception
    {
        public NoConnectivityException()
        {
        }

        public NoConnectivityException(string message)
            : base(message)
        {
        }

        public NoConnectivityException(Exception innerException)
            : base(string.Empty, innerException)
        {
        }

        public NoConnectivityException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
