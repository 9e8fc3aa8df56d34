using System.Collections.Generic;

namespace ZalmeVan.Geometry.PlotGeneration
{
    // Plot-generation settings. STree uses the minimum parcel area, the gap (building inset), the
    // block width (parcel frontage), the street width (distance between streets) and the scale;
    // blocks are turned by their own minimal rectangle, so the rotation values are not needed.
    public class Parameter
    {
        public Parameter(double rotation, double minParcelArea, double deltaRotation, double externalOffset, double internalOffset, double gap,
            double blockWidth, double streetWidth, double maxBlockArea, double maxPlotArea, double scale, List<Line2D> noStreets)
        {
            MinParcelArea = minParcelArea;
            Gap = gap;
            BlockWidth = blockWidth;
            StreetWidth = streetWidth;
            Scale = scale;
        }

        public double MinParcelArea { get; }
        public double Gap { get; }
        public double BlockWidth { get; }
        public double StreetWidth { get; }
        public double Scale { get; }
    }
}
