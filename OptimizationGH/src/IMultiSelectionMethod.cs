/*
 * Selection strategy given a chromosome list and a size, returning nothing.
 */
using System.Collections.Generic;

namespace OptimizationGH
{
    public interface IMultiSelectionMethod
    {
        void ApplySelection(List<IMultiChromosome> chromosomes, int size);
    }
}
