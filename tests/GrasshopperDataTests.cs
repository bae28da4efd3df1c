using System;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Xunit;

namespace Clayoo.Tests
{
    public class GrasshopperDataTests
    {
        /// <summary>A component in the shape of the primitives: a box and a segment count in, the
        /// box's corners as a mesh and the segment indices out.</summary>
        private class CornersComponent : GH_Component
        {
            public CornersComponent() : base("Corners", "Crn", "Box corners", "Test", "Primitives") { }
            public override Guid ComponentGuid => new Guid("0c5b0c57-7f52-4d3e-9a51-58f1f8f0b6a1");
            protected override void RegisterInputParams(GH_InputParamManager pManager)
            {
                var unit = new Interval(0, 1);
                pManager.AddBoxParameter("Box", "B", "", GH_ParamAccess.item, new Box(Plane.WorldXY, unit, unit, unit));
                pManager.AddIntegerParameter("Segments", "S", "", GH_ParamAccess.item);
            }
            protected override void RegisterOutputParams(GH_OutputParamManager pManager)
            {
                pManager.AddMeshParameter("Mesh", "M", "", GH_ParamAccess.item);
                pManager.AddIntegerParameter("Indices", "I", "", GH_ParamAccess.list);
            }
            protected override void SolveInstance(IGH_DataAccess DA)
            {
                Box box = Box.Unset;
                int segments = 0;
                if (!DA.GetData(0, ref box) || !DA.GetData(1, ref segments)) return;
                var mesh = new Mesh();
                foreach (var corner in box.GetCorners()) mesh.Vertices.Add(corner);
                DA.SetData(0, mesh);
                DA.SetDataList(1, Enumerable.Range(0, segments));
            }
        }

        [Fact]
        public void ComponentSolvesOncePerItemFromDefaultsAndConvertedInputs()
        {
            var component = new CornersComponent();
            component.CollectData();
            component.ComputeData();
            Assert.Contains("Input parameter S failed to collect data", component.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            Assert.Equal(0, component.Params.Output[0].VolatileDataCount);

            // Text and a fractional number reach the integer input as 2 and 3; the box keeps its default.
            component.Params.Input[1].AddVolatileData(new GH_Path(0), 0, "2");
            component.Params.Input[1].AddVolatileData(new GH_Path(0), 1, 2.6);
            component.ComputeData();
            Assert.Equal(GH_RuntimeMessageLevel.Blank, component.RuntimeMessageLevel);
            var meshes = component.Params.Output[0].VolatileData;
            Assert.Equal(2, meshes.DataCount);
            var mesh = ((GH_Mesh)meshes.get_Branch(0)[1]).Value;
            Assert.Equal(8, mesh.Vertices.Count);
            Assert.Equal(new Point3d(1, 1, 1), mesh.GetBoundingBox(true).Max);
            var indices = component.Params.Output[1].VolatileData;
            Assert.Equal(new[] { "{0;0}", "{0;1}" }, indices.Paths.Select(p => p.ToString()));
            Assert.Equal(new[] { 0, 1, 2 }, indices.get_Branch(1).Cast<GH_Integer>().Select(g => g.Value));
        }
    }
}
