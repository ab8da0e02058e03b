// Stand-in for RhinoCommon (Rhino's curves, surfaces, breps and intersections), which cannot be had here.
// Every surface is a bilinear patch through four corners: flat quads, triangles with a repeated corner and
// ruled quads between two lines. Its domain is [0,1] in both directions; its normal follows its corners' order.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public class Curve
    {
        public Point3d PointAtStart { get; protected set; }
        public Point3d PointAtEnd { get; protected set; }
    }

    public class LineCurve : Curve
    {
        public LineCurve(Line line)
        {
            PointAtStart = line.From;
            PointAtEnd = line.To;
        }
    }

    public class Surface
    {
        internal readonly Point3d[] Corners;

        internal Surface(params Point3d[] corners)
        {
            Corners = corners;
        }

        private Vector3d Twist => Corners[2] - Corners[1] - (Corners[3] - Corners[0]);
        private Vector3d DerivativeU(double v) => Corners[1] - Corners[0] + Twist * v;
        private Vector3d DerivativeV(double u) => Corners[3] - Corners[0] + Twist * u;

        public Interval Domain(int direction) => new Interval(0, 1);

        public Point3d PointAt(double u, double v) =>
            Corners[0] + (Corners[1] - Corners[0]) * u + (Corners[3] - Corners[0]) * v + Twist * (u * v);

        public Vector3d NormalAt(double u, double v) => Vector3d.CrossProduct(DerivativeU(v), DerivativeV(u)).Unit();

        // Gauss-Newton steps on the patch, kept inside its domain.
        public bool ClosestPoint(Point3d testPoint, out double u, out double v)
        {
            u = v = 0.5;
            for (var step = 0; step < 50; step++)
            {
                var offset = testPoint - PointAt(u, v);
                var du = DerivativeU(v);
                var dv = DerivativeV(u);
                double uu = du * du, uv = du * dv, vv = dv * dv, determinant = uu * vv - uv * uv;
                if (determinant <= 0)
                    break;
                var nextU = u + (vv * (du * offset) - uv * (dv * offset)) / determinant;
                var nextV = v + (uu * (dv * offset) - uv * (du * offset)) / determinant;
                u = Math.Max(0, Math.Min(1, nextU));
                v = Math.Max(0, Math.Min(1, nextV));
            }

            return true;
        }

        public Surface Reverse(int direction) => direction == 0
            ? new Surface(Corners[1], Corners[0], Corners[3], Corners[2])
            : new Surface(Corners[3], Corners[2], Corners[1], Corners[0]);

        public Brep ToBrep()
        {
            var brep = new Brep();
            brep.Faces.Add(new BrepFace(Corners));
            return brep;
        }

        internal IEnumerable<Point3d[]> Edges(double tolerance) => Corners
            .Select((corner, i) => new[] { corner, Corners[(i + 1) % 4] })
            .Where(edge => edge[0].DistanceTo(edge[1]) > tolerance);
    }

    public class NurbsSurface : Surface
    {
        private NurbsSurface(params Point3d[] corners) : base(corners)
        {
        }

        public static NurbsSurface CreateFromCorners(Point3d corner1, Point3d corner2, Point3d corner3,
            Point3d corner4) => new NurbsSurface(corner1, corner2, corner3, corner4);
    }

    public class BrepFace : Surface
    {
        internal BrepFace(Point3d[] corners) : base(corners)
        {
        }

        /// <summary>
        /// Always false in this stub; in RhinoCommon a face can be reversed against its surface, so
        /// GetBrepNormalAtPoint's negated branch is never taken here.
        /// </summary>
        public bool OrientationIsReversed => false;

        public Brep DuplicateFace(bool duplicateMeshes) => ToBrep();
    }

    public class BrepVertex
    {
        public Point3d Location { get; internal set; }
    }

    public enum LoftType
    {
        Normal
    }

    public class Brep
    {
        public List<BrepFace> Faces { get; } = new List<BrepFace>();

        public Surface[] Surfaces => Faces.ToArray();

        public List<BrepVertex> Vertices
        {
            get
            {
                var vertices = new List<BrepVertex>();
                foreach (var corner in Faces.SelectMany(f => f.Corners))
                    if (!vertices.Any(v => v.Location.DistanceTo(corner) <= RhinoMath.ZeroTolerance))
                        vertices.Add(new BrepVertex { Location = corner });
                return vertices;
            }
        }

        // Corners in the order bottom 1-4, top 1-4; the faces' normals point outward.
        public static Brep CreateFromBox(IEnumerable<Point3d> corners)
        {
            var p = corners.ToArray();
            var brep = new Brep();
            foreach (var f in new[] { new[] { 0, 3, 2, 1 }, new[] { 4, 5, 6, 7 }, new[] { 0, 1, 5, 4 },
                         new[] { 1, 2, 6, 5 }, new[] { 2, 3, 7, 6 }, new[] { 3, 0, 4, 7 } })
                brep.Faces.Add(new BrepFace(new[] { p[f[0]], p[f[1]], p[f[2]], p[f[3]] }));
            return brep;
        }

        // One ruled face between each two consecutive lines.
        public static Brep[] CreateFromLoft(IEnumerable<Curve> curves, Point3d start, Point3d end, LoftType loftType,
            bool closed)
        {
            // start, end, loftType and closed are ignored, and each curve is taken as the straight
            // line between its ends; RhinoCommon's loft uses those arguments, closed adding a span
            // from the last curve back to the first.
            var c = curves.ToList();
            var brep = new Brep();
            for (var i = 0; i + 1 < c.Count; i++)
                brep.Faces.Add(new BrepFace(new[]
                    { c[i].PointAtStart, c[i].PointAtEnd, c[i + 1].PointAtEnd, c[i + 1].PointAtStart }));
            return new[] { brep };
        }

        // One brep for each group of breps connected through shared edges.
        public static Brep[] JoinBreps(IEnumerable<Brep> brepsToJoin, double tolerance)
        {
            // Faces are only gathered into one brep per connected group, with no edges merged,
            // where RhinoCommon builds joined topology; a later brep that touches two groups
            // absorbs both, their faces put ahead of its own.
            var groups = new List<Brep>();
            foreach (var brep in brepsToJoin)
            {
                var joined = new Brep();
                joined.Faces.AddRange(brep.Faces);
                foreach (var group in groups.Where(g => g.SharesEdgeWith(joined, tolerance)).ToList())
                {
                    joined.Faces.InsertRange(0, group.Faces);
                    groups.Remove(group);
                }

                groups.Add(joined);
            }

            return groups.ToArray();
        }

        private bool SharesEdgeWith(Brep other, double tolerance) => Faces.SelectMany(f => f.Edges(tolerance)).Any(a =>
            other.Faces.SelectMany(f => f.Edges(tolerance)).Any(b =>
                a[0].DistanceTo(b[0]) <= tolerance && a[1].DistanceTo(b[1]) <= tolerance ||
                a[0].DistanceTo(b[1]) <= tolerance && a[1].DistanceTo(b[0]) <= tolerance));
    }

    public class AreaMassProperties
    {
        public Point3d Centroid { get; private set; }

        // Area-weighted centroid of the faces, each split into two triangles.
        public static AreaMassProperties Compute(Brep brep)
        {
            // Splitting each quad into two flat triangles makes the centroid exact only for planar
            // faces; RhinoCommon integrates over the twisted ruled faces themselves.
            double area = 0, x = 0, y = 0, z = 0;
            foreach (var c in brep.Faces.Select(f => f.Corners))
            foreach (var t in new[] { new[] { c[0], c[1], c[2] }, new[] { c[0], c[2], c[3] } })
            {
                var a = Vector3d.CrossProduct(t[1] - t[0], t[2] - t[0]).Length / 2;
                area += a;
                x += a * t.Average(p => p.X);
                y += a * t.Average(p => p.Y);
                z += a * t.Average(p => p.Z);
            }

            return new AreaMassProperties { Centroid = new Point3d(x / area, y / area, z / area) };
        }
    }
}

namespace Rhino.Geometry.Intersect
{
    public class IntersectionEvent
    {
        public Point3d PointA { get; internal set; }
    }

    public static class Intersection
    {
        // False when the line runs parallel to the plane.
        public static bool LinePlane(Line line, Plane plane, out double lineParameter)
        {
            var denominator = line.Direction * plane.ZAxis;
            var parallel = Math.Abs(denominator) <= RhinoMath.ZeroTolerance;
            lineParameter = parallel ? 0 : (plane.Origin - line.From) * plane.ZAxis / denominator;
            return !parallel;
        }

        // The curve is taken as the line between its ends; no event when it misses the plane.
        public static IntersectionEvent[] CurvePlane(Curve curve, Plane plane, double tolerance)
        {
            // No hit gives an empty array here; RhinoCommon's CurvePlane returns null then.
            var line = new Line(curve.PointAtStart, curve.PointAtEnd);
            return LinePlane(line, plane, out var t) && t >= -tolerance && t <= 1 + tolerance
                ? new[] { new IntersectionEvent { PointA = line.PointAt(t) } }
                : new IntersectionEvent[0];
        }
    }
}
