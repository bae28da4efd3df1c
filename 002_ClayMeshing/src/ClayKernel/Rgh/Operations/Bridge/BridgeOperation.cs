using System;
using System.Collections.Generic;
using ClayKernel.Geometry;
using ClayMeshing;
using Rhino.Geometry;

namespace ClayKernel.Rgh.Operations.Bridge
{
    /// <summary>
    /// The bridged clay, or the error of the bridge.
    /// </summary>
    public class BridgeResult
    {
        public bool Error;
        public Clay[] Clay;
    }

    /// <summary>
    /// Bridges two face sets, on one clay or on two, as the bridge command does: the faces are
    /// cut away and their border loops lofted together, then joined with what remains.
    /// </summary>
    public class BridgeOperation
    {
        private readonly SeamPath _seam;

        /// <summary>
        /// Builds the straight bridge between the border loop of each set (borders) over the given
        /// number of segments; faces are the two face sets. A border that forms no loop leaves
        /// the operation without a result.
        /// </summary>
        public BridgeOperation(Clay[] clays, List<List<int>> borders, List<List<int>> faces, int segments)
        {
            try
            {
                _seam = new SeamPath(clays, borders, faces, segments);
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// Lofts again, along the curve when useCurve is set, else straight.
        /// </summary>
        public void BridgeMesh(bool useCurve, Curve curve)
        {
            _seam?.Recompute(useCurve, curve);
        }

        public bool Success()
        {
            return _seam?.Output != null;
        }

        public BridgeResult Result
        {
            get { return new BridgeResult { Error = _seam.Output.HasError, Clay = _seam.Output.Clays }; }
        }
    }
}
