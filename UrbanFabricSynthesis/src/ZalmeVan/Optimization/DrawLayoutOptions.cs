/*
 * Serializable layout choice for drawing: Rows, RowsAll or SOM.
 */
using System;

namespace ZalmeVan.Optimization
{
    [Serializable]
    public enum DrawLayoutOptions
    {
        Rows,
        RowsAll,
        SOM
    }
}
