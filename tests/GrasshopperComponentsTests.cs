using System.Collections.Generic;
using System.Linq;
using Clay4Rhino.DocObjects;
using ClayKernel.Geometry;
using Clayoo4Grasshopper.Components.Creation;
using Clayoo4Grasshopper.Components.Decompose;
using Clayoo4Grasshopper.Components.Primitives;
using Clayoo4Grasshopper.Components.SubD;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Xunit;

namespace Clayoo.Tests
{
    public class GrasshopperComponentsTests
    {
        /// <summary>The plain values of a component's output.</summary>
        private static List<object> Out(GH_Component component, int output = 0) =>
            component.Params.Output[output].VolatileData.AllData(true).Select(goo => ((IGH_Goo)goo).ScriptVariable()).ToList();

        /// <summary>
        /// Throws unless the component gave exactly one clay.
        /// </summary>
        private static Clay OutClay(GH_Component component) => ((ClayObjectBase)Out(component).Single()).GetClay();

        /// <summary>A clay plane of the plane component, the input a Grasshopper wire gives the next component.</summary>
        private static ClayObjectBase ClayPlane(int segmentsX, int segmentsY)
        {
            // Only the segment counts are set; the other inputs keep their defaults.
            var plane = new ComponentClayPlane();
            Assert.True(ComponentSolver.Solve(plane, "Segments X", segmentsX, "Segments Y", segmentsY));
            return (ClayObjectBase)Out(plane).Single();
        }

        private static ClayObjectBase ClayBox()
        {
            var box = new ComponentClayBox();
            // With its default size the box spans -0.5..0.5 on each axis, which the draw tests
            // below rely on.
            Assert.True(ComponentSolver.Solve(box, "Segments X", 1, "Segments Y", 1, "Segments Z", 1));
            return (ClayObjectBase)Out(box).Single();
        }

        /// <summary>Every item points away from the point (as the outer normals of a convex clay do).</summary>
        private static void AssertOutward(IEnumerable<Point3d> positions, IEnumerable<Vector3d> normals, Point3d center) =>
            Assert.All(positions.Zip(normals, (p, n) => (p - center) * n), dot => Assert.True(dot > 0));

        /// <summary>
        /// Reads a private list declared on ComponentDrawBase; the cast fails if the field is not a
        /// List&lt;T&gt;.
        /// </summary>
        private static List<T> Field<T>(GH_Component component, string name) =>
            (List<T>)typeof(ComponentDrawBase).GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(component);

        [Fact]
        public void BoxGivesAClayObjectOfTheBoxWithItsSegments()
        {
            ClayooHost.Start();
            var component = new ComponentClayBox();
            // On a plane given by its origin and normal, whose x axis is world X; one clay a
            // segment count, the one box reused for the second (longest list).
            var box = new Box(new Plane(Point3d.Origin, Vector3d.ZAxis), new Interval(0, 10), new Interval(0, 20), new Interval(0, 30));
            // Two segment counts and one box give two clays.
            Assert.True(ComponentSolver.Solve(component, "Box", box, "Segments X", new[] { 2, 3 }));
            var clays = Out(component).Select(o => ((ClayObjectBase)o).GetClay()).ToList();
            Assert.All(clays, clay => Assert.Equal(new Point3d(10, 20, 30), clay.GetBoundingBox().Max));
            // The vertices on the edge along X at y 0, z 0 are one more than the segments: 3 for
            // 2, 4 for 3. Exact zeros hold because this box sits on the world axes.
            Assert.Equal(new[] { 2, 3 }, clays.Select(clay => clay.Vertices.Count(v => v.Location.Y == 0 && v.Location.Z == 0) - 1));
            // On a plane turned about Z the clay's corners are the turned box's corners.
            box = new Box(new Plane(Point3d.Origin, new Vector3d(1, 1, 0), new Vector3d(-1, 1, 0)), new Interval(0, 10), new Interval(0, 20), new Interval(0, 30));
            Assert.True(ComponentSolver.Solve(component, "Box", box));
            var turned = OutClay(component);
            // The turned corners are matched within 1e-3, not exactly.
            Assert.All(box.GetCorners(), c => Assert.Contains(turned.Vertices, v => ((Point3d)v.Location).DistanceTo(c) < 1e-3));
        }

        [Fact]
        public void ConeGivesAClayConeOfItsRadiusHeightAndSegments()
        {
            ClayooHost.Start();
            var component = new ComponentClayCone();
            Assert.True(ComponentSolver.Solve(component, "Radius", 2.0, "Height", 5.0, "Segments Around", 6, "Segments Z", 3));
            var clay = OutClay(component);
            // 6 around by 3 along gives 18 side faces and no base cap.
            Assert.Equal(18, clay.Faces.Length);
            // Three rings of 6 plus the apex.
            Assert.Equal(6 * 3 + 1, clay.Vertices.Length);
            BoundingBox bb = clay.GetBoundingBox();
            // A ring vertex lies on the x axis, so the width reaches the full radius 2.
            Assert.Equal(5, bb.Diagonal.Z, 3);
            Assert.Equal(2, bb.Max.X, 3);
        }

