using System;

namespace PocketCoder.VP.VPExceptions
{
    /// <summary>
    /// Raised when a logic, placeholder or package logic is asked for that does not exist.
    /// </summary>
    public class VPNullLogicException : Exception
    {
        public VPNullLogicException(String message) : base(message) { }
    }
}
