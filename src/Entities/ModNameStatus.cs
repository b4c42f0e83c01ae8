/*
 * Plain value record pairing a module name with its run status and its mode.
 */
namespace Entities
{
	public struct ModNameStatus
	{
        public string name;
        public ModuleStatus status;
        public ModuleMode modus;
	}
}
