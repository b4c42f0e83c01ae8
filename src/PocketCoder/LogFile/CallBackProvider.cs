/*
 * Single-method callback contract taking an untyped data argument.
 */
namespace PocketCoder.LogFile
{
	internal interface CallBackProvider
	{
		void callme(object data);
	}
}
