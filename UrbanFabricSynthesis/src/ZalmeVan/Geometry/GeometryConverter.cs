using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;
using OpenTK;

namespace ZalmeVan.Geometry
{
    public static class GeometryConverter
    {
        public static LineString ToLineString(Line2D line) =>
            new GeometryFactory().CreateLineString(new[] { new Coordinate(line.Start.X, line.Start.Y), new Coordinate(line.End.X, line.End.Y) });

        // Copies of the first loops, so the arrays may be written to.
        public static IList<Vector2d[]> ToListofVector2dArray(List<Poly2D> polys) => polys.Select(p => (Vector2d[])p.PointsFirstLoop.Clone()).ToList();

        // One loop from a closed coordinate sequence (the repeated closing point is dropped).
        public static Poly2D ToPoly2D(Coordinate[] coords)
        {
            int n = coords.Length > 1 && coords[0].Equals2D(coords[coords.Length - 1]) ? coords.Length - 1 : coords.Length;
            return new Poly2D(coords.Take(n).Select(c => new Vector2d(c.X, c.Y)).ToArray());
        }
    }
}
