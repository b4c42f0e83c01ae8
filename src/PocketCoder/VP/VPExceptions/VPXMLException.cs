using System;

namespace PocketCoder.VP.VPExceptions
{
    /// <summary>
    /// Excpetion meant to throw if something went wrong while
    /// scanning, parsing an XML file.
    /// </summary>
    public class VPXMLException : Exception
    {
        /// <summary>
        /// For errors while scanning or parsing an XML file; the second overload keeps the
        /// underlying cause.
        /// </summary>
        public VPXMLException(string message) : base(message) { }
        public VPXMLException(string message, Exception inner) : base(message, inner) { }
    }
}
