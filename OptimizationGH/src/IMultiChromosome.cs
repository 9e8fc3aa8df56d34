/*
 * Contract for a chromosome holding several fitness values, identifiers, an age, genetic
 * operators, and conversion into Grasshopper curves.
 */
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;

namespace OptimizationGH
{
    public interface IMultiChromosome
    {
        double[] FitnessValues { get; set; }

        int ChromoID { get; }
        int RefID { get; set; }

        int ResetID { set; }

        void AssignResult(object result);

        int Age { get; set; }

        IMultiChromosome CreateNew();
        IMultiChromosome Clone();

        void Mutate(double mutateRate);
        void Generate(int seed = -1);
        void Adapt();
        void Crossover(IMultiChromosome pair);

        /// <summary>
        /// Returns the curves in a GH_Structure, Grasshopper's path-indexed data tree.
        /// </summary>
        GH_Structure<GH_Curve> MapToPhenotype();

    }
}
