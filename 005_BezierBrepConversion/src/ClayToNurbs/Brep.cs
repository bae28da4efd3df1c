/*
 * Builds Bezier breps from a clay through BezierBrepBuilder and merges them into a single Rhino
 * brep, plus event data for reporting face-conversion progress. The joiner's constructor creates
 * the builder and then joins at once, so JoinedBrep is set (or left null) as soon as construction
 * returns.
 */
using System;
using System.Linq;

namespace ClayToNurbs
{
	using Bezier;
    using ClayKernel.Geometry;

    namespace Bezier
    {
        /// <summary>
        /// Progress payload giving the total face count and how many faces are done so far.
        /// </summary>
        public class ToNurbProgressEventArgsClay : EventArgs
        {
            public int TotalFaces { get; private set; }
            public int DoneFaces { get; private set; }
            public ToNurbProgressEventArgsClay(int total, int current)
            {
                TotalFaces = total;
                DoneFaces = current;
            }
        }
    }
}

namespace BezierBrepConversion
{
	using ClayKernel;
	using System.Threading;
	using ClayToNurbs.Bezier;

    internal class BezierBrepJoiner
    {
        public Rhino.Geometry.Brep JoinedBrep;
        public BezierBrepBuilder Converter;
        public BezierBrepJoiner(ClayKernel.Geometry.Clay clay, int level, CancellationTokenSource cancellation, VisualizationMode visualizationMode)
        {
            JoinedBrep = null;
            // The surface degree is fixed here and is not taken from the caller.
            int degree = 4;
            // The builder is given a new Clay built from the input instead of the caller's object.
            this.Converter = new BezierBrepBuilder(new ClayKernel.Geometry.Clay(clay) , level, degree,  visualizationMode, cancellation);
            JoinBreps();
        }
        void JoinBreps()
        {
            if (this.Converter.BezierBreps != null)
            {
                if (this.Converter.BezierBreps.Length > 0)
                {
                    // Joining uses the active Rhino document's absolute tolerance, so an active
                    // document must exist.
                    Rhino.Geometry.Brep[] joinedBreps = Rhino.Geometry.Brep.JoinBreps(this.Converter.BezierBreps, Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
                    if (joinedBreps != null && joinedBreps.Length > 0)
                    {
                        // The first joined result becomes the base and the rest are appended as
                        // separate pieces, so three results give one brep holding all three; if
                        // nothing joins, JoinedBrep stays null.
                        JoinedBrep = joinedBreps[0];
                        for (int i = 1; i < joinedBreps.Length; i++)
                        {
                            JoinedBrep.Append(joinedBreps[i]);
                        }
                    }
                }                
            }
        }
    }
}
