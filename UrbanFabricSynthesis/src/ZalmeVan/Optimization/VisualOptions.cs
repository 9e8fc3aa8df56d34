/*
 * Chooses between showing solar results or isovist results.
 */
namespace ZalmeVan.Optimization
{
    public enum VisualOptions
    {
        SolarResults,
        IsovistResults
    }
}
