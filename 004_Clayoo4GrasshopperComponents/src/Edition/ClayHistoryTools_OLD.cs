using System.Collections.Generic;
using Clay4Rhino.DocObjects;
using ClayKernel;
using ClayKernel.Geometry;
using ClayKernel.Operations;
using ClayMeshing;
using Rhino.Geometry;

namespace Clayoo4Grasshopper.Components
{
    /// <summary>
    /// Builds the clay objects the components output.
    /// </summary>
    internal static class ClayObjectFactory
    {
        /// <summary>
        /// A clay object of the clay, shown as the primitives are, on the given layer and with the
        /// given material.
        /// </summary>
        internal static ClayObjectBase CreateClayObject(Clay clay, int layerIndex, int material)
        {
            ClayObjectBase clayObject = Gumballs.ClayMeshBuilder.CreateClayObject(clay, VisualizationMode.Basic, Clay4Rhino.App.Settings.ClaySettings.SmoothLevel);
            clayObject.Attributes.LayerIndex = layerIndex;
            clayObject.Attributes.MaterialIndex = material;
            return clayObject;
        }
    }
}

namespace Clayoo4Grasshopper.Components.Edition
{
    // The older components that the delete, extrude and weld components import; what they call
    // now stands in ClayHistoryTools_OLD and ClayOperation_OLD.
    internal static class ComponentClayDeleteFace_OLD { }

    internal static class ComponentClayExtrude_OLD { }

    internal static class ComponentClayWeld_OLD { }

    /// <summary>
    /// A kernel result under its older names: ExceptionOccurred is its error state, NewClayArray
    /// its clays.
    /// </summary>
    internal class ClayOperation_OLD : ClayResult
    {
        internal ClayOperation_OLD(ClayResult result) : base(result) { }

        internal bool ExceptionOccurred => HasError;

        internal Clay[] NewClayArray => Clays;
    }

    /// <summary>
    /// The kernel's edition operations under their older names.
    /// </summary>
    internal static class ClayHistoryTools_OLD
    {
        internal static ClayOperation_OLD ClayDelete_OLD(Clay clay, List<int> indices, DeleteType deleteType)
            => new ClayOperation_OLD(ClayCutter.DeleteElements(clay, indices, deleteType));

        /// <summary>
        /// Joins the clays unwelded: each clay's vertices follow those of the clays before it.
        /// </summary>
        internal static ClayOperation_OLD ClayMerge_OLD(Clay[] clays)
            => new ClayOperation_OLD(ClayCutter.JoinClays(clays, false, false));

        /// <summary>
        /// Merges the listed vertices that lie within the tolerance.
        /// </summary>
        internal static ClayOperation_OLD ClayWeld_OLD(Clay clay, double tolerance, List<int> vertexIndices)
            => new ClayOperation_OLD(ClayCutter.OffsetClay(clay, tolerance, vertexIndices));

        /// <summary>
        /// Extrudes faces: the kernel's extrude request, whose VertexIndices are the extruded faces.
        /// </summary>
        internal class ClayExtrude_OLD : OpInset
        {
            internal ClayExtrude_OLD(Clay clay, List<int> faceIndices, bool individual) : base(clay, faceIndices, individual, false) { }

            internal List<int> IndicesExtrude => VertexIndices;

            internal ClayOperation_OLD COperationExtrudeFinal => new ClayOperation_OLD(Output);

            internal bool AnySuccess() => !Output.HasError;

            internal bool ExtrudeInstance(bool individual, int segments, double distance, Curve path, double tapered, bool localNormals, Vector3d direction)
                => ExecuteWith(individual, segments, distance, path, tapered, localNormals, direction) && Execute();
        }
    }
}
