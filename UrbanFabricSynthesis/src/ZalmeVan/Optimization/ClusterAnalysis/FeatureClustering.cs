/*
 * Groups the vertices of a planar graph into spatially connected clusters. Each vertex gets a
 * feature vector of its X, Y and the average relative area of the blocks it touches. The features
 * are centred and standardised, then labelled by k-means. The labels are then split into connected
 * components along graph edges, and components below a minimum size are dropped. The features are
 * built in the order of the nodes array, so labels, features and nodes share one index.
 */
using Accord.MachineLearning;
using Accord.Statistics;
using OpenTK;
using QuickGraph;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalmeVan.Optimization.ClusterAnalysis
{
    public class FeatureClustering : IClusterAlgorithm
    {
        public const int DefaultClusterCount = 15;
        public const int DefaultMinClusterSize = 10;

        /// <summary>
        /// Because k-means labels are split into connected pieces, the result can hold more groups
        /// than clusterCount. Dropping small pieces means some vertices may appear in no cluster at
        /// all.
        /// </summary>
        public IEnumerable<IEnumerable<Vector2d>> FindClusters(UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>> graph, int clusterCount = DefaultClusterCount, int minClusterSize = DefaultMinClusterSize)
        {
            var nodes = graph.Vertices.ToArray();
            var features = CalculateFeatures(graph, nodes);
            var centeredFeatures = Tools.Center(features, false);
            // Standardising puts raw coordinates and the area ratio on comparable scales, so the
            // coordinates do not dominate the k-means distances.
            var standardizedFeatures = Tools.Standardize(centeredFeatures, false);
            var clusterer = new KMeans(clusterCount);
            var labels = clusterer.Compute(standardizedFeatures);
            return CreateConnectedClusters(graph, labels, nodes, minClusterSize);
        }

        private static double[][] CalculateFeatures(UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>> graph, Vector2d[] nodes)
        {
            var exporter = new ClusterAnalysisExporter(graph, new[] { nodes });
            var blocks = exporter.GetBlocks(0);
            var blockLookup = blocks
                .SelectMany(block =>
                {
                    var area = block.Area;
                    var boundingCircleArea = ClusterAnalysisExporter.GetBoundingCircleArea(block);
                    var relativeArea = area / boundingCircleArea;
                    // A point shared by several blocks gets one entry per block. The lookup
                    // gathers them, so a vertex in blocks with ratios 0.5 and 0.7 averages to 0.6.
                    // A vertex in no block gets 0.
                    return block.Points.SelectMany(points => points.Select(point => new { Block = new { Area = area, RelativeArea = relativeArea }, Point = point }));
                })
                .ToLookup(element => element.Point, element => element.Block);
            return nodes.Select(vertex => new[]
            {
                vertex.X,
                vertex.Y,
                blockLookup.Contains(vertex) ? blockLookup[vertex].Average(b => b.RelativeArea) : 0
            }).ToArray();
        }

        /// <summary>
        /// Breadth-first relabelling in which 0 marks an unvisited node, so component labels start
        /// at 1. The search crosses only edges whose two ends share a k-means label. For example,
        /// label 3 on two separated groups of nodes yields two different components.
        /// </summary>
        private static IEnumerable<IEnumerable<Vector2d>> CreateConnectedClusters(UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>> graph, int[] labels, Vector2d[] nodes, int minClusterSize)
        {
            var vectorToIndex = nodes.Select((node, index) => new { Node = node, Index = index }).ToDictionary(node => node.Node, node => node.Index);
            var newLabels = new int[labels.Length];
            var label = 0;
            for (int i = 0; i < nodes.Length; i++)
            {
                if (newLabels[i] == 0)
                {
                    label++;
                    var currentLabel = labels[i];
                    var queue = new Queue<int>();
                    queue.Enqueue(i);
                    while (queue.Count > 0)
                    {
                        var index = queue.Dequeue();
                        // A node can be enqueued twice before it is labelled, so it is checked
                        // again when dequeued.
                        if (newLabels[index] == 0)
                        {
                            newLabels[index] = label;
                            foreach (var adjacentNode in AdjacentNodes(graph, nodes[index]).Select(n => vectorToIndex[n]).Where(n => labels[n] == currentLabel && newLabels[n] == 0))
                            {
                                queue.Enqueue(adjacentNode);
                            }
                        }
                    }
                }
            }
            // Groups nodes by component label and keeps only groups of at least minClusterSize.
            // The query is deferred and is rerun each time the result is enumerated.
            return newLabels.Select((nodeLabel, index) => new { Label = nodeLabel, Node = nodes[index] }).GroupBy(item => item.Label, item => item.Node).Where(group => group.Count() >= minClusterSize);
        }

        private static IEnumerable<Vector2d> AdjacentNodes(UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>> graph, Vector2d node)
        {
            // The neighbour is whichever end of the edge is not this node. A self-loop yields the
            // node itself.
            return graph.AdjacentEdges(node).Select(edge => edge.Source == node ? edge.Target : edge.Source);
        }
    }
}
