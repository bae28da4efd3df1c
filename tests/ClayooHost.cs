using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Clay4Rhino.Commands;
using Clayoo;
using HarmonyLib;
using Rhino;
using Rhino.Commands;
using Rhino.Input.Custom;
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

        private static readonly Harmony Harmony = new Harmony("Clayoo.Tests.BehindTheCheck");

        /// <summary>The licence checks the commands ask: Clay4Rhino's command base and the emboss commands.</summary>
        private static readonly string[] Checks = { "CheckLicenseString", "GetValidToUse" };

        /// <summary>
        /// For the scope of a test, the given command method (by default Clay4Rhino's command base,
        /// which every one of its commands runs first) goes on at the line right behind its licence
        /// check, so that the test begins there. The licence client still refuses, and a run outside
        /// the scope stops at the check.
        /// </summary>
        public static IDisposable BehindTheCheck(MethodBase method = null)
        {
            method = method ?? typeof(ClayBaseCommand<ClayBaseViewModel>).GetMethod("RunCommand", BindingFlags.Instance | BindingFlags.NonPublic);
            Harmony.Patch(method, transpiler: new HarmonyMethod(typeof(ClayooHost).GetMethod(nameof(PastTheCheck), BindingFlags.Static | BindingFlags.NonPublic)));
            return new Scope(() => Harmony.Unpatch(method, HarmonyPatchType.Transpiler, Harmony.Id));
        }

        /// <summary>Each call to a check (an instance method without arguments) leaves true in its place.</summary>
        private static IEnumerable<CodeInstruction> PastTheCheck(IEnumerable<CodeInstruction> code) =>
            code.SelectMany(i => i.operand is MethodInfo m && Checks.Contains(m.Name)
                ? new[] { new CodeInstruction(OpCodes.Pop).MoveLabelsFrom(i), new CodeInstruction(OpCodes.Ldc_I4_1) }
                : new[] { i });

        private static Action waiting;

        /// <summary>
        /// For the scope of a test, the command's panel used as a user uses it: once a get that takes
        /// the panel's messages waits with the given token typed next, the press runs (such as the view
        /// model's OK, which posts its message to that get).
        /// </summary>
        public static IDisposable Panel(string typedNext, Action press)
        {
            var readToken = AccessTools.Method(typeof(GetBaseClass), "ReadToken");
            var peek = AccessTools.Method(AccessTools.TypeByName("Rhino.Input.Custom.CommandLine"), "Peek");
            waiting = () => { if ((string)peek.Invoke(null, null) == typedNext) { waiting = null; press(); } };
            Harmony.Patch(readToken, prefix: new HarmonyMethod(typeof(ClayooHost).GetMethod(nameof(Waits), BindingFlags.Static | BindingFlags.NonPublic)));
            return new Scope(() => { waiting = null; Harmony.Unpatch(readToken, HarmonyPatchType.Prefix, Harmony.Id); });
        }

        private static void Waits(GetBaseClass __instance)
        {
            if (Traverse.Create(__instance).Field<bool>("m_acceptCustomMessage").Value) waiting?.Invoke();
        }

        private sealed class Scope : IDisposable
        {
            private readonly Action end;
            public Scope(Action end) { this.end = end; }
            public void Dispose() => end();
        }
    }
}
