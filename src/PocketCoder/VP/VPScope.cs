/*
 * Scopes for visual-programming code; MAIN is the default value.
 */
namespace PocketCoder.VP
{
	public enum VPScope
	{
		MAIN,
		RECEIVE,
		GLOBAL,
		ALL
	};
}
