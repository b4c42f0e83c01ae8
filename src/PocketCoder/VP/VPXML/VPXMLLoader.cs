using System;
using System.IO;

namespace PocketCoder.VP.VPXML
{
	/// <summary>
	/// Reads one library file of the VP and registers what it holds.
	/// </summary>
	public abstract class VPXMLLoader
	{
		public abstract void Load(Stream stream);
	}
}
