using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Clay4Rhino.Commands;
using Clay4Rhino.Commands.Creation;
using Clay4Rhino.Commands.Creation.MultiplePipe;
using Clay4Rhino.Commands.Primitives;
using Clay4Rhino.DocObjects;
using ClayKernel;
using ClayMeshing;
using Gumballs;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.PlugIns;
using Xunit;
using Clay = ClayKernel.Geometry.Clay;
using ClayObjectBuilder = Gumballs.ClayMeshBuilder;

namespace Clayoo.Tests
{
    /// <summary>Runs code that reads typed input, as a command behind its licence check does.</summary>
    [Guid("0b6e7f51-3c2a-4d8e-9f10-2a3b4c5d6e7f")]
    public class BehindTheCheckCommand : Command
    {
        internal static Func<RunMode, Result> Body;
        public override string EnglishName => "TestBehindTheCheck";
        protected override Result RunCommand(RhinoDoc doc, RunMode mode) => Body(mode);
    }

    /// <summary>
    /// The creation, primitive and mode commands of Clay4Rhino: each run from the command line
    /// (licensed ones fail at the licence), then from right behind the check.
    /// </summary>
    public class Clay4RhinoCreationTests
    {
        private static Clay ClayOf(ClayBaseViewModel viewModel) => viewModel.ClayObjects.Single().PrimitiveClay;

        /// <summary>The clay's bounding box, "minX,minY,minZ maxX,maxY,maxZ" rounded to 3 decimals.</summary>
        private static string Bounds(Clay clay)
        {
            var box = new BoundingBox(clay.Vertices.Select(v => (Point3d)v.Location));
            return string.Join(" ", new[] { box.Min, box.Max }.Select(p => string.Join(",", new[] { p.X, p.Y, p.Z }.Select(d => (System.Math.Round(d, 3) + 0.0).ToString(System.Globalization.CultureInfo.InvariantCulture)))));
        }

        private static int Naked(Clay clay) => clay.Edges.Count(e => e.FacesAdj < 2);

        private static PolylineCurve Square(double half, double z) =>
            new PolylineCurve(new[] { new Point3d(-half, -half, z), new Point3d(half, -half, z), new Point3d(half, half, z), new Point3d(-half, half, z), new Point3d(-half, -half, z) });

