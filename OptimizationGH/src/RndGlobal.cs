using System;

namespace OptimizationGH
{
    // The random source StreetPattern shares between its growth steps.
    public static class RndGlobal
    {
        public static Random Rnd = new Random();
    }
}
