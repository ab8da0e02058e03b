using Rhino.Geometry;

namespace VoussoirPlugin03.Components.BaseSurface
{
    public static class PolylineUtils
    {
        // The surface with its normal, taken at the middle of its domain, pointing up.
        public static Surface AlignNormalToWorldZ(this Surface surface)
        {
            var normal = surface.NormalAt(surface.Domain(0).Mid, surface.Domain(1).Mid);
            // Reversing u flips the sign of the normal.
            return normal.Z < 0 ? surface.Reverse(0) : surface;
        }

        // The normal of the face nearest to the point, at the closest point on it. Faces whose distances differ
        // by less than the tolerance count as equally near; the earlier one wins.
        public static Vector3d GetBrepNormalAtPoint(Brep brep, Point3d point, double tolerance)
        {
            // A brep with no faces gives the zero vector.
            var normal = new Vector3d();
            var nearest = double.MaxValue;
            foreach (var face in brep.Faces)
            {
                face.ClosestPoint(point, out var u, out var v);
                var distance = face.PointAt(u, v).DistanceTo(point);
                // A later face replaces the current one only if it is nearer by more than the
                // tolerance.
                if (distance >= nearest - tolerance)
                    continue;
                nearest = distance;
                // Negated where the face is reversed against its surface, so the normal follows
                // the face.
                normal = face.OrientationIsReversed ? -face.NormalAt(u, v) : face.NormalAt(u, v);
            }

            return normal;
        }
    }
}
