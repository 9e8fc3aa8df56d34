/*
 * Serializable two-value enum choosing between solar and isovist analysis fields.
 */
using System;

namespace OptimizationGH {
    [Serializable]
    public enum FieldForVisual {
        SolarAnalysis,
        IsovistAnalysis
    }
}
