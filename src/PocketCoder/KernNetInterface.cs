using Entities;

namespace PocketCoder
{
	/// <summary>
	/// Das Interface zwischen Kern und Netzwerk.
	/// Der Netzwerk Thread greift auf die Methoden ohne Parameter zu,
	/// die Methoden mit Parameter sind vom Kern aufzurufen
	/// </summary>
	internal interface KernNetInterface 
	{
		/// <summary>
		/// Called by the core with incoming network data.
		/// </summary>
		void recData(NetData data );
		void recModuleList (ModuleList list);
		/// <summary>
		/// Lets the network thread fetch the local list to answer remote requests.
		/// </summary>
		ModuleList getLocalModuleList();
	}
}
