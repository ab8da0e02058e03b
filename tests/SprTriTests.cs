/*
 * Checks SprTri on FlatVault's sample vault: the springers' faces, vertices and corners, the
 * voussoirs' order, one result branch per input branch and empty outputs when nothing is wired,
 * plus the icon's size and PolylineUtils' normal flipping and nearest-face normal on simple
 * geometry.
 */
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using VoussoirPlugin03.Components.BaseSurface;
using VoussoirPlugin03.Components.Springers;
using VoussoirPlugin03.Example;
using Xunit;

namespace VoussoirPlugin03.Tests
{
    public class SprTriTests
    {
        /// <summary>
        /// Index 0 holds the springers and index 1 the voussoirs, both read as Brep trees.
        /// </summary>
        private static GH_Structure<GH_Brep> Output(SprTri component, int index) =>
            (GH_Structure<GH_Brep>)component.Params.Output[index].VolatileData;

        /// <summary>
        /// Passes when any vertex lies within 1e-9 of the point, so vertex order does not matter.
        /// </summary>
        private static void AssertVertex(Brep brep, double x, double y, double z) =>
            Assert.Contains(brep.Vertices, v => v.Location.DistanceTo(new Point3d(x, y, z)) < 1e-9);

        // Two courses, each with a closed triangular prism under its first voussoir (at x = 0) and its last (x = 4).
        private static void AssertSpringers(GH_Structure<GH_Brep> springers, int branch, double shift)
        {
            var breps = springers.get_DataList(new GH_Path(branch)).Select(g => g.Value).ToList();
            Assert.Equal(4, breps.Count);
            for (var i = 0; i < 4; i++)
            {
                Assert.Equal(5, breps[i].Faces.Count);
                Assert.Equal(6, breps[i].Vertices.Count);
                // Even i is the springer at x = 0, odd i the one at x = 4, both in course i / 2;
                // the end voussoir's joint from (0, y, 0) to (-1/3, y, 0.5), extended down, meets
                // z = -0.5 at x = 1/3, and mirrored at x = 4 at 11/3.
                double x = i % 2 == 0 ? 0 : 4, toe = i % 2 == 0 ? 1.0 / 3 : 11.0 / 3;
                for (var y = i / 2; y <= i / 2 + 1; y++)
                {
                    AssertVertex(breps[i], shift + x, y, -0.5);
                    AssertVertex(breps[i], shift + x, y, 0);
                    AssertVertex(breps[i], shift + toe, y, -0.5);
                }
            }
        }

        [Fact]
        public void FlatVaultGetsFourSpringersAndItsVoussoirsInOrder()
        {
            var component = Program.Solve(Program.FlatVault(0));

            AssertSpringers(Output(component, 0), 0, 0);
            var voussoirs = Output(component, 1).get_DataList(new GH_Path(0)).Select(g => g.Value).ToList();
            Assert.Equal(8, voussoirs.Count);
            for (var i = 0; i < 8; i++)
            {
                // Voussoir i sits in course i / 4 at x = i % 4, so they must come out left to
                // right although FlatVault appends each course from x = 3 down.
                AssertVertex(voussoirs[i], i % 4, i / 4, 0);
                AssertVertex(voussoirs[i], i % 4 + 1, i / 4 + 1, 0);
            }
        }

        [Fact]
        public void EachBranchStandsOnItsOwnSpringerLines()
        {
            var springers = Output(Program.Solve(Program.FlatVault(0, 10)), 0);

            Assert.Equal(2, springers.PathCount);
            AssertSpringers(springers, 0, 0);
            AssertSpringers(springers, 1, 10);
        }

        [Fact]
        public void NothingWiredGivesEmptyOutputs()
        {
            // With nothing wired each input keeps the empty tree it got at registration.
            var component = Program.Solve();

            Assert.Equal(0, Output(component, 0).PathCount);
            Assert.Equal(0, Output(component, 1).PathCount);
        }

        [Fact]
        public void IconLoads()
        {
            var icon = new SprTri().Icon_24x24;

            Assert.Equal(24, icon.Width);
            Assert.Equal(24, icon.Height);
        }

        [Fact]
        public void PolylineUtilsAlignsSurfacesAndFindsTheNearestFaceNormal()
        {
            var down = NurbsSurface.CreateFromCorners(new Point3d(0, 0, 0), new Point3d(0, 1, 0), new Point3d(1, 1, 0),
                new Point3d(1, 0, 0));
            var up = NurbsSurface.CreateFromCorners(new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(1, 1, 0),
                new Point3d(0, 1, 0));
            // down's corners give dU = (0, 1, 0) and dV = (1, 0, 0), so its normal is (0, 0, -1)
            // and must be reversed; up must come back as the same object.
            Assert.True(down.AlignNormalToWorldZ().NormalAt(0.5, 0.5).Z > 0.999);
            Assert.Same(up, up.AlignNormalToWorldZ());

            var box = Brep.CreateFromBox(new[]
            {
                new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(1, 1, 0), new Point3d(0, 1, 0),
                new Point3d(0, 0, 1), new Point3d(1, 0, 1), new Point3d(1, 1, 1), new Point3d(0, 1, 1)
            });
            // The point is 0.2 from the face at x = 1 and farther from every other face, so that
            // face's outward normal (1, 0, 0) is expected.
            var normal = PolylineUtils.GetBrepNormalAtPoint(box, new Point3d(1.2, 0.5, 0.4), RhinoMath.ZeroTolerance);
            Assert.Equal(1, normal.X, 9);
            Assert.Equal(0, normal.Y, 9);
            Assert.Equal(0, normal.Z, 9);
        }
    }
}
