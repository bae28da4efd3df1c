using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Clay4Rhino.DocObjects;
using ClayKernel.Geometry;
using Clayoo4Grasshopper.Components.Edition;
using Clayoo4Grasshopper.Components.Primitives;
using Clayoo4Grasshopper.Components.Selection;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Gumballs;
using Rhino.Geometry;
using Xunit;

namespace Clayoo.Tests
{
    public class GrasshopperBridgeAndPrimitivesTests
    {
        /// <summary>
        /// Single() throws unless output 0 holds exactly one item across all branches, so each
        /// helper also checks that a solve gave one result.
        /// </summary>
        private static IGH_Goo Goo(GH_Component component) => (IGH_Goo)component.Params.Output[0].VolatileData.AllData(true).Single();

        /// <summary>
        /// The goo's ScriptVariable is the clay object itself; its Clay is the topology the
        /// assertions count.
        /// </summary>
        private static Clay Output(GH_Component component) => ((ClayObjectBase)Goo(component).ScriptVariable()).GetClay();

        /// <summary>A 9 x 9 x 9 box of 3 x 3 x 3 faces: face 13 is the middle of its top, face 31 of its +X side.</summary>
        private static IGH_Goo Box()
        {
            // 3 segments a side give 6 x 9 = 54 faces.
            var box = new ComponentClayBox();
            ComponentSolver.Solve(box, "Box", new Box(Plane.WorldXY, new Interval(0, 9), new Interval(0, 9), new Interval(0, 9)),
                "Segments X", 3, "Segments Y", 3, "Segments Z", 3);
            return Goo(box);
        }

        [Fact]
        public void BridgeJoinsTwoFacesOfAClayStraightAlongACurveAndTangentially()
        {
            // Every test starts the host before it builds a component.
            ClayooHost.Start();
            IGH_Goo box = Box();
            // The curve leaves face 13's center (4.5, 4.5, 9), rises to z 20, swings out to x 20
            // and comes back in to face 31's center (9, 4.5, 4.5).
            var curve = new PolylineCurve(new[] { new Point3d(4.5, 4.5, 9), new Point3d(4.5, 4.5, 20), new Point3d(20, 4.5, 4.5), new Point3d(9, 4.5, 4.5) });
            // Mode 0 is straight, 1 along the curve, 2 tangential.
            foreach (int mode in new[] { 0, 1, 2 })
            {
                var bridge = new ComponentClayBridgeByFaces();
                // The second face list bears the first one's name: it is given as the parameter's own data.
                ((Param_Integer)bridge.Params.Input[3]).SetPersistentData(31);
                Assert.True(ComponentSolver.Solve(bridge, "Clay Object", box, "Faces Indices", 13, "Segments", 4, "Bridge Mode", mode, "Curve", curve));
                Clay clay = Output(bridge);
                // 54 faces less the two bridged, plus 4 around by 4 along; 4 new rings of 4 vertices.
                Assert.Equal(68, clay.Faces.Length);
                Assert.Equal(68, clay.Vertices.Length);
                // Straight it runs inside the box; along the curve and tangentially it leaves the top upwards.
                Assert.Equal(mode != 0, clay.GetBoundingBox().Max.Z > 9.5);
            }
        }

        [Fact]
        public void TorusIsBuiltOnItsPlaneWithItsRadiusThicknessAndSegments()
        {
            ClayooHost.Start();
            var torus = new ComponentClayTorus();
            // Thickness is the tube's radius: 5 + 2 = 7 about x 1 and y 2 gives -6..8 and -5..9,
            // and 3 ± 2 gives z 1..5; 8 around by 4 gives 32 faces.
            Assert.True(ComponentSolver.Solve(torus, "Plane", new Plane(new Point3d(1, 2, 3), Vector3d.ZAxis), "Radius", 5.0, "Thickness", 2.0,
                "Segments Around", 8, "Segments Z", 4));
            Clay clay = Output(torus);
            Assert.Equal(32, clay.Faces.Length);
            BoundingBox bounds = clay.GetBoundingBox();
            // Checked within 1e-5, as the ring points come from sines and cosines.
            Assert.True(bounds.Min.DistanceTo(new Point3d(-6, -5, 1)) < 1e-5 && bounds.Max.DistanceTo(new Point3d(8, 9, 5)) < 1e-5);
        }

