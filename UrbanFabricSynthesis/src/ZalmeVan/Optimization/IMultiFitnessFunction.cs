/*
 * Contract for asynchronously scoring a multi-chromosome as a list of doubles, with a dimension
 * count and settable CalculateVia mode.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZalmeVan.Optimization
{
    public interface IMultiFitnessFunction
    {
        Task<List<double>> Evaluate(IMultiChromosome multi_Chromosome);
        int Dimensions { get; }
        CalculateVia RunVia { get; set; }
    }
}
