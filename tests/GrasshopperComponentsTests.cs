using System.Linq;
using Clay4Rhino.DocObjects;
using Clayoo4Grasshopper.Components.Primitives;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Xunit;

namespace Clayoo.Tests
{
    public class GrasshopperComponentsTests
    {
        [Fact]
        public void BoxGivesAClayObjectOfTheBoxWithItsSegments()
        {
            ClayooHost.Start();
            var component = new ComponentClayBox();
            var box = new Box(Plane.WorldXY, new Interval(0, 10), new Interval(0, 20), new Interval(0, 30));
            Assert.True(ComponentSolver.Solve(component, "Box", box, "Segments X", 2));
            var goo = component.Params.Output[0].VolatileData.AllData(true).Single();
            var clay = ((ClayObjectBase)((IGH_Goo)goo).ScriptVariable()).GetClay();
            Assert.Equal(new Point3d(10, 20, 30), clay.GetBoundingBox().Max);
        }
    }
}
