/*
 * Contract for a module backend: loading, storing and unloading modules, running and stopping them
 * by name, reporting status and module lists, and delivering stdin, local data and remote data to
 * named modules.
 */
using System;
using Entities;

namespace PocketCoder
{
	/// <summary>
	/// Das Interface für die Module (VP, PY, ...)
	/// </summary>
	internal interface ModuleInterface
	{
		void close();
		void loadModule(string path, string name);
		void store(string name);
		void unloadModule(string name);
		void store(string name, string path);
		void runModule(string name);
		void stopModule(string name);
		Entities.ModuleList internModules();
		void recModuleList(Entities.ModuleList list);
		Entities.ModuleStatus status(string name);
		Entities.Module createModul(string name, Entities.ModuleMode mode);
		void stdInForModule (string sender, string receiver, string data);
		void dataInForModule (string sender, string receiver, string data);
		/// <summary>
		/// Takes receiver before sender, the reverse of the two methods above, and an untyped
		/// payload instead of a string.
		/// </summary>
		void remoteDataForModule (string receiver, string sender, Object daten);
		void startVP(string name);
		void stopAllModules();
	}
}
