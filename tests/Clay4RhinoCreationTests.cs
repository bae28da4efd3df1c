using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using Clay4Rhino.Commands;
using Clay4Rhino.Commands.Creation.BluePrint;
using Clay4Rhino.DocObjects;
using Clay4Rhino.UI.RhinoPanels;
using ClayKernel;
using Gumballs;
using HarmonyLib;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Xunit;
using Clay = ClayKernel.Geometry.Clay;
using ClayObjectBuilder = Gumballs.ClayMeshBuilder;

namespace Clayoo.Tests
{
    /// <summary>
    /// The creation, primitive and mode commands of Clay4Rhino: each refused at the licence from the
    /// command line, then typed right behind the check and read from the document.
    /// </summary>
    public class Clay4RhinoCreationTests : IDisposable
    {
        private readonly List<Guid> added = new List<Guid>();
        private readonly bool editing;

        public Clay4RhinoCreationTests()
        {
            ClayooHost.Start();
            editing = SelectionCallback.Instance.IsActive;
        }

        /// <summary>
        /// Removes what the test added to the shared document, leaves object selection mode and
        /// turns clay editing (which a command run behind the check turns on) back as it was.
        /// </summary>
        public void Dispose()
        {
            RhinoDoc.ActiveDoc.Objects.UnselectAll();
            SelectionCallback.Instance.SelectionMode = SelectionMode.Object;
            added.ForEach(id => RhinoDoc.ActiveDoc.Objects.Delete(id, true));
            if (SelectionCallback.Instance.IsActive != editing) ClayooHost.Run("_-ClayEdit");
        }

        /// <summary>The bounding box, "minX,minY,minZ maxX,maxY,maxZ" rounded to 3 decimals.</summary>
        private static string Bounds(Clay clay) => Bounds(clay.Vertices.Select(v => (Point3d)v.Location));

        private static string Bounds(IEnumerable<Point3d> points)
        {
            var box = new BoundingBox(points);
            return string.Join(" ", new[] { box.Min, box.Max }.Select(p => string.Join(",", new[] { p.X, p.Y, p.Z }.Select(d => (System.Math.Round(d, 3) + 0.0).ToString(System.Globalization.CultureInfo.InvariantCulture)))));
        }

        private static IEnumerable<Point3d> NakedEnds(Clay clay) => clay.Edges.Where(e => e.FacesAdj < 2).SelectMany(e => new Point3d[] { clay.Vertices[e.I].Location, clay.Vertices[e.J].Location });

        private static int Naked(Clay clay) => clay.Edges.Count(e => e.FacesAdj < 2);

        private static PolylineCurve Square(double half, double z) =>
            new PolylineCurve(new[] { new Point3d(-half, -half, z), new Point3d(half, -half, z), new Point3d(half, half, z), new Point3d(-half, half, z), new Point3d(-half, -half, z) });

        /// <summary>Adds the curves to the document and gives their ids as they are typed at an object get.</summary>
        private string Ids(params Curve[] curves)
        {
            var ids = curves.Select(c => RhinoDoc.ActiveDoc.Objects.AddCurve(c)).ToList();
            added.AddRange(ids);
            return string.Join(" ", ids);
        }

        private static ClayObjectBase AddClayBox(RhinoDoc doc, VisualizationMode mode = VisualizationMode.Basic)
        {
            var clayObject = ClayObjectBuilder.CreateClayObject(new Clay(Mesh.CreateFromBox(new BoundingBox(0, 0, 0, 2, 2, 2), 1, 1, 1)), mode, 1, null);
            doc.Objects.AddRhinoObject(clayObject);
            return clayObject;
        }

        /// <summary>The clay object, removed after the test, with the components picked in the selection mode.</summary>
        private ClayObjectBase Picked(ClayObjectBase clayObject, SelectionMode mode, Func<Clay, IEnumerable<int>> picked)
        {
            added.Add(clayObject.Id);
            SelectionCallback.Instance.SelectionMode = mode;
            clayObject.SetSelectedIndices(picked(clayObject.PrimitiveClay).ToList());
            return clayObject;
        }

        private static int TopFace(Clay c) => Enumerable.Range(0, c.Faces.Length).First(i => c.Faces[i].Vertices.All(v => c.Vertices[v].Location.Z == 2));

        /// <summary>Clay editing on, which the gumball and mode commands ask for.</summary>
        private static void EditMode()
        {
            if (!SelectionCallback.Instance.IsActive) ClayooHost.Run("_-ClayEdit");
        }

        /// <summary>The command is refused at the licence from the command line, then typed right behind the check.</summary>
        private static void Typed(string command, string typed = "")
        {
            Assert.Equal(Result.Failure, ClayooHost.Run("_-" + command));
            using (ClayooHost.BehindTheCheck()) Assert.Equal(Result.Success, ClayooHost.Run($"_-{command} {typed}"));
        }

        /// <summary>The panel's OK as its view model posts it.</summary>
        private static void PanelOK() => new ClayBaseViewModel().OK.Execute(null);

