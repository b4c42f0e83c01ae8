/*
 * Keeps one evaluation mode in a static field that is read on every call, so setting MODE changes
 * what all later inference checks return.
 */
namespace PocketCoder.VP.VPLogics
{
    public static class VPEvaluator
    {
        public static VPEvalMode MODE;

        public static bool CheckInference(VPGraphics.VPComponent rtComp)
        {
            return MODE.Equals(VPEvalMode.BYINFERENCE) && rtComp.Super.Logic.IsPrimConstructor() && rtComp.EvalType.Equals(VPEvalType.Expression);
        }

        public static void Inference(VPGraphics.VPComponent rtComp)
        {

        }

        public static bool EvalByInference()
        {
            return MODE.Equals(VPEvalMode.BYINFERENCE);
        }
    }
}
