using System.Collections.Generic;
using System.Linq;
using Clay4Rhino.DocObjects;
using Clayoo4Grasshopper.Components.Decompose;
using Clayoo4Grasshopper.Components.Edition;
using Clayoo4Grasshopper.Components.Primitives;
using Clayoo4Grasshopper.Data;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Xunit;

namespace Clayoo.Tests
{
    public class GrasshopperEditionTests
    {
        /// <summary>A box clay object of 10 x 10 x 10 from x0 on, one segment a side (6 faces, 8 vertices).</summary>
        private static ClayObject Box(double x0 = 0)
        {
            ClayooHost.Start();
            var box = new ComponentClayBox();
            // With x0 = 10 this box starts where the default one ends, so the two share the plane
            // x = 10.
            ComponentSolver.Solve(box, "Box", new Box(Plane.WorldXY, new Interval(x0, x0 + 10), new Interval(0, 10), new Interval(0, 10)),
                "Segments X", 1, "Segments Y", 1, "Segments Z", 1);
            return (ClayObject)Output(box, 0).Single();
        }

        /// <summary>
        /// AllData(true) skips null items, and ScriptVariable unwraps each goo into the object it
        /// holds.
        /// </summary>
        private static List<object> Output(GH_Component component, int index) =>
            component.Params.Output[index].VolatileData.AllData(true).Select(goo => ((IGH_Goo)goo).ScriptVariable()).ToList();

        /// <summary>
        /// Expects exactly one output object; Single throws on none or several.
        /// </summary>
        private static ClayKernel.Geometry.Clay Result(GH_Component component) => ((ClayObjectBase)Output(component, 0).Single()).GetClay();

        [Fact]
        public void ExplodeGivesOneClayObjectPerFace()
        {
            var component = new ComponentClayExplode();
            Assert.True(ComponentSolver.Solve(component, "Clay Object", Box()));
            var pieces = Output(component, 0).Cast<ClayObjectBase>().Select(piece => piece.GetClay()).ToList();
            // Each face becomes its own quad, so the 8 shared corners turn into 4 per piece, 24 in
            // all.
            Assert.Equal(6, pieces.Count);
            Assert.All(pieces, piece => Assert.Equal((1, 4), (piece.Faces.Length, piece.Vertices.Length)));
            // Each corner lists the two edges that end at it.
            Assert.All(pieces, piece => Assert.All(Enumerable.Range(0, 4), v => Assert.All(piece.Vertices[v].Edges, e => Assert.Contains(v, new[] { piece.Edges[e].I, piece.Edges[e].J }))));
        }

        [Fact]
        public void DeleteFaceRemovesTheFace()
        {
            var component = new ComponentClayDeleteFace();
            Assert.True(ComponentSolver.Solve(component, "Clay Object", Box(), "Faces Indices", 0));
            // The face goes but its corners stay: 5 faces, still 8 vertices.
            Assert.Equal((5, 8), (Result(component).Faces.Length, Result(component).Vertices.Length));
        }

        [Fact]
        public void ExtrudePullsTheFaceOutByTheDistance()
        {
            var component = new ComponentClayExtrude();
            Assert.True(ComponentSolver.Solve(component, "Clay Object", Box(), "Faces Indices", 0, "Distance", 2.0));
            var clay = Result(component);
            // 5 untouched faces, the moved cap and 4 side walls make 10 faces; 8 corners plus 4
            // new ones make 12 vertices.
            Assert.Equal((10, 12), (clay.Faces.Length, clay.Vertices.Length));
            var size = clay.GetBoundingBox().Diagonal;
            // The box grows by 2 along one axis only: 10 + 10 + 12 = 32.
            Assert.Equal(32, size.X + size.Y + size.Z, 6);
            Assert.Single(Output(component, 1));
        }

        [Fact]
        public void WeldMergesTheTouchingVerticesOfTwoBoxes()
        {
            var component = new ComponentClayWeld();
            var boxes = new[] { Box(), Box(10) };
            // Each box and the indices of its own vertices go on branch i, so each list of indices
            // pairs with its box.
            for (int i = 0; i < 2; i++)
            {
                ((GH_PersistentParam<DataClayObject>)component.Params.Input[0]).PersistentData.Append(new DataClayObject(boxes[i]), new GH_Path(i));
                var clay = boxes[i].GetClay();
                // The exact comparison holds because the corners sit on whole numbers; 4 corners
                // of each box lie at x = 10.
                foreach (int v in Enumerable.Range(0, 8).Where(v => clay.Vertices[v].Location.X == 10))
                    ((Param_Integer)component.Params.Input[1]).PersistentData.Append(new GH_Integer(v), new GH_Path(i));
            }
            Assert.True(ComponentSolver.Solve(component, "Tolerance", 0.1));
            // 16 vertices, with the 4 coinciding pairs merged, leave 12.
            Assert.Equal(12, Result(component).Vertices.Length);
        }

        [Fact]
        public void InsetMakesAFaceInsideTheFaceByTheDistance()
        {
            var component = new ComponentClayInset();
            Assert.True(ComponentSolver.Solve(component, "Clay Object", Box(), "Faces Indices", 0, "Distance", 1.0));
            var clay = Result(component);
            // The inset adds an inner face and a ring of 4: 5 + 1 + 4 = 10 faces, 8 + 4 = 12
            // vertices.
            Assert.Equal((10, 12), (clay.Faces.Length, clay.Vertices.Length));
            int face = (int)Output(component, 1).Single();
            var inset = new BoundingBox(clay.Faces[face].Vertices.Select(v => (Point3d)clay.Vertices[v].Location));
            // Face 0 lies at z = 0, from 0 to 10; inset by 1 on each side, it spans 1 to 9.
            Assert.True(inset.Min.DistanceTo(new Point3d(1, 1, 0)) < 1e-6 && inset.Max.DistanceTo(new Point3d(9, 9, 0)) < 1e-6);
        }

        [Fact]
        public void ShellThickensTheBoxLessTheFace()
        {
            var component = new ComponentClayShell();
            Assert.True(ComponentSolver.Solve(component, "Clay Object", Box(), "Faces Indices", 0, "Distance", 1.0));
            // 5 outer faces, 5 inner faces and 4 rim faces at the open side make 14; 8 outer plus
            // 8 inner corners make 16.
            Assert.Equal((14, 16), (Result(component).Faces.Length, Result(component).Vertices.Length));
        }

        [Fact]
        public void ShellThickensTheWholePlaneWithoutFaces()
        {
            ClayooHost.Start();
            var plane = new ComponentClayPlane();
            ComponentSolver.Solve(plane, "Segments X", 2, "Segments Y", 2);
            var component = new ComponentClayShell();
            Assert.True(ComponentSolver.Solve(component, "Clay Object", Output(plane, 0).Single(), "Distance", 1.0));
            // The 2 x 2 plane has 4 faces and 9 vertices: 4 on top, 4 below and 8 along the border
            // make 16 faces, and 9 x 2 make 18 vertices.
            Assert.Equal((16, 18), (Result(component).Faces.Length, Result(component).Vertices.Length));
        }

        [Fact]
        public void WindowOpensTheInsetFace()
        {
            var component = new ComponentClayWindow();
            Assert.True(ComponentSolver.Solve(component, "Clay Object", Box(), "Faces Indices", 0));
            // The same as the inset less the inner face: 10 - 1 = 9 faces, still 12 vertices.
            Assert.Equal((9, 12), (Result(component).Faces.Length, Result(component).Vertices.Length));
        }
    }
}