        /// <summary>The clay that the command, typed right behind its check, adds to the document.</summary>
        private Clay Created(string command, string typed)
        {
            var doc = ClayooHost.Start();
            var before = new HashSet<Guid>(doc.Objects.Select(o => o.Id));
            Typed(command, typed);
            var clayObject = doc.Objects.OfType<ClayObjectBase>().Single(o => !before.Contains(o.Id));
            added.Add(clayObject.Id);
            return clayObject.PrimitiveClay;
        }

        [Fact]
        public void EditModeSwitchesClayEditingAndTheGumballOnAndOff()
        {
            var doc = ClayooHost.Start();
            var clayObject = AddClayBox(doc);
            if (SelectionCallback.Instance.IsActive) ClayooHost.Run("_-ClayEdit");

            Assert.Equal(Result.Success, ClayooHost.Run("_-ClayEdit"));
            Assert.True(SelectionCallback.Instance.IsActive && GumballController.GetCurrent().Enabled);
            // Each clay object is rebuilt from its own clay.
            var rebuilt = (ClayObjectBase)doc.Objects.Find(clayObject.Id);
            Assert.NotSame(clayObject, rebuilt);
            Assert.Equal(6, rebuilt.PrimitiveClay.Faces.Length);

            Assert.Equal(Result.Success, ClayooHost.Run("_-ClayEdit"));
            Assert.False(SelectionCallback.Instance.IsActive || GumballController.GetCurrent().Enabled);
            doc.Objects.Delete(clayObject.Id, true);
        }

        [Fact]
        public void LegacySurfaceStoredOnAMeshReadsBackAsClayAndNoOtherStoredTypeIsRead()
        {
            ClayooHost.Start();
            var mesh = Mesh.CreateFromBox(new BoundingBox(Point3d.Origin, new Point3d(1, 1, 1)), 1, 1, 1);
            // The hidden keys read "", so the stored surface sits under the key "".
            Action<object> store = stored =>
            {
                using (var stream = new System.IO.MemoryStream())
                {
                    new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(stream, stored);
                    mesh.UserDictionary.Set("", stream.ToArray());
                }
            };
            store(new ClayKernel.Geometry.Deprecated.V11.ClayooSurface(mesh));
            Assert.Equal(6, ClayObjectBuilder.LoadLegacyClayObject(mesh, 0).PrimitiveClay.Faces.Length);

            store(new System.Text.StringBuilder("box"));
            Assert.Throws<System.Runtime.Serialization.SerializationException>(() => ClayObjectBuilder.LoadLegacyClayObject(mesh, 0));
            // Marked as a Clayoo 1.0 surface, it is read through the 1.0 types.
            mesh.SetUserString("", "");
            Assert.Throws<System.Runtime.Serialization.SerializationException>(() => ClayObjectBuilder.LoadLegacyClayObject(mesh, 0));
        }

        [Fact]
        public void HistoryHelperSucceedsAndChangesNothing()
        {
            var doc = ClayooHost.Start();
            int count = doc.Objects.Count;
            Assert.Equal(Result.Success, ClayooHost.Run("_-ClayHistoryHeler"));
            Assert.Equal(count, doc.Objects.Count);
        }

        [Fact]
        public void SetViewModeShowsTheClayObjectsSmoothed()
        {
            var doc = ClayooHost.Start();
            var clayObject = AddClayBox(doc);
            // Its options are named by hidden strings, which ship blank: none can be typed.
            Assert.Equal(Result.Nothing, ClayooHost.Run("_-ClaySetViewMode"));

            // The mode picked from the option list.
            ClaySetViewMode.Instance.SetVisualizationMode(VisualizationMode.Smooth, doc);
            Assert.Equal(VisualizationMode.Smooth, SelectionCallback.Instance.DominantVisualization);
            Assert.Equal(VisualizationMode.Smooth, ((ClayObjectBase)doc.Objects.Find(clayObject.Id)).ViewMode);

            ClaySetViewMode.Instance.SetVisualizationMode(VisualizationMode.Basic, doc);
            doc.Objects.Delete(clayObject.Id, true);
        }

        [Fact]
        public void SmoothLevelRaisesTheSubdivisionOfTheSelectedClayObject()
        {
            var doc = ClayooHost.Start();
            var clayObject = AddClayBox(doc, VisualizationMode.Smooth);
            added.Add(clayObject.Id);
            doc.Objects.Select(clayObject.Id);
            Typed("ClaySubdivisionLevel", "_Increase");

            var replaced = (ClayObjectBase)doc.Objects.Find(clayObject.Id);
            Assert.Equal(2, replaced.SmoothLevel);
            Assert.Equal(6 * 16, replaced.SmoothClay.Faces.Length);
            Assert.Equal(6 * 16, replaced.MeshGeometry.Faces.Count);
        }

