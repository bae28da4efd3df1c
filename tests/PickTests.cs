using System.Drawing;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Xunit;

namespace Clayoo.Tests
{
    public class PickTests
    {
        [Fact]
        public void PointPickHitsTheNearestFaceUnderTheCursorAndAWindowHoldsTheWholeBox()
        {
            // The top view: 10 pixels per unit, the origin at pixel (500, 500), +Y up the screen.
            var viewport = new RhinoView().ActiveViewport;
            var box = Mesh.CreateFromBox(new BoundingBox(new Point3d(0, 0, 0), new Point3d(4, 3, 2)), 1, 1, 1);
            var pick = new PickContext();
            pick.SetPickTransform(viewport.GetPickTransform(new System.Drawing.Point(510, 490)));

            Assert.True(pick.PickFrustumTest(box, PickContext.MeshPickStyle.ShadedModePicking, out var hit, out _, out _, out var flag, out var face));
            Assert.Equal(PickContext.MeshHitFlag.Face, flag);
            Assert.True(hit.DistanceTo(new Point3d(1, 1, 2)) < 1e-9);
            var top = box.Faces[face];
            Assert.All(new[] { top.A, top.B, top.C, top.D }, v => Assert.Equal(2, box.Vertices[v].Z, 6));
            Assert.True(pick.PickFrustumTest(new Point3d(1, 1, 0), out double far, out _) && pick.PickFrustumTest(new Point3d(1, 1, 2), out double near, out _) && near > far);
            Assert.False(pick.PickFrustumTest(new Point3d(2, 1, 2), out _, out _));

            pick.SetPickTransform(viewport.GetPickTransform(Rectangle.FromLTRB(545, 515, 495, 465)));
            Assert.True(pick.PickFrustumTest(box.GetBoundingBox(false), out bool inside) && inside);
        }
    }
}
