using System;
using System.Collections.Generic;
using System.Drawing;
using Point = System.Drawing.Point;
using System.Linq;
using System.Windows.Forms;
using Rhino;
using Rhino.Geometry;
using Rhino.UI;
using SculptKernel.Geometry;
using SculptKernel.States;
using SculptKernel.tools;
using Xunit;

namespace Clayoo.Tests
{
    public class SculptKernelTests
    {
        /// <summary>
        /// 21 x 21 vertices a unit apart span -10..10; R is the pick radius.
        /// </summary>
        private const int N = 21;
        private const float R = 3.5f;
        private static readonly Point Centre = new Point(500, 500);

        // Quads over -10..10 one unit apart; heights alternate 0 and 0.2, so every normal is +Z.
        private static MeshSculpt Grid()
        {
            var mesh = new MeshSculpt(new SculptKernel.Math3d.Utils());
            var v = new float[N * N * 3];
            var f = new int[(N - 1) * (N - 1) * 4];
            for (int j = 0; j < N; j++)
                for (int i = 0; i < N; i++)
                {
                    int k = (j * N + i) * 3;
                    // Heights follow (i + j) mod 2, so edge neighbours always differ: 0 beside
                    // 0.2.
                    v[k] = i - 10; v[k + 1] = j - 10; v[k + 2] = (i + j) % 2 * 0.2f;
                    if (i < N - 1 && j < N - 1)
                    {
                        // The corners a, a+1, a+N+1, a+N run counter-clockwise seen from +Z.
                        int q = (j * (N - 1) + i) * 4, a = j * N + i;
                        f[q] = a; f[q + 1] = a + 1; f[q + 2] = a + N + 1; f[q + 3] = a + N;
                    }
                }
            mesh.MeshData.VertexData.VerticesXYZ = v;
            mesh.MeshData.IndexData.SetFaces(f);
            mesh.SetQuadsType();
            mesh.Init();
            return mesh;
        }

        private static Point3d At(float[] v, uint i) => new Point3d(v[i * 3], v[i * 3 + 1], v[i * 3 + 2]);

        private static List<uint> Pick(MeshSculpt mesh, Picking pick, Point3d centre)
        {
            pick.SetIntersectionPoint(centre);
            pick.SetLocalRadius2(R * R);
            pick.SetEyeDirection(-Vector3d.ZAxis);
            // The eye looks along -Z, down onto the grid.
            return pick.PickVerticesInSphere(R, mesh._utils);
        }

        /// <summary>
        /// The same sphere by brute force; the 3D distance counts the 0.2 heights, which keep no
        /// vertex from the border: 37 vertices around the origin.
        /// </summary>
        private static List<uint> Brute(MeshSculpt mesh, Point3d centre) => Enumerable.Range(0, N * N).Select(i => (uint)i)
            .Where(i => At(mesh.MeshData.VertexData.VerticesXYZ, i).DistanceToSquared(centre) < R * R).ToList();

        // One dab at the origin, the cursor moving 20 px right (2 units) or down; every picked vertex
        // must move as the tool says, every other one must stay.
        private static void Dab(Func<MeshSculpt, StateGeometry, SculptOperation> tool, Func<Point3d, Point3d, bool> moved, int dx = 20, int dy = 0)
        {
            // A document made by an earlier test is reused.
            if (RhinoDoc.ActiveDoc == null) RhinoDoc.Create(null);
            var mesh = Grid();
            var op = tool(mesh, new StateGeometry(mesh));
            var pick = new Picking(mesh);
            var picked = Pick(mesh, pick, Point3d.Origin);
            Assert.Equal(Brute(mesh, Point3d.Origin).Count, picked.Count);
            // Vertices move in place, so the start is copied; after is the live array.
            var before = (float[])mesh.MeshData.VertexData.VerticesXYZ.Clone();
            op.Init(pick, new MouseCallbackEventArgs(null, MouseButtons.Left, Centre));
            // The cursor goes from 100 px right of Centre to that point moved by dx, dy, after
            // Init at Centre itself.
            op.Stroke(pick, 1f, new Point(Centre.X + 100 + dx, Centre.Y + dy), new Point(Centre.X + 100, Centre.Y));
            var after = mesh.MeshData.VertexData.VerticesXYZ;
            for (uint i = 0; i < N * N; i++)
            {
                if (picked.Contains(i)) Assert.True(moved(At(before, i), At(after, i)), $"vertex {At(before, i)} -> {At(after, i)}");
                else Assert.Equal(At(before, i), At(after, i));
            }
        }

        private static double Flat(Point3d p) => Math.Sqrt(p.X * p.X + p.Y * p.Y);
        private static bool SameXY(Point3d b, Point3d a) => a.X == b.X && a.Y == b.Y;

        [Fact]
        public void InflateMovesEveryTouchedVertexOfASphereOutward()
        {
            // The plug-in's sculpt mesh of a UV sphere (its pole triangles and quads made triangles, then welded), stroked at its top.
            var doc = ClayooHost.Start();
            var id = doc.Objects.AddMesh(Mesh.CreateFromSphere(new Sphere(Point3d.Origin, 10), 24, 16));
            var scene = ClayooPlugInTests.StartSculpt(doc, id);
            scene.SetOperation(Clayoo.Kernel.Sculpt.OperationTypes.Inflate);
            var before = scene.BuildRhinoMesh().Vertices.ToPoint3dArray();
            ClayooPlugInTests.Stroke(scene, doc, new Point(500, 500), new Point(512, 500), new Point(512, 512));
            var after = scene.BuildRhinoMesh().Vertices.ToPoint3dArray();
            var moved = Enumerable.Range(0, before.Length).Where(i => before[i].DistanceTo(after[i]) > 1e-4).ToList();
            Assert.NotEmpty(moved);
            Assert.All(moved, i => Assert.True(after[i].DistanceTo(Point3d.Origin) > before[i].DistanceTo(Point3d.Origin)));
            scene.FinishSculpt(false);
            doc.Objects.Delete(id, true);
        }

