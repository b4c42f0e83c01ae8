using PocketCoder.VP;

namespace PocketCoder
{
	/// <summary>
	/// Interface for VisualProgrammer, so it will be possible to change it for testing.
	/// </summary>
	internal interface PocketCoderBase
	{
		//stop all Work
		void stop();
		
		//start with splash coming from 
		void start(Gui.PCSplash caller);
	}
}
