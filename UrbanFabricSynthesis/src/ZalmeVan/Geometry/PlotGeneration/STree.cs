using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK;
using UrbanFabricSynthesis.SynthesisTreeEssentials;

namespace ZalmeVan.Geometry.PlotGeneration
{
    // A parcel (Region) of a block (RootRegion) with its building variants.
    public class Node
    {
        public Polygon Region { get; set; }
        public Polygon RootRegion { get; set; }
        public Polygon[] Building { get; set; }
    }

    // Cuts every face of the subdivision that is at least MinParcelArea large into parcels with
    // the slicing tree STreeExtended, and sets a building in each parcel, inset by the gap.
    public class STree
    {
        public STree(Subdivision subdivision, Parameter parameter)
        {
            var pars = new CustomizedParameters
            {
                _scalingFactor = Math.Max(1, (int)Math.Round(parameter.Scale)),
                _parcelWidth = (int)Math.Round(parameter.BlockWidth),
                _minDist = parameter.StreetWidth
            };
            Regions = subdivision.ToPolygons().Select(f => new Polygon(f)).ToList();
            Leaves = new List<Node>();
            foreach (var region in Regions.Where(r => r.GetArea() >= parameter.MinParcelArea))
                foreach (var leaf in new STreeExtended(new Poly2D(region.Vertices), pars).Leaves)
                {
                    var footprint = new Poly2D(leaf.Region.Vertices);
                    var building = footprint.Offset(-parameter.Gap) ? new Polygon(footprint.PointsFirstLoop) : null;
                    Leaves.Add(new Node { Region = new Polygon(leaf.Region.Vertices), RootRegion = region, Building = new[] { building } });
                }
            BuildingBlocks = Leaves.Select(n => n.Building[0]).Where(b => b != null).ToArray();
        }

        public List<Node> Leaves { get; }
        public List<Polygon> Regions { get; }
        public Polygon[] BuildingBlocks { get; }

        public Vector2d[][] ToPolygons() => Leaves.Select(n => n.Region.Vertices).ToArray();
    }
}
