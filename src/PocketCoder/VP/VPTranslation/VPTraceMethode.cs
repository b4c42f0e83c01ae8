/*
 * Declares a parameterless delegate type that returns nothing.
 */
namespace PocketCoder.VP.VPTranslation
{
	public delegate void VPTraceMethode();
}
