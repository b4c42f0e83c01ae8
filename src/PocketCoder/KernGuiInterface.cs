/*
 * Core operations offered to a user interface: module lifecycle by name (create, load, start,
 * stop, save, unload), routing stdin and data between sender and receiver modules, starting VP,
 * and shutdown.
 */
using PocketCoder.LogFile;
using System.Collections;

namespace PocketCoder
{
	internal interface KernGuiInterface
	{
		void externModules();
		IEnumerator internModules();
		void startModule(string name);
		void loadModule(string path, string name);
		
		void stopModule(string name);
		
		void saveModule(string name);
		
		/// <summary>
		/// Overload with an explicit target path; the other overload takes only the name.
		/// </summary>
		void saveModule(string name, string path);
		void startVP(string name);
		void stdIn(string sender, string receiver, string daten);
		void dataIn (string sender, string receiver, string daten);
		void shutDown();
		void newModule(string name, Entities.ModuleMode mode);
		LFW_Manager getLFW();
		
		void unloadModule(string name);

        void stopAllModules();
	}
}