        [Fact]
        public void FlattenMovesTowardThePlane() => Dab((m, s) => new FlattenOperation(m, s), (b, a) =>
        {
            // The plane is level through the picked vertices' mean height: 16 of the 37 are at 0.2.
            double mean = 0.2 * 16 / 37;
            return SameXY(b, a) && Math.Abs(a.Z - mean) < Math.Abs(b.Z - mean);
        });

        /// <summary>
        /// All four edge neighbours of a vertex differ from it by 0.2, so halfway to their average
        /// is 0.1 at either height.
        /// </summary>
        [Fact]
        public void SmoothMovesHalfwayToTheRingAverage() => Dab((m, s) => new SmoothOperation(m, s), (b, a) => SameXY(b, a) && Math.Abs(a.Z - 0.1) < 1e-6);

        [Fact]
        public void PinchPullsTowardTheStroke() => Dab((m, s) => new PinchOperation(m, s), (b, a) => b == Point3d.Origin || a.DistanceTo(Point3d.Origin) < b.DistanceTo(Point3d.Origin));

        /// <summary>
        /// The cursor moves 20 px down; a negative cross product of before and after is a clockwise
        /// turn seen from +Z, and the centre stays.
        /// </summary>
        [Fact]
        public void TwistTurnsAroundTheStrokeWithTheCursor() => Dab((m, s) => new TwistOperation(m, s), (b, a) =>
            Flat(b) == 0 ? a == b : Math.Abs(Flat(a) - Flat(b)) < 1e-5 && a.Z == b.Z && b.X * a.Y - b.Y * a.X < 0, 0, 20);

        // The centre moves by the stroke times the drag's intensity 0.75; the other picked vertices less, none backward.
        [Fact]
        public void DragMovesWithTheStroke() => Dab((m, s) => new DragOperation(m, s), (b, a) =>
            a.Y == b.Y && a.Z == b.Z && (b != Point3d.Origin ? a.X > b.X : Math.Abs(a.X - 2 * 0.75) < 1e-5));

        /// <summary>
        /// Raised vertices may sink and flat ones must rise; every vertex but the centre moves
        /// inward.
        /// </summary>
        [Fact]
        public void CreasePullsInAndPushesAlongTheNormal() => Dab((m, s) => new CreaseOperation(m, s), (b, a) =>
            (b.Z > 0 || a.Z > b.Z) && (Flat(b) == 0 ? SameXY(b, a) : Flat(a) < Flat(b)));

        [Fact]
        public void BrushRaisesTowardALiftedPlane() => Dab((m, s) => new BrushOperation(m, s), (b, a) => SameXY(b, a) && a.Z > b.Z);

        [Fact]
        public void OctreeFindsTheVerticesInASphereAndTheFaceUnderARay()
        {
            var mesh = Grid();
            var pick = new Picking(mesh);
            // The sphere reaches over a cell border (y = 0) of the octree's leaves.
            var centre = new Point3d(-5, -2, 0);
            // Sorted, since the octree returns vertices in its own order.
            Assert.Equal(Brute(mesh, centre), Pick(mesh, pick, centre).OrderBy(i => i));

            // Moved vertices take their faces to other cells: the octree updates only those faces.
            var moved = pick.GetPickedVertices();
            var v = mesh.MeshData.VertexData.VerticesXYZ;
            // Shifted by 6 and 6, so the faces of the moved vertices leave their leaves.
            foreach (var i in moved) { v[i * 3] += 6f; v[i * 3 + 1] += 6f; }
            mesh.UpdateGeometry(mesh.MeshData.IndexData.GetFacesFromVertices(moved, mesh._utils), moved);
            // The old centre shifted by 6 and 6 plus half a unit, so the sphere takes in both
            // moved and unmoved vertices.
            centre = new Point3d(1.5, 4.5, 0);
            Assert.Equal(Brute(mesh, centre), Pick(mesh, pick, centre).OrderBy(i => i));

            // A ray toward the viewer (+Z) hits the face under it; from behind it finds none.
            Assert.True(pick.Intersection(new Line(-7.3, 2.6, -50, -7.3, 2.6, 50), out Point3d hit));
            Assert.Equal(-7.3, hit.X, 5);
            Assert.Equal(2.6, hit.Y, 5);
            Assert.False(pick.Intersection(new Line(-7.3, 2.6, 50, -7.3, 2.6, -50), out hit));
        }

        [Fact]
        public void UndoStateRestoresTheMeshAndRedoReapplies()
        {
            var mesh = Grid();
            var state = new StateGeometry(mesh);
            var pick = new Picking(mesh);
            Pick(mesh, pick, Point3d.Origin);
            var before = (float[])mesh.MeshData.VertexData.VerticesXYZ.Clone();
            new InflateOperation(mesh, state).Stroke(pick, 1f, Centre, Centre);
            var after = (float[])mesh.MeshData.VertexData.VerticesXYZ.Clone();
            // Saved after the stroke, which records it as one undo step.
            state.SaveStep();
            Assert.NotEqual(before, after);
            Assert.True(state.Undo());
            Assert.Equal(before, mesh.MeshData.VertexData.VerticesXYZ);
            // Only one step was saved, so a second undo has nothing left to undo.
            Assert.False(state.Undo());
            Assert.True(state.Redo());
            Assert.Equal(after, mesh.MeshData.VertexData.VerticesXYZ);
        }
    }
}
