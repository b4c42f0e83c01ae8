/*
 * Holds a start row and an end row, StartY and EndY, as given.
 */
namespace PocketCoder.VP.VPLogics
{
    public struct VPRefactorRange
    {
        public int StartY;
        public int EndY;

        public VPRefactorRange(int _y1, int _y2)
        {
            this.StartY = _y1;
            this.EndY = _y2;
        }
    }
}
