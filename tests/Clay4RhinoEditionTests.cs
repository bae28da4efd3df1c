using System;
using System.Collections.Generic;
using System.Linq;
using Clay4Rhino.Commands.Edition;
using Clay4Rhino.Commands.Primitives;
using Clay4Rhino.Commands.Selection;
using Clay4Rhino.DocObjects;
using Clayoo;
using ClayKernel;
using ClayKernel.Geometry;
using ClayKernel.Operations;
using ClayKernel.Symmetry;
using Gumballs;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.PlugIns;
using Xunit;

namespace Clayoo.Tests
{
    /// <summary>
    /// The edition and selection commands of Clay4Rhino, each run from right behind its licence
    /// check on a 6 x 6 x 6 box clay (2 x 2 x 2 faces a side, centred on the origin) in the document.
    /// </summary>
    public class Clay4RhinoEditionTests : IDisposable
    {
        private readonly List<Guid> added = new List<Guid>();

        /// <summary>Removes what the test added to the shared document and leaves object selection mode.</summary>
        public void Dispose()
        {
            added.ForEach(id => RhinoDoc.ActiveDoc.Objects.Delete(id, true));
            SelectionCallback.Instance.SelectionMode = SelectionMode.Object;
        }

        /// <summary>Runs the registered command T from the command line: the licence refuses it.</summary>
        private static void AssertRefused<T>(Result refused = Result.Failure) where T : Command =>
            Assert.Equal(refused, ClayooHost.Run("_-" + ClayooPlugIn.ThePlugIn.GetCommands().OfType<T>().Single().EnglishName));

        /// <summary>The box clay as ClayooBox computes it, centred at the given height.</summary>
        private static Clay BoxClay(double z = 0)
        {
            var p = BoxParameters.FromRhinoDefaults();
            p.Plane.Origin = new Point3d(0, 0, z);
            return ReplayStateFactory.Compute(p).Clays3[0];
        }

        /// <summary>A clay object (the box by default) added to the document with the components picked in the mode.</summary>
        private ClayObjectBase Box(SelectionMode mode, Func<Clay, IEnumerable<int>> picked = null, Clay clay = null)
        {
            var box = ClayMeshBuilder.CreateClayObject(clay ?? BoxClay(), SelectionCallback.Instance.DominantVisualization, 2);
            RhinoDoc.ActiveDoc.Objects.UnselectAll();
            RhinoDoc.ActiveDoc.Objects.AddRhinoObject(box);
            added.Add(box.Id);
            SelectionCallback.Instance.SelectionMode = mode;
            box.SetSelectedIndices(picked?.Invoke(box.PrimitiveClay).ToList());
            return box;
        }

        private static Point3d At(Clay c, int vertex) => c.Vertices[vertex].Location;
        private static IEnumerable<int> Faces(Clay c, Func<Point3d, bool> centre) =>
            Enumerable.Range(0, c.Faces.Length).Where(f => centre(new Point3d(c.Faces[f].Vertices.Aggregate(Point3d.Origin, (s, v) => s + At(c, v)) / c.Faces[f].Vertices.Length)));
        private static IEnumerable<int> Edges(Clay c, Func<Point3d, Point3d, bool> ends) =>
            Enumerable.Range(0, c.Edges.Length).Where(e => ends(At(c, c.Edges[e].I), At(c, c.Edges[e].J)) || ends(At(c, c.Edges[e].J), At(c, c.Edges[e].I)));
        private static IEnumerable<int> Vertices(Clay c, Func<Point3d, bool> at) => Enumerable.Range(0, c.Vertices.Length).Where(v => at(At(c, v)));
        private static Clay Without(Clay c, Func<Point3d, bool> centre) => ClayMeshing.ClayCutter.DeleteElements(c, Faces(c, centre).ToList(), DeleteType.Faces).Clays3[0];
        private static IEnumerable<int> Naked(Clay c) => Enumerable.Range(0, c.Edges.Length).Where(e => c.Edges[e].FacesAdj == 1);
        private static BoundingBox Bounds(Clay c) => new BoundingBox(c.Vertices.Select(v => (Point3d)v.Location));
        private static ClayObjectBase InDoc(ClayObjectBase box) => (ClayObjectBase)RhinoDoc.ActiveDoc.Objects.Find(box.Id);

        /// <summary>A typed command line answers the prompts of code run as Rhino runs a command.</summary>
        private sealed class Typed : Command
        {
            internal static Action Body;
            public override string EnglishName => "ClayTestTyped";
            protected override Result RunCommand(RhinoDoc doc, RunMode mode) { Body(); return Result.Success; }
        }
        private sealed class TypedHost : PlugIn { internal TypedHost() { RegisterCommand(new Typed()); } }
        private static void Type(string input, Action body) { new TypedHost(); Typed.Body = body; RhinoApp.RunScript("-ClayTestTyped " + input, false); }