        [Fact]
        public void TemporarilyDisableHotkeysStopsTheKeyCaptureUntilTheNextCommand()
        {
            var hotkeys = SelectionCallback.Instance.Hotkeys;
            // The keys captured, as while editing with hotkeys on.
            hotkeys.EnableCapture(HotKeysDefinition.DefaultModes.Clay);
            Typed("ClayTemporarilyDisableHotkeys");
            Assert.True(!hotkeys.IsHooking && hotkeys.TemporarilyDisableHotkeys);

            // Any later command brings the capture back.
            ClayooHost.Run("_-ClayHistoryHeler");
            Assert.True(hotkeys.IsHooking && !hotkeys.TemporarilyDisableHotkeys);
            hotkeys.DisableCapture();
        }

        [Fact]
        public void VerticesWeightsCreaseTheSelectedEdges()
        {
            var doc = ClayooHost.Start();
            var clayObject = Picked(AddClayBox(doc), SelectionMode.Edge, c => new[] { 0, 1 });
            Typed("ClayVerticesWeights", "Valence 3 Level 2 Enter");

            var edges = ((ClayObjectBase)doc.Objects.Find(clayObject.Id)).PrimitiveClay.Edges;
            Assert.All(edges.Take(2), e => Assert.Equal((2.0, 3), ((double)e.CreaseLevel, (int)e.Valance)));
            Assert.All(edges.Skip(2), e => Assert.Equal(0, (double)e.CreaseLevel));
        }

        [Fact]
        public void GumballToggleSwitchesTheGumball()
        {
            EditMode();
            var gumball = GumballController.GetCurrent();
            bool enabled = gumball.Enabled;
            Typed("ClayGumballToggle");
            Assert.NotEqual(enabled, gumball.Enabled);
            gumball.SetEnabled(enabled, default(Plane));
        }

        [Fact]
        public void MultipleGumballSwitchesBetweenOneGumballPerObjectAndOneForAll()
        {
            EditMode();
            Typed("ClayMultipleGumball");
            Assert.IsType<GumballSynchronizer>(GumballController.GetCurrent());
            using (ClayooHost.BehindTheCheck()) ClayooHost.Run("_-ClayMultipleGumball");
            Assert.IsType<GumballSession>(GumballController.GetCurrent());
        }

        [Fact]
        public void SetGumballModeTurnsTheGumballToScale()
        {
            EditMode();
            var mode = GumballController.Mode;
            Typed("ClayGumballMode", "_Scale");
            Assert.Equal(OptionKind.OptionB, GumballController.Mode);
            Assert.True(GumballController.GetCurrent().Enabled);
            GumballController.GetCurrent().ApplyMode(mode, true);
        }

        [Fact]
        public void SetGumballOriginMovesTheGumballToThePickedPointAndLocksIt()
        {
            var doc = ClayooHost.Start();
            var clayObject = AddClayBox(doc);
            if (!SelectionCallback.Instance.IsActive) ClayooHost.Run("_-ClayEdit");
            doc.Objects.Select(clayObject.Id);
            var gumball = (GumballSession)GumballController.GetCurrent();
            Assert.Equal(new Point3d(1, 1, 1), gumball.GetWorkPlane().Origin);

            Assert.Equal(Result.Success, ClayooHost.Run("_-ClayGumballSetOrigin 5,6,7"));
            Assert.Equal(new Point3d(5, 6, 7), gumball.GetWorkPlane().Origin);
            Assert.True(gumball.IsLock);

            gumball.IsLock = false;
            doc.Objects.UnselectAll();
            ClayooHost.Run("_-ClayEdit");
            doc.Objects.Delete(clayObject.Id, true);
        }

        [Fact]
        public void SetSelectionModeTurnsSelectedVerticesIntoTheFaceTheyBound()
        {
            var doc = ClayooHost.Start();
            EditMode();
            var clayObject = Picked(AddClayBox(doc), SelectionMode.Vertex, c => c.Faces[TopFace(c)].Vertices);
            Typed("ClaySetSelectionMode", "_Faces");

            Assert.Equal(SelectionMode.Face, SelectionCallback.Instance.SelectionMode);
            Assert.Equal(new[] { TopFace(clayObject.PrimitiveClay) }, clayObject.GetSelectionData().Item1);
        }

        [Fact]
        public void BoxBuildsAClayOfItsSizeAndSegments()
        {
            var clay = Created("ClayBox", "SizeX 4 SizeY 6 SizeZ 8 SegmentsX 2 SegmentsY 3 SegmentsZ 1 Enter");
            Assert.Equal((24, 22, 0), (clay.Vertices.Length, clay.Faces.Length, Naked(clay)));
            Assert.Equal("-2,-3,-4 2,3,4", Bounds(clay));
        }

        [Fact]
        public void ConeClosesItsBaseWithTheTypedCapAndItsTopAtTheApex()
        {
            var clay = Created("ClayCone", "Radius 2 Height 5 Segments 12 SegmentsZ 3 Cap Ngon Enter");
            // Two rows of 12 quads, 12 triangles to the apex and the 12-sided base.
            Assert.Equal((37, 37, 0), (clay.Vertices.Length, clay.Faces.Length, Naked(clay)));
            Assert.Equal(1, clay.Faces.Count(f => f.Vertices.Length == 12));
            Assert.Equal("-2,-2,0 2,2,5", Bounds(clay));
        }

