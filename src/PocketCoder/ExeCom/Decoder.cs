/*
 * Contract for turning an argument string into a DataPackage.
 */
namespace PocketCoder.ExeCom
{
	internal interface Decoder
	{
		DataPackage decode(string args);
	}
}