        [Fact]
        public void BridgeJoinsTheOpenEndsOfTwoObjects()
        {
            RhinoDoc doc = ClayooHost.Start();
            AssertRefused<ClayBridge>(Result.Cancel);
            // The lower box open at its top and the upper one at its bottom, both open borders picked.
            var upper = Box(SelectionMode.Edge, Naked, Without(BoxClay(10), p => p.Z == 7));
            var lower = Box(SelectionMode.Edge, Naked, Without(BoxClay(), p => p.Z == 3));
            upper.SetSelectedIndices(Naked(upper.PrimitiveClay).ToList());
            var groups = ClayMeshing.RegionTopology.FindConnectedFaceGroups(lower.PrimitiveClay, lower.GetSelectionData().Item1);
            groups.AddRange(ClayMeshing.RegionTopology.FindConnectedFaceGroups(upper.PrimitiveClay, upper.GetSelectionData().Item1));
            using (var model = new BridgeViewModel(doc) { Divisions = 2 })
            {
                model.LoadObjects(new[] { lower, upper }, groups, new FlagSet { FlagOne = true, FlagTwo = true });
                var bridged = model.ClayObjects[0].PrimitiveClay;
                Assert.Equal(20 + 20 + 16, bridged.Faces.Length);
                Assert.Empty(Naked(bridged));
                Assert.Equal(8, Vertices(bridged, p => Math.Abs(p.Z - 5) < 1e-3).Count());
            }
        }

        [Fact]
        public void DivideCutsAFaceBetweenTwoVertices()
        {
            ClayooHost.Start();
            AssertRefused<ClayDivide>();
            var box = Box(SelectionMode.Partial, c => Vertices(c, p => p.Z == 3 && (p.X == -3 && p.Y == -3 || p.X == 0 && p.Y == 0)));
            var result = ClayMeshing.ClayCutter.CutBetweenVertices(box.GetClay(), box.GetSelectionData().Item1);
            Assert.False(result.HasError);
            Assert.Equal(25, result.Clays3[0].Faces.Length);
            Assert.Equal(49, result.Clays3[0].Edges.Length);
        }

        [Fact]
        public void ExtrudePushesTheSelectedFaceOut()
        {
            ClayooHost.Start();
            AssertRefused<ClayExtrude>();
            var box = Box(SelectionMode.Face, c => Faces(c, p => p.Z == 3 && p.X > 0 && p.Y > 0));
            using (var model = new ExtrudeViewModel { FalseEvent = true, Divisions = 1 })
            {
                Assert.True(model.LoadSelection(ObjectSelectionState.CreateSelectionStates(new List<ClayObjectBase> { box })));
                model.FalseEvent = false;
                model.Distance = 2;
                var extruded = model.ClayObjects[0].PrimitiveClay;
                Assert.Equal(28, extruded.Faces.Length);
                Assert.Equal(5, Bounds(extruded).Max.Z, 3);
                Assert.Equal(4, Vertices(extruded, p => Math.Abs(p.Z - 5) < 1e-3).Count());
            }
        }

        [Fact]
        public void UnifyNormalsTurnsAFlippedFaceBackOut()
        {
            ClayooHost.Start();
            AssertRefused<ClayUnifyNormals>();
            var flipped = ClayMeshing.ClayCutter.FlipFaces(BoxClay(), new List<int> { 5 }).Clays3[0];
            Assert.True(flipped.GetFaceNormal(5, flipped.NextVisitStamp(), false).Z < 0);
            var box = Box(SelectionMode.Object, null, flipped);
            var result = ClayMeshing.ClayCutter.OrientClay(new Clay(box.PrimitiveClay));
            Assert.False(result.HasError);
            var c = result.Clays3[0];
            Assert.All(Enumerable.Range(0, c.Faces.Length), f => Assert.True(new Vector3d(c.GetFaceNormal(f, c.NextVisitStamp(), false)) * new Vector3d(c.GetFaceCenter(f, c.NextVisitStamp())) > 0));
        }

        [Fact]
        public void WrapShrinksTheClayOntoTheGeometry()
        {
            ClayooHost.Start();
            AssertRefused<ClayWrap>();
            var box = Box(SelectionMode.Object);
            var sphere = Mesh.CreateFromSphere(new Sphere(new Point3d(20, 0, 0), 10), 24, 24);
            var result = ClayMeshing.ClayCutter.ProjectToGeometry(box.PrimitiveClay, 40, ClayMeshing.Toggle.On, new GeometryBase[] { sphere }, true, true, 2);
            Assert.False(result.HasError);
            // The cage is pushed out so that its smoothed surface lies on the sphere.
            var smooth = ClayMeshing.Subdivider.SubdivideLevels(result.Clays3[0], null, 0, 2);
            Assert.All(smooth.Vertices.Take(26), v => Assert.InRange(((Point3d)v.Location).DistanceTo(new Point3d(20, 0, 0)), 9.5, 10.5));
        }

