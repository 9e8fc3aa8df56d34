/*
 * Builds extruded building solids inside a parcel from a list of numeric parameters. The main
 * constructor reads type, relative position, width, depth and height from parameter indices 0 to
 * 4, and clamps the height to the min/max values. GetBreps chooses a footprint generator by type:
 * 0 is default, 1 is row and 2 is block. It then closes and orients each footprint, replaces it
 * with the parcel outline when a vertex lies off the street and outside the parcel, and extrudes
 * it by the height. Each generator goes through GetCappedFootprint, which offsets the street
 * inward by the depth, trims the result at the parcel and closes the loop in GetClosedCurve.
 * IsInside, a ray-cast test, chooses inward directions and rejects geometry that leaves the
 * parcel.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System.Linq;
using Grasshopper.Kernel.Geometry;
using Rhino;

namespace OptimizationGH.Gens
{
    class Building
    {
        public double Tol { get; set; }
        public GH_Curve BlockCrv { get; set; }
        /// <summary>
        /// Polyline form of BlockCrv, set by TryGetPolyline in the main constructor.
        /// </summary>
        public Polyline Block { get; set; }
        public GH_Curve ParcelCrv { get; set; }
        /// <summary>
        /// Polyline form of ParcelCrv, and the polygon passed to every IsInside test in this class.
        /// </summary>
        public Polyline Parcel { get; set; }
        /// <summary>
        /// Several methods pick this polyline's longest segment to define the building front and
        /// the inward direction.
        /// </summary>
        public Polyline StreetSegment { get; set; }
        /// <summary>
        /// Its length times DepthRel gives the raw depth, and its direction gives the shift for a
        /// second row.
        /// </summary>
        public Line LongestSegment { get; set; }
        public List<Line> AdjacentSegments { get; set; }
        /// <summary>
        /// Expected to hold at least five entries: 0 type, 1 position, 2 width, 3 depth and 4
        /// height.
        /// </summary>
        public List<GH_Number> BuildingParams { get; set; }
        public GH_Number MinDepth { get; set; }
        public GH_Number MaxDepth { get; set; }
        public GH_Number MinWidth { get; set; }
        public GH_Number MaxWidth { get; set; }
        public GH_Number MinHeight { get; set; }
        public GH_Number MaxHeight { get; set; }
        public GH_Number Type { get; set; }
        public Point3d Position { get; set; }
        /// <summary>
        /// Shared state written only by OffsetCurve for closed input: it is the first vertex of the
        /// rebuilt polyline and is added again to close it.
        /// </summary>
        public Point3d pStart;
        public GH_Number PositionRel { get; set; }
        public GH_Number WidthRel { get; set; }
        public GH_Number DepthRel { get; set; }
        public GH_Number Height { get; set; }





        //Constructors
        public Building()
        {
        }

        /// <summary>
        /// Duplicates every parameter, so Type, PositionRel, WidthRel, DepthRel and an in-range
        /// Height refer to this building's own clones and not to the caller's numbers. The
        /// adjacency list is copied, but the curves and bounds are stored as given.
        /// </summary>
        public Building(GH_Curve blockCrv, GH_Curve parcelCrv, Polyline streetSegment, List<Line> adjacents, Line longestSeg, List<GH_Number> buildingParams, GH_Number minWidth, GH_Number maxWidth, GH_Number minDepth, GH_Number maxDepth, GH_Number minHeight, GH_Number maxHeight)
        {
            BlockCrv = blockCrv;
            ParcelCrv = parcelCrv;
            StreetSegment = streetSegment;
            LongestSegment = longestSeg;
            AdjacentSegments = new List<Line>(adjacents);
            List<GH_Number> buildingParams_ = new List<GH_Number>();
            foreach (var number in buildingParams)
            {
                GH_Number numberClone = number.DuplicateNumber();

                buildingParams_.Add(numberClone);
            }

            BuildingParams = buildingParams_;
            MinDepth = minDepth;
            MaxDepth = maxDepth;
            MinWidth = minWidth;
            MaxWidth = maxWidth;
            MinHeight = minHeight;
            MaxHeight = maxHeight;
            Type = BuildingParams[0];
            // Polyline parameters count segments, so a value of 0.5 gives the midpoint of the
            // first street segment, not of the whole street.
            Position = streetSegment.PointAt(BuildingParams[1].Value);
            PositionRel = BuildingParams[1];
            WidthRel = BuildingParams[2];
            DepthRel = BuildingParams[3];


            // Example with MinHeight 3 and MaxHeight 30: a value of 45 makes Height the MaxHeight
            // object itself, 2 makes it MinHeight, and 12 keeps the cloned parameter.
            if (buildingParams[4].Value >= MinHeight.Value && buildingParams[4].Value <= MaxHeight.Value)
            {
                Height = BuildingParams[4];
            } else if(buildingParams[4].Value < MinHeight.Value)
            {
                Height = MinHeight;
            } else if(buildingParams[4].Value > MaxHeight.Value)
            {
                Height = MaxHeight;
            }

            // The TryGetPolyline result is ignored, so Parcel and Block hold whatever polyline the
            // call writes out.
            parcelCrv.Value.TryGetPolyline(out Polyline par);
            Parcel = par;

            blockCrv.Value.TryGetPolyline(out Polyline crv);
            Block = crv;
        }

        /// <summary>
        /// Copy constructor for Building.
        /// </summary>
        /// <param name="myBuilding">Building object to copy from.</param>
        public Building(Building myBuilding)
        {
            BlockCrv = myBuilding.BlockCrv;
            Block = myBuilding.Block;
            ParcelCrv = myBuilding.ParcelCrv;
            Parcel = myBuilding.Parcel;
            StreetSegment = myBuilding.StreetSegment;
            LongestSegment = myBuilding.LongestSegment;
            AdjacentSegments = myBuilding.AdjacentSegments;
            // Parameters are deep-copied and rebound, but the outline curves and segment list
            // are shared with the source building.
            BuildingParams = new List<GH_Number>();
            foreach (var number in myBuilding.BuildingParams)
            {
                GH_Number numberClone = number.DuplicateNumber();

                BuildingParams.Add(numberClone);
            }
            MinDepth = myBuilding.MinDepth;
            MaxDepth = myBuilding.MaxDepth;
            MinWidth = myBuilding.MinWidth;
            MaxWidth = myBuilding.MaxWidth;
            MinHeight = myBuilding.MinHeight;
            MaxHeight = myBuilding.MaxHeight;
            Type = BuildingParams[0];
            Position = myBuilding.Position;
            PositionRel = BuildingParams[1];
            WidthRel = BuildingParams[2];
            DepthRel = BuildingParams[3];
            // When the source height was its own parameter, the copy points at the matching clone.
            // A clamped height stays shared with the source's Min/MaxHeight object.
            Height = ReferenceEquals(myBuilding.Height, myBuilding.BuildingParams[4]) ? BuildingParams[4] : myBuilding.Height;

        }

        /// <summary>
        /// Creates rhino Breps of the lower and upper part of the building.
        /// </summary>
        /// <returns></returns>
        public List<GeometryBase> GetBreps()
        {
            // The type is compared by exact equality, so any value other than 0, 1 or 2 leaves the
            // footprint list empty and an empty list is returned.
            double buildingType = Type.Value;

            List<GeometryBase> m_breps = new List<GeometryBase>();

            List<Curve> footprintCrvs = new List<Curve>();
            if (buildingType == 0.0)
            {
                footprintCrvs = GenerateDefaultFootprint();
            }
            else if (buildingType == 1.0)
            {
                footprintCrvs = GenerateRowFootprint();
            }
            else if (buildingType == 2.0)
            {
                footprintCrvs = GenerateBlockFootprint();
            }

            // Null entries are skipped because GetClosedCurve can return a five-slot array with
            // only its first slot filled.
            for (int o = 0; o < footprintCrvs.Count; o++)
            {
                if (footprintCrvs[o] != null)
                {
                    // An invalid curve is rebuilt as a degree-1 curve with one control point per
                    // vertex of its polyline.
                    if (!footprintCrvs[o].IsValid)
                    {
                        footprintCrvs[o].TryGetPolyline(out Polyline pLine);

                        int nDivisions = pLine.ToList().Count;
                        Curve joinRebuild = footprintCrvs[o].Rebuild(nDivisions, 1, false);

                        footprintCrvs[o] = joinRebuild;
                    }

                    // An open footprint is closed by joining a straight segment from its end back
                    // to its start.
                    if (!footprintCrvs[o].IsClosed)
                    {
                        Curve startEnd = new Line(footprintCrvs[o].PointAtStart, footprintCrvs[o].PointAtEnd).ToNurbsCurve();
                        Curve[] joinToCrvs = Curve.JoinCurves(new Curve[] { footprintCrvs[o], startEnd });

                        footprintCrvs[o] = joinToCrvs[0];
                    }

                    // Every footprint gets the same counter-clockwise winding in WorldXY before it
                    // is extruded.
                    if (footprintCrvs[o].ClosedCurveOrientation(Plane.WorldXY) != CurveOrientation.CounterClockwise)
                    {
                        footprintCrvs[o].Reverse();
                    }

                    //Check if intersection in planar
                    footprintCrvs[o].TryGetPolyline(out Polyline polyline);

                    // A vertex that lies more than 0.001 from the street and outside the parcel
                    // replaces the whole footprint with the parcel curve. The loop keeps scanning
                    // the points of the old polyline.
                    for (int p = 0; p < polyline.Count; p++)
                    {
                        Point3d ptCh = polyline.ElementAt(p);
                        if (!StreetSegment.ToNurbsCurve().ClosestPoint(ptCh, out double tCh, 0.001))
                        {
                            if (!IsInside(ptCh, Parcel))
                            {
                                footprintCrvs[o] = ParcelCrv.Value;
                            }
                        }
                    }

                    //Extrude footprint upwards
                    Extrusion crvExtrusion = Extrusion.Create(footprintCrvs[o], Math.Abs(Height.Value), true);
                    // The extrusion uses the absolute height, so a negative Height still gives a
                    // positive thickness. A null extrusion or brep aborts the whole call with an
                    // exception.
                    if (crvExtrusion == null)
                    {
                        throw new ArgumentException("In Building.cs: Extrusion is null.");
                    }
                    else
                    {
                        /*******************************************************************/
                        //Create brep boxes with rebuilded Extrusion sides

                        Brep footprintBrep = crvExtrusion.ToBrep(true);
                        if (footprintBrep == null)
                        {
                            throw new ArgumentException("In Building.cs: Brep is null.");
                        }
                        else
                        {
                            m_breps.Add(footprintBrep);
                        }
                    }
                }
            }

            //Boolean difference (This works good with anything, even openning all kind of intersections)
            if (m_breps.Count == 2)
            {
                // Only a pair of solids is differenced: the row type with its second row, or a
                // clip that produced two pieces.
                GeometryBase g1 = m_breps[0];
                GeometryBase g2 = m_breps[1];

                // The difference is tried only when the two surfaces actually cross. When it
                // returns null, both original solids are kept.
                Intersection.BrepBrep(Brep.TryConvertBrep(g1), Brep.TryConvertBrep(g2), 0.01, out Curve[] events, out Point3d[] pts);

                if (events.Any())
                {
                    Brep[] breps = Brep.CreateBooleanDifference(
                        Brep.TryConvertBrep(g1),
                        Brep.TryConvertBrep(g2),
                        0.1);

                    if (breps != null)
                    {
                        m_breps.Clear();

                        for (int i = 0; i < breps.Length; i++)
                        {
                            m_breps.Add(breps[i]);
                        }
                    }
                }
            }

            return m_breps;
        }

        /// <summary>
        /// Generates a default building build type.
        /// </summary>
        /// <returns></returns>
        public List<Curve> GenerateDefaultFootprint()
        {
            List<Curve> crvs = new List<Curve>();
            

            //Street with the longest segment
            Line[] streetSegments = StreetSegment.GetSegments();
            // The comparison uses >=, so when two segments are equally long the later one wins.
            // The other methods use > and keep the earlier one.
            Line streetSegment = streetSegments[0];
            foreach (var segment in streetSegments)
            {
                if (segment.Length >= streetSegment.Length)
                {
                    streetSegment = segment;
                }
            }
            NurbsCurve nurbsL = new NurbsCurve(streetSegment.ToNurbsCurve());
            // Resetting the domain to [0,1] makes PositionRel and the width fractions of this one
            // segment.
            nurbsL.Domain = new Interval(0.0, 1.0);

            //Check segment
            double crv1ParamLen = streetSegment.Length * WidthRel.Value;
            // Example: a 40-unit segment with WidthRel 0.5 gives 20. With MaxWidth 15 this becomes
            // 15, which is 0.375 of the segment. MinWidth is checked last, so it wins if it
            // exceeds MaxWidth.
            double crv1ParamLenRel = crv1ParamLen / streetSegment.Length;
            
            //Checker for max width
            if (crv1ParamLen > MaxWidth.Value)
            {
                crv1ParamLen = MaxWidth.Value;
                crv1ParamLenRel = crv1ParamLen / streetSegment.Length;
            }
            //Checker for min width
            if (crv1ParamLen < MinWidth.Value)
            {
                crv1ParamLen = MinWidth.Value;
                crv1ParamLenRel = crv1ParamLen / streetSegment.Length;
            }

            // The piece is centred on PositionRel. With PositionRel 0.1 and width 0.375, the start
            // is -0.0875, clamped to 0.001, and the end is 0.2875. Clamping shortens the piece
            // near the ends rather than shifting it.
            double stpRelA = PositionRel.Value - (crv1ParamLenRel / 2); 

            //To check if position is Ok.
            if (stpRelA < 0)
            {
                stpRelA = 0.001;
            }

            double stpRelB = PositionRel.Value + (crv1ParamLenRel / 2);

            //To check if position is Ok.
            if (stpRelB > 1)
            {
                stpRelB = 0.999;
            }

            Curve crv = nurbsL.Trim(stpRelA, stpRelB);

            double settingDepth2;
            //Check longestSegment
            double settingDepth = LongestSegment.Length * DepthRel.Value;
            if (settingDepth > MaxDepth.Value)
            {
                settingDepth = MaxDepth.Value;
            }

            if (settingDepth < MinDepth.Value)
            {
                settingDepth = MinDepth.Value;
            }

            settingDepth2 = settingDepth;
            // The trimmed front piece, not the whole street, is the curve offset into the parcel.
            Curve[] R = GetCappedFootprint(crv, settingDepth2);
            crvs.AddRange(R);
            

            return crvs;
        }

        /// <summary>
        /// Generates a building of row build type.
        /// </summary>
        /// <returns></returns>
        public List<Curve> GenerateRowFootprint()
        {
            List<Curve> CrvsA = new List<Curve>();
            //Check longestSegment
            double crv1ParamDist = LongestSegment.Length * DepthRel.Value;
            if (crv1ParamDist > MaxDepth.Value)
            {
                crv1ParamDist = MaxDepth.Value;
            }
            if (crv1ParamDist < MinDepth.Value)
            {
                crv1ParamDist = MinDepth.Value;
            }

            //Street with the longest segment
            Line[] streetSegments = StreetSegment.GetSegments();
            Line streetSegment = streetSegments[0];
            foreach (var segment in streetSegments)
            {
                if (segment.Length > streetSegment.Length)
                {
                    streetSegment = segment;
                }
            }
            // The row front is the whole longest street segment. Width and position are not
            // applied.
            Curve nurbsL = new NurbsCurve(streetSegment.ToNurbsCurve());

            Curve[] polyUFA = GetCappedFootprint(nurbsL, crv1ParamDist);
            CrvsA.AddRange(polyUFA);

            // The second row is built from the first closed footprint. It is added only when it
            // stays inside the parcel and does not touch the first one.
            Curve crvChecked = GetSecondRow(polyUFA[0], crv1ParamDist);
            if (crvChecked != null)
            {
                CrvsA.Add(crvChecked);    
            }

            return CrvsA;
        }

        /// <summary>
        /// Generates a building of block build type.
        /// </summary>
        /// <returns></returns>
        public List<Curve> GenerateBlockFootprint()
        {
            List<Curve> CrvsA = new List<Curve>();
            //Check longestSegment
            double crv1ParamDist = LongestSegment.Length * DepthRel.Value;
            if (crv1ParamDist > MaxDepth.Value)
            {
                crv1ParamDist = MaxDepth.Value;
            }
            if (crv1ParamDist < MinDepth.Value)
            {
                crv1ParamDist = MinDepth.Value;
            }

            //Street with the longest segment
            Curve streetCrv = new NurbsCurve(StreetSegment.ToNurbsCurve());

            Curve[] polyUFA = GetCappedFootprint(streetCrv, crv1ParamDist);
            CrvsA.AddRange(polyUFA);

            return CrvsA;
        }

        /// <summary>
        /// Checks if point is inside of eother polygon or given crv-parcel.
        /// </summary>
        /// <param myPoint="Point3d"></param>
        /// <param myCrv="PolylineCurve"></param>
        /// <returns></returns>
        public static bool IsInside(Point3d _pt, Polyline _crv)
        {
            //ray-casting algorithm
            bool inside = false;
            Point3d p1; Point3d p2;
            for (int i = 0; i < _crv.SegmentCount; i++)
            {
                p1 = _crv.SegmentAt(i).From;
                p2 = _crv.SegmentAt(i).To;
                // Only X and Y are used. An edge counts when the point's Y lies between its end Y
                // values, with the lower bound exclusive and the upper bound inclusive.
                if (p1.Y < _pt.Y && p2.Y >= _pt.Y || p2.Y < _pt.Y && p1.Y >= _pt.Y)
                {
                    // Edges lying wholly to the right of the point can't cross the leftward ray.
                    if (p1.X > _pt.X && p2.X > _pt.X)
                        continue;
                    // Example with the square 0..10 and point (5,5): the left edge crosses at x=0,
                    // which is less than 5, and toggles to inside. The right edge at x=10 is
                    // skipped. The result is true.
                    inside ^= (p2.X + (_pt.Y - p2.Y) * (p1.X - p2.X) / (p1.Y - p2.Y) < _pt.X);
                }

            }

            //Check segments too
            if (!inside)
            {
                // Points on a border count as inside: when ray casting says outside, any segment
                // within 1e-10 of the point gives true.
                double minDistance = 1e10;
                for (int i = 0; i < _crv.SegmentCount; i++)
                {
                    Point3d myP = _crv.SegmentAt(i).ClosestPoint(_pt, true);
                    minDistance = Math.Min(minDistance, myP.DistanceTo(_pt));
                }
                if (minDistance < 1e-10)
                {
                    return true;
                }
            }

            if (inside)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the main principal parcel footprint.
        /// </summary>
        /// <returns></returns>
        public Curve[] GetCappedFootprint(Curve streetCrv, double depth)
        {
            var tol = 0.001;
            // The caller's curve has its domain reset in place.
            streetCrv.Domain = new Interval(0.0, 1.0);

            // The inward direction always comes from the longest street segment, even when a
            // trimmed piece or the whole street is the curve being offset.
            Line[] streetSegments = StreetSegment.GetSegments();
            Line streetSegment = streetSegments[0];
            foreach (var segment in streetSegments)
            {
                if (segment.Length > streetSegment.Length)
                {
                    streetSegment = segment;
                }
            }

            Curve nurbsCrv = new NurbsCurve(streetSegment.ToNurbsCurve());

            /*****************************************/
            //Get inside point at each Long Crv
            Vector3d tan = new Vector3d(nurbsCrv.TangentAtStart);
            // Rotating the start tangent by 1.5708 rad about Z gives a normal to the segment. A
            // probe 0.05 along it from the point at parameter 0.5 decides whether to flip it
            // toward the parcel.
            tan.Rotate(1.5708, new Vector3d(0, 0, 1));

            if (!IsInside(new Point3d(nurbsCrv.PointAt(0.5) + (tan * 0.05)), Parcel))
            {
                tan.Reverse();
            }

            // A point one unit along the inward normal. It serves only as the side hint for
            // Offset.
            Point3d inP = new Point3d(nurbsCrv.PointAt(0.5) + tan);
            /*****************************************/
            Curve[] offsetUpperSet = streetCrv.Offset(inP, new Vector3d(0, 0, 1), depth, tol, CurveOffsetCornerStyle.Sharp);
            Polyline poly = null;
            Curve offUpperCrv = null;

            // When the library offset fails, OffsetCurve rebuilds the offset in the plane of the
            // curve's first vertices.
            if (offsetUpperSet == null)
            {
                offUpperCrv = OffsetCurve(streetCrv, depth, tol);
                offUpperCrv.TryGetPolyline(out poly);
            } else if (offsetUpperSet != null)
            {
                offsetUpperSet[0].TryGetPolyline(out poly);
                offUpperCrv = offsetUpperSet[0];
            }

            // When the offset's vertex count differs from the street's, only the longest segment
            // is offset, with no corner style.
            if (StreetSegment.ToList().Count != poly.ToList().Count)
            {
                Line[] streetSegments2 = StreetSegment.GetSegments();
                Line streetSegment2 = streetSegments2[0];
                foreach (var segment in streetSegments2)
                {
                    if (segment.Length > streetSegment2.Length)
                    {
                        streetSegment2 = segment;
                    }
                }

                offUpperCrv = streetSegment2.ToNurbsCurve().Offset(inP, new Vector3d(0, 0, 1), depth, tol, CurveOffsetCornerStyle.None)[0];
            }

            offUpperCrv.Domain = new Interval(0.0, 1.0);

            //Intersection with the block crv
            CurveIntersections events = Intersection.CurveCurve(offUpperCrv, ParcelCrv.Value, tol, 0.0);

            // Crossings with the parcel curve, found at tolerance 0.001, cut the inward offset
            // down to its part within the parcel.
            Curve trimCrv = TrimCurveAtIntersection(offUpperCrv, events);

            /*******/

            tan.Reverse();

            // The reversed normal now points back toward the street. Offsetting the trimmed curve
            // by the same depth gives the street-side edge at the trimmed width.
            trimCrv.Domain = new Interval(0.0, 1.0);
            Point3d inPLower = new Point3d(nurbsCrv.PointAt(0.5) + tan);
            Curve[] offsetLowerSet = trimCrv.Offset(inPLower, new Vector3d(0, 0, 1), depth, tol, CurveOffsetCornerStyle.Sharp);

            // If the back offset fails, the input street curve serves as the lower edge.
            if (offsetLowerSet == null)
            {
                offsetLowerSet = new Curve[] { streetCrv };
            }

            trimCrv.TryGetPolyline(out Polyline polyUpper);
            offsetLowerSet[0].TryGetPolyline(out Polyline polyLower);
            // The trimmed inner edge and the returned street-side edge become the two long sides
            // of the closed footprint.
            return GetClosedCurve(polyUpper, polyLower);
        }

        /// <summary>
        /// Gets the closed curve of the polyline and offset.
        /// </summary>
        /// <param name="pLine"></param>
        /// <returns></returns>
        public Curve[] GetClosedCurve(Polyline orgPoly, Polyline offPoly)
        {
            // Walks orgPoly forward and then offPoly backward. Upper A→B and lower A'→B' give A,
            // B, B', A', and a closing segment from A' to A is added when needed.
            Curve[] crvs = new Curve[5];
            List<Point3d> pts16 = new List<Point3d>();
            pts16.AddRange(orgPoly.ToList());
            List<Point3d> offPoly_ = new List<Point3d>(offPoly.ToList());
            offPoly_.Reverse();
            pts16.AddRange(offPoly_);

            Curve crv16 = new PolylineCurve(pts16);

            if (!crv16.IsClosed)
            {
                Curve startEnd = new Line(crv16.PointAtStart, crv16.PointAtEnd).ToNurbsCurve();
                Curve[] joinToCrvs = Curve.JoinCurves(new Curve[] { crv16, startEnd });
                
                if(joinToCrvs.Count() == 0)
                {
                    throw new ArgumentException("In GetClosedCurve(): Joining curves was unsuccessful.");
                }
                crv16 = joinToCrvs[0];
            }

            
            // Clips the loop to the parcel. If clipping fails or returns nothing, the unclipped
            // loop sits in slot 0 of a five-slot array whose other slots are null. Otherwise every
            // clipped piece is returned.
            Curve[] boolRes = Curve.CreateBooleanIntersection(
                            ParcelCrv.Value,
                            crv16);

            if (boolRes == null || boolRes.Length == 0)
            {
                crvs[0]= crv16;
            }
            else
            {
                crvs = boolRes;
            }

            /*******************************************************************/
            return crvs;
        }


        public Curve TrimCurveAtIntersection(Curve crv, CurveIntersections events)
        {
            // The caller's curve has its domain set to [0,1] in place, so intersection parameters
            // fall in that range.
            crv.Domain = new Interval(0.0, 1.0);
            Curve crvReturn = null;

            //No intersection
            if (events.Count == 0 && IsInside(crv.PointAt(0.5), Parcel))
            {
                // With no crossings, the curve is returned unchanged whether its midpoint lies
                // inside or outside the parcel.
                crvReturn = crv;
            }
            else if(events.Count == 0 && !IsInside(crv.PointAt(0.5), Parcel))
            {
                crvReturn = crv;
            }

            //One Intersection
            if (events.Count == 1)
            {
                // With one crossing, the curve is kept whole when the crossing is exactly at an
                // end. Otherwise it is split there and the last piece with its midpoint inside is
                // kept, or the whole curve if neither piece qualifies.
                double sp = events[0].ParameterA;

                if(sp == 0.0 || sp == 1.0)
                {
                    crvReturn = crv;
                } else
                {
                    var splits = crv.Split(sp);
                    if(splits == null)
                    {
                        crvReturn = crv;
                    } else
                    {
                        foreach (var spl in splits)
                        {
                            spl.Domain = new Interval(0.0, 1.0);
                            if (IsInside(spl.PointAt(0.5), Parcel))
                            {
                                crvReturn = spl;
                            }
                        }
                        if (crvReturn == null)
                        {
                            crvReturn = crv;
                        }
                    }
                }
            }
            //Two Intersections
            else if (events.Count == 2)
            {
                // With two crossings, the span between them is kept whenever Trim succeeds, and
                // the whole curve otherwise.
                Curve ted = crv.Trim(events[0].ParameterA, events[1].ParameterA);
                if (ted != null && ted.GetLength() < MinWidth.Value)
                {
                    crvReturn = crv;
                }

                if (ted != null)
                {
                    crvReturn = ted;
                }
                else if (ted == null)
                {
                    crvReturn = crv;
                }
            }
            //Three Intersections
            else if (events.Count == 3)
            {
                // With three crossings, the span from the first to the third is kept.
                Curve ted = crv.Trim(events[0].ParameterA, events[2].ParameterA);

                if (ted != null)
                {
                    crvReturn = ted;
                }
                else if (ted == null)
                {
                    crvReturn = crv;
                }
            }
            //Four Intersections
            else if (events.Count >= 4)
            {
                // With four or more crossings, the span from the first to the fourth is kept, and
                // later crossings are ignored.
                Curve ted = crv.Trim(events[0].ParameterA, events[3].ParameterA);

                if (ted != null)
                {
                    crvReturn = ted;
                }
                else if (ted == null)
                {
                    crvReturn = crv;
                }
            }

            return crvReturn;
        }

        /// <summary>
        /// Gets the second row of a building.
        /// </summary>
        /// <returns></returns>
        public Curve GetSecondRow(Curve fp, double depth)
        {
            // The row shift runs along the longest segment's unit direction, flipped by a probe
            // 0.05 from the street midpoint so that it points into the parcel.
            Vector3d move = LongestSegment.Direction;

            move.Unitize();

            Curve crv1 = fp.DuplicateCurve();

            Line[] streetSegments = StreetSegment.GetSegments();
            Line streetSegment = streetSegments[0];
            foreach (var segment in streetSegments)
            {
                if (segment.Length > streetSegment.Length)
                {
                    streetSegment = segment;
                }
            }

            Curve nLine = new NurbsCurve(streetSegment.ToNurbsCurve());
            nLine.Domain = new Interval(0.0, 1.0);

            if (!IsInside(new Point3d(nLine.PointAt(0.5) + (move * 0.05)), Parcel))
            {
                move.Reverse();
            }

            // The shift is depth + 2×height below a height of 10, and depth + height otherwise.
            // Depth 8 with height 6 gives 20, and depth 8 with height 12 also gives 20.
            if(Height.Value < 10.0)
            {
                move *= (depth + (Height.Value * 2));
            } else
            {
                move *= (depth + Height.Value);
            }

            Transform translate = Transform.Translation(move);

            crv1.Transform(translate);

            //Check if inside of parcel
            crv1.TryGetPolyline(out Polyline cLine);

            // Each vertex of the shifted copy must lie inside the parcel or on its border, or no
            // second row is returned.
            foreach(Point3d point in cLine.ToList())
            {
                if (!IsInside(point, Parcel))
                {
                    return null;
                }
            }

            //Check if intersects the principal footprint curve
            Curve myFP = fp;
            // A shifted copy that touches the first footprint within 0.001 is also rejected.
            CurveIntersections events = Intersection.CurveCurve(myFP, crv1, 0.001, 0.0);
            if (events.Count != 0)
            {
                return null;
            }

            return crv1;
        }


        public Curve OffsetCurve(Curve curve, double dis, double tol)
        {
            // Rebuilds the offset as a polyline and drops inner vertices where consecutive
            // segments are parallel or antiparallel, so collinear runs become single segments.
            Polyline polyline = new Polyline();

            bool closed = curve.IsClosed;
            curve.TryGetPolyline(out Polyline original);
            Polyline oriffs = null;

            List<Point3d> ptsl = new List<Point3d>();
            for (int i = 0; i < original.Count; i++)
            {
                Point3d pp = original.ElementAt(i);
                ptsl.Add(pp);
            }
            PolylineCurve polyCrv = new PolylineCurve(ptsl);
            // The offset plane passes through the first three vertices, or through the first
            // vertex with a Z normal when there are only two.
            Plane orpl = original.Count > 2
                ? new Plane(original.ElementAt(0), original.ElementAt(1), original.ElementAt(2))
                : new Plane(original.ElementAt(0), Vector3d.ZAxis);

            var crvs = polyCrv.Offset(orpl, dis, tol, CurveOffsetCornerStyle.Sharp);
            Curve ocurve = null;

            // When the offset fails, the unoffset polyline is used, so the result keeps the
            // input's position.
            if (crvs == null)
            {
                ocurve = polyCrv.ToNurbsCurve();
            }
            else
            {
                ocurve = crvs[0];
            }
            ocurve.TryGetPolyline(out oriffs);

            List<Line> segs = oriffs.GetSegments().ToList();

            for (int i = 0; i < segs.Count - 1; i++)
            {
                //from is the beginning of this segment
                Vector3d d = segs[i].Direction;
                d.Unitize();

                if (i == 0)
                {
                    if (closed)
                    {
                        Vector3d d1 = segs[segs.Count - 1].Direction;
                        d1.Unitize();

                        // For a closed input whose first and last segments are parallel, the loop
                        // starts at the last segment's start, so the merged corner is not kept.
                        if (d.IsParallelTo(d1, 0.001) != 0)
                            pStart = segs[segs.Count - 1].From;
                        else
                            pStart = segs[0].From;

                        polyline.Add(pStart);
                    }
                    else
                    {
                        polyline.Add(segs[0].From);
                    }
                }

                //next is the end of this next
                Vector3d d2 = segs[i + 1].Direction;
                d2.Unitize();

                //if they are parallel, do not write anything, will write the next time
                if (d.IsParallelTo(d2, 0.001) == 0)
                {
                    polyline.Add(segs[i].To);
                }
            }

            // A closed result repeats pStart to close. With a single segment the loop does not
            // run, so both of its ends are added here.
            if (closed)
            {
                polyline.Add(pStart);
            }
            else
            {
                if (segs.Count == 1)
                {
                    polyline.Add(segs[0].From);
                }
                polyline.Add(segs[segs.Count - 1].To);
            }

            return polyline.ToNurbsCurve();
        }
    }
}
