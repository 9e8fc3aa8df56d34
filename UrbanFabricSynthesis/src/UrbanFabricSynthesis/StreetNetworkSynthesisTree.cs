/*
 * Grows a street network inside a boundary as a Grasshopper component and outputs its edges as
 * flat Rhino lines. SolveInstance calls GrowStreetNetwork, which first calls Initialize and then
 * builds a ChromosomeNetworkMulti from the results. Initialize sets the shared ControlParameters
 * settings and fills the _border, _outerBorder and _seed fields. It also returns the seed graph
 * and an optional grid of terrain points through out parameters. All of this must be in place
 * before the network is constructed. Input indices in Initialize follow the order of the input
 * entries in the XML metadata.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using SharedResources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using ZalmeVan.Evaluation;
using OptimizationGH;
using QuickGraph;

namespace UrbanFabricSynthesis
{
    public class StreetNetworkSynthesisTree : GH_Component
    {
        /// <summary>
        /// Component metadata from XML that supplies names, descriptions and parameter labels; the
        /// Register methods load their own copy so they do not depend on the constructor having set
        /// this field.
        /// </summary>
        public XElement meta;
        /// <summary>
        /// Growth boundary: a fallback rectangle unless input 0 converts to a polyline.
        /// </summary>
        ZalmeVan.Geometry.Poly2D _border;
        /// <summary>
        /// Stays null unless input 8 is a PolylineCurve.
        /// </summary>
        ZalmeVan.Geometry.Poly2D _outerBorder;
        /// <summary>
        /// Read from input 10 after being reset to -1, then passed on to ChromosomeNetworkMulti.
        /// </summary>
        int _seed;
        public StreetNetworkSynthesisTree()
            : base("", "", "",  "", "")
        {
            // Hooks SharedUtils.resolve into assembly resolution so dependent assemblies can be
            // located when the default loader fails.
            AppDomain.CurrentDomain.AssemblyResolve += SharedUtils.resolve;
            // The base constructor receives empty strings, and the real labels are filled in from
            // this metadata entry.
            meta = SharedUtils.getXML("UrbanSynthesis", "StreetNetworkSynthesisT");
            Name = meta.Element("name").Value;
            NickName = meta.Element("nickname").Value;
            Description = meta.Element("description").Value;
            Category = meta.Element("category").Value;
            SubCategory = meta.Element("subCategory").Value;
        }
        protected override System.Drawing.Bitmap Icon
        {
            get { return SharedResources.Properties.Resources.StreetNetworkSynthesis; }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("{39b8cb32-fd1a-44c5-9c1a-53b6183fd025}"); }
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            meta = SharedUtils.getXML("UrbanSynthesis", "StreetNetworkSynthesisT");
            var paramNames = meta.Element("inputs").Elements("input").ToList();

            // Each input's index must match both paramNames[i] and the index used in Initialize,
            // so reordering one side without the other makes inputs be read as the wrong setting.
            pManager.AddCurveParameter(
                 name: paramNames[0].Attribute("name").Value,
                 nickname: paramNames[0].Attribute("nickname").Value,
                 description: paramNames[0].Attribute("description").Value,
                 access: GH_ParamAccess.item);
            // Every input is optional, and Initialize supplies a fallback for each one that is
            // missing.
            pManager[0].Optional = true;

            pManager.AddCurveParameter(
                 name: paramNames[1].Attribute("name").Value,
                 nickname: paramNames[1].Attribute("nickname").Value,
                 description: paramNames[1].Attribute("description").Value,
                 access: GH_ParamAccess.list);
            pManager[1].Optional = true;

            // The defaults for inputs 2 to 6 (30, 100, 20, 10, 4) equal the values Initialize
            // presets on ControlParameters before reading them.
            pManager.AddIntegerParameter(
                name: paramNames[2].Attribute("name").Value,
                nickname: paramNames[2].Attribute("nickname").Value,
                description: paramNames[2].Attribute("description").Value,
                access: GH_ParamAccess.item, defaultValue: 30);
            pManager[2].Optional = true;

            pManager.AddIntegerParameter(
                name: paramNames[3].Attribute("name").Value,
                nickname: paramNames[3].Attribute("nickname").Value,
                description: paramNames[3].Attribute("description").Value,
                access: GH_ParamAccess.item, defaultValue: 100);
            pManager[3].Optional = true;

            pManager.AddIntegerParameter(
                name: paramNames[4].Attribute("name").Value,
                nickname: paramNames[4].Attribute("nickname").Value,
                description: paramNames[4].Attribute("description").Value,
                access: GH_ParamAccess.item, defaultValue: 20);
            pManager[4].Optional = true;

            pManager.AddIntegerParameter(
                name: paramNames[5].Attribute("name").Value,
                nickname: paramNames[5].Attribute("nickname").Value,
                description: paramNames[5].Attribute("description").Value,
                access: GH_ParamAccess.item, defaultValue: 10);
            pManager[5].Optional = true;

            pManager.AddIntegerParameter(
                name: paramNames[6].Attribute("name").Value,
                nickname: paramNames[6].Attribute("nickname").Value,
                description: paramNames[6].Attribute("description").Value,
                access: GH_ParamAccess.item, defaultValue: 4);
            pManager[6].Optional = true;

            // Initialize presets no TreeDepth, so this input is the only place it is assigned.
            pManager.AddIntegerParameter(
           name: paramNames[7].Attribute("name").Value,
           nickname: paramNames[7].Attribute("nickname").Value,
           description: paramNames[7].Attribute("description").Value,
           access: GH_ParamAccess.item, defaultValue: 7);
            pManager[7].Optional = true;

            // Outer border, which is used only when the supplied curve is exactly a PolylineCurve.
            pManager.AddCurveParameter(
                 name: paramNames[8].Attribute("name").Value,
                 nickname: paramNames[8].Attribute("nickname").Value,
                 description: paramNames[8].Attribute("description").Value,
                 access: GH_ParamAccess.item);
            pManager[8].Optional = true;

            // Cast to float and stored as ProbabToAddArms.
            pManager.AddNumberParameter(
                name: paramNames[9].Attribute("name").Value,
                nickname: paramNames[9].Attribute("nickname").Value,
                description: paramNames[9].Attribute("description").Value,
                access: GH_ParamAccess.item, defaultValue: 1.0);
            pManager[9].Optional = true;

            // Seed for ChromosomeNetworkMulti; -1 is also the value used when nothing is read.
            pManager.AddIntegerParameter(
                name: paramNames[10].Attribute("name").Value,
                nickname: paramNames[10].Attribute("nickname").Value,
                description: paramNames[10].Attribute("description").Value,
                access: GH_ParamAccess.item, defaultValue: -1);
            pManager[10].Optional = true;

            // Tree access: each branch is treated as one row of a point grid.
            pManager.AddPointParameter(
                name: paramNames[11].Attribute("name").Value,
                nickname: paramNames[11].Attribute("nickname").Value,
                description: paramNames[11].Attribute("description").Value,
                access: GH_ParamAccess.tree);
            pManager[11].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            meta = SharedUtils.getXML("UrbanSynthesis", "StreetNetworkSynthesisT");
            var paramNames = meta.Element("outputs").Elements("output").ToList();
            // Single output carrying the list of network lines.
            pManager.Register_GeometryParam(
                name: paramNames[0].Attribute("name").Value,
                nickname: paramNames[0].Attribute("nickname").Value,
                description: paramNames[0].Attribute("description").Value);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GrowStreetNetwork(DA);
        }

        private void GrowStreetNetwork(IGH_DataAccess DA)
        {
            // Vertices are Vector2d values, so curve endpoints with exactly equal coordinates
            // become the same vertex and connect in the graph.
            UndirectedGraph<OpenTK.Vector2d, UndirectedEdge<OpenTK.Vector2d>> _initailNet = null;
            OpenTK.Vector3d[,] _topoPoints = null;
            Initialize(DA, out _initailNet, out _topoPoints);
            // _topoPoints is null when no usable grid was read.
            var network = new ChromosomeNetworkMulti(ControlParameters.TreeDepth, _initailNet, _border, 2, _outerBorder, _seed, _topoPoints);
            List<ZalmeVan.Geometry.Line2D> lineList = GraphTools.ToListLine2D(network.CreateStreetNetwork());
            List<Line> lines = new List<Line>();

            // Lifts each 2D segment into a Rhino Line at z = 0.
            foreach (var line in lineList)
            {
                Line l = new Line(line.Start.X, line.Start.Y, 0, line.End.X, line.End.Y, 0);
                lines.Add(l);
            }

            DA.SetDataList(0, lines);
        }

        private void Initialize(IGH_DataAccess DA, out UndirectedGraph<OpenTK.Vector2d, UndirectedEdge<OpenTK.Vector2d>> _initailNet, out OpenTK.Vector3d[,] _topoPoints)
        {
            // Remains null unless a terrain grid is built at the end of this method.
            _topoPoints = null;
            // ControlParameters is shared state, so the presets are reapplied on every solve
            // before inputs override them, and values from an earlier solve do not leak through.
            ControlParameters.MinLength = 30;
            ControlParameters.LengthRange = 100;
            ControlParameters.MinDistance = 20;
            ControlParameters.AngleRange = 10;
            ControlParameters.MaxChilds = 4;
            ControlParameters.ProbabToAddArms = 1;

            // Fallback border used when input 0 is missing or is not a polyline.
            float x = 10;
            float height = 800;
            float width = 1000;
            _border = new ZalmeVan.Geometry.Rect2D(x, height, width, height).ToPoly2D();
            _outerBorder = null;

            Curve border = null;
            if (DA.GetData(0, ref border))
            {
                Polyline p;
                if (border.TryGetPolyline(out p))
                {
                    PolylineCurve curve = new PolylineCurve(p);

                    List<OpenTK.Vector2d> placeHolder = new List<OpenTK.Vector2d>();
                    // The last point is skipped because a closed polyline repeats its first point;
                    // for example, a closed square with 5 points gives 4 Poly2D vertices.
                    for (int i = 0; i < curve.PointCount - 1; i++)
                    {
                        Point3d point = curve.Point(i);
                        placeHolder.Add(new OpenTK.Vector2d(point.X, point.Y));
                    }

                    // The rectangle is replaced only when the conversion succeeded.
                    _border = null;
                    _border = new ZalmeVan.Geometry.Poly2D(placeHolder.ToArray());
                }
            }

            _initailNet = new UndirectedGraph<OpenTK.Vector2d, UndirectedEdge<OpenTK.Vector2d>>();
            List<Curve> initialCurve = new List<Curve>();

            UndirectedEdge<OpenTK.Vector2d> edge;
            // A seed curve with n polyline points adds n-1 edges; a curve that is not a polyline
            // leaves pts empty and adds nothing.
            if (DA.GetDataList(1, initialCurve))
            {
                foreach (var c in initialCurve)
                {
                    if (c != null)
                    {
                        Polyline polyline = null;
                        List<OpenTK.Vector2d> pts = new List<OpenTK.Vector2d>();
                        if (c.TryGetPolyline(out polyline))
                        {
                            for (int i = 0; i < polyline.Count; i++)
                            {
                                Point3d point3d = polyline[i];
                                pts.Add(new OpenTK.Vector2d(point3d.X, point3d.Y));
                            }
                        }

                        for (int i = 0; i < pts.Count - 1; i++)
                        {
                            edge = new UndirectedEdge<OpenTK.Vector2d>(pts[i], pts[i + 1]);
                            // Adds any missing endpoints first, so curves that share an endpoint
                            // join into one connected graph.
                            _initailNet.AddVerticesAndEdge(edge);
                        }
                    }
                }
            }
            else
            {
                // With no seed curves, one horizontal edge 50 units long, from (-20, +20) to (+30,
                // +20) relative to the border centroid, starts the growth.
                OpenTK.Vector2d center = ZalmeVan.Geometry.GeoAlgorithms2D.Centroid(_border.PointsFirstLoop.ToList());
                OpenTK.Vector2d[] pts = new OpenTK.Vector2d[2];
                pts[0] = new OpenTK.Vector2d(-20 + center.X, 20 + center.Y);
                pts[1] = new OpenTK.Vector2d(30 + center.X, 20 + center.Y);
                edge = new UndirectedEdge<OpenTK.Vector2d>(pts[0], pts[1]);
                _initailNet.AddVerticesAndEdge(edge);
            }

            // Each GetData below overwrites a preset only when a value is actually read.
            int minLength = 0;
            if (DA.GetData(2, ref minLength))
            {
                ControlParameters.MinLength = minLength;
            }

            int lengthRange = 0;
            if (DA.GetData(3, ref lengthRange))
            {
                ControlParameters.LengthRange = lengthRange;
            }

            int minD = 0;
            if (DA.GetData(4, ref minD))
            {
                ControlParameters.MinDistance = minD;
            }

            int angleRange = 0;
            if (DA.GetData(5, ref angleRange))
            {
                ControlParameters.AngleRange = angleRange;
            }

            int maxChilds = 0;
            if (DA.GetData(6, ref maxChilds))
            {
                ControlParameters.MaxChilds = maxChilds;
            }

            int treeDepth = 0;
            if (DA.GetData(7, ref treeDepth))
            {
                ControlParameters.TreeDepth = treeDepth;
            }

            Curve outerBorder = null;
            if (DA.GetData(8, ref outerBorder))
            {
                // This is an exact type check, so other curve types, even polyline-shaped ones,
                // leave _outerBorder null, unlike input 0 which uses TryGetPolyline.
                if (outerBorder.GetType() == typeof(PolylineCurve))
                {
                    PolylineCurve curve = (PolylineCurve)outerBorder;

                    List<OpenTK.Vector2d> placeHolder = new List<OpenTK.Vector2d>();
                    for (int i = 0; i < curve.PointCount - 1; i++)
                    {
                        Point3d point = curve.Point(i);
                        placeHolder.Add(new OpenTK.Vector2d(point.X, point.Y));
                    }
                    _outerBorder = new ZalmeVan.Geometry.Poly2D(placeHolder.ToArray());
                }
            }

            double probA = 1.0;
            if (DA.GetData(9, ref probA))
            {
                ControlParameters.ProbabToAddArms = (float)probA;
            }
            // Reset first so a missing input does not keep the value from a previous solve.
            _seed = -1;
            DA.GetData(10, ref _seed);

            GH_Structure<GH_Point> topoTree = new GH_Structure<GH_Point>();
            // The grid is read only when a border curve was supplied, because points are filtered
            // by whether they lie inside that curve.
            if (DA.GetDataTree(11, out topoTree) && border != null)
            {
                if (topoTree.Count() > 0)
                {
                    List<List<OpenTK.Vector3d>> vectors = new List<List<OpenTK.Vector3d>>();
                    int rows = topoTree.Branches.Count();
                    int cols = topoTree.Branches[0].Count;
                    // The column count comes from the first branch, and the last branch and the
                    // last item of each branch are never examined; for example, 10 branches of 10
                    // points give at most 9 rows of 9 points.
                    for (int i = 0; i < rows - 1; i++)
                    {
                        List<OpenTK.Vector3d> vector = new List<OpenTK.Vector3d>();
                        var branch = topoTree.Branches[i];
                        for (int j = 0; j < cols - 1; j++)
                        {
                            var item = branch[j];
                            Point3d pt = new Point3d(item.Value.X, item.Value.Y, item.Value.Z);
                            // Only points strictly inside the border are kept; points on the
                            // boundary or outside are dropped, and rows left empty are skipped
                            // below.
                            if (PointContainment.Inside == border.Contains(pt))
                            {
                                vector.Add(new OpenTK.Vector3d(item.Value.X, item.Value.Y, item.Value.Z));
                            }
                        }
                        if (vector.Count > 0)
                        {
                            vectors.Add(vector);
                        }
                    }
                    if (vectors.Count == 0)
                    {
                        // This leaves only Initialize, with every other setting already applied,
                        // so the network still grows but with _topoPoints null.
                        return;
                    }
                    // One more row and column are trimmed here; for example, 9 kept rows whose
                    // shortest holds 7 points give a grid of 6 columns by 8 rows.
                    rows = vectors.Count - 1;
                    cols = vectors.Min(v => v.Count) - 1;
                    // The grid is indexed [column, row] and is sized from the shortest kept row,
                    // so every kept row has at least that many points.
                    _topoPoints = new OpenTK.Vector3d[cols, rows];
                    for (int j = 0; j < rows; j++)
                    {
                        for (int i = 0; i < cols; i++)
                        {
                            // Row j of the kept points becomes column j of the grid, and i stays
                            // below the shortest row's count minus one, so it is always in range.
                            _topoPoints[i, j] = vectors[j][i];
                        }
                    }

                    // A shortest kept row of a single point gives zero columns, and the empty grid
                    // is turned back into null.
                    if (_topoPoints.GetLength(0) == 0)
                    {
                        _topoPoints = null;
                    }
                }
            }
        }
    }
}
