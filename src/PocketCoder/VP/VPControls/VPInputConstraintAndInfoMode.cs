/*
 * Declares a string-validating delegate that returns bool, and a two-value info-mode enum.
 */
using System.Windows.Forms;

using PocketCoder.VP.VPGraphics;
using PocketCoder.VP.VPLogics;

namespace PocketCoder.VP.VPControls
{
	#region delegates
	public delegate bool VPInputConstraint(string input);
	
	#endregion

	
	public enum VPInfoMode
	{
		TRACER,
		CLIPBOARD
	};
}
