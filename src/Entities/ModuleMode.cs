/*
 * Three module modes; MAIN is the default value of an unset field.
 */
namespace Entities
{
	public enum ModuleMode
	{
		MAIN, NOMAIN, MANUAL     
	}
}