        [Fact]
        public void TruncatedConeLeavesItsTopOpenAndClosesItsBase()
        {
            var clay = Created("ClayTruncatedCone", "TopRadius 1 BottomRadius 3 Height 4 Segments 8 CapTop None CapBottom Ngon Enter");
            // Four rows of 8 quads and the 8-sided base; the top ring, of radius 1, is open.
            Assert.Equal((40, 33, 8), (clay.Vertices.Length, clay.Faces.Length, Naked(clay)));
            Assert.All(NakedEnds(clay), p => Assert.Equal((4, 1), (p.Z, System.Math.Round(new Vector3d(p.X, p.Y, 0).Length, 5))));
            Assert.Equal("-3,-3,0 3,3,4", Bounds(clay));
        }

        [Fact]
        public void CylinderKeepsEachTypedCapAtItsEndFromRunToRun()
        {
            var capped = Created("ClayCylinder", "Radius 3 Height 7 Segments 8 SegmentsZ 2 CapTop Ngon CapBottom None Enter");
            // The next run starts from the caps of the last.
            var next = Created("ClayCylinder", "Radius 4 Enter");

            // Two rows of 8 quads and the 8-sided top; the bottom ring is open.
            Assert.Equal((24, 17, 8), (capped.Vertices.Length, capped.Faces.Length, Naked(capped)));
            Assert.Equal("-3,-3,0 3,3,7", Bounds(capped));
            Assert.Equal("-4,-4,0 4,4,7", Bounds(next));
            Assert.All(NakedEnds(capped).Concat(NakedEnds(next)), p => Assert.Equal(0, p.Z));
        }

        [Fact]
        public void PlaneIsAnOpenGridOfItsSize()
        {
            var clay = Created("ClayPlane", "SizeX 4 SizeY 6 SegmentsX 2 SegmentsY 3 Enter");
            Assert.Equal((12, 6, 10), (clay.Vertices.Length, clay.Faces.Length, Naked(clay)));
            Assert.Equal("-2,-3,0 2,3,0", Bounds(clay));
        }

        [Fact]
        public void PolygonalSphereHasPolesOfTrianglesOnTheSphere()
        {
            var clay = Created("ClaySphere", "SphereMode Polygonal Radius 5 Segments 6 SegmentsZ 3 Enter");
            // 6 sides, 3 rows: a row of quads between the triangles at the poles.
            Assert.Equal((14, 18, 12, 0), (clay.Vertices.Length, clay.Faces.Length, clay.Faces.Count(f => f.Vertices.Length == 3), Naked(clay)));
            Assert.All(clay.Vertices, v => Assert.Equal(5, ((Point3d)v.Location).DistanceTo(Point3d.Origin), 4));
        }

        [Fact]
        public void TorusIsAClosedRingOfQuads()
        {
            var clay = Created("ClayTorus", "Radius 10 Thickness 2 Segments 8 SegmentsZ 4 Enter");
            Assert.Equal((32, 32, 0), (clay.Vertices.Length, clay.Faces.Length, Naked(clay)));
            Assert.Equal("-12,-12,-2 12,12,2", Bounds(clay));
        }

        [Fact]
        public void EllipsoidIsASphereScaledAlongItsAxes()
        {
            var clay = Created("ClayEllipsoid", "EllipsoidMode Polygonal RadiusX 2 RadiusY 3 RadiusZ 4 Segments 8 SegmentsZ 4 Enter");
            // 8 sides, 4 rows: triangles at the poles.
            Assert.Equal((26, 32, 16, 0), (clay.Vertices.Length, clay.Faces.Length, clay.Faces.Count(f => f.Vertices.Length == 3), Naked(clay)));
            Assert.Equal("-2,-3,-4 2,3,4", Bounds(clay));
        }

        [Fact]
        public void FromCurveExtrudesAClosedCurveCappedAtItsStart()
        {
            var clay = Created("ClayFromCurve", Ids(Square(2, 0)) + " Distance 3 Segments 2 SegmentsAlong 3 CapStart Ngon CapEnd None Enter");
            // Eight sides three rows high, the 8-sided start and the open end.
            Assert.Equal((32, 25, 8), (clay.Vertices.Length, clay.Faces.Length, Naked(clay)));
            Assert.Equal(0, clay.Faces.Where(f => f.Vertices.Length == 8).SelectMany(f => f.Vertices).Max(v => clay.Vertices[v].Location.Z));
            Assert.All(NakedEnds(clay), p => Assert.Equal(3, p.Z));
            Assert.Equal("-2,-2,0 2,2,3", Bounds(clay));
        }

