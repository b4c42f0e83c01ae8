using System;

namespace PocketCoder.VP.VPExceptions
{
	/// <summary>
	/// Fehler beim Erstellen der JVPLogic-Objekte
	/// </summary>
	public class VPFactoryException : Exception
	{
        /// <summary>
        /// Raised when building logic objects fails; the inner exception overload keeps the
        /// underlying cause.
        /// </summary>
        public VPFactoryException(String message) : base(message) { }
        public VPFactoryException(String message, Exception inner) : base(message, inner) { }
	}
}
