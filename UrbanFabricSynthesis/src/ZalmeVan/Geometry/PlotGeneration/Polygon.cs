using System;
using OpenTK;

namespace ZalmeVan.Geometry.PlotGeneration
{
    // The slicing trees' polygon, with an unsigned area.
    public class Polygon : UrbanFabricSynthesis.SynthesisTreeEssentials.Polygon
    {
        public Polygon(Vector2d[] vertices) : base(vertices) { }

        public double GetArea() => Math.Abs(getArea());
    }
}