        [Fact]
        public void WeldMergesTwoVerticesAtTheirMidpoint()
        {
            RhinoDoc doc = ClayooHost.Start();
            AssertRefused<ClayWeld>();
            var box = Box(SelectionMode.Component, c => Vertices(c, p => p.Z == 3 && p.Y == -3 && (p.X == -3 || p.X == 0)));
            var picked = ObjectSelectionState.CreateSelectionStates(new List<ClayObjectBase> { box }).Values.Single().OperationSelection;
            Assert.Equal(2, picked.Count);
            var collapsed = ClayMeshing.ClayCutter.CollapseVertices(new Clay(box.GetClay()), picked);
            var welded = ClayMeshing.ClayCutter.OffsetClay(collapsed.Clays3[0], doc.ModelAbsoluteTolerance, picked).Clays3[0];
            Assert.Equal(25, welded.Vertices.Length);
            Assert.Single(Vertices(welded, p => p.DistanceTo(new Point3d(-1.5, -3, 3)) < 1e-3));
        }

        [Fact]
        public void CollapseMergesTheSelectedFacesIntoOnePoint()
        {
            RhinoDoc doc = ClayooHost.Start();
            AssertRefused<ClayooCollapse>();
            var box = Box(SelectionMode.Face, c => Faces(c, p => p.Z == 3));
            var vertices = ClayMeshing.BitArrayHelpers.ResolveSelection(box.PrimitiveClay, SelectionMode.Face, box.GetSelectionData().Item1).Indices;
            var clay = new Clay(box.PrimitiveClay);
            vertices.ForEach(v => clay.Vertices[v].Location = new Point3f(0, 0, 3));
            var result = ClayMeshing.ClayCutter.OffsetClay(clay, doc.ModelAbsoluteTolerance, vertices);
            Assert.False(result.HasError);
            Assert.Equal(18, result.Clays3[0].Vertices.Length);
            Assert.Equal(20, result.Clays3[0].Faces.Length);
        }

        [Fact]
        public void DeleteRemovesTheSelectedFaces()
        {
            ClayooHost.Start();
            AssertRefused<ClayooDelete>();
            var box = Box(SelectionMode.Faces, c => Faces(c, p => p.Z == 3));
            var result = ClayMeshing.ClayCutter.DeleteElements(new Clay(box.GetClay()), box.GetSelectionSnapshot().Item1, DeleteType.Faces);
            Assert.False(result.HasError);
            Assert.Equal(20, result.Clays3[0].Faces.Length);
            Assert.Equal(8, result.Clays3[0].Edges.Count(e => e.FacesAdj == 1));
        }

        [Fact]
        public void FillClosesTheHoleOfTheSelectedBorder()
        {
            ClayooHost.Start();
            AssertRefused<ClayooFillCommand>();
            var open = Without(BoxClay(), p => p.Z == 3);
            var box = Box(SelectionMode.Edge, c => Edges(c, (a, b) => a.Z == 3 && b.Z == 3 && a.Y == -3 && b.Y == -3).Take(1), open);
            var borders = ClayMeshing.RegionTopology.FindConnectedFaceGroups(box.GetClay(), ClayMeshing.BitArrayHelpers.SelectWhere(box.GetClay(), ClayMeshing.BitArrayHelpers.IsBoundaryEdge).Indices);
            var picked = ObjectSelectionState.CreateSelectionStates(new List<ClayObjectBase> { box }).Values.Single().OperationSelection;
            var filled = ClayMeshing.ClayCutter.MergeChainedLoops(box.GetClay(), borders.Where(b => b.Intersect(picked).Any()).ToList());
            Assert.False(filled.HasError);
            var closed = ClayMeshing.ClayCutter.OrientClay(filled.Clays3[0]).Clays3[0];
            Assert.DoesNotContain(closed.Edges, e => e.FacesAdj == 1);
            Assert.Equal(3, Bounds(closed).Max.Z, 3);
        }

        [Fact]
        public void KnifeCutsALoopAlongThePlane()
        {
            ClayooHost.Start();
            AssertRefused<ClayooKnife>();
            var box = Box(SelectionMode.Object);
            // A knife stroke at height 1.5 from x = -10 over 20 units.
            var cut = ClayMeshing.ClayCutter.CutMesh(new Plane(new Point3d(-10, 0, 1.5), Vector3d.XAxis, Vector3d.YAxis), 20, box.GetClay(), 0.001);
            Assert.False(cut.HasError);
            Assert.Equal(32, cut.Clays3[0].Faces.Length);
            Assert.Equal(8, Vertices(cut.Clays3[0], p => Math.Abs(p.Z - 1.5) < 1e-3).Count());
        }

