/*
 * Serializable container of public fields for population settings: ancestor chromosome, size,
 * epoch counter, MU, LAMBDA, shuffling flag and the three rates.
 */
using System;

namespace OptimizationGH
{
    [Serializable]
    public class PopulationParameters
    {
        public IMultiChromosome Ancestor;

        public int Size;
        public int EpochCounter;
        public int MU;
        public int LAMBDA;

        public double RandomSelectionPortion;
        public bool AutoShuffling;

        public double CrossoverRate;
        public double MutationRate;

        public PopulationParameters()
        {
        }
    }
}
