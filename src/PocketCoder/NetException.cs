/*
 * Exception for network errors, whose `ToString` prints a localized "Error: " prefix plus the
 * message, and includes the inner exception only when it is itself a NetException.
 */
using System;

namespace PocketCoder
{
    /// <summary>
    /// Exception for network errors etc
    /// </summary>
    class NetException : Exception
    {
        public NetException(String message) : base(message) { }
        public NetException(String message, Exception innerException) : base(message, innerException)
        {
        }

        public override string ToString()
        {
            String ret = Resources.getStr("Error: ") + Message;
            // Inner exceptions of any other type are left out of the text, so only a chain of
            // NetExceptions is printed.
            if (InnerException != null)
            {
                if (InnerException is NetException)
                {
                    ret += "InnerException: " + InnerException.ToString();
                }
            }
            return ret;
        }
    }
}