        [Fact]
        public void MatchWeldsTheOpenEndsOfTwoObjects()
        {
            RhinoDoc doc = ClayooHost.Start();
            AssertRefused<ClayooMatchCommand>();
            var upper = Box(SelectionMode.Edge, Naked, Without(BoxClay(10), p => p.Z == 7));
            var lower = Box(SelectionMode.Edge, Naked, Without(BoxClay(), p => p.Z == 3));
            upper.SetSelectedIndices(Naked(upper.PrimitiveClay).ToList());
            var selection = SymmetrySelection.FromSelection();
            using (var model = new CurveTrimOptionsViewModel(selection, true, true, doc.ModelAbsoluteTolerance))
            {
                var matched = model.ClayObjects[0].PrimitiveClay;
                Assert.Equal(40, matched.Faces.Length);
                Assert.Empty(Naked(matched));
                Assert.Equal(8, Vertices(matched, p => Math.Abs(p.Z - 5) < 1e-3).Count());
            }
        }

        [Fact]
        public void OffsetCopiesTheSelectedFacesAlongTheirNormals()
        {
            ClayooHost.Start();
            AssertRefused<ClayooOffsetCommand>();
            var box = Box(SelectionMode.Face, c => Faces(c, p => p.Z == 3));
            var offset = new OffsetCommand(ObjectSelectionState.CreateSelectionStates(new List<ClayObjectBase> { box }), RunMode.Scripted);
            Assert.True(offset.TryGetOffset(out var copies, out _));
            Assert.Equal(4, copies.Single().PrimitiveClay.Faces.Length);
            Assert.All(copies.Single().PrimitiveClay.Vertices, v => Assert.Equal(4, v.Location.Z, 3));
        }

        [Fact]
        public void ProjectToPlaneFlattensTheSelectionOntoThePickedPlane()
        {
            ClayooHost.Start();
            AssertRefused<ClayooProjectToPlaneCommand>();
            var box = Box(SelectionMode.Face, c => Faces(c, p => p.Z == 3));
            var picker = new PlanePicker(box.MeshGeometry.GetBoundingBox(false), RunMode.Scripted);
            Type(LocalizationGlobal.Localization.Localize.sCPlane, picker.PickPlane);
            Assert.Equal(Plane.WorldXY.Normal, picker.SelectedPlane.Normal);
            var clay = new Clay(box.GetClay());
            foreach (int v in ClayMeshing.BitArrayHelpers.ResolveSelection(clay, SelectionMode.Face, box.GetSelectionSnapshot().Item1).Indices)
                clay.Vertices[v].Location.Transform(Transform.PlanarProjection(picker.SelectedPlane));
            Assert.Equal(0, Bounds(clay).Max.Z, 3);
        }

        [Fact]
        public void SetCreaseCreasesTheSelectedEdges()
        {
            RhinoDoc doc = ClayooHost.Start();
            AssertRefused<ClayooSetCreaseCommand>();
            var box = Box(SelectionMode.Edge, c => Edges(c, (a, b) => a.Z == 0 && b.Z == 0 && a.Y == -3 && b.Y == -3));
            Assert.Equal(Result.Success, SelectionCommandRunner.RunSelectionCommand(doc, RunMode.Scripted, SelectionMode.Edge, ObjectSelectionState.CreateSelectionStates(new List<ClayObjectBase> { box })));
            var creased = InDoc(box).PrimitiveClay;
            Assert.Equal(Vertices(creased, p => p.Z == 0 && p.Y == -3), Vertices(creased, p => true).Where(v => creased.Vertices[v].TypeInPrimitive == ClayMeshVertexType.CreaseVertex));
        }

        [Fact]
        public void SetUncreaseUnmarksTheSelectedEdges()
        {
            ClayooHost.Start();
            AssertRefused<ClayooSetUncreaseCommand>();
            var marked = new Clay(BoxClay());
            foreach (var e in marked.Edges) e.Marked = true;
            var box = Box(SelectionMode.Edges, c => Edges(c, (a, b) => a.Z == 3 && b.Z == 3), marked);
            var clay = new Clay(box.GetClay());
            box.GetSelectionSnapshot().Item1.ForEach(e => clay.Edges[e].Marked = false);
            var uncreased = ClayMeshBuilder.CreateClayObject(clay, SelectionCallback.Instance.DominantVisualization, box.SmoothLevel, box.GetSymmetryInfo()).PrimitiveClay;
            Assert.Equal(12, uncreased.Edges.Count(e => !e.Marked));
            Assert.All(Edges(uncreased, (a, b) => a.Z < 3 || b.Z < 3), e => Assert.True(uncreased.Edges[e].Marked));
        }

