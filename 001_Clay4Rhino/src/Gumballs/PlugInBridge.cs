/*
 * Reaches a type in the loaded plug-in assembly through reflection. Callers can test a Rhino
 * object against that type and call two of its parameterless methods to get a Curve and a Plane.
 */
using System;
using System.Reflection;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.PlugIns;

namespace Gumballs
{
    class PlugInBridge
    {
        private MethodInfo getCurveMethod;
        private MethodInfo getPlaneMethod;
        private Type linkedType;
        private PlugInAssemblyLoader loader;

        internal PlugInBridge()
        {
            loader = new PlugInAssemblyLoader();
            // When loading fails the method fields stay null, so GetCurve and GetPlane are only
            // usable after IsInstanceOf has returned true.
            if (!loader.IsLoaded())
                return;
            linkedType =
                loader.ResolveType(StringTable.GetString(8340));
            getCurveMethod = linkedType.GetMethod(StringTable.GetString(8397));
            getPlaneMethod = linkedType.GetMethod(StringTable.GetString(8414));
        }

        internal Curve GetCurve(RhinoObject rhinoObject)
            => (Curve)getCurveMethod.Invoke(rhinoObject, null);

        /// <summary>
        /// The result is unboxed, so the invoked method must return a Plane value.
        /// </summary>
        internal Plane GetPlane(RhinoObject rhinoObject)
            => (Plane)getPlaneMethod.Invoke(rhinoObject, null);

        internal bool IsInstanceOf(RhinoObject rhinoObject)
            => loader.IsLoaded()
                   ? linkedType.IsInstanceOfType(rhinoObject)
                   : false;
    }
}
