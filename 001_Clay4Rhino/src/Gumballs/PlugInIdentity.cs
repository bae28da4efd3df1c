/*
 * Holds the Guid that PlugInAssemblyLoader uses to find the installed plug-in; PlugInId parses it
 * again on every read.
 */
using System;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.PlugIns;

namespace Gumballs
{
    internal class PlugInIdentity
    {
        private const string PlugInIdString = "91b81afa-bf43-41dc-8f63-83e550309bab";
        internal static Guid PlugInId => new Guid("91b81afa-bf43-41dc-8f63-83e550309bab");
    }
}
