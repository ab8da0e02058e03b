// Stand-in for RhinoCommon (Rhino's geometry), which cannot be had here: only the members that the
// plug-in, its example and its tests call, for straight-edged geometry.
using System;

namespace Rhino
{
    public static class RhinoMath
    {
        public const double ZeroTolerance = 1.0 / (1L << 32);
    }
}

namespace Rhino.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X, Y, Z;

        /// <summary>
        /// Each coordinate is double.MinValue in this stub; RhinoCommon's Unset uses
        /// RhinoMath.UnsetValue instead.
        /// </summary>
        public static Point3d Unset => new Point3d(double.MinValue, double.MinValue, double.MinValue);

        public double DistanceTo(Point3d other) => (this - other).Length;

        public static Point3d operator +(Point3d point, Vector3d vector) =>
            new Point3d(point.X + vector.X, point.Y + vector.Y, point.Z + vector.Z);

        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X, Y, Z;

        public static Vector3d ZAxis => new Vector3d(0, 0, 1);

        public double Length => Math.Sqrt(this * this);

        public bool Unitize()
        {
            if (Length == 0)
                return false;
            this = this * (1 / Length);
            return true;
        }

        internal Vector3d Unit()
        {
            var unit = this;
            unit.Unitize();
            return unit;
        }

        public static Vector3d CrossProduct(Vector3d a, Vector3d b) =>
            new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static Vector3d operator *(Vector3d v, double t) => new Vector3d(v.X * t, v.Y * t, v.Z * t);
        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => a + -b;
        public static Vector3d operator -(Vector3d v) => v * -1;
    }

    public struct Interval
    {
        public Interval(double t0, double t1)
        {
            T0 = t0;
            T1 = t1;
        }

        public double T0, T1;

        public double Mid => (T0 + T1) / 2;
    }

    public struct Line
    {
        public Line(Point3d from, Point3d to)
        {
            From = from;
            To = to;
        }

        public Point3d From, To;

        public Vector3d Direction => To - From;

        public Point3d PointAt(double t) => From + Direction * t;

        public double ClosestParameter(Point3d point) => (point - From) * Direction / (Direction * Direction);

        public bool Extend(double distanceAtStart, double distanceAtEnd)
        {
            var direction = Direction.Unit();
            From = From + direction * -distanceAtStart;
            To = To + direction * distanceAtEnd;
            return true;
        }
    }

    public struct Plane
    {
        public Plane(Point3d origin, Point3d xPoint, Point3d yPoint) : this(origin, xPoint - origin, yPoint - origin)
        {
        }

        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            Origin = origin;
            XAxis = xDirection.Unit();
            ZAxis = Vector3d.CrossProduct(XAxis, yDirection).Unit();
            YAxis = Vector3d.CrossProduct(ZAxis, XAxis);
        }

        public Point3d Origin;
        public Vector3d XAxis, YAxis, ZAxis;

        public static Plane WorldXY => new Plane(new Point3d(0, 0, 0), new Vector3d(1, 0, 0), new Vector3d(0, 1, 0));

        public bool Flip()
        {
            var xAxis = XAxis;
            XAxis = YAxis;
            YAxis = xAxis;
            ZAxis = -ZAxis;
            return true;
        }

        public double DistanceTo(Point3d point) => (point - Origin) * ZAxis;
    }
}
