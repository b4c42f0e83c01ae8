/*
 * Exception type that only passes a message, and optionally an inner exception, straight to the
 * base Exception.
 */
using System;

namespace PocketCoder.VP.VPExceptions
{
	internal class VPTranslationException : Exception
	{
		public VPTranslationException(string message)
			: base(message)
		{
		}

		public VPTranslationException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
