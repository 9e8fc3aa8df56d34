/*
 * Contract for applying selection to a chromosome list given a target size, returning nothing.
 */
using System.Collections.Generic;

namespace ZalmeVan.Optimization
{
    public interface IMultiSelectionMethod
    {
        void ApplySelection(List<IMultiChromosome> chromosomes, int size);
    }
}
