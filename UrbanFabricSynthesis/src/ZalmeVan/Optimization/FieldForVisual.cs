/*
 * Serializable selector between solar and isovist analysis as the visualised field.
 */
using System;

namespace ZalmeVan.Optimization
{
    [Serializable]
    public enum FieldForVisual
    {
        SolarAnalysis,
        IsovistAnalysis
    }
}
