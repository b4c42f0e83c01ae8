/*
 * Counterpart of Decoder: turns a DataPackage into a single string.
 */
namespace PocketCoder.ExeCom
{
	internal interface Encoder
	{
		string encode(DataPackage package);
	}
}
