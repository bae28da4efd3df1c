/*
 * Loads an assembly found beside an installed Rhino plug-in so that its types can be looked up by
 * name without a compile-time reference.
 */
using System;
using System.Reflection;
using System.IO;
using Rhino.DocObjects;
using Rhino.PlugIns;

namespace Gumballs
{
    class PlugInAssemblyLoader
    {
        private Assembly assembly;

        internal PlugInAssemblyLoader()
        {
            assembly = null;
            var installedPlugIns = PlugIn.GetInstalledPlugIns();
            // If the plug-in is not installed, assembly stays null, IsLoaded is false and
            // ResolveType returns null for every name.
            if (!PlugIn.PlugInExists(PlugInIdentity.PlugInId, out _, out _))
                return;
            var assemblyFileName =
                Path.Combine(
                    Path.GetDirectoryName(
                        PlugIn.PathFromId(PlugInIdentity.PlugInId)),
                    StringTable.GetString(8431));
            // A load failure is not caught here, so it escapes the constructor.
            assembly = Assembly.LoadFrom(assemblyFileName);
        }

        internal Type ResolveType(string typeName)
            => IsLoaded() ? assembly.GetType(typeName) : null;

        internal bool IsLoaded() => assembly != (Assembly)null;
    }
}