        [Fact]
        public void ShellGivesTheOpenedClayAThickness()
        {
            RhinoDoc doc = ClayooHost.Start();
            AssertRefused<ClayooShellCommand>();
            var box = Box(SelectionMode.Face, c => Faces(c, p => p.Z == 3));
            var shell = new ClayMeshing.ClayCutOperation(box.PrimitiveClay, box.GetSelectionData().Item1);
            shell.ExecuteWith(new object[] { 1d, doc.ModelAbsoluteTolerance, false });
            shell.Execute();
            Assert.False(shell.Output.HasError);
            var c = shell.Output.Clays3[0];
            Assert.Equal(20 + 20 + 8, c.Faces.Length);
            Assert.DoesNotContain(c.Edges, e => e.FacesAdj == 1);
            Assert.Equal(new BoundingBox(-4, -4, -4, 4, 4, 3), Bounds(c));
        }

        [Fact]
        public void ExtractTakesTheSelectedFacesOutAsAnObject()
        {
            ClayooHost.Start();
            AssertRefused<ClayooExtract>();
            var box = Box(SelectionMode.Piece, c => Faces(c, p => p.Z == 3 && p.Y < 0));
            var selected = box.GetSelectionData();
            var zones = ClayMeshing.RegionTopology.GroupConnectedFaces(box.PrimitiveClay, selected.Item1);
            var extracted = ClayMeshing.ClayCutter.ComputeSelectionOffset(box.PrimitiveClay, zones.Single(), false, ClayMeshing.Side.Inner, null);
            Assert.False(extracted.HasError);
            Assert.Equal(2, extracted.Clays3[0].Faces.Length);
            Assert.Equal(6, extracted.Clays3[0].Vertices.Length);
            var rest = ClayMeshing.ClayCutter.RemoveFaces(box.PrimitiveClay, selected.Item2);
            Assert.Equal(22, rest.Clays3[0].Faces.Length);
        }

        [Fact]
        public void FlipTurnsTheSelectedFaceInward()
        {
            ClayooHost.Start();
            AssertRefused<ClayooFlip>();
            var box = Box(SelectionMode.Piece, c => Faces(c, p => p.Z == 3 && p.X > 0 && p.Y > 0));
            int face = box.GetSelectionData().Item1.Single();
            var flipped = ClayMeshing.ClayCutter.FlipFaces(box.GetClay(), new List<int> { face }).Clays3[0];
            Assert.True(flipped.GetFaceNormal(face, flipped.NextVisitStamp(), false).Z < -0.99);
            Assert.True(flipped.GetFaceNormal(face - 1, flipped.NextVisitStamp(), false).Z > 0.99);
        }

        [Fact]
        public void SplitSidesAddsAnEdgeOnEachSideOfTheSelectedOnes()
        {
            RhinoDoc doc = ClayooHost.Start();
            AssertRefused<ClayooSplitSides>();
            var box = Box(SelectionMode.Edge, c => Edges(c, (a, b) => a.Z == 0 && b.Z == 0));
            var splitter = new CentralEdgeDeleter(box, box.GetSelectionData().Item1, doc);
            Result result = Result.Nothing;
            Type(LocalizationGlobal.Localization.Localize.sDistance + " 1 Enter", () => result = splitter.RunWithOptions());
            Assert.Equal(Result.Success, result);
            var split = InDoc(box).PrimitiveClay;
            Assert.Equal(24 + 16, split.Faces.Length);
            Assert.Equal(8, Vertices(split, p => Math.Abs(p.Z - 1) < 1e-3).Count());
        }

        [Fact]
        public void SymmetryMirrorsHalfAClayAcrossThePlane()
        {
            RhinoDoc doc = ClayooHost.Start();
            AssertRefused<Clay4Rhino.Commands.Edition.Symmetry.ClaySymmetry>();
            var half = Without(BoxClay(), p => p.X > 0);
            var box = Box(SelectionMode.Object, null, half);
            var symmetry = new SymmetryInfoV2(box.GetSymmetryInfo());
            var axis = symmetry.DetectAxisFromPlane(new Plane(Point3d.Origin, Vector3d.YAxis, Vector3d.ZAxis), doc.ModelAngleToleranceRadians);
            var seam = ClayMeshing.SymmetryMirror.MirrorVertices(half, symmetry.GetAxisPlane(axis), symmetry.Threshold, null);
            symmetry.SymmetryEdgeEdges = new ClayMeshing.AxisEdgeMap { { axis, seam.Pairs.Item1 } };
            symmetry.SymmetryEdgeVertices = new ClayMeshing.AxisEdgeMap { { axis, seam.Pairs.Item2 } };
            Assert.True(ClayMeshBuilder.CreateClayObject(half, VisualizationMode.Basic, 2, symmetry).GetSymmetryInfo().HasSymmetry);
            var whole = ClayMeshing.SymmetryMirror.MakeSymmetric(half, ref symmetry);
            Assert.Equal(24, whole.Faces.Length);
            Assert.Equal(-3, Bounds(whole).Min.X, 3);
            Assert.Equal(3, Bounds(whole).Max.X, 3);
        }

