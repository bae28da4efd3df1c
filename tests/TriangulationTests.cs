using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry;
using Triangulation;
using Utils;
using Xunit;

namespace Clayoo.Tests
{
    public class TriangulationTests
    {
        [Fact]
        public void CircularListRotatesReversesAndFindsByIndex()
        {
            var list = new CircularList<int>(new[] { 1, 2, 3, 4 });
            Assert.True(list.SetFirst(3));
            Assert.Equal(new[] { 3, 4, 1, 2 }, list.ToList());
            // A value not in the list makes SetFirst return false and leaves the order as it was.
            Assert.False(list.SetFirst(9));
            Assert.Equal(new[] { 3, 4, 1, 2 }, list.ToList());

            // Reversing keeps the head: 3,4,1,2 becomes 3,2,1,4.
            list.ReverseDirection();
            Assert.Equal(3, list.Actual());
            Assert.Equal(new[] { 3, 2, 1, 4 }, list.ToList());

            // FindByIndex counts from the current head, and index 4 equals the count, so it is
            // rejected.
            Assert.True(list.FindByIndex(1, out int second));
            Assert.Equal(2, second);
            Assert.False(list.FindByIndex(4, out _));
            Assert.Empty(new CircularList<int>().ToList());
            Assert.False(new CircularList<int>(new[] { 1 }).SetFirst(9));
        }

        [Fact]
        public void ArrayToolsAppendAndConcatenate()
        {
            int[] array = { 1, 2 };
            int[] longer = ArrayTools.AddItemArray(ref array, new[] { 3, 4 });
            Assert.Equal(new[] { 1, 2, 3, 4 }, longer);

            int[] none = null;
            var fresh = new[] { 7 };
            Assert.Same(fresh, ArrayTools.AddItemArray(ref none, fresh));

            // AddItemArray left the ref array as 1,2, so it grows to length 4 and the spare slot
            // keeps the default 0.
            ArrayTools.AddItemToArrayAlloc2(ref array, 5);
            Assert.Equal(new[] { 1, 2, 5, 0 }, array);
        }

        [Fact]
        public void ParallelComparerTellsAntiparallelApart()
        {
            var comparer = new ParallelVectorsComparer(RhinoMath.ToRadians(1));
            // Length is ignored, and (5, 0.01, 0) is about 0.11° off the x axis, within the 1°
            // tolerance.
            Assert.True(comparer.Equals(new Vector3d(1, 0, 0), new Vector3d(5, 0.01, 0)));
            Assert.False(comparer.Equals(new Vector3d(1, 0, 0), new Vector3d(-1, 0, 0)));
            // The lookup only succeeds if parallel vectors of different length also hash alike.
            var groups = new Dictionary<Vector3d, int>(comparer) { { new Vector3d(0, 0, 1), 1 } };
            Assert.True(groups.ContainsKey(new Vector3d(0, 0, 2)));
        }

        [Fact]
        public void HasKinksSplitsAPolygonAtItsCorners()
        {
            var open = NurbsCurve.Create(false, 1, new[] { new Point3d(0, 0, 0), new Point3d(10, 0, 0), new Point3d(10, 10, 0) });
            Assert.True(CurveTools.HasKinks(open, out List<Curve> segments, out List<double> kinks));
            Assert.Equal(2, segments.Count);
            Assert.Single(kinks);
            Assert.Equal(new Point3d(10, 0, 0), segments[0].PointAtEnd);

            // A closed square has a kink at every corner, the seam included.
            var square = NurbsCurve.Create(false, 1, new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(1, 1, 0), new Point3d(0, 1, 0), new Point3d(0, 0, 0) });
            Assert.True(CurveTools.HasKinks(square, out segments, out kinks));
            Assert.Equal(4, segments.Count);
            Assert.Equal(4, kinks.Count);

            // Degree 3 with four control points is one smooth span.
            var smooth = NurbsCurve.Create(false, 3, new[] { new Point3d(0, 0, 0), new Point3d(1, 1, 0), new Point3d(2, 0, 0), new Point3d(3, 1, 0) });
            Assert.False(CurveTools.HasKinks(smooth, out segments, out _));
        }
    }
}
