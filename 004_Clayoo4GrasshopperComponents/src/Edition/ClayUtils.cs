using System.Collections.Generic;
using ClayKernel.Geometry;
using ClayKernel.Operations;
using ClayMeshing;
using Rhino.Geometry;

namespace Clayoo4Grasshopper.Components.Edition
{
    /// <summary>
    /// The kernel's inset, window and shell operations under the names the edition components call.
    /// </summary>
    internal static class ClayUtils
    {
        /// <summary>
        /// An operation's result: FailedOperation is its error state, ResultingObjects its clays and
        /// IndexesMap the faces it made.
        /// </summary>
        internal class Result : ClayResult
        {
            internal readonly List<int> IndexesMap;

            internal Result(ClayResult result, List<int> indexesMap = null) : base(result) { IndexesMap = indexesMap; }

            internal bool FailedOperation => HasError;

            internal Clay[] ResultingObjects => Clays;
        }

        internal static class Insets
        {
            /// <summary>
            /// Insets the faces; the directions give each vertex that moves with the inset faces its
            /// unit offset, and IndexesMap lists the inset faces.
            /// </summary>
            internal static Result ClayUtils_Inset(Clay clay, List<int> faceIndices, out Dictionary<int, Vector3d> directions, InsetMode mode)
            {
                SelectionResult inset = ClayCutter.InsetWithOffsets(clay, faceIndices, out directions, mode, null);
                return new Result(inset, inset.Indices);
            }
        }

        internal static class Windows
        {
            /// <summary>
            /// Opens the faces as holes in the clay.
            /// </summary>
            internal static Result ClayUtils_Window(Clay clay, List<int> faceIndices) => new Result(ClayCutter.RemoveFaces(clay, faceIndices));
        }

        internal static class Shelled
        {
            /// <summary>
            /// Thickens the clay, or the clay less the listed faces, into a shell.
            /// </summary>
            internal class ClayUtils_Shelled_Helper : ClayCutOperation
            {
                internal ClayUtils_Shelled_Helper(Clay clay, List<int> faceIndices) : base(clay, faceIndices) { }

                internal ClayUtils_Shelled_Helper(Clay clay) : base(clay) { }

                internal bool Shell(double distance, double tolerance, bool bordersFilled)
                    => ExecuteWith(distance, tolerance, bordersFilled) && Execute();

                internal bool AreValidOperations() => !Output.HasError;

                internal Result ResultClay => new Result(Output);
            }
        }
    }
}
