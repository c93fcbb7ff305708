/*
 * Plain Exception subclass with the four usual constructors. The one taking only an inner
 * exception passes an empty message, and the device-update helpers catch this type in its own
 * handler.
 */
using System;

namespace EldeVia.Exceptions
{
    public class EmptyResultException : Exception
    {
        public EmptyResultException()
        {
        }

        public EmptyResultException(string message)
            : base(message)
        {
        }

        public EmptyResultException(Exception innerException)
            : base(string.Empty, innerException)
        {
        }

        public EmptyResultException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
