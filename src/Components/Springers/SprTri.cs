/*
 * Builds triangular springer solids where a vault's rows of voussoirs meet its two span lines. For
 * each branch of the vault-surface tree, it pairs the span lines, voussoirs and U planes on the
 * same path, then walks each pair of adjacent U planes. For each pair it picks the voussoirs lying
 * between the planes, orders them from the first span line to the second, and ranks each
 * voussoir's faces against the vault normal. A first pass projects face edges of the end voussoirs
 * onto planes through the span lines to get two straight baselines. A second pass uses those
 * baselines to build, per plane pair and span-line index, a triangle in each plane, lofts them
 * together and caps them. Springers and the reordered voussoirs go to the two outputs under the
 * surface's path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using VoussoirPlugin03.Components.BaseSurface;
using VoussoirPlugin03.Properties;
using Line = Rhino.Geometry.Line;

namespace VoussoirPlugin03.Components.Springers
{
    /// <summary>
    /// Grasshopper component whose work all happens in SolveInstance; it reads whole data trees
    /// each solution and keeps no state between solutions.
    /// </summary>
    public class SprTri : GH_Component
    {
        public SprTri() : base("Springer - Triangle", "SprTri",
            "Create a simple triangle Springer", "Voussoir", "Springer")
        {
        }

        /// <summary>
        /// The GUID identifies the component in saved Grasshopper definitions, so changing it
        /// detaches existing instances.
        /// </summary>
        public override Guid ComponentGuid => new Guid("C88F9F2C-D3B4-C41A-DFFD-189794137C00");

        protected override System.Drawing.Bitmap Icon => Resources.SprTri;

        /// <summary>
        /// All four inputs are read as trees. The paths of S drive the main loop, and V and Pu must
        /// each hold a branch with every one of those paths; L either has a single branch shared by
        /// all surfaces or one branch per matching path.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Only the first brep of each branch is used, and of it only the first underlying
            // surface.
            pManager.AddBrepParameter("Vault Surface", "S", "Surface that defines the vault", GH_ParamAccess.tree);
            // Only the first two curves are read as straight chords from start to end. The curve
            // count sets how many springers each plane pair yields: index 0 builds one at the
            // first span line, and every other index builds one at the second.
            pManager.AddCurveParameter("Springer Line", "L", "List of base lines to create vault springers",
                GH_ParamAccess.tree);
            // Each voussoir needs at least two faces, and is assigned to a row by where the
            // average of its vertices falls between adjacent U planes.
            pManager.AddBrepParameter("Voussoirs", "V", "Voussoirs to analyse", GH_ParamAccess.tree);
            // Planes are used in list order; each adjacent pair bounds one row, so at least two
            // are needed and each must cut both span lines.
            pManager.AddPlaneParameter("U Planes", "Pu", "Division Planes with constant U-value.", GH_ParamAccess.tree);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter("Springers", "S", "Finished Springers", GH_ParamAccess.tree);
            pManager.AddBrepParameter("Voussoirs", "V", "Non transformed voussoirs", GH_ParamAccess.tree);
        }


        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var g_surfaces = new GH_Structure<GH_Brep>();
            var g_springerLine = new GH_Structure<GH_Curve>();
            var g_inputBreps = new GH_Structure<GH_Brep>();
            var g_divisionPlanesU = new GH_Structure<GH_Plane>();


            // Trees are read whole so branches of different inputs can be paired explicitly by
            // path instead of by Grasshopper's automatic matching.
            DA.GetDataTree(0, out g_surfaces);
            DA.GetDataTree(1, out g_springerLine);
            DA.GetDataTree(2, out g_inputBreps);
            DA.GetDataTree(3, out g_divisionPlanesU);

            //outs
            var g_springerBrep = new GH_Structure<GH_Brep>();
            var g_voussoirs = new GH_Structure<GH_Brep>();

            var c_centerPoints = new GH_Structure<GH_Point>();
            var c_boundaryPoints = new GH_Structure<GH_Point>();
            var c_spanLineMidPoints = new GH_Structure<GH_Point>();

            var c_voussoirBoundingLines = new GH_Structure<GH_Curve>();
            var g_divisionPlanesVOut = new GH_Structure<GH_Plane>();


            //running code per Path
            foreach (var path in g_surfaces.Paths)
            {
                // The first brep in the branch is the vault; an empty branch throws here.
                var mainSrf = g_surfaces.get_DataList(path)[0].Value;
                var spanLines = new List<Curve>();
                // With a one-branch L tree every surface shares the same span lines; otherwise the
                // branch with the same path is used, and a path absent from L gives IndexOf -1,
                // which throws on the branch lookup.
                if (g_springerLine.PathCount == 1)
                {
                    spanLines = g_springerLine.AllData(false)
                        .Cast<GH_Curve>()
                        .Select(g => g.Value)
                        .ToList();
                }
                else
                {
                    spanLines = g_springerLine.Branches[g_springerLine.Paths.IndexOf(path)]
                        .Select(x => x.Value)
                        .ToList();
                }

                // Voussoirs and U planes are fetched by the same path, so each must exist in those
                // trees too.
                var breps = g_inputBreps.Branches[g_inputBreps.Paths.IndexOf(path)]
                    .Select(x => x.Value)
                    .ToList();
                var divisionPlanesU = g_divisionPlanesU.Branches[g_divisionPlanesU.Paths.IndexOf(path)]
                    .Select(x => x.Value)
                    .ToList();

                // s serves later only as the reference surface for the vault normal at each
                // voussoir's centre.
                var s = mainSrf.Surfaces[0].AlignNormalToWorldZ();
                // Offset distance, in model units, of the auxiliary line ls from segA.
                var thickness = 1;
                // Averages the area centroids of all voussoirs, unweighted, to get a point inside
                // the vault that tells which side of a span line is inward. Example: centroids
                // (0,0,0) and (2,4,0) give (1,2,0).
                var pts = breps.Select(v => AreaMassProperties.Compute(v).Centroid).ToList();
                var ptBreps = new Point3d(pts.Average(p => p.X), pts.Average(p => p.Y), pts.Average(p => p.Z));
                // Fewer than two span lines throws here; each is reduced to the straight segment
                // between its end points.
                var segA = new Line(spanLines[0].PointAtStart, spanLines[0].PointAtEnd);
                var segB = new Line(spanLines[1].PointAtStart, spanLines[1].PointAtEnd);
                var divPtA = segA.From;
                var divPtB = segA.To;
                var divPtC = segA.From;
                // The three points are segA's ends and a point one unit above its start, so the
                // plane contains segA and stands vertical, with a horizontal normal.
                var planeA = new Plane(divPtA, divPtB, divPtC + Plane.WorldXY.ZAxis);
                var lineF = new Line(ptBreps, segA.PointAt(0.5));
                var directionVector = lineF.Direction;
                directionVector.Unitize();
                // Flipping when the normal opposes the direction from the voussoir centre to
                // segA's midpoint leaves planeA.ZAxis pointing away from the voussoirs. Example:
                // centre (0,0,0), midpoint (5,0,0), normal (-1,0,0) gives product -1, so it flips
                // to (1,0,0).
                if (planeA.ZAxis * (directionVector) < 0)
                    planeA.Flip();
                // ls is segA shifted outward by thickness, so its crossing with a U plane lies
                // beside segA's crossing in that plane.
                var ls = new Line(segA.From + planeA.ZAxis * thickness, segA.To + planeA.ZAxis * thickness);
                ls.Extend(300, 300);
                var divPtAA = segB.From;
                var divPtBB = segB.To;
                var divPtCC = segB.From;
                var planeA2 = new Plane(divPtAA, divPtBB, divPtCC + Plane.WorldXY.ZAxis);
                lineF = new Line(ptBreps, segB.PointAt(0.5));
                var directionVector2 = lineF.Direction;
                directionVector2.Unitize();
                if (planeA2.ZAxis * (directionVector) < 0)
                    planeA2.Flip();
                var ls2 = new Line(segA.From + planeA.ZAxis * thickness, segA.To + planeA.ZAxis * thickness);
                ls2.Extend(300, 300);

                // For each U plane, the unit direction from where segA's line crosses it to where
                // ls crosses it; only the first entry is read below.
                var planeProjectionDirections = new List<Vector3d>();
                foreach (var plane in divisionPlanesU)
                {
                    Intersection.LinePlane(segA, plane, out var tA);
                    var lineCrvPoint = segA.PointAt(tA);
                    Intersection.LinePlane(ls, plane, out var tLs);
                    var lineLsPoint = ls.PointAt(tLs);
                    lineF = new Line(lineCrvPoint, lineLsPoint);
                    var directionVector3 = lineF.Direction;
                    directionVector3.Unitize();
                    planeProjectionDirections.Add(directionVector3);
                }

                // planeA3 contains segA and the outward direction found in the first U plane;
                // planeB contains segB and the reversed direction. End-voussoir edges are
                // projected onto these two planes to get the baselines.
                var planeA3 = new Plane(segA.From, segA.To, segA.From + planeProjectionDirections[0]);
                var planeB = new Plane(segB.From, segB.To, segB.From + -planeProjectionDirections[0]);
                var baselineBPoints = new List<Point3d>();
                var baselineBBPoints = new List<Point3d>();

                //vault breps
                var baselineBreps = new List<Brep>();
                var baselineBrepsTwo = new List<Brep>();

                // First pass, one iteration per row between planes i and i+1: outputs the row's
                // ordered voussoirs and collects two baseline points per span-line index.
                for (var i = 0; i < divisionPlanesU.Count - 1; i++)
                {
                    var planeOne = divisionPlanesU[i];

                    var pointOne = planeOne.Origin;
                    var planeTwo = divisionPlanesU[i + 1];
                    var pointTwo = planeTwo.Origin;
                    // Midpoint of the two plane origins; midPlane keeps plane i's orientation
                    // there.
                    var pointMid = new Point3d((pointOne.X + pointTwo.X) / 2, (pointOne.Y + pointTwo.Y) / 2,
                        (pointOne.Z + pointTwo.Z) / 2);
                    var newXaxis = divisionPlanesU[i].XAxis;
                    var newYaxis = divisionPlanesU[i].YAxis;
                    var midPlane = new Plane(pointMid, newXaxis,
                        newYaxis);

                    // The band kept around midPlane has half-width 0.4 of the origin spacing.
                    // Example: origins 2.5 apart give 2.0, so voussoirs within 1.0 of midPlane on
                    // either side (DistanceTo is signed) are kept.
                    var deviationFromPlane = pointOne.DistanceTo(pointTwo) * 0.8;

                    var voussoirsOneNearTheMiddlePolys = new List<Brep>();
                    foreach (var breps3 in breps)
                    {
                        // The test point is the plain average of vertex locations, not an area
                        // centroid.
                        var pts2 = new Point3d(breps3.Vertices.Average(p => p.Location.X),
                            breps3.Vertices.Average(p => p.Location.Y), breps3.Vertices.Average(p => p.Location.Z));
                        //check all breps if they are close by, and put them into a bag
                        if (-deviationFromPlane / 2 < midPlane.DistanceTo(pts2) &&
                            midPlane.DistanceTo(pts2) < deviationFromPlane / 2)
                        {
                            voussoirsOneNearTheMiddlePolys.Add(breps3);
                        }
                    }

                    // The order line joins where the two span lines cross plane i, taking the
                    // first intersection event of each; a span line that misses the plane throws
                    // here.
                    var orderPointOne = Intersection
                        .CurvePlane(spanLines[0], divisionPlanesU[i], RhinoMath.ZeroTolerance)[0]
                        .PointA;
                    var orderPointTwo = Intersection
                        .CurvePlane(spanLines[1], divisionPlanesU[i], RhinoMath.ZeroTolerance)[0]
                        .PointA;
                    var orderLine = new Line(orderPointOne, orderPointTwo);
                    // Sorting by closest parameter along orderLine puts voussoirs near the first
                    // span line (parameter near 0) first and those near the second (near 1) last,
                    // so [0] and Last() below pick the voussoir against each span line.
                    var orderedVoussoirs = voussoirsOneNearTheMiddlePolys
                        .OrderBy(v =>
                        {
                            var vertexPoints = v.Vertices.Select(bv => bv.Location).ToList();
                            var vertexCenter = new Point3d(vertexPoints.Average(pt => pt.X),
                                vertexPoints.Average(pt => pt.Y), vertexPoints.Average(pt => pt.Z));
                            return orderLine.ClosestParameter(vertexCenter);
                        })
                        .ToList();
                    // Rows are appended to output V in plane order under the surface's path.
                    g_voussoirs.AppendRange(orderedVoussoirs.Select(v => new GH_Brep(v)), path);

                    var baselineFaces = new List<Brep>();
                    var baselineFacesTwo = new List<Brep>();
                    foreach (var voussoir in orderedVoussoirs)
                    {
                        // Each face is copied out as its own single-face brep so it can be
                        // measured and stored apart from the voussoir.
                        var faces = voussoir.Faces.Select(f => f.DuplicateFace(true)).ToList();
                        var points = voussoir.Vertices.Select(p => p.Location).ToList();
                        var voussoirCenter = new Point3d(points.Average(pt => pt.X), points.Average(pt => pt.Y),
                            points.Average(pt => pt.Z));
                        // Vault normal at the voussoir's vertex average, unitized so the products
                        // below are cosines.
                        var surfaceNormal =
                            PolylineUtils.GetBrepNormalAtPoint(s.ToBrep(), voussoirCenter, RhinoMath.ZeroTolerance);
                        surfaceNormal.Unitize();
                        // Each face's product is its unit normal times the vault normal; the face
                        // normal is sampled at the voussoir's vertex average, since faceCenter is
                        // built from the voussoir points.
                        var products = faces.Select(f =>
                        {
                            var faceCenter = new Point3d(points.Average(pt => pt.X), points.Average(pt => pt.Y),
                                points.Average(pt => pt.Z));
                            var faceNormal = PolylineUtils.GetBrepNormalAtPoint(f, faceCenter, RhinoMath.ZeroTolerance);
                            faceNormal.Unitize();
                            return faceNormal * surfaceNormal;
                        }).ToList();
                        // Ascending order puts the face with the lowest product first. Example:
                        // products 0.9, -0.95, 0.1, -0.2 give faces[0] as the -0.95 face and
                        // faces[1] as the -0.2 face. baselineBreps and baselineBrepsTwo gather
                        // these across all rows; the Faces lists hold only this row.
                        faces = faces
                            .Select((f, l) => new { Face = f, Product = products[l] })
                            .OrderBy(x => x.Product)
                            .Select(x => x.Face)
                            .ToList();
                        baselineBreps.Add(faces[0]);
                        baselineFaces.Add(faces[0]);
                        baselineBrepsTwo.Add(faces[1]);
                        baselineFacesTwo.Add(faces[1]);
                    }


                    // Index 0 uses the voussoir nearest the first span line and feeds
                    // baselineBPoints via planeA3; every other index uses the one nearest the
                    // second span line and feeds baselineBBPoints via planeB.
                    for (var crvIndex = 0; crvIndex < spanLines.Count; crvIndex++)
                    {
                        if (crvIndex == 0)
                        {
                            // Both bounding planes of the row are visited, so each row adds two
                            // points.
                            for (var planeIndex = 0; planeIndex < 2; planeIndex++)
                            {
                                var borderPointOne = Intersection
                                    .CurvePlane(spanLines[0], divisionPlanesU[i + planeIndex], RhinoMath.ZeroTolerance)[0]
                                    .PointA;
                                var borderPointTwo = Intersection
                                    .CurvePlane(spanLines[1], divisionPlanesU[i + planeIndex], RhinoMath.ZeroTolerance)[0]
                                    .PointA;

                                var plane = divisionPlanesU[i + planeIndex];


                                // Second-ranked face of the row's first voussoir, the one against
                                // the first span line.
                                var baselineFaceTwo = baselineFacesTwo[0];

                                // The two face vertices nearest the bounding plane, by absolute
                                // distance, form the face's edge in that plane; the higher of them
                                // by Z is taken. Example: distances 0.01, 0.02, 0.9, 0.95 keep the
                                // first two, and with Z 3.2 and 2.7 the result is the 3.2 point.
                                var topHighestPoint = baselineFaceTwo.Vertices.Select(v => v.Location)
                                    .OrderBy(p => Math.Abs(plane.DistanceTo(p)))
                                    .Take(2)
                                    .OrderByDescending(p => p.Z)
                                    .First();

                                var topLowestPoint = baselineFaceTwo.Vertices.Select(v => v.Location)
                                    .OrderBy(p => Math.Abs(plane.DistanceTo(p)))
                                    .Take(2)
                                    .OrderBy(p => p.Z)
                                    .First();
                                // Line along that edge, extended 300 units at each end.
                                var springerBrepLine = new Line(topHighestPoint, topLowestPoint);
                                springerBrepLine.Extend(300, 300);

                                var springerBaseline = new Line(borderPointOne, borderPointTwo);
                                springerBaseline.Extend(300, 300);

                                var baseLinePrp = Point3d.Unset;
                                // The point where the edge line meets planeA3 becomes one baseline
                                // point.
                                Intersection.LinePlane(springerBrepLine, planeA3, out var t);
                                baseLinePrp = springerBrepLine.PointAt(t);
                                baselineBPoints.Add(baseLinePrp);
                            }
                        }
                        else
                        {
                            for (var planeIndex = 0; planeIndex < 2; planeIndex++)
                            {
                                var borderPointOne = Intersection
                                    .CurvePlane(spanLines[0], divisionPlanesU[i + planeIndex], RhinoMath.ZeroTolerance)[0]
                                    .PointA;
                                var borderPointTwo = Intersection
                                    .CurvePlane(spanLines[1], divisionPlanesU[i + planeIndex], RhinoMath.ZeroTolerance)[0]
                                    .PointA;
                                var plane = divisionPlanesU[i + planeIndex];


                                // Second-ranked face of the row's last voussoir, the one against
                                // the second span line.
                                var baselineFaceTwo = baselineFacesTwo.Last();

                                var topHighestPoint = baselineFaceTwo.Vertices.Select(v => v.Location)
                                    .OrderBy(p => Math.Abs(plane.DistanceTo(p)))
                                    .Take(2)
                                    .OrderByDescending(p => p.Z)
                                    .First();

                                var topLowestPoint = baselineFaceTwo.Vertices.Select(v => v.Location)
                                    .OrderBy(p => Math.Abs(plane.DistanceTo(p)))
                                    .Take(2)
                                    .OrderBy(p => p.Z)
                                    .First();
                                var springerBrepLine = new Line(topHighestPoint, topLowestPoint);
                                springerBrepLine.Extend(300, 300);

                                var springerBaseline = new Line(borderPointOne, borderPointTwo);
                                springerBaseline.Extend(300, 300);

                                var baseLinePrp = Point3d.Unset;
                                // Same projection as above, but onto planeB for the second
                                // baseline.
                                Intersection.LinePlane(springerBrepLine, planeB, out var t);
                                baseLinePrp = springerBrepLine.PointAt(t);
                                baselineBBPoints.Add(baseLinePrp);
                            }
                        }
                    }
                    //divisionplane end
                }

                // Baseline B joins the first collected point (first plane) to the last (last
                // plane), so only the two end points shape it; with fewer than two U planes the
                // list is empty and this throws.
                var baselineB = new Line(baselineBPoints[0], baselineBPoints.Last());
                c_voussoirBoundingLines.Append(new GH_Curve(new LineCurve(baselineB)));

                var baselineBB = new Line(baselineBBPoints[0], baselineBBPoints.Last());
                c_voussoirBoundingLines.Append(new GH_Curve(new LineCurve(baselineBB)));
                // Second pass over the same rows builds one springer per row and span-line index,
                // using the baselines fixed above.
                for (var i = 0; i < divisionPlanesU.Count - 1; i++)
                {
                    var planeOne = divisionPlanesU[i];
                    var pointOne = planeOne.Origin;
                    var planeTwo = divisionPlanesU[i + 1];
                    var pointTwo = planeTwo.Origin;
                    var pointMid = new Point3d((pointOne.X + pointTwo.X) / 2, (pointOne.Y + pointTwo.Y) / 2,
                        (pointOne.Z + pointTwo.Z) / 2);
                    var newXaxis = divisionPlanesU[i].XAxis;
                    var newYaxis = divisionPlanesU[i].YAxis;
                    var midPlane = new Plane(pointMid, newXaxis,
                        newYaxis);

                    var deviationFromPlane = pointOne.DistanceTo(pointTwo) * 0.8;

                    var voussoirsOneNearTheMiddlePolys = new List<Brep>();
                    var voussoirsBNearTheMiddlePolys = new List<Brep>();

                    // baselineBreps holds faces from every row, so the band test picks out this
                    // row's faces.
                    foreach (var breps3 in baselineBreps)
                    {
                        var pts2 = new Point3d(breps3.Vertices.Average(p => p.Location.X),
                            breps3.Vertices.Average(p => p.Location.Y), breps3.Vertices.Average(p => p.Location.Z));
                        //check all breps if they are close by, and put them into a bag
                        if (-deviationFromPlane / 2 < midPlane.DistanceTo(pts2) &&
                            midPlane.DistanceTo(pts2) < deviationFromPlane / 2)
                        {
                            voussoirsOneNearTheMiddlePolys.Add(breps3);
                        }
                    }

                    // baselineBrepsTwo was filled row by row in span-line order, so within this
                    // band [0] is the face of the voussoir nearest the first span line and Last()
                    // the one nearest the second.
                    foreach (var breps3 in baselineBrepsTwo)
                    {
                        var pts2 = new Point3d(breps3.Vertices.Average(p => p.Location.X),
                            breps3.Vertices.Average(p => p.Location.Y), breps3.Vertices.Average(p => p.Location.Z));
                        //check all breps if they are close by, and put them into a bag
                        if (-deviationFromPlane / 2 < midPlane.DistanceTo(pts2) &&
                            midPlane.DistanceTo(pts2) < deviationFromPlane / 2)
                        {
                            voussoirsBNearTheMiddlePolys.Add(breps3);
                        }
                    }

                    // Index 0 builds the springer at the first span line from baselineB; every
                    // other index builds one at the second span line from baselineBB.
                    for (var crvIndex = 0; crvIndex < spanLines.Count; crvIndex++)
                    {
                        if (crvIndex == 0)
                        {
                            var polyPointList = new List<Point3d>();
                            var polyPointListTwo = new List<Point3d>();
                            // Builds one closed triangle outline in each of the row's two bounding
                            // planes.
                            for (var planeIndex = 0; planeIndex < 2; planeIndex++)
                            {
                                var plane = divisionPlanesU[i + planeIndex];
                                g_divisionPlanesVOut.Append(new GH_Plane(plane));
                                var borderPointOne = Intersection
                                    .CurvePlane(spanLines[1], divisionPlanesU[i + planeIndex], RhinoMath.ZeroTolerance)[0]
                                    .PointA;

                                // Second-ranked face of the first-span-line voussoir in this row.
                                var baselineFaceTwo = voussoirsBNearTheMiddlePolys[0];

                                // Where the first span line crosses this plane: the triangle's
                                // first corner.
                                var borderPointTwo = Intersection
                                    .CurvePlane(spanLines[0], divisionPlanesU[i + planeIndex], RhinoMath.ZeroTolerance)[0]
                                    .PointA;
                                c_centerPoints.Append(new GH_Point(borderPointTwo));

                                var topHighestPoint = baselineFaceTwo.Vertices.Select(v => v.Location)
                                    .OrderBy(p => Math.Abs(plane.DistanceTo(p)))
                                    .Take(2)
                                    .OrderByDescending(p => p.Z)
                                    .First();

                                // The lower of the two face vertices nearest the plane is the
                                // triangle's second corner.
                                var topLowestPoint = baselineFaceTwo.Vertices.Select(v => v.Location)
                                    .OrderBy(p => Math.Abs(plane.DistanceTo(p)))
                                    .Take(2)
                                    .OrderBy(p => p.Z)
                                    .First();
                                c_boundaryPoints.Append(new GH_Point(topLowestPoint));

                                var springerBrepLine = new Line(topHighestPoint, topLowestPoint);
                                springerBrepLine.Extend(300, 300);

                                var baseLinePrp = Point3d.Unset;
                                // Where baselineB crosses this U plane is the third corner.
                                Intersection.LinePlane(baselineB, plane, out var t);
                                baseLinePrp = baselineB.PointAt(t);
                                c_spanLineMidPoints.Append(new GH_Point(baseLinePrp));
                                // polyPointList holds the triangle in plane i and polyPointListTwo
                                // the one in plane i+1. Each lists span-line point, face vertex,
                                // baseline point, then the span-line point again to close it.
                                // Example: corners P, Q, R give [P, Q, R, P].
                                if (planeIndex == 0)
                                {
                                    polyPointList.Add(borderPointTwo);
                                    polyPointList.Add(topLowestPoint);
                                    polyPointList.Add(baseLinePrp);
                                    polyPointList.Add(borderPointTwo);
                                }
                                else
                                {
                                    polyPointListTwo.Add(borderPointTwo);
                                    polyPointListTwo.Add(topLowestPoint);
                                    polyPointListTwo.Add(baseLinePrp);
                                    polyPointListTwo.Add(borderPointTwo);
                                }
                            }

                            // Lofting matching edges of the two triangles gives three ruled side
                            // faces (P-Q, Q-R, R-P). Both lists must share the same corner order
                            // so that the edges pair up.
                            var lines = new List<Brep>();
                            for (var li = 0; li < polyPointList.Count - 1; li++)
                            {
                                var polyCrvs = new List<Curve>();
                                var start = polyPointList[li];
                                var end = polyPointList[li + 1];
                                var start2 = polyPointListTwo[li];
                                var end2 = polyPointListTwo[li + 1];
                                var line = new Line(start, end);
                                polyCrvs.Add(new LineCurve(line));
                                var line2 = new Line(start2, end2);
                                polyCrvs.Add(new LineCurve(line2));
                                var loft = Brep.CreateFromLoft(polyCrvs, Point3d.Unset, Point3d.Unset, LoftType.Normal,
                                    false);
                                lines.Add(loft[0]);
                            }

                            // The three sides are joined with a 0.001 tolerance.
                            var joinedBrepB = Brep.JoinBreps(lines, 0.001);

                            // With the fourth corner equal to the first, CreateFromCorners yields
                            // a triangular cap in plane i; lastPlane2 caps the plane i+1 triangle.
                            var lastPlane =
                                NurbsSurface.CreateFromCorners(polyPointList[0], polyPointList[1], polyPointList[2],
                                    polyPointList[3]);
                            var lastPlane2 = NurbsSurface.CreateFromCorners(polyPointListTwo[0], polyPointListTwo[1],
                                polyPointListTwo[2], polyPointListTwo[3]);
                            // Caps and joined sides are joined, and only the first resulting brep
                            // is kept as this row's springer.
                            var joinedBrep = Brep.JoinBreps(new List<Brep>
                                {lastPlane.ToBrep(), joinedBrepB[0], lastPlane2.ToBrep()},
                                0.001);
                            g_springerBrep.Append(new GH_Brep(joinedBrep[0]), path);
                        }
                        else
                        {
                            // Mirror of the branch above for the second span line, using the last
                            // voussoir of the row and baselineBB.
                            var polyPointList = new List<Point3d>();
                            var polyPointListTwo = new List<Point3d>();
                            for (var planeIndex = 0; planeIndex < 2; planeIndex++)
                            {
                                var plane = divisionPlanesU[i + planeIndex];
                                var borderPointOne = Intersection
                                    .CurvePlane(spanLines[0], divisionPlanesU[i + planeIndex], RhinoMath.ZeroTolerance)[0]
                                    .PointA;

                                // Second-ranked face of the voussoir nearest the second span line
                                // in this row.
                                var baselineFaceTwo = voussoirsBNearTheMiddlePolys.Last();

                                // Here the triangle's first corner is where the second span line
                                // crosses the plane.
                                var borderPointTwo = Intersection
                                    .CurvePlane(spanLines[1], divisionPlanesU[i + planeIndex], RhinoMath.ZeroTolerance)[0]
                                    .PointA;
                                var topHighestPoint = baselineFaceTwo.Vertices.Select(v => v.Location)
                                    .OrderBy(p => Math.Abs(plane.DistanceTo(p)))
                                    .Take(2)
                                    .OrderByDescending(p => p.Z)
                                    .First();

                                var topLowestPoint = baselineFaceTwo.Vertices.Select(v => v.Location)
                                    .OrderBy(p => Math.Abs(plane.DistanceTo(p)))
                                    .Take(2)
                                    .OrderBy(p => p.Z)
                                    .First();
                                var springerBrepLine = new Line(topHighestPoint, topLowestPoint);
                                springerBrepLine.Extend(300, 300);

                                var springerBaseline = new Line(borderPointTwo, borderPointOne);
                                springerBaseline.Extend(300, 300);

                                var baseLinePrp = Point3d.Unset;
                                // Third corner from the second baseline, so this springer leans
                                // toward planeB.
                                Intersection.LinePlane(baselineBB, plane, out var t);
                                baseLinePrp = baselineBB.PointAt(t);
                                if (planeIndex == 0)
                                {
                                    polyPointList.Add(borderPointTwo);
                                    polyPointList.Add(topLowestPoint);
                                    polyPointList.Add(baseLinePrp);
                                    polyPointList.Add(borderPointTwo);
                                }
                                else
                                {
                                    polyPointListTwo.Add(borderPointTwo);
                                    polyPointListTwo.Add(topLowestPoint);
                                    polyPointListTwo.Add(baseLinePrp);
                                    polyPointListTwo.Add(borderPointTwo);
                                }
                            }

                            var lines = new List<Brep>();
                            for (var li = 0; li < polyPointList.Count - 1; li++)
                            {
                                var polyCrvs = new List<Curve>();
                                var start = polyPointList[li];
                                var end = polyPointList[li + 1];
                                var start2 = polyPointListTwo[li];
                                var end2 = polyPointListTwo[li + 1];
                                var line = new Line(start, end);
                                polyCrvs.Add(new LineCurve(line));
                                var line2 = new Line(start2, end2);
                                polyCrvs.Add(new LineCurve(line2));
                                var loft = Brep.CreateFromLoft(polyCrvs, Point3d.Unset, Point3d.Unset, LoftType.Normal,
                                    false);
                                lines.Add(loft[0]);
                            }

                            var joinedBrepB = Brep.JoinBreps(lines, 0.001);

                            var lastPlane =
                                NurbsSurface.CreateFromCorners(polyPointList[0], polyPointList[1], polyPointList[2],
                                    polyPointList[3]);
                            var lastPlane2 = NurbsSurface.CreateFromCorners(polyPointListTwo[0], polyPointListTwo[1],
                                polyPointListTwo[2], polyPointListTwo[3]);
                            var joinedBrep = Brep.JoinBreps(new List<Brep>
                                {lastPlane.ToBrep(), joinedBrepB[0], lastPlane2.ToBrep()},
                                0.001);
                            // One springer per row for this span-line index, appended after the
                            // index-0 springer of the same row.
                            g_springerBrep.Append(new GH_Brep(joinedBrep[0]), path);
                        }
                    }
                }
            }


            // Springers go to the first output and the reordered voussoirs to the second, each
            // under its surface's path.
            DA.SetDataTree(0, g_springerBrep);
            DA.SetDataTree(1, g_voussoirs);
        }
    }
}