        [Fact]
        public void LoftJoinsItsCurvesInOrderAndCapsItsEnds()
        {
            var clay = Created("ClayLoft", Ids(Square(2, 0), Square(1, 3), Square(2, 6)) + " SegmentsAlong 2 CapStart Ngon CapEnd Polygonal Enter");
            // Four sides, two rows between each pair of curves, a quad at the start and a fan of
            // four triangles at the end.
            Assert.Equal((21, 21, 4, 0), (clay.Vertices.Length, clay.Faces.Length, clay.Faces.Count(f => f.Vertices.Length == 3), Naked(clay)));
            Assert.Equal("-2,-2,0 2,2,6", Bounds(clay));
            Assert.Contains(clay.Vertices, v => v.Location == new Point3f(1, 1, 3));
        }

        [Fact]
        public void RevolveTurnsAProfileWholeAroundTheAxisAndCapsItsEnds()
        {
            var clay = Created("ClayRevolve", Ids(new PolylineCurve(new[] { new Point3d(2, 0, 0), new Point3d(3, 0, 2), new Point3d(2, 0, 4) })) + " Segments 10 SegmentsAlong 2 CapStart Ngon CapEnd Polygonal Enter");
            // 4 segments up the profile, 10 steps round, the 10-sided bottom and a fan at the top.
            Assert.Equal((51, 51, 0), (clay.Vertices.Length, clay.Faces.Length, Naked(clay)));
            Assert.Equal(1, clay.Faces.Count(f => f.Vertices.Length == 10));
            Assert.Equal("-3,-2.853,0 3,2.853,4", Bounds(clay));
        }

        [Fact]
        public void FromTwoCurvesArchesBetweenThemAndMirrorsTheArch()
        {
            var curves = Ids(new LineCurve(new Point3d(0, 0, 0), new Point3d(4, 0, 0)), new LineCurve(new Point3d(0, 3, 0), new Point3d(4, 3, 0)));
            var clay = Created("ClayFrom2Curves", curves + " Segments 3 SegmentsAlong 2 Distance 1.5 Symmetry=Yes CapStart Ngon Enter");
            // Across them a half circle of 3 segments and its mirror, 6 sides round; 3 such rings
            // along them, the first closed by a hexagon and the last open.
            Assert.Equal((18, 13, 6), (clay.Vertices.Length, clay.Faces.Length, Naked(clay)));
            Assert.Equal("0,0,-1.299 4,3,1.299", Bounds(clay));

            // Curve one flipped with history recorded: the replay that an edit of a curve starts
            // rebuilds the clay flipped as well.
            var doc = RhinoDoc.ActiveDoc;
            var before = doc.Objects.Select(o => o.Id).ToList();
            Rhino.ApplicationSettings.HistorySettings.RecordingEnabled = true;
            Clay flipped;
            try { flipped = Created("ClayFrom2Curves", curves + " FlipCurve=Yes Enter"); }
            finally { Rhino.ApplicationSettings.HistorySettings.RecordingEnabled = false; }
            var point = doc.Objects.OfType<PointObject>().Single(o => !before.Contains(o.Id));
            added.Add(point.Id);
            var replay = (ReplayHistoryData)Activator.CreateInstance(typeof(ReplayHistoryData), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null,
                new object[] { Traverse.Create(point).Field("m_history").GetValue(), doc, new RhinoObject[] { point } }, null);
            Assert.True(Traverse.Create(Clay4Rhino.Commands.Creation.ClayCreateBy2Curves.Instance).Method("ReplayHistory", replay).GetValue<bool>());
            var replayed = doc.Objects.OfType<ClayObjectBase>().Single(o => !before.Contains(o.Id)).PrimitiveClay;
            Assert.Equal(flipped.Vertices.Select(v => v.Location), replayed.Vertices.Select(v => v.Location));
        }

        [Fact]
        public void RingIsAClosedBandAroundTheFinger()
        {
            var clay = Created("ClayRing", "Diameter 20 Edition Subdivisions Segments 12 Enter");
            // 12 steps round, 10 sides to the section; 20 inside, 1.7 thick, 4 wide.
            Assert.Equal((120, 120, 0), (clay.Vertices.Length, clay.Faces.Length, Naked(clay)));
            Assert.Equal("-11.7,-2,-11.7 11.7,2,11.7", Bounds(clay));
        }

        [Fact]
        public void MultiplePipeWrapsACurveInAClosedPipe()
        {
            var clay = Created("ClayPipe", Ids(new LineCurve(new Point3d(0, 0, 0), new Point3d(10, 0, 0))) + " Segments 6 Radius 1.5 Enter");
            Assert.Equal((36, 34, 0), (clay.Vertices.Length, clay.Faces.Length, Naked(clay)));
            Assert.Equal("0,-1.5,-1.5 10,1.5,1.5", Bounds(clay));

            // Three curves between the same two points, each meeting the others at both its ends.
            var theta = Created("ClayPipe", Ids(new LineCurve(new Point3d(0, 0, 0), new Point3d(10, 0, 0)),
                new Arc(new Point3d(0, 0, 0), new Point3d(5, 5, 0), new Point3d(10, 0, 0)).ToNurbsCurve(),
                new Arc(new Point3d(0, 0, 0), new Point3d(5, -5, 0), new Point3d(10, 0, 0)).ToNurbsCurve()) + " Enter");
            Assert.Equal((60, 62, 0), (theta.Vertices.Length, theta.Faces.Length, Naked(theta)));
        }

