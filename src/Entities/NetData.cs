/*
 * Network message holding an integer type, an untyped payload, and receiver and sender module
 * names.
 */
namespace Entities
{
	public struct NetData
	{
        public int type;
		public object data;
		
		public string modNameReceiver;
		public string modNameSender;
	}
}
