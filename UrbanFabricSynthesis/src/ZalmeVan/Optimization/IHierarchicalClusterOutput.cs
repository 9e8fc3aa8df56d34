/*
 * Contract for returning point clusters, with cluster count defaulting to 10 and a
 * size-modification flag defaulting to true.
 */
using System.Collections.Generic;
using OpenTK;

namespace ZalmeVan.Optimization
{
    public interface IHierarchicalClusterOutput
    {
        IEnumerable<IEnumerable<Vector2d>> Clusters(int clusterCount = 10, bool modifiedClusterSizes = true);
    }
}