        [Fact]
        public void BezelStudioBuildsAClosedSeatAroundTheCurve()
        {
            // Ended by the panel's OK: the Escape typed after it is never read.
            Clay clay;
            using (ClayooHost.Panel("Escape", PanelOK))
                clay = Created("ClayBezel", Ids(new Circle(Plane.WorldXY, 3).ToNurbsCurve()) + " DomeHeight 1 Escape");
            Assert.Equal((64, 64, 0), (clay.Vertices.Length, clay.Faces.Length, Naked(clay)));
            // The circle's diagonal over the default 3 scales every length by 2.828: thickness 1.2 to 3.394.
            Assert.Equal("-4.414,-4.414,-3.394 4.414,4.414,1.283", Bounds(clay));
        }

        [Fact]
        public void ConvertSurfaceMeshesASurfaceIntoAGridClay()
        {
            var doc = ClayooHost.Start();
            var surface = doc.Objects.AddBrep(Brep.CreateFromSurface(NurbsSurface.CreateRuledSurface(new LineCurve(new Point3d(0, 0, 0), new Point3d(4, 0, 0)), new LineCurve(new Point3d(0, 3, 0), new Point3d(4, 3, 0)))));
            added.Add(surface);
            var clay = Created("ClayConvertSurface", surface + " Segments 2 SegmentsAlong 3 Enter");
            Assert.Equal((12, 6, 10), (clay.Vertices.Length, clay.Faces.Length, Naked(clay)));
            Assert.Equal("0,0,0 4,3,0", Bounds(clay));
        }

        [Fact]
        public void ConvertMeshPutsAClayObjectInPlaceOfTheMesh()
        {
            var doc = ClayooHost.Start();
            var mesh = doc.Objects.AddMesh(Mesh.CreateFromBox(new BoundingBox(0, 0, 0, 2, 3, 4), 2, 1, 1));
            added.Add(mesh);
            Typed("ClayConvertMesh", mesh.ToString());

            var clay = Assert.IsAssignableFrom<ClayObjectBase>(doc.Objects.Find(mesh)).PrimitiveClay;
            Assert.Equal((12, 10, 0), (clay.Vertices.Length, clay.Faces.Length, Naked(clay)));
        }

        [Fact]
        public void AppendFaceClosesTheHoleOfAnOpenBoxAtTheSelectedVertices()
        {
            var doc = ClayooHost.Start();
            var box = Mesh.CreateFromBox(new BoundingBox(0, 0, 0, 2, 2, 2), 1, 1, 1);
            var open = new Mesh();
            open.Vertices.AddVertices(box.Vertices);
            open.Faces.AddFaces(box.Faces.Where(f => new[] { f.A, f.B, f.C, f.D }.Any(i => box.Vertices[i].Z < 2)));
            var clayObject = ClayObjectBuilder.CreateClayObject(new Clay(open), VisualizationMode.Basic, 1, null);
            doc.Objects.AddRhinoObject(clayObject);
            // The vertices of the hole, in order round it.
            Picked(clayObject, SelectionMode.Vertex, c => Enumerable.Range(0, c.Vertices.Length).Where(i => c.Vertices[i].Location.Z == 2)
                .OrderBy(i => Math.Atan2(c.Vertices[i].Location.Y - 1, c.Vertices[i].Location.X - 1)));
            Typed("ClayAppendFace");

            var closed = ((ClayObjectBase)doc.Objects.Find(clayObject.Id)).PrimitiveClay;
            Assert.Equal((8, 6, 0), (closed.Vertices.Length, closed.Faces.Length, Naked(closed)));
        }

        [Fact]
        public void AppendFaceBridgesTheEdgesPickedOnTwoClayObjects()
        {
            var doc = ClayooHost.Start();
            // A square of 4 vertices at the foot, a strip of 6 above it; the edge from x 0 to 1 on y 0 picked on each.
            Func<int, double, ClayObjectBase> sheet = (n, z) =>
            {
                var mesh = new Mesh();
                for (int i = 0; i <= n; i++) { mesh.Vertices.Add(i, 0, z); mesh.Vertices.Add(i, 1, z); }
                for (int i = 0; i < n; i++) mesh.Faces.AddFace(2 * i, 2 * i + 2, 2 * i + 3, 2 * i + 1);
                var clayObject = ClayObjectBuilder.CreateClayObject(new Clay(mesh), VisualizationMode.Basic, 1, null);
                doc.Objects.AddRhinoObject(clayObject);
                return Picked(clayObject, SelectionMode.Edge, c => Enumerable.Range(0, c.Edges.Length)
                    .Where(e => new[] { c.Edges[e].I, c.Edges[e].J }.All(v => c.Vertices[v].Location.Y == 0 && c.Vertices[v].Location.X <= 1)));
            };
            var foot = sheet(1, 0);
            sheet(2, 3);
            Typed("ClayAppendFace");

            var bridged = ((ClayObjectBase)doc.Objects.Find(foot.Id)).PrimitiveClay;
            var face = bridged.Faces.Single(f => f.Vertices.Select(v => bridged.Vertices[v].Location.Z).Distinct().Count() == 2);
            Assert.Equal("0,0,0 1,0,3", Bounds(face.Vertices.Select(v => (Point3d)bridged.Vertices[v].Location)));
        }

