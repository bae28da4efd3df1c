using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BezierBrepConversion;
using ClayKernel;
using ClayMeshing;
using Rhino;
using Rhino.Geometry;
using Xunit;
using Clay = ClayKernel.Geometry.Clay;

namespace Clayoo.Tests
{
    public class BezierBrepTests
    {
        private static Brep Convert(Clay clay, int level)
        {
            if (RhinoDoc.ActiveDoc == null) RhinoDoc.Create(null);
            return new BezierBrepJoiner(clay, level, new CancellationTokenSource(), VisualizationMode.Smooth).JoinedBrep;
        }

        // The four sides of a patch, each walked by t in [0, 1].
        private static IEnumerable<Func<double, Point3d>> Sides(BrepFace f)
        {
            Interval u = f.Domain(0), v = f.Domain(1);
            yield return t => f.PointAt(u.ParameterAt(t), v.T0);
            yield return t => f.PointAt(u.T1, v.ParameterAt(t));
            yield return t => f.PointAt(u.ParameterAt(t), v.T1);
            yield return t => f.PointAt(u.T0, v.ParameterAt(t));
        }

        private static bool SameSide(Func<double, Point3d> a, Func<double, Point3d> b) =>
            Enumerable.Range(0, 9).All(k => a(k / 8.0).DistanceTo(b(k / 8.0)) < 1e-6) ||
            Enumerable.Range(0, 9).All(k => a(k / 8.0).DistanceTo(b(1 - k / 8.0)) < 1e-6);

        [Fact]
        public void ClayBoxGivesOnePatchAFaceOnTheLimitCornersJoinedAlongItsEdges()
        {
            var clay = new Clay(Mesh.CreateFromBox(new BoundingBox(new Point3d(0, 0, 0), new Point3d(4, 3, 2)), 1, 1, 1));
            var brep = Convert(clay, 2);
            var limit = Subdivider.GetLimitPositions(clay, 2);

            Assert.Equal(clay.Faces.Length, brep.Faces.Count);
            for (int i = 0; i < clay.Faces.Length; i++)
            {
                Interval u = brep.Faces[i].Domain(0), v = brep.Faces[i].Domain(1);
                var corners = new[] { u.T0, u.T1 }.SelectMany(s => new[] { v.T0, v.T1 }, (s, t) => brep.Faces[i].PointAt(s, t));
                // Each corner lies at the limit position of one of its face's vertices; the fit of
                // the tangent plane at a corner moves it by about 1 % of the box.
                var hit = corners.Select(c => Enumerable.Range(0, limit.Length).OrderBy(k => c.DistanceTo(limit[k])).First()).ToList();
                Assert.All(corners.Zip(hit, (c, k) => c.DistanceTo(limit[k])), d => Assert.True(d < 0.1, d.ToString()));
                Assert.Equal(clay.Faces[i].Vertices.OrderBy(k => k), hit.OrderBy(k => k));
            }

            // The box's twelve edges: each one a side shared by two patches, point for point.
            var sides = brep.Faces.SelectMany(Sides).ToList();
            int shared = 0;
            for (int a = 0; a < sides.Count; a++)
                for (int b = a + 1; b < sides.Count; b++)
                    if (SameSide(sides[a], sides[b])) shared++;
            Assert.Equal(clay.Edges.Length, shared);
        }

        [Fact]
        public void EmptyClayGivesNoBrep()
        {
            Assert.Null(Convert(new Clay(0, 0, 0), 2));
        }
    }
}
