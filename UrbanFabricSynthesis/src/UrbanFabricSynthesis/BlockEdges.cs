using System;
using System.Collections.Generic;
using ZalmeVan.Geometry;

namespace UrbanFabricSynthesis
{
    static class BlockEdges
    {
        // Index of the first street parallel to the block edge that lies nearest its midpoint, at
        // most maxDist away; -1 if there is none.
        public static int StreetIndex(Line2D edge, IList<Line2D> streets, double maxDist)
        {
            int best = -1;
            var mid = (edge.Start + edge.End) / 2;
            for (int j = 0; j < streets.Count; j++)
            {
                double dist = GeoAlgorithms2D.DistancePointToSegment(mid, streets[j].Start, streets[j].End, out _);
                if (Math.Abs(Math.Sin(edge.Angle - streets[j].Angle)) < 1e-6 && (best < 0 ? dist <= maxDist : dist < maxDist))
                {
                    maxDist = dist;
                    best = j;
                }
            }
            return best;
        }
    }
}