        [Fact]
        public void EllipsoidGivesAClayOfItsThreeRadii()
        {
            ClayooHost.Start();
            var component = new ComponentClayEllipsoid();
            Assert.True(ComponentSolver.Solve(component, "Radius X", 1.0, "Radius Y", 2.0, "Radius Z", 3.0));
            BoundingBox bb = OutClay(component).GetBoundingBox();
            // Each span is twice its radius: 2, 4, 6.
            Assert.Equal(new[] { 2.0, 4.0, 6.0 }, new[] { bb.Diagonal.X, bb.Diagonal.Y, bb.Diagonal.Z }.Select(d => System.Math.Round(d, 3)));
        }

        [Fact]
        public void PlaneGivesAGridClayOfItsSizeAndSegments()
        {
            ClayooHost.Start();
            var component = new ComponentClayPlane();
            Assert.True(ComponentSolver.Solve(component, "Size X", 4.0, "Size Y", 6.0, "Segments X", 2, "Segments Y", 3));
            var clay = OutClay(component);
            // 2 x 3 faces on a grid of (2 + 1) x (3 + 1) = 12 vertices.
            Assert.Equal(6, clay.Faces.Length);
            Assert.Equal(12, clay.Vertices.Length);
            Assert.Equal(new Vector3d(4, 6, 0), clay.GetBoundingBox().Diagonal);
        }

        [Fact]
        public void SphereGivesAClayOfItsRadius()
        {
            ClayooHost.Start();
            var component = new ComponentClaySphere();
            Assert.True(ComponentSolver.Solve(component, "Radius", 3.0, "Plane", new Plane(new Point3d(1, 2, 3), Vector3d.ZAxis)));
            // Every vertex lies at the radius from the plane's origin, to 3 decimals.
            Assert.All(OutClay(component).Vertices, v => Assert.Equal(3, ((Point3d)v.Location).DistanceTo(new Point3d(1, 2, 3)), 3));
        }

        [Fact]
        public void ConvertMeshGivesAClayOfTheMeshFacesAndVertices()
        {
            ClayooHost.Start();
            var component = new ComponentClayConvertMesh();
            Mesh mesh = Mesh.CreateFromBox(new BoundingBox(0, 0, 0, 1, 2, 3), 1, 1, 1);
            Assert.True(ComponentSolver.Solve(component, "Mesh", mesh));
            var clay = OutClay(component);
            Assert.Equal(6, clay.Faces.Length);
            Assert.Equal(8, clay.Vertices.Length);
            Assert.Equal(new Point3d(1, 2, 3), clay.GetBoundingBox().Max);
        }

        [Fact]
        public void LoftGivesAClayThroughItsSections()
        {
            ClayooHost.Start();
            var component = new ComponentClayLoft();
            var circles = new List<Curve> { new Circle(Plane.WorldXY, 2).ToNurbsCurve(), new Circle(new Point3d(0, 0, 10), 4).ToNurbsCurve() };
            // 8 around by 5 along gives 40 faces; the larger circle sets the width of 8.
            Assert.True(ComponentSolver.Solve(component, "Curves", circles, "Segments", 8, "Segments Along", 5));
            var clay = OutClay(component);
            BoundingBox bb = clay.GetBoundingBox();
            Assert.Equal(10, bb.Diagonal.Z, 3);
            Assert.Equal(8, bb.Diagonal.X, 1);
            Assert.Equal(40, clay.Faces.Length);
            // Closed, the two curves loft back to the first.
            Assert.True(ComponentSolver.Solve(component, "Curves", circles, "Segments", 8, "Segments Along", 5, "Closed", true));
            // Closing the loft keeps it within the same height of 10.
            Assert.Equal(10, OutClay(component).GetBoundingBox().Diagonal.Z, 3);
        }

        [Fact]
        public void RevolveTurnsItsProfileAroundThePlaneAxis()
        {
            ClayooHost.Start();
            var component = new ComponentClayRevolve();
            var profile = new LineCurve(new Point3d(5, 0, 0), new Point3d(5, 0, 10));
            Assert.True(ComponentSolver.Solve(component, "Curve", profile, "Segments Around", 12, "Segments Z", 3));
            var clay = OutClay(component);
            // 12 around by 3 along gives 36 faces on 4 rows of 12 vertices.
            Assert.Equal(36, clay.Faces.Length);
            Assert.Equal(12 * 4, clay.Vertices.Length);
            BoundingBox bb = clay.GetBoundingBox();
            // The profile at x 5 turned about Z spans 2 x 5 = 10.
            Assert.Equal(10, bb.Diagonal.X, 3);
            Assert.Equal(10, bb.Diagonal.Z, 3);
        }

