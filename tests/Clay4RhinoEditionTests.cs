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
using Gumballs;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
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

        private readonly bool editing;

        /// <summary>Removes what the test added to the shared document, leaves object selection mode and turns clay editing back as it was.</summary>
        public void Dispose()
        {
            added.ForEach(id => RhinoDoc.ActiveDoc.Objects.Delete(id, true));
            SelectionCallback.Instance.SelectionMode = SelectionMode.Object;
            if (SelectionCallback.Instance.IsActive != editing) ClayooHost.Run("_-ClayEdit");
        }

        /// <summary>Clay editing on (the edition commands need it), nothing selected.</summary>
        public Clay4RhinoEditionTests()
        {
            ClayooHost.Start();
            editing = SelectionCallback.Instance.IsActive;
            if (!editing) ClayooHost.Run("_-ClayEdit");
            RhinoDoc.ActiveDoc.Objects.UnselectAll();
        }

        /// <summary>Command T typed with the options: refused at the licence, then run from right behind the check.</summary>
        private static Result Run<T>(string options = "", Result refused = Result.Failure) where T : Command
        {
            string name = "_-" + ClayooPlugIn.ThePlugIn.GetCommands().OfType<T>().Single().EnglishName;
            Assert.Equal(refused, ClayooHost.Run(name));
            using (ClayooHost.BehindTheCheck()) return ClayooHost.Run(name + " " + options);
        }

        /// <summary>The box clay as ClayooBox computes it, centred at the given height.</summary>
        private static Clay BoxClay(double z = 0)
        {
            var p = BoxParameters.FromRhinoDefaults();
            p.Plane.Origin = new Point3d(0, 0, z);
            return ReplayStateFactory.Compute(p).Clays[0];
        }

        /// <summary>A clay object (the box by default, symmetric when a symmetry is given) added to the document with the components picked in the mode.</summary>
        private ClayObjectBase Box(SelectionMode mode, Func<Clay, IEnumerable<int>> picked = null, Clay clay = null, ClayKernel.Symmetry.SymmetryInfoV2 symmetry = null)
        {
            var box = ClayMeshBuilder.CreateClayObject(clay ?? BoxClay(), SelectionCallback.Instance.DominantVisualization, 2, symmetry);
            RhinoDoc.ActiveDoc.Objects.AddRhinoObject(box);
            added.Add(box.Id);
            SelectionCallback.Instance.SelectionMode = mode;
            box.SetSelectedIndices(picked?.Invoke(box.PrimitiveClay).ToList());
            return box;
        }

        private static IEnumerable<int> Top(Clay c) => Faces(c, p => p.Z == c.Vertices.Max(v => v.Location.Z) && p.X > 0 && p.Y > 0);
        private static bool Outward(Clay c, int f) =>
            new Vector3d(c.GetFaceNormal(f, c.NextVisitStamp(), false)) * (new Point3d(c.GetFaceCenter(f, c.NextVisitStamp())) - Bounds(c).Center) > 0;
        private static Point3d At(Clay c, int vertex) => c.Vertices[vertex].Location;
        private static IEnumerable<int> Faces(Clay c, Func<Point3d, bool> centre) =>
            Enumerable.Range(0, c.Faces.Length).Where(f => centre(new Point3d(c.Faces[f].Vertices.Aggregate(Point3d.Origin, (s, v) => s + At(c, v)) / c.Faces[f].Vertices.Length)));
        private static IEnumerable<int> Edges(Clay c, Func<Point3d, Point3d, bool> ends) =>
            Enumerable.Range(0, c.Edges.Length).Where(e => ends(At(c, c.Edges[e].I), At(c, c.Edges[e].J)) || ends(At(c, c.Edges[e].J), At(c, c.Edges[e].I)));
        private static IEnumerable<int> Vertices(Clay c, Func<Point3d, bool> at) => Enumerable.Range(0, c.Vertices.Length).Where(v => at(At(c, v)));
        private static Clay Without(Clay c, Func<Point3d, bool> centre) => ClayMeshing.ClayCutter.DeleteElements(c, Faces(c, centre).ToList(), DeleteType.Faces).Clays[0];
        private static IEnumerable<int> Naked(Clay c) => Enumerable.Range(0, c.Edges.Length).Where(e => c.Edges[e].FacesAdj == 1);
        private static BoundingBox Bounds(Clay c) => new BoundingBox(c.Vertices.Select(v => (Point3d)v.Location));
        private static ClayObjectBase InDoc(ClayObjectBase box) => (ClayObjectBase)RhinoDoc.ActiveDoc.Objects.Find(box.Id);
        private static IEnumerable<int> All(Clay c) => Enumerable.Range(0, c.Faces.Length);
        private static List<int> Selected(ClayObjectBase box) => InDoc(box).GetSelectionData().Item1.OrderBy(i => i).ToList();

        /// <summary>The clay objects in the document that were not in it before, removed after the test.</summary>
        private List<ClayObjectBase> New(List<Guid> before)
        {
            var found = RhinoDoc.ActiveDoc.Objects.OfType<ClayObjectBase>().Where(o => !before.Contains(o.Id)).ToList();
            added.AddRange(found.Select(o => o.Id));
            return found;
        }
        private static List<Guid> Ids() => RhinoDoc.ActiveDoc.Objects.Select(o => o.Id).ToList();

        [Fact]
        public void BridgeJoinsTheOpenEndsOfTwoObjects()
        {
            // The lower box open at its top and the upper one at its bottom, both open borders picked.
            var lower = Box(SelectionMode.Edge, Naked, Without(BoxClay(), p => p.Z == 3));
            var upper = Box(SelectionMode.Edge, Naked, Without(BoxClay(10), p => p.Z == 7));
            Assert.Equal(Result.Success, Run<ClayBridge>("Segments 2 BridgeMode Tangential Enter", Result.Cancel));
            Assert.Null(RhinoDoc.ActiveDoc.Objects.Find(upper.Id));
            var bridged = InDoc(lower).PrimitiveClay;
            Assert.Equal(20 + 20 + 16, bridged.Faces.Length);
            Assert.Empty(Naked(bridged));
            Assert.Equal(8, Vertices(bridged, p => Math.Abs(p.Z - 5) < 1e-3).Count());
        }

        [Fact]
        public void DivideCutsAFaceBetweenTwoVertices()
        {
            var box = Box(SelectionMode.Partial, c => Vertices(c, p => p.Z == 3 && (p.X == -3 && p.Y == -3 || p.X == 0 && p.Y == 0)));
            Assert.Equal(Result.Success, Run<ClayDivide>());
            var divided = InDoc(box).PrimitiveClay;
            Assert.Equal(25, divided.Faces.Length);
            Assert.Equal(49, divided.Edges.Length);
        }

        [Fact]
        public void ExtrudePushesEachSelectedFaceOutOnItsOwn()
        {
            var box = Box(SelectionMode.Face, c => Faces(c, p => p.Z == 3 && p.Y > 0));
            Assert.Equal(Result.Success, Run<ClayExtrude>("ExtrudeMode Individual Height 2 Segments 2 Enter"));
            var extruded = InDoc(box).PrimitiveClay;
            // Each face gets its own four sides a segment (as a group they would share one).
            Assert.Equal(24 + 2 * 8, extruded.Faces.Length);
            Assert.Equal(5, Bounds(extruded).Max.Z, 3);
            Assert.Equal(8, Vertices(extruded, p => Math.Abs(p.Z - 4) < 1e-3).Count());
        }

        [Fact]
        public void ExtrudeRefusesAClosedGuideCurve()
        {
            var box = Box(SelectionMode.Face, c => Faces(c, p => p.Z == 3 && p.Y > 0));
            var circle = RhinoDoc.ActiveDoc.Objects.AddCurve(new Circle(new Plane(new Point3d(0, 1.5, 3), Vector3d.XAxis), 2).ToNurbsCurve());
            added.Add(circle);
            // The closed curve is refused, so the faces go straight up as without one.
            Assert.Equal(Result.Success, Run<ClayExtrude>("ExtrudeMode Individual Height 2 Curve " + circle + " Enter"));
            Assert.Equal(5, Bounds(InDoc(box).PrimitiveClay).Max.Z, 3);
        }

        [Fact]
        public void InsetMakesAFaceInsideEachSelectedOne()
        {
            var box = Box(SelectionMode.Face, c => Faces(c, p => p.Z == 3 && p.Y > 0));
            Assert.Equal(Result.Success, Run<ClayooInset>("Mode Individual Distance 0.5 Enter"));
            var inset = InDoc(box).PrimitiveClay;
            Assert.Equal(24 + 2 * 4, inset.Faces.Length);
            Assert.Equal(new BoundingBox(-2.5, 0.5, 3, -0.5, 2.5, 3), new BoundingBox(inset.Vertices.Skip(26).Take(4).Select(v => (Point3d)v.Location)));
            Assert.Equal(new BoundingBox(0.5, 0.5, 3, 2.5, 2.5, 3), new BoundingBox(inset.Vertices.Skip(30).Select(v => (Point3d)v.Location)));
        }

        [Fact]
        public void UnifyNormalsTurnsAFlippedFaceBackOut()
        {
            var box = Box(SelectionMode.Object, All, ClayMeshing.ClayCutter.FlipFaces(BoxClay(), new List<int> { 5 }).Clays[0]);
            Assert.False(Outward(box.PrimitiveClay, 5));
            Assert.Equal(Result.Success, Run<ClayUnifyNormals>());
            var c = InDoc(box).PrimitiveClay;
            Assert.All(All(c), f => Assert.True(Outward(c, f)));
        }

        [Fact]
        public void WrapShrinksACopyOfTheClayOntoTheGeometry()
        {
            var box = Box(SelectionMode.Object, All);
            var sphere = RhinoDoc.ActiveDoc.Objects.AddMesh(Mesh.CreateFromSphere(new Sphere(new Point3d(20, 0, 0), 10), 24, 24));
            added.Add(sphere);
            var before = Ids();
            Assert.Equal(Result.Success, Run<ClayWrap>(sphere + " Copy=Yes Enter"));
            Assert.Equal(24, InDoc(box).PrimitiveClay.Faces.Length);
            // The cage is pushed out so that its smoothed surface lies on the sphere.
            var smooth = ClayMeshing.Subdivider.SubdivideLevels(New(before).Single().PrimitiveClay, null, 0, 2);
            Assert.All(smooth.Vertices.Take(26), v => Assert.InRange(((Point3d)v.Location).DistanceTo(new Point3d(20, 0, 0)), 9.5, 10.5));
        }

        [Fact]
        public void WrapCancelledAtTheOptionsLeavesTheClayAsItWas()
        {
            var box = Box(SelectionMode.Object, All);
            var sphere = RhinoDoc.ActiveDoc.Objects.AddMesh(Mesh.CreateFromSphere(new Sphere(new Point3d(20, 0, 0), 10), 24, 24));
            added.Add(sphere);
            var before = Ids();
            Assert.Equal(Result.Cancel, Run<ClayWrap>(sphere + " Escape"));
            Assert.Empty(New(before));
            Assert.Equal(new BoundingBox(-3, -3, -3, 3, 3, 3), Bounds(InDoc(box).PrimitiveClay));
        }

        [Fact]
        public void WeldMergesTheVerticesWithinTheTolerance()
        {
            var box = Box(SelectionMode.Component, c => Vertices(c, p => p.Z == 3 && (p.Y == -3 && p.X < 3 || p.X == 3 && p.Y == 3)));
            Assert.Equal(Result.Success, Run<ClayWeld>("Tolerance 3.5 Enter"));
            var welded = InDoc(box).PrimitiveClay;
            Assert.Equal(25, welded.Vertices.Length);
            Assert.Equal(new Point3d(-1.5, -3, 3), At(welded, Vertices(welded, p => p.Y == -3 && p.Z == 3 && p.X < 3).Single()));
            // After that weld, two vertices on either side of a symmetric box's plane, not mirrors of each other, still weld on the whole box.
            var symmetry = ClayKernel.Symmetry.SymmetryInfoV2.Empty;
            symmetry.DetectAxisFromPlane(new Plane(Point3d.Origin, Vector3d.XAxis));
            var halves = Box(SelectionMode.Component, c => Vertices(c, p => p.Z == 3 && (p.X == -3 && p.Y == -3 || p.X == 3 && p.Y == 0)), Without(BoxClay(), p => p.X > 0), symmetry);
            Assert.Equal(Result.Success, Run<ClayWeld>());
            welded = InDoc(halves).PrimitiveClay;
            Assert.Equal(25, welded.Vertices.Length);
            Assert.Equal(new BoundingBox(-3, -3, -3, 3, 3, 3), Bounds(welded));
        }

        [Fact]
        public void CollapseMergesTheSelectedFacesIntoOnePoint()
        {
            var box = Box(SelectionMode.Face, c => Faces(c, p => p.Z == 3));
            Assert.Equal(Result.Success, Run<ClayooCollapse>());
            var collapsed = InDoc(box).PrimitiveClay;
            Assert.Equal(18, collapsed.Vertices.Length);
            Assert.Equal(20, collapsed.Faces.Length);
            Assert.Single(Vertices(collapsed, p => p == new Point3d(0, 0, 3)));
        }

        [Fact]
        public void DeleteRemovesTheSelectedFaces()
        {
            var box = Box(SelectionMode.Faces, c => Faces(c, p => p.Z == 3));
            Assert.Equal(Result.Success, Run<ClayooDelete>());
            var c = InDoc(box).PrimitiveClay;
            Assert.Equal(20, c.Faces.Length);
            Assert.Equal(8, Naked(c).Count());
        }

        [Fact]
        public void FillClosesTheHoleOfTheSelectedBorder()
        {
            var box = Box(SelectionMode.Edge, c => Edges(c, (a, b) => a.Z == 3 && b.Z == 3 && a.Y == -3 && b.Y == -3).Take(1), Without(BoxClay(), p => p.Z == 3));
            Assert.Equal(Result.Success, Run<ClayooFillCommand>());
            var closed = InDoc(box).PrimitiveClay;
            Assert.Empty(Naked(closed));
            Assert.Equal(3, Bounds(closed).Max.Z, 3);
        }

        [Fact]
        public void KnifeCutsALoopAlongThePlane()
        {
            // The box stands from z = -1.5 to 4.5 and the knife takes the world XY plane.
            var box = Box(SelectionMode.Object, null, BoxClay(1.5));
            Run<ClayooKnife>("WorldXY");
            var cut = InDoc(box).PrimitiveClay;
            Assert.Equal(32, cut.Faces.Length);
            Assert.Equal(8, Vertices(cut, p => Math.Abs(p.Z) < 1e-3).Count());

            // A box mirrored from its half at x < 0, then a plain box above it, cut by a stroke
            // along x = 1.5 in the top view: the plain box is cut at x = 1.5 too.
            var symmetry = ClayKernel.Symmetry.SymmetryInfoV2.Empty;
            symmetry.DetectAxisFromPlane(new Plane(Point3d.Origin, Vector3d.XAxis));
            Box(SelectionMode.Object, null, Without(BoxClay(), p => p.X > 0), symmetry);
            var above = Box(SelectionMode.Object, null, BoxClay(10));
            Run<ClayooKnife>("1.5,-10,0 1.5,10,0");
            Assert.Equal(8, Vertices(InDoc(above).PrimitiveClay, p => Math.Abs(p.X - 1.5) < 1e-3).Count());
        }

        [Fact]
        public void MatchWeldsTheOpenEndsOfTwoObjects()
        {
            Box(SelectionMode.Edge, Naked, Without(BoxClay(), p => p.Z == 3));
            Box(SelectionMode.Edge, Naked, Without(BoxClay(10), p => p.Z == 7));
            var before = Ids();
            Assert.Equal(Result.Success, Run<ClayooMatchCommand>("Average=No Enter"));
            var matched = New(before).Single().PrimitiveClay;
            Assert.Equal(40, matched.Faces.Length);
            Assert.Empty(Naked(matched));
            // Without averaging, the first border moves onto the second.
            Assert.Equal(new BoundingBox(-3, -3, -3, 3, 3, 13), Bounds(matched));
            Assert.Equal(8, Vertices(matched, p => p.Z == 7).Count());
        }

        [Fact]
        public void OffsetCopiesTheSelectedFacesAlongTheirNormals()
        {
            Box(SelectionMode.Face, c => Faces(c, p => p.Z == 3));
            var before = Ids();
            Assert.Equal(Result.Success, Run<ClayooOffsetCommand>("2 2"));
            var copy = New(before).Single().PrimitiveClay;
            Assert.Equal(4, copy.Faces.Length);
            Assert.All(copy.Vertices, v => Assert.Equal(5, v.Location.Z, 3));
        }

        [Fact]
        public void ProjectToPlaneFlattensTheSelectionOntoThePickedPlane()
        {
            var box = Box(SelectionMode.Face, c => Faces(c, p => p.Z == 3));
            Assert.Equal(Result.Success, Run<ClayooProjectToPlaneCommand>("CPlane"));
            var c = InDoc(box).PrimitiveClay;
            Assert.Equal(0, Bounds(c).Max.Z, 3);
            Assert.Equal(9 + 8, Vertices(c, p => p.Z == 0).Count());
        }

        [Fact]
        public void ProjectToPlaneTakesTheSavedCPlaneAfterACancelledLine()
        {
            var box = Box(SelectionMode.Face, c => Faces(c, p => p.Z == 3));
            var viewport = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport;
            var saved = viewport.ConstructionPlane();
            viewport.SetConstructionPlane(new Plane(new Point3d(0, 0, 1), Vector3d.ZAxis));
            // Interactive: the line option shows a camera-facing plane while its line is asked for.
            using (ClayooHost.BehindTheCheck())
                Assert.Equal(Result.Success, ClayooHost.Run("_ClayProjectToPlane SetPlaneByLine Escape CPlane"));
            viewport.SetConstructionPlane(saved);
            Assert.Equal(1, Bounds(InDoc(box).PrimitiveClay).Max.Z, 3);
        }

        [Fact]
        public void SetCreaseCreasesTheSelectedEdges()
        {
            var box = Box(SelectionMode.Edge, c => Edges(c, (a, b) => a.Z == 0 && b.Z == 0 && a.Y == -3 && b.Y == -3));
            Assert.Equal(Result.Success, Run<ClayooSetCreaseCommand>());
            var creased = InDoc(box).PrimitiveClay;
            Assert.Equal(Vertices(creased, p => p.Z == 0 && p.Y == -3), Vertices(creased, p => true).Where(v => creased.Vertices[v].TypeInPrimitive == ClayMeshVertexType.CreaseVertex));
        }

        [Fact]
        public void CreaseEdgeCommandCreasesTheBorderOfTheSelectedFaces()
        {
            // The crease command runs it on a face selection; its option turns to the border only.
            var box = Box(SelectionMode.Face, c => Faces(c, p => p.Z == 3));
            Run<ClayooSetCreaseCommand>("CreaseEdges Enter");
            var creased = InDoc(box).PrimitiveClay;
            Assert.Equal(Vertices(creased, p => p.Z == 3 && (p.X != 0 || p.Y != 0)), Vertices(creased, p => true).Where(v => creased.Vertices[v].TypeInPrimitive == ClayMeshVertexType.CreaseVertex));
        }

        [Fact]
        public void SetUncreaseUnmarksTheSelectedEdges()
        {
            var marked = new Clay(BoxClay());
            foreach (var e in marked.Edges) e.Marked = true;
            var box = Box(SelectionMode.Edges, c => Edges(c, (a, b) => a.Z == 3 && b.Z == 3), marked);
            Assert.Equal(Result.Success, Run<ClayooSetUncreaseCommand>());
            var uncreased = InDoc(box).PrimitiveClay;
            Assert.Equal(Edges(uncreased, (a, b) => a.Z == 3 && b.Z == 3), Enumerable.Range(0, uncreased.Edges.Length).Where(e => !uncreased.Edges[e].Marked));
        }

        [Fact]
        public void ShellGivesTheOpenedClayAThickness()
        {
            var box = Box(SelectionMode.Face, c => Faces(c, p => p.Z == 3));
            Assert.Equal(Result.Success, Run<ClayooShellCommand>("Distance 0.5 Enter"));
            var c = InDoc(box).PrimitiveClay;
            Assert.Equal(20 + 20 + 8, c.Faces.Length);
            Assert.Empty(Naked(c));
            Assert.Equal(new BoundingBox(-3.5, -3.5, -3.5, 3.5, 3.5, 3), Bounds(c));
        }

        [Fact]
        public void ExtractTakesACopyOfTheSelectedFacesOutAsAnObject()
        {
            var box = Box(SelectionMode.Piece, c => Faces(c, p => p.Z == 3 && p.Y < 0));
            var before = Ids();
            Assert.Equal(Result.Success, Run<ClayooExtract>("Yes"));
            var extracted = New(before).Single().PrimitiveClay;
            Assert.Equal(2, extracted.Faces.Length);
            Assert.Equal(6, extracted.Vertices.Length);
            Assert.Equal(24, InDoc(box).PrimitiveClay.Faces.Length);
        }

        [Fact]
        public void FlipTurnsTheSelectedFacesOfEveryObjectInward()
        {
            var boxes = new[] { Box(SelectionMode.Piece, Top), Box(SelectionMode.Piece, Top, BoxClay(10)) };
            Assert.Equal(Result.Success, Run<ClayooFlip>());
            foreach (var c in boxes.Select(b => InDoc(b).PrimitiveClay))
                Assert.Equal(All(c).Except(Top(c)), All(c).Where(f => Outward(c, f)));
        }

        [Fact]
        public void SplitSidesAddsAnEdgeOnEachSideOfTheSelectedOnes()
        {
            var box = Box(SelectionMode.Edge, c => Edges(c, (a, b) => a.Z == 0 && b.Z == 0));
            Assert.Equal(Result.Success, Run<ClayooSplitSides>("Distance 1 Enter"));
            var split = InDoc(box).PrimitiveClay;
            Assert.Equal(24 + 16, split.Faces.Length);
            Assert.Equal(8, Vertices(split, p => Math.Abs(p.Z - 1) < 1e-3).Count());
        }

        [Fact]
        public void SymmetryMirrorsHalfAClayAcrossThePlane()
        {
            var box = Box(SelectionMode.Object, All, Without(BoxClay(), p => p.X > 0));
            Assert.Equal(Result.Success, Run<Clay4Rhino.Commands.Edition.Symmetry.ClaySymmetry>("Plane 0,-1,0 0,1,0 EndSymmetry"));
            var whole = InDoc(box).PrimitiveClay;
            Assert.Equal(24, whole.Faces.Length);
            Assert.Equal(new BoundingBox(-3, -3, -3, 3, 3, 3), Bounds(whole));
        }

        // Selection

        [Fact]
        public void PaintSelectionAddsTheFaceTheLeftButtonDragsOver()
        {
            // Dragged to the top's quarter at x, y > 0 in the top view and let go there.
            var box = Box(SelectionMode.Faces);
            Assert.Equal(Result.Success, Run<ClayPaintSelection>("1.5,1.5,3"));
            Assert.Equal(Top(box.PrimitiveClay), Selected(box));
        }

        [Fact]
        public void SelectAllSelectsEveryFace()
        {
            var box = Box(SelectionMode.Face);
            Assert.Equal(Result.Success, Run<ClaySelectAll>());
            Assert.Equal(All(box.PrimitiveClay), Selected(box));
        }

        [Fact]
        public void SelectCreaseSelectsTheMarkedEdges()
        {
            var marked = new Clay(BoxClay());
            var top = Edges(marked, (a, b) => a.Z == 3 && b.Z == 3).ToList();
            top.ForEach(e => marked.Edges[e].Marked = true);
            var box = Box(SelectionMode.Edges, null, marked);
            Assert.Equal(Result.Success, Run<ClaySelectCrease>());
            Assert.Equal(top, Selected(box));
        }

        [Fact]
        public void SelectEdgeLoopFollowsTheLoopAroundTheBox()
        {
            var box = Box(SelectionMode.Edges, c => Edges(c, (a, b) => a.Z == 0 && b.Z == 0 && a.Y == -3 && b.Y == -3 && a.X == -3));
            Assert.Equal(Result.Success, Run<ClaySelectEdgeLoop>());
            Assert.Equal(Edges(box.PrimitiveClay, (a, b) => a.Z == 0 && b.Z == 0), Selected(box));
        }

        [Fact]
        public void SelectInvertSelectsTheOtherFaces()
        {
            var box = Box(SelectionMode.Face, c => Faces(c, p => p.Z == -3));
            Assert.Equal(Result.Success, Run<ClaySelectInvert>());
            Assert.Equal(Faces(box.PrimitiveClay, p => p.Z > -3), Selected(box));
        }

        [Fact]
        public void SelectCoplanarSelectsTheFacesInTheSamePlane()
        {
            var box = Box(SelectionMode.Face, c => Faces(c, p => p.X == 3 && p.Y > 0 && p.Z > 0));
            Assert.Equal(Result.Success, Run<ClaySelectionCoplanar>());
            Assert.Equal(Faces(box.PrimitiveClay, p => p.X == 3), Selected(box));
        }

        [Fact]
        public void SelectNakedEdgesSelectsTheOpenBorder()
        {
            var box = Box(SelectionMode.Edge, null, Without(BoxClay(), p => p.Z == 3));
            Assert.Equal(Result.Success, Run<ClaySelectNakedEges>());
            Assert.Equal(Edges(box.PrimitiveClay, (a, b) => a.Z == 3 && b.Z == 3), Selected(box));
        }

        [Fact]
        public void SelectNoneClearsTheSelection()
        {
            var box = Box(SelectionMode.Face, c => Faces(c, p => p.Z == 3));
            Assert.Equal(Result.Success, Run<ClaySelectNone>());
            Assert.Empty(Selected(box));
            Assert.DoesNotContain(InDoc(box), DocumentTools.GetSelectedObjects<ClayObjectBase>());
        }

        [Fact]
        public void SelectRingEdgesSelectsTheEdgesAcrossTheFaces()
        {
            var box = Box(SelectionMode.Edge, c => Edges(c, (a, b) => a.Z == 0 && b.Z == 0 && a.Y == -3 && b.Y == -3 && a.X == -3));
            Assert.Equal(Result.Success, Run<ClaySelectRingEdges>());
            Assert.Equal(Edges(box.PrimitiveClay, (a, b) => a.X == -3 && b.X == 0 && a.Y == b.Y && a.Z == b.Z && (Math.Abs(a.Y) == 3 || Math.Abs(a.Z) == 3)), Selected(box));
        }

        [Fact]
        public void SelectUVSelectsTheRingOfFacesThroughTheSelection()
        {
            var box = Box(SelectionMode.Face, Top);
            Assert.Equal(Result.Success, Run<ClaySelectUV>("v"));
            Assert.Equal(Faces(box.PrimitiveClay, p => p.Y == 1.5), Selected(box));
        }

        [Fact]
        public void SelectUncreaseSelectsTheUnmarkedEdges()
        {
            var marked = new Clay(BoxClay());
            Edges(marked, (a, b) => a.Z < 3 || b.Z < 3).ToList().ForEach(e => marked.Edges[e].Marked = true);
            var box = Box(SelectionMode.Edges, null, marked);
            Assert.Equal(Result.Success, Run<ClaySelectUncrease>());
            Assert.Equal(Edges(box.PrimitiveClay, (a, b) => a.Z == 3 && b.Z == 3), Selected(box));
        }

        [Fact]
        public void SelectionGrowAddsTheNeighbouringFaces()
        {
            var box = Box(SelectionMode.Face, Top);
            Assert.Equal(Result.Success, Run<ClaySelectionGrow>());
            Assert.Equal(Faces(box.PrimitiveClay, p => p.Z == 3 || p.Z > 0 && (p.X == 3 || p.Y == 3)), Selected(box));
        }

        [Fact]
        public void SelectionSetsRecordAndReplayASelection()
        {
            var box = Box(SelectionMode.Face, c => Faces(c, p => p.Z == 3));
            Assert.Equal(Result.Success, Run<ClaySelectionSets>());
            // The REC and PLAY buttons of the row the command puts in its panel.
            var row = ((Clay4Rhino.SelectionSets.SelectionSetView)Clay4Rhino.UI.RhinoPanels.SelectionSetsControlWpf.GetInstance().Child).SelectionPanel.Children.OfType<System.Windows.FrameworkElement>().Single();
            var set = (Clay4Rhino.SelectionSets.SelectionSetViewModel)row.DataContext;
            set.REC.Execute(null);
            box.SetSelectedIndices(null, true);
            set.PLAY.Execute(null);
            Assert.Equal(Faces(box.PrimitiveClay, p => p.Z == 3), Selected(box));
        }

        [Fact]
        public void SelectionShrinkDropsTheFacesOnTheBorder()
        {
            var box = Box(SelectionMode.Face, c => Faces(c, p => p.Z > 0));
            Assert.Equal(Result.Success, Run<ClaySelectionShrink>());
            Assert.Equal(Faces(box.PrimitiveClay, p => p.Z == 3), Selected(box));
        }

        [Fact]
        public void SetPlaneSetsTheConstructionPlaneByThreePointsAndResetCPlaneRestoresIt()
        {
            Box(SelectionMode.Object); // the command asks for a clay object in the document
            var viewport = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport;
            var before = viewport.ConstructionPlane();
            Assert.Equal(Result.Success, Run<ClayooSetPlane>("1,2,3 2,2,3 1,2,4"));
            Assert.Equal(new Point3d(1, 2, 3), viewport.ConstructionPlane().Origin);
            Assert.Equal(-Vector3d.YAxis, viewport.ConstructionPlane().ZAxis);
            Assert.Equal(Result.Success, Run<ClayResetCPlane>());
            Assert.Equal(before, viewport.ConstructionPlane());
        }
    }
}
