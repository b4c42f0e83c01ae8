/*
 * Exception raised for graphic-layer errors, with optional inner exception passed straight to the
 * base class.
 */
using System;

namespace PocketCoder.VP.VPExceptions
{
    public class VPGraphicException : Exception
    {
        public VPGraphicException(String message) : base(message) { }
        public VPGraphicException(String message, Exception inner) : base(message, inner) { }
    }
}
