using Entities;

namespace PocketCoder
{
	/// <summary>
	/// Das Interface zwischen Netzwerk und Kern.
	/// Das Netzwerk wird aktiv in den Netzwerk Thread erst einmal mit Parameter gestartet
	/// Auf den Methoden ohne Parameter greift der Kern zu
	/// </summary>
	internal interface NetKernInterface{	
		/// <summary>
		/// Must be called first; it also keeps the core so that data can be passed back.
		/// </summary>
		void netInit(int port, string Multicastgroup, KernNetInterface myKern);
		
		void netKill();
		
		void send(NetData data);
		
		/// <summary>
		/// The answer comes back asynchronously through recModuleList.
		/// </summary>
		void getRemoteModuleList();
	}
}
