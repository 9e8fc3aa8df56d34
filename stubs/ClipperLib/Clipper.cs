// Stand-in for the Clipper 6 C# library (ClipperLib namespace, clipper_library.dll), as the plug-in calls
// it; the clipping itself is handed on to Clipper2 (Clipper2Lib).
using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;

namespace ClipperLib
{
    public struct IntPoint
    {
        public long X, Y;
        public IntPoint(long x, long y) { X = x; Y = y; }
    }

    public enum PolyType { ptSubject, ptClip }

    // Values as in Clipper2's ClipType and FillRule.
    public enum ClipType { ctDifference = 3, ctXor = 4 }

    public enum PolyFillType { pftPositive = 2 }

    public class Clipper
    {
        private readonly Paths64 subjects = new Paths64(), clips = new Paths64();

        // Paths are copied in, as Clipper 6 does: later changes to the caller's lists do not count.
        public bool AddPaths(List<List<IntPoint>> ppg, PolyType polyType, bool closed)
        {
            var target = polyType == PolyType.ptSubject ? subjects : clips;
            foreach (var path in ppg)
                target.Add(new Path64(path.Select(p => new Point64(p.X, p.Y))));
            return ppg.Count > 0;
        }

        public void Clear()
        {
            subjects.Clear();
            clips.Clear();
        }

        public bool Execute(ClipType clipType, List<List<IntPoint>> solution)
            => Run(clipType, solution, FillRule.EvenOdd);

        // Clipper2 takes one fill rule for subject and clip paths alike; the subject's is used.
        public bool Execute(ClipType clipType, List<List<IntPoint>> solution,
            PolyFillType subjFillType, PolyFillType clipFillType)
            => Run(clipType, solution, (FillRule)subjFillType);

        private bool Run(ClipType clipType, List<List<IntPoint>> solution, FillRule fillRule)
        {
            var clipper = new Clipper64();
            clipper.AddSubject(subjects);
            clipper.AddClip(clips);
            var result = new Paths64();
            bool ok = clipper.Execute((Clipper2Lib.ClipType)clipType, fillRule, result);
            solution.Clear();
            solution.AddRange(result.Select(p => p.Select(q => new IntPoint(q.X, q.Y)).ToList()));
            return ok;
        }
    }
}