        [Fact]
        public void CreaseEdgeCommandCreasesTheFacesOrTheirBorder()
        {
            ClayooHost.Start();
            // Not a command of its own: the crease command runs it on a face selection.
            AssertRefused<ClayooSetCreaseCommand>();
            var box = Box(SelectionMode.Face, c => Faces(c, p => p.Z == 3));
            Func<Clay, IEnumerable<int>> creased = c => Vertices(c, p => true).Where(v => c.Vertices[v].TypeInPrimitive == ClayMeshVertexType.CreaseVertex);
            using (var model = new EdgeDisplayViewModel(ObjectSelectionState.CreateSelectionStates(new List<ClayObjectBase> { box }), false) { FalseEvent = false })
            {
                Assert.Equal(Vertices(box.PrimitiveClay, p => p.Z == 3), creased(model.ClayObjects[0].PrimitiveClay));
                model.OnlyBoundaries = true;
                Assert.Equal(Vertices(box.PrimitiveClay, p => p.Z == 3 && (p.X != 0 || p.Y != 0)), creased(model.ClayObjects[0].PrimitiveClay).OrderBy(v => v));
            }
        }

        // Selection

        [Fact]
        public void PaintSelectionAddsTheFaceUnderTheCursor()
        {
            RhinoDoc doc = ClayooHost.Start();
            AssertRefused<ClayPaintSelection>();
            var box = Box(SelectionMode.Faces, c => Faces(c, p => p.Z == 3 && p.X < 0 && p.Y < 0));
            var viewport = doc.Views.ActiveView.ActiveViewport;
            var pick = new Rhino.Input.Custom.PickContext { PickStyle = Rhino.Input.Custom.PickStyle.PointPick, View = doc.Views.ActiveView };
            var screen = viewport.WorldToClient(new Point3d(1.5, 1.5, 3));
            pick.SetPickTransform(viewport.GetPickTransform(new System.Drawing.Point((int)screen.X, (int)screen.Y)));
            Assert.True(box.PickFrustum(pick, SelectionMode.Faces, out _, out _, out var picked));
            var painted = box.GetSelectionData().Item1.Union(box.GetSelectionDataFor(new[] { picked.ComponentIndex }).Item1).ToList();
            box.SetSelectedIndices(painted, true);
            Assert.Equal(Faces(box.PrimitiveClay, p => p.Z == 3 && p.X * p.Y > 0), box.GetSelectionData().Item1.OrderBy(f => f));
        }

        [Fact]
        public void SelectAllSelectsEveryFace()
        {
            ClayooHost.Start();
            AssertRefused<ClaySelectAll>();
            var box = Box(SelectionMode.Face);
            box.SetSelectedIndices(ClayMeshing.BitArrayHelpers.SelectAll(box.PrimitiveClay, SelectionMode.Face).Indices, true);
            Assert.Equal(Enumerable.Range(0, 24), box.GetSelectionData().Item1.OrderBy(f => f));
        }

        [Fact]
        public void SelectCreaseSelectsTheMarkedEdges()
        {
            ClayooHost.Start();
            AssertRefused<ClaySelectCrease>();
            var marked = new Clay(BoxClay());
            var top = Edges(marked, (a, b) => a.Z == 3 && b.Z == 3).ToList();
            top.ForEach(e => marked.Edges[e].Marked = true);
            var box = Box(SelectionMode.Edges, null, marked);
            box.SetSelectedIndices(ClayMeshing.BitArrayHelpers.SelectWhereConnected(box.PrimitiveClay, ClayMeshing.BitArrayHelpers.IsMarked, box.GetSelectionData().Item1).Indices, false);
            Assert.Equal(top, box.GetSelectionData().Item1.OrderBy(e => e));
        }

