using System.Linq;
using System.Runtime.InteropServices;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.PlugIns;
using Xunit;

namespace Clayoo.Tests
{
    public class TestPlugIn : PlugIn { }

    [Guid("6d1c3f7e-2a4b-4e0f-9b8d-5c7a1e2f3d40")]
    public class TestBoxCommand : Command
    {
        public static double SizeX, Height;
        public static int Segments;
        public static bool Cap;
        public override string EnglishName => "TestBox";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            var sizeX = new OptionDouble(1, true, 0.01);
            var segments = new OptionInteger(1, 1, 10);
            var cap = new OptionToggle(false, "No", "Yes");
            var go = new GetOption();
            go.AcceptNothing(true);
            go.AddOptionDouble("SizeX", ref sizeX);
            go.AddOptionInteger("Segments", ref segments);
            go.AddOptionToggle("Cap", ref cap);
            GetResult res;
            while ((res = go.Get()) == GetResult.Option) { }
            if (res == GetResult.Cancel) return Result.Cancel;
            var gn = new GetNumber();
            gn.SetDefaultNumber(2);
            if (gn.Get() != GetResult.Number) return gn.CommandResult();
            (SizeX, Segments, Cap, Height) = (sizeX.CurrentValue, segments.CurrentValue, cap.CurrentValue, gn.Number());
            doc.Objects.AddMesh(Mesh.CreateFromBox(new BoundingBox(0, 0, 0, SizeX, 1, Height), Segments, 1, 1));
            return Result.Success;
        }
    }

    public class CommandLineTests
    {
        [Fact]
        public void TypedOptionsReachTheGetsOfTheCommand()
        {
            var doc = RhinoDoc.ActiveDoc ?? RhinoDoc.Create(null);
            Assert.NotEqual(LoadPlugInResult.ErrorUnknown, PlugIn.LoadPlugIn(typeof(TestPlugIn).Assembly.Location, out _));
            var results = new System.Collections.Generic.List<Result>();
            System.EventHandler<CommandEventArgs> ended = (s, e) => results.Add(e.CommandResult);
            int count = doc.Objects.Count;

            Command.EndCommand += ended;
            Assert.True(RhinoApp.RunScript("_-TestBox SizeX 20 seg=3 Cap Enter 5 TestBox escape", false));
            Command.EndCommand -= ended;
            Assert.Equal(new[] { Result.Success, Result.Cancel }, results.ToArray());
            Assert.Equal((20.0, 3, true, 5.0), (TestBoxCommand.SizeX, TestBoxCommand.Segments, TestBoxCommand.Cap, TestBoxCommand.Height));
            var mesh = (Mesh)doc.Objects.Last().Geometry;
            Assert.Equal(count + 1, doc.Objects.Count);
            Assert.Equal(new Point3d(20, 1, 5), mesh.GetBoundingBox(true).Max);
            Assert.Equal(2 * 3 + 2 * 3 + 2, mesh.Faces.Count);
        }
    }
}
