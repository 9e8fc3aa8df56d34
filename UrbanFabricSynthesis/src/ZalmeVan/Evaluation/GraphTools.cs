/*
 * Converts a QuickGraph undirected point graph into Line2D segments, one per edge, and finds a
 * vertex's neighbours.
 */
using System.Collections.Generic;
using System.Linq;
using OpenTK;
using QuickGraph;
using ZalmeVan.Geometry;

namespace ZalmeVan.Evaluation
{
    public static class GraphTools
    {
        public static List<Line2D> ToListLine2D(UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>> graph) =>
            graph.Edges.Select(e => new Line2D(e.Source, e.Target)).ToList();

        /// <summary>
        /// A vertex not in the graph gives an empty list, and a self-loop lists v itself.
        /// </summary>
        public static List<TVertex> GetNeighbors<TVertex, TEdge>(this UndirectedGraph<TVertex, TEdge> graph, TVertex v) where TEdge : IEdge<TVertex> =>
            !graph.ContainsVertex(v) ? new List<TVertex>() : graph.AdjacentEdges(v).Select(e => e.Source.Equals(v) ? e.Target : e.Source).ToList();
    }
}
