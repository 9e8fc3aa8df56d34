/*
 * Equality comparer for Grasshopper curves. Two curves count as equal when both convert to
 * polylines and the centre point of the second lies inside the first, using
 * BuildingGenerationComponent.IsInside. Hash codes come from the curve's rounded area.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace BuildingGeneration
{
    class AreaEqualityComparer : IEqualityComparer<Grasshopper.Kernel.Types.GH_Curve>
    {
        public bool Equals(Grasshopper.Kernel.Types.GH_Curve b1, Grasshopper.Kernel.Types.GH_Curve b2)
        {
            Polyline poly1;
            Polyline poly2;
            try
            {
                // If either curve cannot be read as a polyline, the pair is not equal.
                if (!b1.Value.TryGetPolyline(out poly1) || !b2.Value.TryGetPolyline(out poly2))
                    return false;
            }
            catch
            {
                if (b2 == null && b1 == null)
                    return true;
                else if (b1 == null || b2 == null)
                    return true;
                else
                    return false;
            }
            // The test runs in one direction only: the second polyline's centre is checked against
            // the first outline.
            if (BuildingGenerationComponent.IsInside(poly2.CenterPoint(), poly1) == true) // Bottleneck V2
                return true;
            else
                return false;
        }
        public int GetHashCode(Grasshopper.Kernel.Types.GH_Curve bx)
        {
            // The area is rounded to the nearest integer, for example 12.4 gives 12 and 12.6 gives
            // 13, before the hash is taken.
            return ((int)Math.Round(AreaMassProperties.Compute(bx.Value).Area)).GetHashCode(); //Bottleneck

        }
    }
}