        private static ClayObjectBase AddClayBox(RhinoDoc doc, VisualizationMode mode = VisualizationMode.Basic)
        {
            var clayObject = ClayObjectBuilder.CreateClayObject(new Clay(Mesh.CreateFromBox(new BoundingBox(0, 0, 0, 2, 2, 2), 1, 1, 1)), mode, 1, null);
            doc.Objects.AddRhinoObject(clayObject);
            return clayObject;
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
        public void SmoothLevelRaisesTheSubdivisionOfAClayObject()
        {
            var doc = ClayooHost.Start();
            Assert.Equal(Result.Failure, ClayooHost.Run("_-ClaySubdivisionLevel _Increase"));

            // Behind the check: each clay object is stepped up by one and replaced.
            var clayObject = AddClayBox(doc, VisualizationMode.Smooth);
            var stepped = ClayObjectBuilder.DuplicateClayObject(clayObject, true);
            stepped.SetSmoothLevel(clayObject.SmoothLevel + 1);
            stepped.RebuildMeshes(true);
            Assert.True(doc.Objects.Replace(new ObjRef(clayObject.Id), stepped));

            var replaced = (ClayObjectBase)doc.Objects.Find(clayObject.Id);
            Assert.Equal(2, replaced.SmoothLevel);
            Assert.Equal(6 * 16, replaced.SmoothClay.Faces.Length);
            Assert.Equal(6 * 16, replaced.MeshGeometry.Faces.Count);
            doc.Objects.Delete(clayObject.Id, true);
        }

        [Fact]
        public void TemporarilyDisableHotkeysStopsTheKeyCapture()
        {
            ClayooHost.Start();
            Assert.Equal(Result.Failure, ClayooHost.Run("_-ClayTemporarilyDisableHotkeys"));

            var hotkeys = SelectionCallback.Instance.Hotkeys;
            hotkeys.EnableCapture(hotkeys.CurrentType);
            hotkeys.DisableCapture();
            hotkeys.TemporarilyDisableHotkeys = true;
            Assert.False(hotkeys.IsHooking);
            hotkeys.TemporarilyDisableHotkeys = false;
        }

        [Fact]
        public void VerticesWeightsCreaseTheSelectedEdgesOfACopy()
        {
            var doc = ClayooHost.Start();
            Assert.Equal(Result.Failure, ClayooHost.Run("_-ClayVerticesWeights"));

            var clayObject = AddClayBox(doc);
            var viewModel = new VerticesWeightsViewModel(new List<ClayObjectBase> { clayObject }, new List<List<int>> { new List<int> { 0, 1 } }) { FalseEvent = true, Level = 2 };
            viewModel.FalseEvent = false;
            viewModel.Valance = 3;

            var edges = viewModel.ClayObjects[0].PrimitiveClay.Edges;
            Assert.All(new[] { edges[0], edges[1] }, e => Assert.Equal((2.0, 3), ((double)e.CreaseLevel, (int)e.Valance)));
            Assert.All(edges.Skip(2).Concat(clayObject.PrimitiveClay.Edges), e => Assert.Equal(0, (double)e.CreaseLevel));
            viewModel.Dispose();
            doc.Objects.Delete(clayObject.Id, true);
        }

        [Fact]
        public void GumballToggleSwitchesTheGumball()
        {
            ClayooHost.Start();
            Assert.Equal(Result.Failure, ClayooHost.Run("_-ClayGumballToggle"));

            var gumball = GumballController.GetCurrent();
            bool enabled = gumball.Enabled;
            gumball.SetEnabled(!gumball.Enabled, default(Plane));
            Assert.NotEqual(enabled, gumball.Enabled);
            gumball.SetEnabled(enabled, default(Plane));
        }

        [Fact]
        public void MultipleGumballSwitchesToOneGumballPerObject()
        {
            ClayooHost.Start();
            Assert.Equal(Result.Failure, ClayooHost.Run("_-ClayMultipleGumball"));

            GumballController.SwitchGumballMode(true);
            Assert.IsType<GumballSynchronizer>(GumballController.GetCurrent());
            GumballController.SwitchGumballMode(false);
            Assert.IsType<GumballSession>(GumballController.GetCurrent());
        }

        [Fact]
        public void SetGumballModeTurnsTheGumballToScale()
        {
            ClayooHost.Start();
            Assert.Equal(Result.Failure, ClayooHost.Run("_-ClayGumballMode _Scale"));

            var gumball = GumballController.GetCurrent();
            gumball.SetEnabled(true, default(Plane));
            gumball.ApplyMode(OptionKind.OptionB, true);
            Assert.Equal(OptionKind.OptionB, GumballController.Mode);
            gumball.ApplyMode(OptionKind.OptionC, true);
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
            Assert.Equal(Result.Failure, ClayooHost.Run("_-ClaySetSelectionMode _Faces"));

            var clayObject = AddClayBox(doc);
            ClaySetSelectionMode.Instance.ApplySelectionMode(SelectionMode.Point);
            var top = clayObject.PrimitiveClay.Faces.Select((f, i) => i).First(i => clayObject.PrimitiveClay.Faces[i].Vertices.All(v => clayObject.PrimitiveClay.Vertices[v].Location.Z == 2));
            clayObject.SetSelectedIndices(clayObject.PrimitiveClay.Faces[top].Vertices.ToList());

            ClaySetSelectionMode.Instance.ApplySelectionMode(SelectionMode.Face);
            Assert.Equal(SelectionMode.Face, SelectionCallback.Instance.SelectionMode);
            Assert.Equal(new[] { top }, clayObject.GetSelectionData().Item1);

            ClaySetSelectionMode.Instance.ApplySelectionMode(SelectionMode.Object);
            doc.Objects.Delete(clayObject.Id, true);
        }

        [Fact]
        public void BoxBuildsAClayOfItsSizeAndSegments()
        {
            ClayooHost.Start();
            Assert.Equal(Result.Failure, ClayooHost.Run("_-ClayBox"));

            var parameters = new BoxParameters { Plane = Plane.WorldXY, X = 4, Y = 6, Z = 8, DivX = 2, DivY = 3, DivZ = 1 };
            using (var viewModel = new BoxViewModel(ref parameters))
            {
                var clay = ClayOf(viewModel);
                Assert.Equal((24, 22, 0), (clay.Vertices.Length, clay.Faces.Length, Naked(clay)));
                Assert.Equal("-2,-3,-4 2,3,4", Bounds(clay));
            }
        }

        [Fact]
        public void ConeClosesItsBaseWithOneFaceAndItsTopAtTheApex()
        {
            ClayooHost.Start();
            Assert.Equal(Result.Failure, ClayooHost.Run("_-ClayCone"));

            var parameters = new ConeParameters { Plane = Plane.WorldXY, Radius = 3, Height = 7, DivX = 8, DivY = 2, Cap = 0 };
            using (var viewModel = new ConeViewModel(ref parameters))
            {
                var clay = ClayOf(viewModel);
                // 8 quads, 8 triangles to the apex and the 8-sided base.
                Assert.Equal((17, 17, 0), (clay.Vertices.Length, clay.Faces.Length, Naked(clay)));
                Assert.Equal(1, clay.Faces.Count(f => f.Vertices.Length == 8));
                Assert.Equal("-3,-3,0 3,3,7", Bounds(clay));
            }
        }

        [Fact]
        public void TruncatedConeLeavesItsTopOpenAndFansItsBase()
        {
            ClayooHost.Start();
            Assert.Equal(Result.Failure, ClayooHost.Run("_-ClayTruncatedCone"));

            var parameters = new TruncatedConeParameters { Plane = Plane.WorldXY, RadBot = 3, RadTop = 1, H = 7, DivX = 8, DivY = 2, CapTopId = -1, CapBotId = 1 };
            using (var viewModel = new ConeTruncatedViewModel(ref parameters))
            {
                var clay = ClayOf(viewModel);
                Assert.Equal((25, 24, 8), (clay.Vertices.Length, clay.Faces.Length, Naked(clay)));
                Assert.All(clay.Edges.Where(e => e.FacesAdj < 2), e => Assert.Equal(7, clay.Vertices[e.I].Location.Z, 5));
                Assert.Equal("-3,-3,0 3,3,7", Bounds(clay));
            }
        }

        [Fact]
        public void CylinderIsClosedByTwoCaps()
        {
            ClayooHost.Start();
            Assert.Equal(Result.Failure, ClayooHost.Run("_-ClayCylinder"));

            var parameters = new CylinderParameters { Plane = new Plane(new Point3d(1, 1, 1), Vector3d.ZAxis), Radius = 3, Height = 7, SegmentsX = 8, SegmentsY = 2, CapTop = 0, CapBottom = 0 };
            using (var viewModel = new CylinderViewModel(ref parameters))
            {
                var clay = ClayOf(viewModel);
                Assert.Equal((24, 18, 0), (clay.Vertices.Length, clay.Faces.Length, Naked(clay)));
                Assert.Equal("-2,-2,1 4,4,8", Bounds(clay));
            }
        }

        [Fact]
        public void PlaneIsAnOpenGridOfItsSize()
        {
            ClayooHost.Start();
            Assert.Equal(Result.Failure, ClayooHost.Run("_-ClayPlane"));

            var parameters = new PlaneParameters { Plane = Plane.WorldXY, X = 4, Y = 6, DivX = 2, DivY = 3 };
            using (var viewModel = new PlaneViewModel(ref parameters))
            {
                var clay = ClayOf(viewModel);
                Assert.Equal((12, 6, 10), (clay.Vertices.Length, clay.Faces.Length, Naked(clay)));
                Assert.Equal("-2,-3,0 2,3,0", Bounds(clay));
            }
        }

        [Fact]
        public void QuadSphereIsACubeOfQuadsOnTheSphere()
        {
            ClayooHost.Start();
            Assert.Equal(Result.Failure, ClayooHost.Run("_-ClaySphere"));

            var parameters = new SphereParameters { Plane = Plane.WorldXY, Radius = 5, DivX = 2, DivY = 2, IsQuad = true };
            using (var viewModel = new SphereViewModel(ref parameters))
            {
                var clay = ClayOf(viewModel);
                Assert.Equal((26, 24, 0), (clay.Vertices.Length, clay.Faces.Length, Naked(clay)));
                Assert.All(clay.Vertices, v => Assert.Equal(5, ((Point3d)v.Location).DistanceTo(Point3d.Origin), 4));
            }
        }

        [Fact]
        public void TorusIsAClosedRingOfQuads()
        {
            ClayooHost.Start();
            Assert.Equal(Result.Failure, ClayooHost.Run("_-ClayTorus"));

            var parameters = new TorusParameters { Plane = Plane.WorldXY, Radius = 10, Thick = 2, DivX = 8, DivY = 4 };
            using (var viewModel = new TorusViewModel(ref parameters))
            {
                var clay = ClayOf(viewModel);
                Assert.Equal((32, 32, 0), (clay.Vertices.Length, clay.Faces.Length, Naked(clay)));
                Assert.Equal("-12,-12,-2 12,12,2", Bounds(clay));
            }
        }

        [Fact]
        public void EllipsoidIsASphereScaledAlongItsAxes()
        {
            ClayooHost.Start();
            Assert.Equal(Result.Failure, ClayooHost.Run("_-ClayEllipsoid"));

            var parameters = new EllipsoidParameters { Plane = Plane.WorldXY, X = 2, Y = 3, Z = 4, DivX = 8, DivY = 4, IsQuad = false };
            using (var viewModel = new EllipsoidViewModel(ref parameters))
            {
                var clay = ClayOf(viewModel);
                // 8 sides, 4 rows: triangles at the poles.
                Assert.Equal((26, 32, 16, 0), (clay.Vertices.Length, clay.Faces.Length, clay.Faces.Count(f => f.Vertices.Length == 3), Naked(clay)));
                Assert.Equal("-2,-3,-4 2,3,4", Bounds(clay));
            }
        }

        [Fact]
        public void FromCurveExtrudesAClosedCurveWithBothEndsCapped()
        {
            ClayooHost.Start();
            Assert.Equal(Result.Failure, ClayooHost.Run("_-ClayFromCurve"));

            var parameters = new CurveProfile(Square(2, 0), Plane.WorldXY) { StartIndex = 2, SelectedIndex = 0, LastIndex = 0 };
            using (var viewModel = new CreateByCurveViewModel(ref parameters))
            {
                var clay = ClayOf(viewModel);
                // Four sides two rows high, and the two square ends.
                Assert.Equal((12, 10, 0), (clay.Vertices.Length, clay.Faces.Length, Naked(clay)));
                Assert.Equal("-2,-2,0 2,2,5", Bounds(clay));
            }
        }

        [Fact]
        public void LoftJoinsItsCurvesInOrder()
        {
            ClayooHost.Start();
            Assert.Equal(Result.Failure, ClayooHost.Run("_-ClayLoft"));

            var parameters = new CurveSequence(new List<Curve> { Square(2, 0), Square(1, 3), Square(2, 6) });
            using (var viewModel = new LoftViewModel(ref parameters))
            {
                viewModel.FalseEvent = false;
                viewModel.Steps = 2;
                var clay = ClayOf(viewModel);
                // Four sides, two rows between each pair of curves, both ends open.
                Assert.Equal((20, 16, 8), (clay.Vertices.Length, clay.Faces.Length, Naked(clay)));
                Assert.Equal("-2,-2,0 2,2,6", Bounds(clay));
                Assert.Contains(clay.Vertices, v => v.Location == new Point3f(1, 1, 3));
            }
        }

        [Fact]
        public void RevolveTurnsAProfileWholeAroundTheAxis()
        {
            ClayooHost.Start();
            Assert.Equal(Result.Failure, ClayooHost.Run("_-ClayRevolve"));

            var parameters = new RevolveParameters(new PolylineCurve(new[] { new Point3d(2, 0, 0), new Point3d(3, 0, 2), new Point3d(2, 0, 4) }), Plane.WorldXY);
            using (var viewModel = new RevolveViewModel(ref parameters))
            {
                viewModel.FalseEvent = false;
                viewModel.DivX = 8;
                var clay = ClayOf(viewModel);
                // 16 segments up the profile, 12 steps round: open only at the top and bottom rings.
                Assert.Equal((17 * 12, 16 * 12, 2 * 12), (clay.Vertices.Length, clay.Faces.Length, Naked(clay)));
                Assert.Equal("-3,-3,0 3,3,4", Bounds(clay));
            }
        }

        [Fact]
        public void FromTwoCurvesSpansThemWithAGrid()
        {
            ClayooHost.Start();
            Assert.Equal(Result.Failure, ClayooHost.Run("_-ClayFrom2Curves"));

            var parameters = new ClayKernel.Parameters.CreateBy2CurvesParameters(new LineCurve(new Point3d(0, 0, 0), new Point3d(4, 0, 0)), new LineCurve(new Point3d(0, 3, 0), new Point3d(4, 3, 0)));
            using (var viewModel = new CreateBy2CurvesViewModel(ref parameters))
            {
                var clay = ClayOf(viewModel);
                Assert.Equal((15, 8, 12), (clay.Vertices.Length, clay.Faces.Length, Naked(clay)));
                Assert.Equal("0,0,0 4,3,0", Bounds(clay));
            }
        }

        [Fact]
        public void RingIsAClosedBandAroundTheFinger()
        {
            ClayooHost.Start();
            Assert.Equal(Result.Failure, ClayooHost.Run("_-ClayRing"));

            using (var viewModel = new RingViewModel())
            {
                viewModel.FalseEvent = false;
                viewModel.Diameter = 18;
                var clay = ClayOf(viewModel);
                // 16 steps round, 10 sides to the section; 18 inside, 1.7 thick, 4 wide.
                Assert.Equal((160, 160, 0), (clay.Vertices.Length, clay.Faces.Length, Naked(clay)));
                Assert.Equal("-10.7,-2,-10.7 10.7,2,10.7", Bounds(clay));
            }
        }

        [Fact]
        public void MultiplePipeWrapsACurveInAClosedPipe()
        {
            ClayooHost.Start();
            Assert.Equal(Result.Failure, ClayooHost.Run("_-ClayPipe"));

            using (var viewModel = new MultiplepipeViewModel(new List<Curve> { new LineCurve(new Point3d(0, 0, 0), new Point3d(10, 0, 0)) }))
            {
                var clay = ClayOf(viewModel);
                Assert.Equal((26, 0), (clay.Faces.Length, Naked(clay)));
                Assert.Equal("0,-2,-2 10,2,2", Bounds(clay));
            }
        }

        [Fact]
        public void BezelStudioBuildsAClosedSeatAroundTheCurve()
        {
            ClayooHost.Start();
            Assert.Equal(Result.Failure, ClayooHost.Run("_-ClayBezel"));

            var parameters = new PipeFrameBuilder(new Circle(Plane.WorldXY, 3).ToNurbsCurve(), default(Plane)) { Multiplier = 2 };
            using (var viewModel = new ClayBezelViewModel(parameters))
            {
                viewModel.FalseEvent = false;
                viewModel.ScaleBy(PipeFrameBuilder.Create());
                var clay = ClayOf(viewModel);
                Assert.Equal((64, 64, 0), (clay.Vertices.Length, clay.Faces.Length, Naked(clay)));
                Assert.Equal("-4.414,-4.414,-3.911 4.414,4.414,0.99", Bounds(clay));
                Assert.Equal(7, viewModel.Planes.Count);
            }
        }

        [Fact]
        public void ConvertSurfaceMeshesASurfaceIntoAGridClay()
        {
            var doc = ClayooHost.Start();
            Assert.Equal(Result.Failure, ClayooHost.Run("_-ClayConvertSurface"));

            var surface = doc.Objects.AddBrep(Brep.CreateFromSurface(NurbsSurface.CreateRuledSurface(new LineCurve(new Point3d(0, 0, 0), new Point3d(4, 0, 0)), new LineCurve(new Point3d(0, 3, 0), new Point3d(4, 3, 0)))));
            var parameters = new ClayKernel.Parameters.CreateBySurfaceParameters(new[] { new ObjRef(surface) });
            using (var viewModel = new CreateBySurfaceViewModel(ref parameters))
            {
                var clay = ClayOf(viewModel);
                Assert.Equal((25, 16, 16), (clay.Vertices.Length, clay.Faces.Length, Naked(clay)));
                Assert.Equal("0,0,0 4,3,0", Bounds(clay));
            }
            doc.Objects.Delete(surface, true);
        }

        [Fact]
        public void ConvertMeshPutsAClayObjectInPlaceOfTheMesh()
        {
            var doc = ClayooHost.Start();
            Assert.Equal(Result.Failure, ClayooHost.Run("_-ClayConvertMesh"));

            var mesh = doc.Objects.AddMesh(Mesh.CreateFromBox(new BoundingBox(0, 0, 0, 2, 3, 4), 2, 1, 1));
            var objRef = new ObjRef(mesh);
            Assert.True(doc.Objects.Replace(objRef, ClayObjectBuilder.CreateClayObject(new Clay(objRef.Mesh()), SelectionCallback.Instance.DominantVisualization, Clay4Rhino.App.Settings.ClaySettings.SmoothLevel, null)));

            var clay = Assert.IsAssignableFrom<ClayObjectBase>(doc.Objects.Find(mesh)).PrimitiveClay;
            Assert.Equal((12, 10, 0), (clay.Vertices.Length, clay.Faces.Length, Naked(clay)));
            doc.Objects.Delete(mesh, true);
        }

        [Fact]
        public void AppendFaceClosesTheHoleOfAnOpenBox()
        {
            var doc = ClayooHost.Start();
            Assert.Equal(Result.Failure, ClayooHost.Run("_-ClayAppendFace"));

            var box = Mesh.CreateFromBox(new BoundingBox(0, 0, 0, 2, 2, 2), 1, 1, 1);
            var open = new Mesh();
            open.Vertices.AddVertices(box.Vertices);
            open.Faces.AddFaces(box.Faces.Where(f => new[] { f.A, f.B, f.C, f.D }.Any(i => box.Vertices[i].Z < 2)));
            var openBox = new Clay(open);
            Assert.Equal(4, Naked(openBox));

            // The selected vertices of the hole, in order, become one face.
            var hole = Enumerable.Range(0, openBox.Vertices.Length).Where(i => openBox.Vertices[i].Location.Z == 2)
                .OrderBy(i => Math.Atan2(openBox.Vertices[i].Location.Y - 1, openBox.Vertices[i].Location.X - 1)).ToList();
            var result = ClayCutter.BuildFromLoops(openBox, new List<List<List<int>>> { new List<List<int>> { hole } }, uint.MaxValue);
            Assert.False(result.HasError);
            var closed = result.Clays3[0];
            Assert.Equal((8, 6, 0), (closed.Vertices.Length, closed.Faces.Length, Naked(closed)));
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
            using (ClayooHost.BehindTheCheck())
                Assert.Equal(Result.Success, ClayooHost.Run($"_-{command} {string.Join(" ", curves)} Enter {options} Enter"));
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
            Assert.Equal(Result.Failure, ClayooHost.Run("_-ClayBlueprint"));

            // At 25.4 dots an inch a pixel is a millimetre.
            Func<int, int, Bitmap> image = (w, h) => { var b = new Bitmap(w, h); b.SetResolution(25.4f, 25.4f); return b; };
            var parameters = new BluePrintParameters { FrontImage = image(200, 50), TopImage = image(200, 100), SideImage = image(100, 50) };
            var blueprint = new BluePrintMeshObject { Parameters = parameters };
            doc.Objects.AddRhinoObject(blueprint, blueprint.GetMesh());

            var mesh = (Mesh)doc.Objects.Find(blueprint.Id).Geometry;
            Assert.Equal(6, mesh.Faces.Count);
            Assert.Equal(new BoundingBox(-100, -50, 0, 100, 50, 50), mesh.GetBoundingBox(true));
            doc.Objects.Delete(blueprint.Id, true);
        }

        [Fact]
        public void ExtractIsocurveGivesTheLoopThroughThePickedPointAcrossTheSelectedEdge()
        {
            var doc = ClayooHost.Start();
            Assert.Equal(Result.Failure, ClayooHost.Run("_-ClayExtractIsocurve"));
            PlugIn.LoadPlugIn(typeof(TestPlugIn).Assembly.Location, out _);

            // Behind the check: a selected edge of a box, along X on its top, and a point picked on the top.
            var clayObject = AddClayBox(doc);
            var clay = clayObject.PrimitiveClay;
            int edge = Enumerable.Range(0, clay.Edges.Length).First(i => new[] { clay.Edges[i].I, clay.Edges[i].J }.All(v => clay.Vertices[v].Location.Z == 2 && clay.Vertices[v].Location.Y == 0));
            Curve isocurve = null;
            BehindTheCheckCommand.Body = mode =>
            {
                var picker = new IsocurvePicker(clayObject, clay, VisualizationMode.Basic, mode, new List<int> { edge });
                if (picker.PickIsocurve()) isocurve = picker.Isocurve;
                return Result.Success;
            };
            Assert.Equal(Result.Success, ClayooHost.Run("_-TestBehindTheCheck 0.5,1,2"));

            // The loop round the box at x = 0.5, across the strip of faces the edge starts.
            Assert.True(isocurve.IsClosed);
            Assert.Equal(8, isocurve.GetLength(), 6);
            Assert.Equal(new BoundingBox(0.5, 0, 0, 0.5, 2, 2), isocurve.GetBoundingBox(true));
            doc.Objects.Delete(clayObject.Id, true);
        }
    }
}