using System.Collections.Generic;
using System.Linq;
using ClayKernel;
using ClayKernel.Geometry;
using ClayMeshing;
using Rhino;
using Rhino.Geometry;
using Xunit;

namespace Clayoo.Tests
{
    public class ClayKernelTests
    {
        public ClayKernelTests() { RhinoDoc.Create(null); }

        static Clay Box(double x = 2) => new Clay(Mesh.CreateFromBox(new BoundingBox(new Point3d(0, 0, 0), new Point3d(x, 2, 2)), 1, 1, 1));

        // Every edge is walked once each way by its two faces, and edge k of a face joins its
        // corners k and k+1.
        static void AssertClosedAndOriented(Clay clay)
        {
            var walked = new HashSet<(int, int)>();
            foreach (var face in clay.Faces)
                for (int k = 0; k < face.Vertices.Length; k++)
                {
                    int a = face.Vertices[k], b = face.Vertices[(k + 1) % face.Vertices.Length];
                    Assert.True(walked.Add((a, b)));
                    var edge = clay.Edges[face.Edges[k]];
                    Assert.Equal((System.Math.Min(a, b), System.Math.Max(a, b)), (System.Math.Min(edge.I, edge.J), System.Math.Max(edge.I, edge.J)));
                }
            Assert.All(walked, w => Assert.Contains((w.Item2, w.Item1), walked));
            Assert.All(clay.Edges, e => Assert.Equal(2u, e.FacesAdj));
        }

        [Fact]
        public void ABoxMeshBecomesAClayWithItsTopology()
        {
            var box = Box();
            Assert.Equal(new[] { 8, 12, 6 }, new[] { box.Vertices.Length, box.Edges.Length, box.Faces.Length });
            Assert.Equal(ClayMeshType.AllQuads, box.ClayType);
            Assert.All(box.Vertices, v => Assert.Equal(3u, v.CurrentEdges));
            Assert.All(box.Edges, e => Assert.True(e.I < e.J && e.CreaseLevel == 0 && e.Valance == 0 && !e.Marked));
            AssertClosedAndOriented(box);
        }

        [Fact]
        public void OneSubdivisionStepGivesFourFacesAFaceAtTheSmoothedPositions()
        {
            var box = Box();
            var sub = Subdivider.SubdivideOnce(box, 0);
            Assert.Equal(new[] { 26, 48, 24 }, new[] { sub.Vertices.Length, sub.Edges.Length, sub.Faces.Length });
            for (int f = 0; f < 6; f++)
                Assert.Equal(4, sub.Faces.Count(face => face.Parent == f));
            AssertClosedAndOriented(sub);

            // Old vertices come first, then one point a face, then one an edge.
            Assert.Equal(new Point3f(1, 1, 0), sub.Vertices[8].Location);
            var edge = box.Edges.First(e => box.Vertices[e.I].Location == new Point3f(0, 0, 0) && box.Vertices[e.J].Location == new Point3f(2, 0, 0));
            Assert.Equal(new Point3f(1, 0.25f, 0.25f), sub.Vertices[14 + System.Array.IndexOf(box.Edges, edge)].Location);
            // A corner of valence three: (0.9347524 F + R + 0.06524759 P) / 3, with F the mean
            // face point and R the mean edge sum.
            float corner = (0.9347524f * 2f / 3f + 2f / 3f) / 3f;
            Assert.True(sub.Vertices[0].Location.EpsilonEquals(new Point3f(corner, corner, corner), 1e-5f));
        }

        [Fact]
        public void CreasedEdgesStaySharpThroughSubdivision()
        {
            var box = Box();
            var bottom = box.Faces.First(f => f.Vertices.All(v => box.Vertices[v].Location.Z == 0));
            box.SetEdgeCreases(bottom.Edges.ToList(), 2, 0);
            var sub = Subdivider.SubdivideOnce(box, 0);
            // Everything made from the bottom face stays in its plane, and the halves of a creased
            // edge keep its crease less one.
            foreach (var face in sub.Faces.Where(f => f.Parent == System.Array.IndexOf(box.Faces, bottom)))
                Assert.All(face.Vertices, v => Assert.Equal(0f, sub.Vertices[v].Location.Z));
            Assert.Equal(8, sub.Edges.Count(e => e.CreaseLevel == 1));
            Assert.Equal(new Point3f(0.25f, 0.25f, 0), sub.Vertices.First(v => v.Location.X < 0.5 && v.Location.Y < 0.5 && v.Location.Z < 0.5).Location);
        }