        [Fact]
        public void SweepCarriesItsProfileAlongOneRailOrBetweenTwo()
        {
            ClayooHost.Start();
            var rail = new LineCurve(new Point3d(0, 0, 0), new Point3d(0, 10, 0));
            var arch = new ArcCurve(new Arc(new Point3d(0, 0, 0), new Point3d(2, 0, 2), new Point3d(4, 0, 0)));
            var component = new ComponentClaySweep();
            Assert.True(ComponentSolver.Solve(component, "Profiles", arch, "Rail1", rail, "Segments Around", 4));
            // The arch is 4 wide and 2 high, the rail 10 long in Y.
            Assert.Equal(new Vector3d(4, 10, 2), OutClay(component).GetBoundingBox().Diagonal);
            // A second rail moving off to 8 from the first: the arch widens to span them.
            Assert.True(ComponentSolver.Solve(component, "Profiles", arch, "Rail1", rail, "Segments Around", 4,
                "Rail2", new LineCurve(new Point3d(4, 0, 0), new Point3d(8, 10, 0))));
            Assert.Equal(new Vector3d(8, 10, 2), OutClay(component).GetBoundingBox().Diagonal);
        }

        [Fact]
        public void BasicGivesACopyOfTheClayUnsmoothed()
        {
            ClayooHost.Start();
            // At smooth level 2 each of the 4 faces shows as 4 x 4 = 16 mesh faces.
            var input = Gumballs.ClayMeshBuilder.CreateClayObject(ClayPlane(2, 2).GetClay(), ClayKernel.VisualizationMode.Smooth, 2);
            var component = new ComponentClayBasic();
            Assert.True(ComponentSolver.Solve(component, "Clay Object", input));
            var output = (ClayObject)Out(component).Single();
            // The output holds its own clay, not the input's.
            Assert.NotSame(input.GetClay(), output.GetClay());
            Assert.Equal(4 * 16, ((ClayObject)input).MeshGeometry.Faces.Count);
            Assert.Equal(4, output.MeshGeometry.Faces.Count);
        }

        [Fact]
        public void SmoothGivesTheClaySubdividedToItsLevelAndItsMesh()
        {
            ClayooHost.Start();
            var component = new ComponentClaySmooth();
            Assert.True(ComponentSolver.Solve(component, "Clay Object", ClayBox(), "Smooth Level", 2));
            Assert.Equal(6, ((ClayObjectBase)Out(component).Single()).GetClay().Faces.Length);
            var mesh = (Mesh)Out(component, 1).Single();
            // Level 2 splits each of the 6 faces into 16; smoothing draws the mesh inside the unit
            // box, so it is narrower than 1.
            Assert.Equal(6 * 16, mesh.Faces.Count);
            Assert.True(mesh.GetBoundingBox(true).Diagonal.X < 1);
        }

        [Fact]
        public void MeshSmoothSubdividesTheMeshToItsLevel()
        {
            ClayooHost.Start();
            var component = new ComponentMeshSmooth();
            Mesh mesh = Mesh.CreateFromBox(new BoundingBox(0, 0, 0, 2, 2, 2), 1, 1, 1);
            Assert.True(ComponentSolver.Solve(component, "Mesh", mesh, "Smooth Level", 2));
            var smooth = (Mesh)Out(component).Single();
            Assert.Equal(6 * 16, smooth.Faces.Count);
            // A closed quad mesh of 96 faces has 192 edges, and V - E + F = 2 gives 98 vertices.
            Assert.Equal(98, smooth.Vertices.Count);
            Assert.True(smooth.GetBoundingBox(true).Diagonal.X < 2);
        }

        [Fact]
        public void DecomposeEdgesSortsTheEdgesByTheirFaces()
        {
            ClayooHost.Start();
            var component = new ComponentDecomposeEdges();
            Assert.True(ComponentSolver.Solve(component, "Clay Object", ClayPlane(2, 3)));
            // A 2 x 3 grid has 2 x 4 + 3 x 3 = 17 edges: 10 on the border and 7 inside; the fourth
            // output is empty for this grid.
            Assert.Equal(new[] { 17, 10, 7, 0 }, Enumerable.Range(0, 4).Select(i => Out(component, i).Count));
        }

        [Fact]
        public void DecomposeFacesSortsTheFacesByCornersAndBorder()
        {
            ClayooHost.Start();
            var component = new ComponentDecomposeFaces();
            Assert.True(ComponentSolver.Solve(component, "Clay Object", ClayPlane(3, 3)));
            // Of the 9 faces, 8 touch the border and only the middle one, which the last output
            // gives as index 4, does not.
            Assert.Equal(new[] { 9, 0, 9, 0, 8, 1 }, Enumerable.Range(0, 6).Select(i => Out(component, i).Count));
            Assert.Equal(4, Out(component, 5).Single());
        }

