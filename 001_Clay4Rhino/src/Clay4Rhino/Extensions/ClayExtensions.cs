using ClayKernel;
using ClayKernel.Geometry;
using Clay4Rhino.DocObjects;
using Gumballs;

namespace Clay4Rhino.Extensions
{
    /// <summary>Turns the kernel's clays into document objects.</summary>
    internal static class ClayExtensions
    {
        /// <summary>The clay as a new document object, shown in the given mode and smoothing level.</summary>
        internal static ClayObjectBase ToClayObject(this Clay clay, VisualizationMode mode, int smoothLevel) =>
            ClayMeshBuilder.CreateClayObject(clay, mode, smoothLevel);
    }
}