        [Fact]
        public void ACreaseSetToZeroLeavesTheBoxAsIfNeverCreased()
        {
            var box = Box();
            var bottom = box.Faces.First(f => f.Vertices.All(v => box.Vertices[v].Location.Z == 0)).Edges.ToList();
            box.SetEdgeCreases(bottom, 2, 1);
            box.SetEdgeCreases(bottom, 0, 0);
            Assert.Equal(Subdivider.SubdivideOnce(Box(), 0).Vertices.Select(v => v.Location), Subdivider.SubdivideOnce(box, 0).Vertices.Select(v => v.Location));
        }

        [Fact]
        public void TwoSymmetricCutsMeetingAtAVertexSplitBothFaces()
        {
            var box = Box();
            var half = ClayCutter.DeleteElements(box, Enumerable.Range(0, 6).Where(f => box.Faces[f].Vertices.All(v => box.Vertices[v].Location.X == 2)).ToList(), ClayKernel.Operations.DeleteType.Faces).Clays[0];
            var symmetry = ClayKernel.Symmetry.SymmetryInfoV2.Empty;
            symmetry.DetectAxisFromPlane(new Plane(new Point3d(2, 0, 0), Vector3d.XAxis));
            Assert.True(symmetry.TryComputeSymmetry(half));
            int At(float x, float y, float z) => System.Array.FindIndex(half.Vertices, v => v.Location == new Point3f(x, y, z));
            var cuts = new BreakPointList(new[] {
                new BreakPoint { Clay = half, IsVertex1 = true, IsVertex2 = true, VertexIndex1 = At(0, 0, 0), VertexIndex2 = At(2, 2, 0) },
                new BreakPoint { Clay = half, IsVertex1 = true, IsVertex2 = true, VertexIndex1 = At(2, 2, 0), VertexIndex2 = At(0, 2, 2) } });
            Assert.Equal(7, ClayCutter.SplitClayByCuts(half, cuts.BuildBreakPoints(half, symmetry)).Clays[0].Faces.Length);
        }

        [Fact]
        public void AWeldCollapsesTheEdgeBetweenTheVertices()
        {
            var box = Box();
            var weld = ClayCutter.WeldVertices(box, new List<int> { 0 }, new List<int> { 1 }, true, false, 0.01).Clays[0];
            Assert.Equal(new[] { 7, 11, 6 }, new[] { weld.Vertices.Length, weld.Edges.Length, weld.Faces.Length });
            Assert.Equal(ClayMeshType.RhinoMesh, weld.ClayType);
            Assert.Equal(2, weld.Faces.Count(f => f.Vertices.Length == 3));

            Assert.Null(ClayCutter.WeldVertices(box, new List<int> { 0 }, new List<int>(), true, false, 0.01).Clays);
        }

        [Fact]
        public void AMeshWeldJoinsTheCopiesOfACornerButKeepsNearCorners()
        {
            // Four quads along a strip, each with its own corners 0.05 apart.
            var strip = new Mesh();
            for (int i = 0; i < 4; i++)
            {
                foreach (var (x, y) in new[] { (i, 0), (i + 1, 0), (i + 1, 1), (i, 1) })
                    strip.Vertices.Add(x * 0.05, y, 0);
                strip.Faces.AddFace(4 * i, 4 * i + 1, 4 * i + 2, 4 * i + 3);
            }
            var welded = MeshWelder.Weld(strip);
            Assert.Equal((10, 4), (welded.Vertices.Count, welded.Faces.Count));
            Assert.All(welded.Faces, f => Assert.Equal(4, new[] { f.A, f.B, f.C, f.D }.Distinct().Count()));
        }

        [Fact]
        public void AnInsetRaisesTheFaceOnNewSides()
        {
            var box = Box();
            var inset = new OpInset(box, new List<int> { 0 }, false, false);
            Assert.True(inset.ExecuteWith(false, 1, 0.5, null, 0.0, false, Vector3d.Unset) && inset.Execute());
            var result = inset.Output.Clays[0];
            Assert.Equal(new[] { 12, 20, 10 }, new[] { result.Vertices.Length, result.Edges.Length, result.Faces.Length });
            // Without a direction the face moves along its normal, here down from the bottom.
            Assert.All(result.Vertices.Skip(8), v => Assert.Equal(-0.5f, v.Location.Z));
            AssertClosedAndOriented(result);

            Assert.False(inset.ExecuteWith(false, 0, 0.5, null, 0.0, false, Vector3d.Unset));
        }
    }
}
