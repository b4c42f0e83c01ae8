/*
 * Exception for the program core whose ToString starts with the localized "Fehler: " text plus the
 * message. It appends the inner exception's text only when that inner exception is also a
 * KernException, so other inner exceptions don't appear in the string.
 */
#region Using Directives

using System;
using PocketCoder.LogFile;

#endregion

namespace PocketCoder
{
    class KernException : Exception
    {
    	public KernException(String message) : base(message) { }

    	public KernException(String message, Exception innerException)  : base(message, innerException) { }

        public override string ToString()
        {
            String message = Resources.getStr("Fehler: ") + Message;

            if (InnerException != null && InnerException is KernException)
                message += "InnerException: " + InnerException.ToString();

            return message;
        }
    }
}
