/*
 * Holds the fields of a building gene: parcel and block indices, border curves, street segment,
 * position, numeric parameters and the resulting brep.
 */
using System.Collections.Generic;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace OptimizationGH.Gens
{
    public class BuildingGene
    {
        int _parcelIdx;
        int _blockIdx;
        PolylineCurve ParcelBorder;
        PolylineCurve BlockBorder;
        PolylineCurve StreetSegment;
        Point3d Position;
        List<GH_Number> buildingParameters;
        GH_Brep building;
    }
}
