/*
 * Finds the bounded faces of the planar arrangement of line segments. Endpoints are snapped to an
 * eps grid and zero-length segments are dropped. The rest are noded by union and polygonized with
 * NetTopologySuite. Each face is kept as one counter-clockwise loop, and FromPolygons sends
 * polygon outlines through the same path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;
using OpenTK;
using NtsGeometry = NetTopologySuite.Geometries.Geometry;

namespace ZalmeVan.Geometry
{
    // The planar subdivision made by a set of lines: its bounded faces, found by noding and
    // polygonizing the lines.
    public class Subdivision
    {
        Vector2d[][] _faces;

        public static Subdivision FromLines(Line2D[] lines, double eps)
        {
            // With eps 0.5, the point (1.3, 2.8) snaps to (1.5, 3); an eps of 0 or less leaves
            // points unchanged.
            Vector2d Snap(Vector2d p) => eps > 0 ? new Vector2d(Math.Round(p.X / eps) * eps, Math.Round(p.Y / eps) * eps) : p;
            var edges = lines.Select(l => new Line2D(Snap(l.Start), Snap(l.End))).Where(l => l.Length > 0)
                .Select(l => (NtsGeometry)GeometryConverter.ToLineString(l)).ToList();
            var faces = edges.Count == 0 ? new List<NtsGeometry>() : GeoAlgorithms2D.Polygonize(GeoAlgorithms2D.Add_lines_to_graph(edges)).ToList();
            return new Subdivision
            {
                _faces = faces.OfType<Polygon>().Select(f =>
                {
                    // Only the shell is taken, so a face's holes are not part of its loop.
                    var loop = GeometryConverter.ToPoly2D(f.Shell.Coordinates).PointsFirstLoop;
                    return GeoAlgorithms2D.PolygonArea(loop) < 0 ? Enumerable.Reverse(loop).ToArray() : loop;
                }).ToArray()
            };
        }

        public static Subdivision FromPolygons(IList<Vector2d[]> polygons, double eps) =>
            FromLines(polygons.SelectMany(p => GeoAlgorithms2D.ConnectPoints(true, p)).ToArray(), eps);

        // The bounded faces, counter-clockwise, without a repeated closing point.
        public Vector2d[][] ToPolygons() => _faces.Select(f => (Vector2d[])f.Clone()).ToArray();
    }
}
