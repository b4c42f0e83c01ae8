/*
 * Delegate for refactoring a variable, given the invoking component, a range and one of three
 * modes.
 */
using PocketCoder.VP.VPTranslation;
using PocketCoder.VP.VPGraphics;

namespace PocketCoder.VP.VPLogics
{	
	public delegate void RefactorHandler(VPVariable var, VPComponent invokedBy,
	                                     VPRefactorRange range, VPRefactorMode mode);
	
	public enum VPRefactorMode
	{
		REMOVE,
		UPDATE,
		TYPE
	}
}