        [Fact]
        public void ToNurbsPatchesEachFaceOfAClayInTheBasicView()
        {
            var doc = ClayooHost.Start();
            Assert.Equal(Result.Failure, ClayooHost.Run("_-ClayToNurbs"));

            var clayObject = AddClayBox(doc);
            var ids = doc.Objects.Select(o => o.Id).ToList();
            doc.Objects.UnselectAll();
            // In clay editing, which the command needs.
            if (!SelectionCallback.Instance.IsActive) ClayooHost.Run("_-ClayEdit");
            using (ClayooHost.BehindTheCheck())
                Assert.Equal(Result.Success, ClayooHost.Run($"_-ClayToNurbs {clayObject.Id} KeepOriginal=False Enter"));
            ClayooHost.Run("_-ClayEdit");

            // The original is deleted; its six faces are patched, each its own face of one brep.
            Assert.Null(doc.Objects.Find(clayObject.Id));
            var added = doc.Objects.Single(o => !ids.Contains(o.Id));
            var brep = (Brep)added.Geometry;
            Assert.Equal(6, brep.Faces.Count);
            Assert.Equal(new BoundingBox(0, 0, 0, 2, 2, 2), brep.GetBoundingBox(true));
            doc.Objects.Delete(added, true);
        }

        /// <summary>Runs the sweep command on the curves added to the document, gives the clay it adds and removes them all.</summary>
        private static Clay Sweep(string command, string options, params Curve[] railsAndProfiles)
        {
            var doc = ClayooHost.Start();
            Assert.Equal(Result.Failure, ClayooHost.Run("_-" + command));

            var ids = doc.Objects.Select(o => o.Id).ToList();
            var curves = railsAndProfiles.Select(c => doc.Objects.AddCurve(c)).ToList();
            doc.Objects.UnselectAll();
            // Ended by the panel's OK: the Escape typed after it is never read.
            using (ClayooHost.Panel("Escape", PanelOK))
            using (ClayooHost.BehindTheCheck())
                Assert.Equal(Result.Success, ClayooHost.Run($"_-{command} {string.Join(" ", curves)} Enter {options} Escape"));
            // The command turned clay editing on.
            ClayooHost.Run("_-ClayEdit");
            var added = doc.Objects.Where(o => !ids.Contains(o.Id) && !curves.Contains(o.Id)).ToList();
            doc.Objects.Delete(curves.Concat(added.Select(o => o.Id)), true);
            return Assert.IsAssignableFrom<ClayObjectBase>(added.Single()).PrimitiveClay;
        }

        [Fact]
        public void Sweep1CarriesItsProfilesAlongTheRail()
        {
            // A rail up Z; a square 2 wide at its foot widening to 4 at its head.
            var clay = Sweep("ClaySweep1", "Segments 3 SegmentsAlong 4", new LineCurve(new Point3d(0, 0, 0), new Point3d(0, 0, 10)), Square(1, 0), Square(2, 10));
            Assert.Equal("-2,-2,0 2,2,10", Bounds(clay));
            // Three rows along the rail, four faces round; open at both ends.
            Assert.Equal((12, 8), (clay.Faces.Length, Naked(clay)));
        }

        [Fact]
        public void Sweep2SpansItsProfilesBetweenTheRails()
        {
            // Rails 4 apart at their start, 8 at their end; an arch 2 high across them at each end.
            Func<double, double, Curve> arch = (y, w) => new ArcCurve(new Arc(new Point3d(0, y, 0), new Point3d(w / 2, y, 2), new Point3d(w, y, 0)));
            var clay = Sweep("ClaySweep2", "Segments 3 SegmentsAlong 4", new LineCurve(new Point3d(0, 0, 0), new Point3d(0, 10, 0)), new LineCurve(new Point3d(4, 0, 0), new Point3d(8, 10, 0)), arch(0, 4), arch(10, 8));
            Assert.Equal("0,0,0 8,10,2", Bounds(clay));
            // Three rows along the rails, four across; an open sheet.
            Assert.Equal((12, 14), (clay.Faces.Length, Naked(clay)));
        }

