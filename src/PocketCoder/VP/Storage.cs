using System.IO;
using System.Xml.Serialization;

namespace PocketCoder.VP
{
	/// <summary>
	/// Basic interface for VP storage 
	/// </summary>
	public interface Storage
	{	
		void write(Stream to);
		void read(Stream from);
		/// <summary>
		/// Returns the storable that this storage rebuilds or holds.
		/// </summary>
		Storable getStoreable();
	}
}