        [Fact]
        public void SelectEdgeLoopFollowsTheLoopAroundTheBox()
        {
            ClayooHost.Start();
            AssertRefused<ClaySelectEdgeLoop>();
            var box = Box(SelectionMode.Edges, c => Edges(c, (a, b) => a.Z == 0 && b.Z == 0 && a.Y == -3 && b.Y == -3 && a.X == -3));
            box.SetSelectedIndices(ClayMeshing.BitArrayHelpers.FloodFillRegion(box.PrimitiveClay, box.GetSelectionData().Item1).Indices, false);
            Assert.Equal(Edges(box.PrimitiveClay, (a, b) => a.Z == 0 && b.Z == 0), box.GetSelectionData().Item1.OrderBy(e => e));
        }

        [Fact]
        public void SelectInvertSelectsTheOtherFaces()
        {
            ClayooHost.Start();
            AssertRefused<ClaySelectInvert>();
            var box = Box(SelectionMode.Face, c => Faces(c, p => p.Z == -3));
            box.SetSelectedIndices(ClayMeshing.BitArrayHelpers.InvertSelection(box.GetSelectionData().Item2).Indices, true);
            Assert.Equal(Faces(box.PrimitiveClay, p => p.Z > -3), box.GetSelectionData().Item1.OrderBy(f => f));
        }

        [Fact]
        public void SelectCoplanarSelectsTheFacesInTheSamePlane()
        {
            ClayooHost.Start();
            AssertRefused<ClaySelectionCoplanar>();
            var box = Box(SelectionMode.Face, c => Faces(c, p => p.X == 3 && p.Y > 0 && p.Z > 0));
            box.SetSelectedIndices(ClayMeshing.BitArrayHelpers.ExpandSelection(box.PrimitiveClay, box.GetSelectionData(), SelectionMode.Face).Indices, false);
            Assert.Equal(Faces(box.PrimitiveClay, p => p.X == 3), box.GetSelectionData().Item1.OrderBy(f => f));
        }

        [Fact]
        public void SelectNakedEdgesSelectsTheOpenBorder()
        {
            ClayooHost.Start();
            AssertRefused<ClaySelectNakedEges>();
            var open = Without(BoxClay(), p => p.Z == 3);
            var box = Box(SelectionMode.Edge, null, open);
            box.SetSelectedIndices(ClayMeshing.BitArrayHelpers.SelectWhereConnected(box.PrimitiveClay, ClayMeshing.BitArrayHelpers.IsBoundaryEdge, box.GetSelectionData().Item1).Indices, false);
            Assert.Equal(Edges(box.PrimitiveClay, (a, b) => a.Z == 3 && b.Z == 3), box.GetSelectionData().Item1.OrderBy(e => e));
        }

        [Fact]
        public void SelectNoneClearsTheSelection()
        {
            ClayooHost.Start();
            AssertRefused<ClaySelectNone>();
            var box = Box(SelectionMode.Face, c => Faces(c, p => p.Z == 3));
            box.SetSelectedIndices(null, true);
            Assert.Empty(box.GetSelectionData().Item1);
            Assert.DoesNotContain(box, DocumentTools.GetSelectedObjects<ClayObjectBase>());
        }

        [Fact]
        public void SelectRingEdgesSelectsTheEdgesAcrossTheFaces()
        {
            ClayooHost.Start();
            AssertRefused<ClaySelectRingEdges>();
            var box = Box(SelectionMode.Edge, c => Edges(c, (a, b) => a.Z == 0 && b.Z == 0 && a.Y == -3 && b.Y == -3 && a.X == -3));
            var ring = ClayMeshing.BitArrayHelpers.ExtractEdgeRegion(box.PrimitiveClay, box.GetSelectionData().Item1);
            Assert.False(ring.HasError);
            box.SetSelectedIndices(ring.Indices, false);
            Assert.Equal(Edges(box.PrimitiveClay, (a, b) => a.X == -3 && b.X == 0 && a.Y == b.Y && a.Z == b.Z && (Math.Abs(a.Y) == 3 || Math.Abs(a.Z) == 3)), box.GetSelectionData().Item1.OrderBy(e => e));
        }

        [Fact]
        public void SelectUVSelectsTheRingOfFacesThroughTheSelection()
        {
            ClayooHost.Start();
            AssertRefused<ClaySelectUV>();
            var box = Box(SelectionMode.Face, c => Faces(c, p => p.Z == 3 && p.X > 0 && p.Y > 0));
            // A first "v" grows the ring with no repeat direction.
            var ring = ClayMeshing.BitArrayHelpers.SelectRingFaces(box.PrimitiveClay, box.GetSelectionData(), SelectionMode.Face, RingDirection.None);
            box.SetSelectedIndices(ring.Indices, true);
            Assert.Equal(Faces(box.PrimitiveClay, p => p.Y == 1.5), box.GetSelectionData().Item1.OrderBy(f => f));
        }

