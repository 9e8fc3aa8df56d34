/*
 * Moves a point a set distance toward another, and converts between OpenTK Vector2d and Tektosyne
 * PointD.
 */
using OpenTK;
using Tektosyne.Geometry;

namespace ZalmeVan.Geometry
{
    public static class VectorExtensions
    {
        // The point length away from 'from' in the direction of 'toward'.
        public static Vector2d Move(this Vector2d from, Vector2d toward, double length)
        {
            var d = toward - from;
            // Coincident points give no direction, so from is returned unchanged; a negative
            // length moves away from toward.
            return d.Length == 0 ? from : from + d * (length / d.Length);
        }

        public static PointD ToPointD(this Vector2d v) => new PointD(v.X, v.Y);
        public static Vector2d ToVector2D(this PointD p) => new Vector2d(p.X, p.Y);
        public static PointD MultiplyD(this PointD p, double factor) => new PointD(p.X * factor, p.Y * factor);
    }
}
