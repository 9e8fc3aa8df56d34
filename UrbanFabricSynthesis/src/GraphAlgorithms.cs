using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using ZalmeVan.VisualObjects;
using OpenTK;
using PriorityQueue;
using QuickGraph;

/// <summary>
/// Shortest-path helpers for undirected street graphs. They store results in a triangular array
/// read as distance[max(i,j)][min(i,j)].
/// </summary>
public static class GraphAlgorithms
{
    /// <summary>
    /// Creates the 2 D triangular array including a diagonal.
    /// 
    /// Example: CreateTriangular2DArray(3):
    /// [0] = float[1]
    /// [1] = float[2]
    /// [2] = float[3]
    /// 
    /// would create an array with three rows: with one, two and three floats.
    /// </summary>
    /// <param name="size">The number of rows.</param>
    /// <returns></returns>
    public static float[][] CreateTriangular2DArray(int size)
    {
        var result = new float[size][];
        for (var i = 0; i < size; i++)
        {
            // Row i has i + 1 entries, so row i holds the distances to nodes 0..i, including the
            // diagonal.
            result[i] = new float[i + 1];
        }
        return result;
    }

    /// <summary>
    /// Floyd Warshall algorithm to find all pair shortest paths.
    /// </summary>
    /// <param name="graph">Network path.</param>
    /// <param name="nodes">The nodes of the graph.</param>
    /// <param name="distance">Destination to which the results will be saved.</param>
    /// <param name="progress">Allows to display a progress bar.</param>
    /// <returns>Distance matrix containing the shortest path between two nodes.</returns>
    public static float[][] FloydWarshall(UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>> graph, Vector2d[] nodes, float[][] distance = null, IProgress<int> progress = null)
    {
        if (progress != null) progress.Report(0);
        var nodesCount = nodes.Length;
        // find index for each vertex
        var vertices = nodes.Select((v, i) => Tuple.Create(i, v)).ToDictionary(i => i.Item2, i => i.Item1);

        // initialise the distance array
        if (distance == null) // allows us to reuse a previously allocated array, if computing over different graphs with the same number of vertices
            distance = CreateTriangular2DArray(nodesCount);
        // set all to infinity - we do this for the lower left triangle only
        for (int i = 0; i < nodesCount; i++)
            for (int j = 0; j <= i; j++)
                distance[i][j] = float.PositiveInfinity;

        // set distance between connected vertices to the weight of the edge
        // for all other vertices, distance initialised to infinity
        foreach (var edge in graph.Edges)
        {
            // Edge weight is the Euclidean length between the two endpoints.
            var difference = edge.Target - edge.Source;
            var distanceOfEdge = (float)difference.Length;
            var i1 = vertices[edge.Source];
            var i2 = vertices[edge.Target];
            // Only the lower triangle is written. With parallel edges between the same pair, the
            // last one enumerated wins, not the shortest.
            distance[Math.Max(i1, i2)][Math.Min(i1, i2)] = distanceOfEdge;
        }

        // all distances on the diagonal are 0.
        for (int i = 0; i < nodesCount; i++)
            distance[i][i] = 0;

        // now the actual algorithm. for each vertex
        const double updatesPerReport = 100;
        // Progress is scaled so the reports run from 0 up to nearly 100 over the k loop. With 200
        // nodes, each k adds 0.5.
        var channel = updatesPerReport / nodesCount;
        for (var k = 0; k < nodesCount; k++)
        {
            for (var i = 0; i < nodesCount; i++)
                // don't bother doing anything if i and k are not connected
                if (!float.IsInfinity(distance[Math.Max(k, i)][Math.Min(k, i)]))
                    // for each vertex j
                    for (var j = 0; j < nodesCount; j++)
                        // look to see if there is a shorter route from i to j via k, than our existing route
                        if (distance[Math.Max(i, j)][Math.Min(i, j)] > distance[Math.Max(k, i)][Math.Min(k, i)] + distance[Math.Max(k, j)][Math.Min(k, j)])
                        {
                            // new shortest distance between i and j is: distance from i to k, plus distance from k to j
                            distance[Math.Max(i, j)][Math.Min(i, j)] = distance[Math.Max(k, i)][Math.Min(k, i)] + distance[Math.Max(k, j)][Math.Min(k, j)];
                        }
            if (progress != null) progress.Report((int)(k * channel));
        }
        return distance;
    }