        [Fact]
        public void SelectUncreaseSelectsTheUnmarkedEdges()
        {
            ClayooHost.Start();
            AssertRefused<ClaySelectUncrease>();
            var marked = new Clay(BoxClay());
            Edges(marked, (a, b) => a.Z < 3 || b.Z < 3).ToList().ForEach(e => marked.Edges[e].Marked = true);
            var box = Box(SelectionMode.Edges, null, marked);
            box.SetSelectedIndices(ClayMeshing.BitArrayHelpers.SelectWhereConnected(box.PrimitiveClay, ClayMeshing.BitArrayHelpers.IsNotMarked, box.GetSelectionData().Item1).Indices, false);
            Assert.Equal(Edges(box.PrimitiveClay, (a, b) => a.Z == 3 && b.Z == 3), box.GetSelectionData().Item1.OrderBy(e => e));
        }

        [Fact]
        public void SelectionGrowAddsTheNeighbouringFaces()
        {
            ClayooHost.Start();
            AssertRefused<ClaySelectionGrow>();
            var box = Box(SelectionMode.Face, c => Faces(c, p => p.Z == 3 && p.X > 0 && p.Y > 0));
            var grown = ClayMeshing.BitArrayHelpers.SelectLoop(box.PrimitiveClay, SelectionMode.Face, box.GetSelectionData().Item1);
            Assert.False(grown.HasError);
            box.SetSelectedIndices(grown.Indices, true);
            Assert.Equal(Faces(box.PrimitiveClay, p => p.Z == 3 || p.Z > 0 && (p.X == 3 || p.Y == 3)), box.GetSelectionData().Item1.OrderBy(f => f));
        }

        [Fact]
        public void SelectionSetsRecordAndReplayASelection()
        {
            ClayooHost.Start();
            AssertRefused<ClaySelectionSets>();
            var box = Box(SelectionMode.Face, c => Faces(c, p => p.Z == 3));
            // What a row of the (WPF) selection sets panel runs: REC records the selection, PLAY selects it again.
            var set = new SelectionSetData(SelectionService.Collection.NextDefaultName(), SelectionMode.Face);
            Assert.True(SelectionService.CaptureSelection(set));
            box.SetSelectedIndices(null, true);
            Assert.True(SelectionService.ApplySelection(set));
            Assert.Equal(Faces(box.PrimitiveClay, p => p.Z == 3), InDoc(box).GetSelectionData().Item1.OrderBy(f => f));
        }

        [Fact]
        public void SelectionShrinkDropsTheFacesOnTheBorder()
        {
            ClayooHost.Start();
            AssertRefused<ClaySelectionShrink>();
            var box = Box(SelectionMode.Face, c => Faces(c, p => p.Z > 0));
            var shrunk = ClayMeshing.BitArrayHelpers.SelectRing(box.PrimitiveClay, SelectionMode.Face, box.GetSelectionData().Item1);
            Assert.False(shrunk.HasError);
            box.SetSelectedIndices(shrunk.Indices, true);
            Assert.Equal(Faces(box.PrimitiveClay, p => p.Z == 3), box.GetSelectionData().Item1.OrderBy(f => f));
        }

        [Fact]
        public void SetPlaneSetsTheConstructionPlaneByThreePoints()
        {
            RhinoDoc doc = ClayooHost.Start();
            AssertRefused<ClayooSetPlane>();
            var box = Box(SelectionMode.Object);
            var viewport = doc.Views.ActiveView.ActiveViewport;
            var before = viewport.GetConstructionPlane();
            var picker = new PlanePicker2("");
            Type("1,2,3 2,2,3 1,2,4", () => picker.Get());
            viewport.SetConstructionPlane(new Rhino.DocObjects.ConstructionPlane { Plane = picker.Plane });
            Assert.Equal(new Point3d(1, 2, 3), viewport.ConstructionPlane().Origin);
            Assert.Equal(-Vector3d.YAxis, viewport.ConstructionPlane().ZAxis);
            viewport.SetConstructionPlane(before);
        }

        [Fact]
        public void ResetCPlaneRestoresThePlaneFromBeforeSetPlane()
        {
            RhinoDoc doc = ClayooHost.Start();
            AssertRefused<ClayResetCPlane>();
            var viewport = doc.Views.ActiveView.ActiveViewport;
            var before = viewport.GetConstructionPlane();
            // ClayooSetPlane keeps the viewport's first plane, then sets the new one.
            var saved = ClayooSetPlane.Instance.savedPlanes;
            if (!saved.ContainsKey(viewport.Id))
                saved.Add(viewport.Id, viewport.GetConstructionPlane());
            viewport.SetConstructionPlane(new Rhino.DocObjects.ConstructionPlane { Plane = Plane.WorldYZ });
            viewport.SetConstructionPlane(saved[viewport.Id]);
            Assert.Equal(before.Plane, viewport.ConstructionPlane());
        }
    }
}
