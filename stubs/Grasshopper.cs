// Stand-in for Grasshopper, which cannot be had here: only the members that the plug-in, its example and its
// tests call. A component registers its params; ComputeData() runs SolveInstance on the inputs' VolatileData
// and sets the outputs' VolatileData.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess
    {
        item,
        list,
        tree
    }

    public class GH_Param
    {
        public string Name { get; internal set; }
        public string NickName { get; internal set; }
        public string Description { get; internal set; }
        public GH_ParamAccess Access { get; internal set; }
        /// <summary>
        /// Settable here so inputs can be wired by assignment; in Grasshopper VolatileData has no
        /// setter and is filled from the param's sources.
        /// </summary>
        public IGH_Structure VolatileData { get; set; }
    }

    public class GH_ComponentParamServer
    {
        public List<GH_Param> Input { get; } = new List<GH_Param>();
        public List<GH_Param> Output { get; } = new List<GH_Param>();
    }

    public abstract class GH_ParamManager
    {
        private readonly List<GH_Param> _params;

        internal GH_ParamManager(List<GH_Param> parameters)
        {
            _params = parameters;
        }

        public int AddBrepParameter(string name, string nickname, string description, GH_ParamAccess access) =>
            Add(name, nickname, description, access, new GH_Structure<GH_Brep>());

        public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) =>
            Add(name, nickname, description, access, new GH_Structure<GH_Curve>());

        public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access) =>
            Add(name, nickname, description, access, new GH_Structure<GH_Plane>());

        private int Add(string name, string nickname, string description, GH_ParamAccess access, IGH_Structure data)
        {
            _params.Add(new GH_Param
                { Name = name, NickName = nickname, Description = description, Access = access, VolatileData = data });
            return _params.Count - 1;
        }
    }

    public class GH_InputParamManager : GH_ParamManager
    {
        internal GH_InputParamManager(List<GH_Param> parameters) : base(parameters)
        {
        }
    }

    public class GH_OutputParamManager : GH_ParamManager
    {
        internal GH_OutputParamManager(List<GH_Param> parameters) : base(parameters)
        {
        }
    }

    public interface IGH_DataAccess
    {
        bool GetDataTree<T>(int index, out GH_Structure<T> tree);
        bool SetDataTree(int paramIndex, IGH_Structure tree);
    }

    public abstract class GH_Component
    {
        /// <summary>
        /// The description argument is dropped in this stub; Grasshopper's component keeps it as
        /// its Description.
        /// </summary>
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            NickName = nickname;
            Category = category;
            SubCategory = subCategory;
            RegisterInputParams(new GH_InputParamManager(Params.Input));
            RegisterOutputParams(new GH_OutputParamManager(Params.Output));
        }

        public string Name { get; }
        public string NickName { get; }
        public string Category { get; }
        public string SubCategory { get; }
        public GH_ComponentParamServer Params { get; } = new GH_ComponentParamServer();
        public abstract Guid ComponentGuid { get; }
        protected virtual Bitmap Icon => null;
        public Bitmap Icon_24x24 => Icon;

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);

        /// <summary>
        /// Runs SolveInstance once on whatever the inputs hold; Grasshopper's ComputeData first
        /// collects data from sources and may call SolveInstance many times, once per iteration of
        /// item or list access.
        /// </summary>
        public void ComputeData() => SolveInstance(new DataAccess(Params));

        private class DataAccess : IGH_DataAccess
        {
            private readonly GH_ComponentParamServer _params;

            public DataAccess(GH_ComponentParamServer parameters)
            {
                _params = parameters;
            }

            public bool GetDataTree<T>(int index, out GH_Structure<T> tree)
            {
                tree = (GH_Structure<T>)_params.Input[index].VolatileData;
                return true;
            }

            public bool SetDataTree(int paramIndex, IGH_Structure tree)
            {
                _params.Output[paramIndex].VolatileData = tree;
                return true;
            }
        }
    }
}

namespace Grasshopper.Kernel.Data
{
    public interface IGH_Structure
    {
    }

    public class GH_Path
    {
        private readonly int[] _indices;

        public GH_Path(params int[] indices)
        {
            _indices = indices;
        }

        public override bool Equals(object obj) => obj is GH_Path other && _indices.SequenceEqual(other._indices);
        public override int GetHashCode() => _indices.Aggregate(17, (hash, index) => hash * 31 + index);
        public override string ToString() => "{" + string.Join(";", _indices) + "}";
    }

    public class GH_Structure<T> : IGH_Structure
    {
        /// <summary>
        /// Paths stay in order of first append here; Grasshopper's GH_Structure keeps its paths
        /// sorted.
        /// </summary>
        public IList<GH_Path> Paths { get; } = new List<GH_Path>();
        public IList<List<T>> Branches { get; } = new List<List<T>>();
        public int PathCount => Paths.Count;

        /// <summary>
        /// A path not in the structure throws here, through index -1; Grasshopper's get_DataList
        /// gives null.
        /// </summary>
        public List<T> get_DataList(GH_Path path) => Branches[Paths.IndexOf(path)];

        public IEnumerable<T> AllData(bool skipNulls) => Branches.SelectMany(b => b).Where(x => !skipNulls || x != null);

        public void Append(T data) => Append(data, new GH_Path(0));

        public void Append(T data, GH_Path path) => AppendRange(new[] { data }, path);

        public void AppendRange(IEnumerable<T> data, GH_Path path)
        {
            if (!Paths.Contains(path))
            {
                Paths.Add(path);
                Branches.Add(new List<T>());
            }

            get_DataList(path).AddRange(data);
        }
    }
}

namespace Grasshopper.Kernel.Types
{
    public abstract class GH_Goo<T>
    {
        protected GH_Goo(T value)
        {
            Value = value;
        }

        public T Value { get; set; }
    }

    public class GH_Brep : GH_Goo<Brep>
    {
        public GH_Brep(Brep brep) : base(brep)
        {
        }
    }

    public class GH_Curve : GH_Goo<Curve>
    {
        public GH_Curve(Curve curve) : base(curve)
        {
        }
    }

    public class GH_Plane : GH_Goo<Plane>
    {
        public GH_Plane(Plane plane) : base(plane)
        {
        }
    }

    public class GH_Point : GH_Goo<Point3d>
    {
        public GH_Point(Point3d point) : base(point)
        {
        }
    }
}
