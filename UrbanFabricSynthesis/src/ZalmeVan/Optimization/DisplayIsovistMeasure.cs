/*
 * Serializable list of isovist measures selectable for display, from area through maximum radial.
 */
using System;

namespace ZalmeVan.Optimization
{
    [Serializable]
    public enum DisplayIsovistMeasure
    {
        Area = 0,
        Perimeter = 1,
        Compactness = 2,
        Occlusivity = 3,
        MinRadial = 4,
        MaxRadial = 5
    }
}
