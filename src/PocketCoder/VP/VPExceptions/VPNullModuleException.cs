using System;

namespace PocketCoder.VP.VPExceptions
{
    /// <summary>
    /// Raised when a module is needed but none is loaded or stored.
    /// </summary>
    public class VPNullModuleException : Exception
    {
        public VPNullModuleException(String message) : base(message) { }
    }
}