    /// <summary>
    /// For each node the Dijkstra algorithm to each other node is performed.
    /// The results are saved in a triangular distance matrix.
    /// </summary>
    /// <param name="graph">Network path.</param>
    /// <param name="nodes">The nodes of the graph.</param>
    /// <param name="distance">Destination to which the results will be saved.</param>
    /// <param name="progress">Allows to display a progress bar.</param>
    /// <returns>Distance matrix containing the shortest path between two nodes.</returns>
    public static float[][] AllPairsDijkstra(UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>> graph, Vector2d[] nodes, float[][] distance = null, IProgress<int> progress = null)
    {
        // A reused array must already have triangular rows of at least nodes.Length.
        if (distance == null) // allows us to reuse a previously allocated dist array, if computing over different graphs with the same number of vertices
            distance = CreateTriangular2DArray(nodes.Length);

        // put graph into an internal structure that's more efficient to run Dijkstra on
        var myGraph = new List<Tuple<int, float>>[nodes.Length];

        // also create a dictionary of indices
        var indexById = nodes.Select((node, i) => Tuple.Create(node, i)).ToDictionary(node => node.Item1, node => node.Item2);

        // populate the graph structure
        for (var i = 0; i < nodes.Length; i++)
        {
            myGraph[i] = new List<Tuple<int, float>>();

            // for each node we find edges those edges
            foreach (var edge in graph.AdjacentEdges(nodes[i]))
            {
                // Undirected edges may list the current node as either Source or Target, so the
                // neighbour is whichever end is not nodes[i].
                var id = indexById[edge.Source == nodes[i] ? edge.Target : edge.Source];

                // store the target index, and the length of the edge in our pre-computed graph structure
                var differnce = edge.Target - edge.Source;
                myGraph[i].Add(Tuple.Create(id, (float)differnce.Length));
            }
        }

        // do it for each node
        const double updatesPerReport = 100;
        var counter = 0;
        var channel = updatesPerReport/nodes.Length;
        var enumerable = Enumerable.Range(0, nodes.Length);

        // The Dijkstra runs are independent and run in parallel. Writes to the shared array and
        // progress reports happen after AsSequential, so they run on one thread.
        var combined = from node in enumerable.AsParallel()
                       select new { node, dist = FullDijkstra(myGraph, nodes, node) };
        foreach (var pair in combined.AsSequential())
        {
            // Only entries 0..node of each full result are copied into the triangular row. The
            // matrix is symmetric, so nothing is lost.
            for (var j = pair.node; j >= 0; j--)
                distance[pair.node][j] = pair.dist[j];
            counter++;
            if (progress != null) progress.Report((int) (counter * channel));
        }

        return distance;
    }

    /// <summary>
    /// Implements the full Dijkstra algorithm for each vertex of the graph.
    /// </summary>
    /// <param name="graph">Network path.</param>
    /// <param name="nodes">The nodes of the graph.</param>
    /// <param name="start">The starting vertex</param>
    /// <returns>Array of the shortest path between the start vertex and each other vertex of the network.</returns>
    public static float[] FullDijkstra(List<Tuple<int, float>>[] graph, Vector2d[] nodes, int start)
    {
        // nodes that are never reached keep a distance of infinity
        var distance = new float[nodes.Length];
        for (var i = 0; i < distance.Length; i++)
            distance[i] = float.PositiveInfinity;

        // dictionary of the nodes in the queue, maintaining a reference to the queue's internal item, which allows us to change the priority
        var queued = new Dictionary<int, PriorityQueue<Tuple<int, float>>.Item>();

        // a distance value is finalised once the node has been dequeued from the priority queue
        // this array also allows us to test for this
        var finalised = new bool[nodes.Length];

        // initialise the priority queue
        var queue = new PriorityQueue<Tuple<int, float>>((a, b) => a.Item2.CompareTo(b.Item2), null);

        // queue the start node
        queue.Enqueue(Tuple.Create(start, 0f));

        // until we have finalised every node
        while (queue.Count > 0)
        {
            // get the next item off the priority queue
            var next = queue.Dequeue();

            // remove the nodes from our lookup table so we could attempt to enqueue it again later
            if (queued.ContainsKey(next.Item1))
                queued.Remove(next.Item1);

            // this distance is now finalised - save it in our output array
            distance[next.Item1] = next.Item2;

            // mark that we now have a finalised distance
            finalised[next.Item1] = true;

            // look at all the nodes connected to this one
            foreach (var target in graph[next.Item1])
            {
                // unless we already have a finalised distance for this node
                // no point looking at this node if we already have the shortest path
                if (!finalised[target.Item1])
                {
                    // Tentative distance to the neighbour through the node just finalised.
                    var targetResult = Tuple.Create(target.Item1, next.Item2 + target.Item2);

                    // if the node is already in our queue
                    if (queued.ContainsKey(target.Item1))
                    {
                        // test if our new distance is better than the one we already know
                        if (targetResult.Item2 < queued[target.Item1].Data.Item2)
                            queued[target.Item1] = queue.Update(queued[target.Item1], targetResult);
                    }
                    else // we haven't visited this node; queue it
                        queued[target.Item1] = queue.Enqueue(targetResult);
                }
            }
        }

        // Nodes never reached keep infinity, as in FloydWarshall.
        return distance;
    }
}