        [Fact]
        public void CylinderIsBuiltWithItsSizeSegmentsAndCaps()
        {
            ClayooHost.Start();
            var cylinder = new ComponentClayCylinder();
            // Radius 2 about (1, 2, 3) and height 5 span x -1..3, y 0..4, z 3..8.
            Assert.True(ComponentSolver.Solve(cylinder, "Plane", new Plane(new Point3d(1, 2, 3), Vector3d.ZAxis), "Radius", 2.0, "Height", 5.0,
                "Segments Around", 8, "Segments Z", 3, "Cap Top", 2, "Cap Bottom", 0));
            Clay clay = Output(cylinder);
            // 8 by 3 side faces and one n-gon on the top, none on the bottom.
            Assert.Equal(25, clay.Faces.Length);
            Assert.Equal(new BoundingBox(new Point3d(-1, 0, 3), new Point3d(3, 4, 8)), clay.GetBoundingBox());
            // The only 8-edged face is the top cap, at z 3 + 5 = 8.
            Assert.Equal(8, clay.ComputeFaceCenter(clay.Faces.ToList().FindIndex(f => f.CurrentEdges == 8)).Z, 4);
        }

        [Fact]
        public void TruncatedConeIsBuiltWithItsTwoRadiiHeightSegmentsAndCaps()
        {
            ClayooHost.Start();
            var cone = new ComponentClayConeTruncated();
            // With no plane the cone stands on the world origin, the bottom radius 3 setting its
            // width.
            Assert.True(ComponentSolver.Solve(cone, "Top Radius", 1.0, "Bottom Radius", 3.0, "Height", 4.0, "Segments Around", 8, "Segments Z", 2,
                "Cap Top", 0, "Cap Bottom", 2));
            Clay clay = Output(cone);
            // 8 around by 2 along gives 16 side faces, plus the bottom cap.
            Assert.Equal(17, clay.Faces.Length);
            Assert.Equal(new BoundingBox(new Point3d(-3, -3, 0), new Point3d(3, 3, 4)), clay.GetBoundingBox());
            // The top ring's vertices reach x 1, the top radius; z > 3.99 takes the ring at height
            // 4 despite rounding.
            Assert.Equal(1, clay.Vertices.Where(v => v.Location.Z > 3.99).Max(v => v.Location.X), 4);
        }

        [Fact]
        public void SelectionIndicesGivesTheFacesSelectedOnTheClayWhileClayooIsOn()
        {
            ClayooHost.Start();
            var clayObject = (ClayObjectBase)Box().ScriptVariable();
            clayObject.SelectSubObject(new ComponentIndex(ComponentIndexType.MeshFace, 13), true, true);
            clayObject.SelectSubObject(new ComponentIndex(ComponentIndexType.MeshFace, 31), true, true);
            var component = new ComponentSelectionIndices();
            // The Get Selection menu item marks the selection to be read, then solves.
            FieldInfo getSelection = typeof(ComponentSelectionIndices).GetField("m_NeedCheck", BindingFlags.Instance | BindingFlags.NonPublic);
            getSelection.SetValue(component, true);
            // With the selection callback off, the solve fails even with faces selected.
            Assert.False(ComponentSolver.Solve(component, "Clay Object", clayObject));
            try
            {
                SelectionCallback.Instance.IsActive = true;
                SelectionCallback.Instance.SelectionMode = ClayKernel.SelectionMode.Face;
                Assert.True(ComponentSolver.Solve(component, "Clay Object", clayObject));
                // Sorted, as only which faces come out is checked, not their order.
                Assert.Equal(new[] { 13, 31 }, component.Params.Output[0].VolatileData.AllData(true).Select(g => ((GH_Integer)g).Value).OrderBy(i => i));
            }
            finally
            {
                // The callback is a shared singleton; it is put back so other tests find it off
                // and in object mode.
                SelectionCallback.Instance.IsActive = false;
                SelectionCallback.Instance.SelectionMode = ClayKernel.SelectionMode.Object;
            }
        }
    }
}
