using System;
using Clayoo;
using Rhino;
using Rhino.Commands;
using Rhino.PlugIns;

namespace Clayoo.Tests
{
    /// <summary>
    /// Starts the program as the Rhino host does: a skinned Rhino with a document, then the plug-in
    /// assembly loaded (construct, CreateCommands, OnLoad), which registers the commands of Clayoo,
    /// Clay4Rhino and RhinoEmboss and hands its licence manager (which refuses) to the tools.
    /// </summary>
    public static class ClayooHost
    {
        private sealed class HostSkin : Rhino.Runtime.Skin
        {
            public override string ToString() => "Clayoo.Tests";
        }

        private static LoadPlugInResult loaded = LoadPlugInResult.ErrorUnknown;

        public static RhinoDoc Start()
        {
            if (loaded != LoadPlugInResult.Success)
            {
                new HostSkin();
                if (RhinoDoc.ActiveDoc == null) RhinoDoc.Create(null);
                loaded = PlugIn.LoadPlugIn(typeof(ClayooPlugIn).Assembly.Location, out Guid id);
                if (loaded != LoadPlugInResult.Success) throw new InvalidOperationException($"Clayoo did not load: {loaded}");
            }
            return RhinoDoc.ActiveDoc;
        }

        /// <summary>Runs a typed command line and gives the result of its first command.</summary>
        public static Result Run(string script)
        {
            Start();
            Result result = Result.Nothing;
            bool seen = false;
            EventHandler<CommandEventArgs> ended = (s, e) => { if (!seen) { seen = true; result = e.CommandResult; } };
            Command.EndCommand += ended;
            RhinoApp.RunScript(script, false);
            Command.EndCommand -= ended;
            return result;
        }
    }
}