        [Fact]
        public void DecomposeVerticesSortsTheVerticesByBorderAndValence()
        {
            ClayooHost.Start();
            var component = new ComponentDecomposeVertices();
            Assert.True(ComponentSolver.Solve(component, "Clay Object", ClayPlane(3, 3)));
            // The 16 vertices are 12 on the border and 4 inside; output 1 is empty as none is
            // non-manifold.
            Assert.Equal(new[] { 16, 0, 12, 4, 4, 12 }, Enumerable.Range(0, 6).Select(i => Out(component, i).Count));
        }

        [Fact]
        public void DecomposeVerticesFlagsTheEndsOfAnEdgeOfFourFacesNonManifold()
        {
            ClayooHost.Start();
            var mesh = new Mesh();
            // Vertices 0 and 1 make one edge, and the four quads below all share it.
            mesh.Vertices.Add(0, 0, 0);
            mesh.Vertices.Add(0, 0, 1);
            foreach (var d in new[] { Vector3d.XAxis, Vector3d.YAxis, -Vector3d.XAxis, -Vector3d.YAxis })
                mesh.Faces.AddFace(0, mesh.Vertices.Add(new Point3d(d)), mesh.Vertices.Add(new Point3d(d) + Vector3d.ZAxis), 1);
            var convert = new ComponentClayConvertMesh();
            Assert.True(ComponentSolver.Solve(convert, "Mesh", mesh));
            var component = new ComponentDecomposeVertices();
            Assert.True(ComponentSolver.Solve(component, "Clay Object", Out(convert).Single()));
            // Only the ends of that four-face edge come out of output 1.
            Assert.Equal(new object[] { 0, 1 }, Out(component, 1));
        }

        [Fact]
        public void DrawEdgesPlacesALabelOnEachEdgeMidpointFacingOut()
        {
            ClayooHost.Start();
            var component = new ComponentDrawEdges();
            Assert.True(ComponentSolver.Solve(component, "Clay Object", ClayBox()));
            var positions = Field<Point3d>(component, "_positions");
            Assert.Equal(12, positions.Count);
            // The edges' midpoints lie half a unit off two axes, such as (0, -0.5, -0.5).
            Assert.Contains(new Point3d(0, -0.5, -0.5), positions);
            AssertOutward(positions, Field<Vector3d>(component, "_normals"), Point3d.Origin);
        }

        [Fact]
        public void DrawFacesPlacesALabelOnEachFaceCenterFacingOut()
        {
            ClayooHost.Start();
            var component = new ComponentDrawFaces();
            Assert.True(ComponentSolver.Solve(component, "Clay Object", ClayBox()));
            var positions = Field<Point3d>(component, "_positions");
            Assert.Equal(6, positions.Count);
            // The top face's center lies at (0, 0, 0.5).
            Assert.Contains(new Point3d(0, 0, 0.5), positions);
            AssertOutward(positions, Field<Vector3d>(component, "_normals"), Point3d.Origin);
        }

        [Fact]
        public void DrawVerticesPlacesALabelOnEachVertexFacingOut()
        {
            ClayooHost.Start();
            var component = new ComponentDrawVertices();
            Assert.True(ComponentSolver.Solve(component, "Clay Object", ClayBox()));
            var positions = Field<Point3d>(component, "_positions");
            Assert.Equal(8, positions.Count);
            AssertOutward(positions, Field<Vector3d>(component, "_normals"), Point3d.Origin);
        }

        [Fact]
        public void ComponentsRefuseInvalidInputsWithAnErrorOnTheInput()
        {
            ClayooHost.Start();
            // Each case ends with one invalid input: 0 segments, 2 around, smooth level 5, and a
            // loft of one curve.
            var refusals = new (GH_Component component, object[] inputs)[]
            {
                (new ComponentClayBox(), new object[] { "Segments Y", 0 }),
                (new ComponentClayCone(), new object[] { "Segments Around", 2 }),
                (new ComponentClaySmooth(), new object[] { "Clay Object", ClayBox(), "Smooth Level", 5 }),
                (new ComponentClayLoft(), new object[] { "Curves", new List<Curve> { new Circle(Point3d.Origin, 2).ToNurbsCurve() } }),
            };
            foreach (var (component, inputs) in refusals)
            {
                Assert.False(ComponentSolver.Solve(component, inputs));
                // The error begins with the name of the last input given, the invalid one.
                Assert.StartsWith((string)inputs[inputs.Length - 2], component.RuntimeMessages(GH_RuntimeMessageLevel.Error).Single());
                // A refused solve gives no output.
                Assert.Empty(Out(component));
            }
        }
    }
}
