/*
 * Module run states; ACTIVE is the default value of an unset field.
 */
namespace Entities
{
	public enum ModuleStatus
	{
		 ACTIVE, STOPPED, ERROR
	}
}
