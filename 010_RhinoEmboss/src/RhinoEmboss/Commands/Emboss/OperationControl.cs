/*
 * Draws viewport feedback for an emboss operation and releases the control's designer components.
 * For a profile operation with gumballs shown, it draws inflate curves: every curve in
 * InflateCurves when inflation is uniform, otherwise only the inflateCurve field when it is set.
 * When the control is highlighted, a stamp operation draws wireframes of its breps, while any
 * other operation draws its open curves and nested curves. All drawing uses the operation's color.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Rhino;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.UI;
using Rhino.Geometry;


using RhinoEmboss.Kernel;
using RhinoEmboss.Kernel.Operations;
using EmbossOptions;

namespace RhinoEmboss.Commands.Emboss
{
  //***************************************************************************

  public partial class OperationControl : UserControl, IDisposable
  {
    #region methods

    /// <summary>
    /// Reads Operation, highlighted and inflateCurve on each call rather than keeping its own copy,
    /// so it always draws their current values.
    /// </summary>
    private void DrawForeground(object sender, DrawEventArgs e)
    {
      // Draw gumball curve, if shown
      if (Operation is EmbossOperationByProfile)
      {
        // The is-check above is false for a null Operation, so ShowGumballs is never read on null
        // here.
        if (Operation.ShowGumballs)
        {
          EmbossOperationByProfile profileOperation = Operation as EmbossOperationByProfile;

          // With uniform inflate every inflate curve is drawn. Otherwise only the single curve in
          // inflateCurve is drawn, and only when it is set.
          if (profileOperation.InflateUniform)
          {
            if (profileOperation.InflateCurves != null)
            {
              if (profileOperation.InflateCurves.Any())
              {
                foreach (Curve curve in profileOperation.InflateCurves)
                {
                  e.Display.DrawCurve(curve, Operation.Color, 3);
                }
              }
            }
          }
          else if (inflateCurve != null)
          {
            e.Display.DrawCurve(inflateCurve, Operation.Color, 3);
          }
        }
      }

      // Draw selected curves
      if ((highlighted)
       && (Operation != null) )
      {
        // Highlighting is tested apart from the gumball branch, so Operation needs its own null
        // check in the condition.
        if (Operation is EmbossOperationStamp)
        {
          EmbossOperationStamp stampOperation = Operation as EmbossOperationStamp;

          List<EmbossedBrepObject> breps = stampOperation.GetBreps();
          if (breps.Any())
          {
            foreach (EmbossedBrepObject rhinoObject in breps)
            {
              // Each EmbossedBrepObject is cast to RhinoObject to reach its geometry; geometry
              // that is not a Brep gives null from the as-cast and is skipped.
              Brep brep = ((RhinoObject)rhinoObject).Geometry as Brep;
              if (brep != null)
              {
                e.Display.DrawBrepWires(brep, stampOperation.Color);
              }
            }
          }
        }
        else
        {
          // Open and nested curve lists may be null; a null list and an empty list both draw
          // nothing.
          List<PolylineCurve> openCurves = Operation.GetOpenCurves();
          if (openCurves != null)
          {
            if (openCurves.Any())
            {
              foreach (PolylineCurve polyline in openCurves)
              {
                e.Display.DrawCurve(polyline, Operation.Color, 3);
              }
            }
          }

          List<NestedCurvesOneLevel> nestedCurves = Operation.GetNestedCurves();
          if (nestedCurves != null)
          {
            if (nestedCurves.Any())
            {
              foreach (NestedCurvesOneLevel nested in nestedCurves)
              {
                // Each level's outer curve is drawn first, then any curves inside it.
                e.Display.DrawCurve(nested.TopCurve, Operation.Color, 3);
                if (nested.InsideCurves != null)
                {
                  if (nested.InsideCurves.Any())
                  {
                    foreach (PolylineCurve polyline in nested.InsideCurves)
                    {
                      e.Display.DrawCurve(polyline, Operation.Color, 3);
                    }
                  }
                }
              }
            }
          }
        }
      }
    }
    #endregion

    /// <summary>
    /// Components are disposed only when disposing is true, before the base class is disposed.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null) components.Dispose();
      }

      base.Dispose(disposing);
    }
  }
}
