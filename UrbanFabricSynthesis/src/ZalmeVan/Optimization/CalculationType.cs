/*
 * Pairs a Method choice between Local and Luci computation with three process-wide static flags
 * recording whether Luci isovist, solar and network results exist.
 */
using System;

namespace ZalmeVan.Optimization
{
    [Serializable]
    public struct CalculationType
    {
        public enum Method
        {
            Local = 0,
            Luci = 1
        }
        public static bool LuciIsovistResultsAvailable = false;
        public static bool LuciSolarResultsAvailable = false;
        public static bool LuciNetworkResultsAvailable = false;
    }
}
