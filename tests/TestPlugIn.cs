using Rhino.PlugIns;

namespace Clayoo.Tests
{
    /// <summary>The test assembly as a plug-in: loading it registers its test command.</summary>
    public class TestPlugIn : PlugIn { }
}
