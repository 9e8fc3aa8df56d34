/*
 * A chromosome that only carries fitness values: every genetic operation does nothing and its
 * phenotype is an empty curve tree.
 */
using System;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace OptimizationGH
{
    // Placeholder individual that PisaWrapper sends to fill a generation up to LAMBDA.
    [Serializable]
    public class DummyChromosome : ChromosomeBaseMulti
    {
        /// <summary>
        /// The array is kept, not copied, and _ID is never set, so every DummyChromosome has id 0
        /// and Equals treats them all as equal.
        /// </summary>
        public DummyChromosome(double[] fitnessValues) { _fitnessValues = fitnessValues; }

        public override IMultiChromosome Clone() => new DummyChromosome((double[])_fitnessValues.Clone());
        /// <summary>
        /// Returns a copy with the same fitness values rather than a fresh individual.
        /// </summary>
        public override IMultiChromosome CreateNew() => Clone();
        public override void AssignResult(object result) { }
        public override void Mutate(double mutateRate) { }
        public override void Generate(int seed = -1) { }
        public override void Crossover(IMultiChromosome pair) { }
        public override GH_Structure<GH_Curve> MapToPhenotype() => new GH_Structure<GH_Curve>();
    }
}
