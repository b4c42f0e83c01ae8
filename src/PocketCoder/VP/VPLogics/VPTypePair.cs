
/*
 * Pairs a VPType with a VPEvalType, stored exactly as passed in.
 */
namespace PocketCoder.VP.VPLogics
{
    public struct VPTypePair
    {
        public VPType TSelf;
        public VPEvalType TEval;

        public VPTypePair(VPType _self, VPEvalType _eval)
        {
            this.TSelf = _self;
            this.TEval = _eval;
        }
    }
}