        [Fact]
        public void BluePrintStandsItsImagesOnTheWallsOfABox()
        {
            var doc = ClayooHost.Start();
            var before = new HashSet<Guid>(doc.Objects.Select(o => o.Id));
            // Image files with no back image; saved here at 96 dots an inch.
            Func<int, int, string> image = (w, h) =>
            {
                var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"blueprint-{w}x{h}.png");
                using (var b = new Bitmap(w, h)) b.Save(path, System.Drawing.Imaging.ImageFormat.Png);
                return path;
            };
            // In the panel: no back image, then OK; the Escape typed after it is never read.
            Assert.Equal(Result.Failure, ClayooHost.Run("_ClayBlueprint"));
            using (ClayooHost.Panel("Escape", () =>
            {
                var panel = (ClayBluePrintViewModel)Traverse.Create(typeof(ClayControlWpf)).Field<System.Windows.FrameworkElement>("_view").Value.DataContext;
                (panel.SidePath, panel.TopPath, panel.FrontPath) = (image(100, 50), image(200, 100), image(200, 50));
                panel.OK.Execute(null);
            }))
            using (ClayooHost.BehindTheCheck())
                Assert.Equal(Result.Success, ClayooHost.Run("_ClayBlueprint Escape"));

            var blueprint = doc.Objects.OfType<BluePrintMeshObject>().Single(o => !before.Contains(o.Id));
            added.Add(blueprint.Id);
            var mesh = (Mesh)blueprint.Geometry;
            // 200 x 100 x 50 pixels, 52.917 x 26.458 x 13.229 millimetres, centred on the origin.
            Assert.Equal(6, mesh.Faces.Count);
            Assert.Equal("-26.458,-13.229,0 26.458,13.229,13.229", Bounds(mesh.Vertices.ToPoint3dArray()));
        }

        [Fact]
        public void BluePrintReloadsEachEmbeddedImageWhenItsFileIsGone()
        {
            // A saved blueprint whose top and side image files are gone; the bitmaps it embeds are 20 and 30 wide.
            Func<int, byte[]> bitmap = w => { using (var b = new Bitmap(w, 10)) using (var s = new System.IO.MemoryStream()) { b.Save(s, System.Drawing.Imaging.ImageFormat.Bmp); return s.ToArray(); } };
            var mesh = new Mesh();
            mesh.SetUserString(BluePrintMeshObject.ClayooBluePrints, BluePrintMeshObject.ClayooBluePrint);
            foreach (var (wall, width) in new[] { ("Top", 20), ("Side", 30) })
            {
                mesh.UserDictionary.Set(wall, "/gone/" + wall + ".png");
                mesh.UserDictionary.Set(wall + "Image", bitmap(width));
            }
            Assert.True(BluePrintMeshObject.TryFromMesh(mesh, out var blueprint));
            using (var top = new Bitmap(blueprint.Parameters.TopPath))
            using (var side = new Bitmap(blueprint.Parameters.SidePath))
                Assert.Equal((20, 30), (top.Width, side.Width));
        }

        [Fact]
        public void ExtractIsocurveGivesTheLoopThroughThePickedPointAcrossTheSelectedEdge()
        {
            var doc = ClayooHost.Start();
            var before = new HashSet<Guid>(doc.Objects.Select(o => o.Id));
            // A selected edge of a box, along X on its top, and a point picked on the top.
            Picked(AddClayBox(doc), SelectionMode.Edge, c => Enumerable.Range(0, c.Edges.Length).Where(i => new[] { c.Edges[i].I, c.Edges[i].J }.All(v => c.Vertices[v].Location.Z == 2 && c.Vertices[v].Location.Y == 0)).Take(1));
            Typed("ClayExtractIsocurve", "0.5,1,2");

            // The loop round the box at x = 0.5, across the strip of faces the edge starts.
            var isocurve = doc.Objects.OfType<CurveObject>().Single(o => !before.Contains(o.Id));
            added.Add(isocurve.Id);
            var curve = (Curve)isocurve.Geometry;
            Assert.True(curve.IsClosed);
            Assert.Equal(8, curve.GetLength(), 6);
            Assert.Equal(new BoundingBox(0.5, 0, 0, 0.5, 2, 2), curve.GetBoundingBox(true));

            // An edge of a square pyramid up to its apex lies between two triangles, so it starts
            // no strip: nothing more is extracted, and the command still ends well.
            var mesh = new Mesh();
            mesh.Vertices.AddVertices(new[] { new Point3d(0, 0, 0), new Point3d(2, 0, 0), new Point3d(2, 2, 0), new Point3d(0, 2, 0), new Point3d(1, 1, 2) });
            mesh.Faces.AddFace(0, 3, 2, 1);
            for (int i = 0; i < 4; i++) mesh.Faces.AddFace(i, (i + 1) % 4, 4);
            var pyramid = ClayObjectBuilder.CreateClayObject(new Clay(mesh), VisualizationMode.Basic, 1, null);
            doc.Objects.AddRhinoObject(pyramid);
            doc.Objects.UnselectAll();
            Picked(pyramid, SelectionMode.Edge, c => Enumerable.Range(0, c.Edges.Length).Where(i => c.Vertices[c.Edges[i].J].Location.Z == 2).Take(1));
            Typed("ClayExtractIsocurve", "1.5,0.5,1");
            Assert.Equal(1, doc.Objects.OfType<CurveObject>().Count(o => !before.Contains(o.Id)));
        }
    }
}