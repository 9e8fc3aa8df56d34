using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using ZalmeVan.Geometry;
using UrbanFabricSynthesis.SynthesisTreeEssentials;

namespace UrbanFabricSynthesis
{
    public partial class C_Blocks
    {
        // The faces enclosed by the street lines, inset by the parameters' block offset and kept from
        // their minimum block area up. Each comes with its (block edge index, street line index) pairs.
        IEnumerable<KeyValuePair<Poly2D, List<Tuple<int, int>>>> CreateBlocks(IGH_DataAccess DA, List<Line2D> edges)
        {
            CustomizedParameters pars = new CustomizedParameters();
            DA.GetData(0, ref pars);

            foreach (var face in Subdivision.FromLines(edges.ToArray(), 0).ToPolygons())
            {
                Poly2D block = new Poly2D(face);
                if (!block.Offset(-pars._blockOffset) || block.Area < pars._minBlockArea)
                    continue;

                var pairs = new List<Tuple<int, int>>();
                for (int k = 0; k < block.Edges.Count; k++)
                {
                    int street = BlockEdges.StreetIndex(block.Edges[k], edges, Math.Abs(pars._blockOffset) + 1e-6);
                    if (street >= 0)
                        pairs.Add(Tuple.Create(k, street));
                }
                yield return new KeyValuePair<Poly2D, List<Tuple<int, int>>>(block, pairs);
            }
        }
    }
}
