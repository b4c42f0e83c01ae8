/*
 * Kinds of visual-programming component; Block is the default value.
 */
using PocketCoder.VP.VPTranslation;
using PocketCoder.VP.VPGraphics;

namespace PocketCoder.VP.VPLogics
{
	public enum VPType
	{ 
		Block, Macro, Function, SpecialForm, Variable, Wrapper, Replaceable
	};
}
