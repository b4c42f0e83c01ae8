/*
 * Declares a constraint-check delegate over a runtime component, plus type-operator and
 * evaluation-mode enums.
 */
using PocketCoder.VP.VPTranslation;
using PocketCoder.VP.VPGraphics;

namespace PocketCoder.VP.VPLogics
{
	public delegate bool VPConstraintCheck(VPComponent runtimeComponent);
	
	public enum VPTypeOperator{
		CONSTRUCTOR,
		SELECTOR,
		EXPANDER,
		CONVERTER,
		ANY
	};
	
	public enum VPEvalMode{
		BYCLICK,
		BYINFERENCE
	};
}
