using System;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using VoussoirPlugin03.Components.Springers;

namespace VoussoirPlugin03.Example
{
    // Does Grasshopper's part: creates the component, hands it a sample vault and prints what comes back.
    public static class Program
    {
        public static void Main()
        {
            // One branch, unshifted, the same vault the tests solve.
            var component = Solve(FlatVault(0));
            Console.WriteLine($"{component.Name} ({component.NickName}): tab {component.Category}, panel {component.SubCategory}");
            foreach (var input in component.Params.Input)
                Console.WriteLine($"  input  {input.NickName}: {input.Name}");
            foreach (var output in component.Params.Output)
                Console.WriteLine($"  output {output.NickName}: {output.Name}");
            var icon = component.Icon_24x24;
            Console.WriteLine($"  icon {icon.Width}x{icon.Height}");

            // Output 0 holds the springers and output 1 the voussoirs. Both casts throw if the
            // component puts any other structure there.
            var springers = (GH_Structure<GH_Brep>)component.Params.Output[0].VolatileData;
            var voussoirs = (GH_Structure<GH_Brep>)component.Params.Output[1].VolatileData;
            foreach (var path in springers.Paths)
            {
                Console.WriteLine($"branch {path}: {springers.get_DataList(path).Count} springers");
                foreach (var springer in springers.get_DataList(path).Select(g => g.Value))
                    Console.WriteLine($"  {springer.Faces.Count} faces, vertices " + string.Join(" ",
                        springer.Vertices.Select(v => $"({v.Location.X:0.###}, {v.Location.Y:0.###}, {v.Location.Z:0.###})")));
                // The voussoir output must carry every path the springer output has, since
                // get_DataList looks a branch up by its path.
                Console.WriteLine($"  {voussoirs.get_DataList(path).Count} voussoirs");
            }
        }

        // Creates the component and solves it on the inputs, handed to its params as Grasshopper does.
        public static SprTri Solve(params IGH_Structure[] inputs)
        {
            var component = new SprTri();
            // Inputs go to params by position. Params left out keep the empty structure they were
            // registered with, and more inputs than params throw.
            for (var i = 0; i < inputs.Length; i++)
                component.Params.Input[i].VolatileData = inputs[i];
            component.ComputeData();
            return component;
        }

        // The inputs S, L, V and Pu of a flat vault over x 0..4, y 0..2, shifted along x, one branch per shift:
        // two courses of four voussoirs, their joints on lines through (2, y, -3).
        public static IGH_Structure[] FlatVault(params double[] shifts)
        {
            var surfaces = new GH_Structure<GH_Brep>();
            var springerLines = new GH_Structure<GH_Curve>();
            var voussoirs = new GH_Structure<GH_Brep>();
            var planes = new GH_Structure<GH_Plane>();
            for (var branch = 0; branch < shifts.Length; branch++)
            {
                var path = new GH_Path(branch);
                var shift = shifts[branch];
                // Only x is shifted, so every branch is the same vault moved along x.
                Point3d P(double x, double y, double z) => new Point3d(x + shift, y, z);
                // Gives the top of the joint whose base is at x. With a height of 0.5, each joint
                // leans (x - 2) / 3 in x per unit of z, so it reaches x = 2 at z = -3. For x = 4
                // the top is at 4.333, and for x = 0 it is at -0.333.
                double Extrados(double x) => x + (x - 2) / 6;

                // given with its normal pointing down
                surfaces.Append(new GH_Brep(NurbsSurface.CreateFromCorners(P(0, 0, 0), P(0, 2, 0), P(4, 2, 0), P(4, 0, 0))
                    .ToBrep()), path);
                // Springer lines run along y at both ends of the span, 0.5 below the surface.
                springerLines.Append(new GH_Curve(new LineCurve(new Line(P(0, 0, -0.5), P(0, 2, -0.5)))), path);
                springerLines.Append(new GH_Curve(new LineCurve(new Line(P(4, 0, -0.5), P(4, 2, -0.5)))), path);
                // These are the planes y = 0, 1 and 2, each with normal -Y, which bound the two
                // courses.
                for (var y = 0; y <= 2; y++)
                    planes.Append(new GH_Plane(new Plane(P(2, y, 0), new Vector3d(1, 0, 0), Vector3d.ZAxis)), path);
                // handed in right to left, for the component to order
                for (var y = 0; y < 2; y++)
                for (var x = 3; x >= 0; x--)
                    voussoirs.Append(new GH_Brep(Brep.CreateFromBox(new[]
                    {
                        P(x, y, 0), P(x + 1, y, 0), P(x + 1, y + 1, 0), P(x, y + 1, 0),
                        P(Extrados(x), y, 0.5), P(Extrados(x + 1), y, 0.5), P(Extrados(x + 1), y + 1, 0.5),
                        P(Extrados(x), y + 1, 0.5)
                    })), path);
            }

            // Kept in the order of the component's inputs S, L, V, Pu.
            return new IGH_Structure[] { surfaces, springerLines, voussoirs, planes };
        }
    }
}
