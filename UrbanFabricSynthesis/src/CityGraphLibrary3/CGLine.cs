/*
 * Holds a line's LineIndex, Index, FlipIndex and flipped flag, each stored exactly as passed to
 * the constructor.
 */
namespace CityGraphLibrary3
{
    public class CGLine
    {
        public int LineIndex;
        public int Index;
        public int FlipIndex;
        public bool isFlipped;

        public CGLine(int LineIndex, int Index, int FlipIndex, bool isFlipped)
        {
            this.LineIndex = LineIndex;
            this.Index = Index;
            this.FlipIndex = FlipIndex;
            this.isFlipped = isFlipped;
        }
    }
}
