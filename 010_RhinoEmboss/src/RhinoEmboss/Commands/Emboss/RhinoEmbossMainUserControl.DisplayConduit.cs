/*
 * Draws the emboss project's preview in Rhino viewports and reports its extent to the view.
 * DrawProjectOverlay paints the project's bounding box, then, in OpenGL shaded views, a height map
 * through Shader, then shaded meshes of enabled height field operations, and last the placed image
 * mesh. CalculateProjectBounds adds the project box and the project geometry's box. The drawing
 * depends on the drawingEnabled, meshVisualizationEnabled and shaderInitialized fields and on the
 * project's UpdateShader flag, which drawing clears once it has uploaded new height data.
 */
using System;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using LocalizationGlobal.Localization;
using Rhino;
using Rhino.Geometry;
using Rhino.Display;
using EmbossOptions;
using RhinoEmboss.UI;
using RhinoEmboss.UI.Controls;
using RhinoEmboss.Kernel;
using RhinoEmboss.Kernel.OpenGL;
using RhinoEmboss.Kernel.Operations;


namespace RhinoEmboss.Commands.Emboss
{
  public partial class RhinoEmbossMainUserControl : RhinoEmboss.UI.Controls.RhinoEmbossUserControl
  {
    #region DisplayConduit

    /// <summary>
    /// Paint display conduit geometry
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">event arguments</param>
    private void DrawProjectOverlay(object sender, DrawEventArgs e)
    {
      if (EmbossContext.Instance.Project == null)
        return;

      if (!drawingEnabled)
        return;

      // Indicator line
      if (EmbossContext.Instance.Project.ShowBoundingBox)
        e.Display.DrawBox(
          EmbossContext.Instance.Project.BoundingBox,
          System.Drawing.Color.Purple,
          2);
      else
      {
        // When the full box is hidden, only a rectangle over the box's X/Y extent is drawn, with
        // corners 2 to 4 at Z = 0. For example, Min (0,0) and Max (10,20) give (0,0), (10,0),
        // (10,20) and (0,20).
        Point3d corner1 = EmbossContext.Instance.Project.BoundingBox.Min; // Lower left
        Point3d corner2 = new Point3d(EmbossContext.Instance.Project.BoundingBox.Max.X, EmbossContext.Instance.Project.BoundingBox.Min.Y, 0); // Lower right
        Point3d corner3 = new Point3d(EmbossContext.Instance.Project.BoundingBox.Max.X, EmbossContext.Instance.Project.BoundingBox.Max.Y, 0); // Upper right
        Point3d corner4 = new Point3d(EmbossContext.Instance.Project.BoundingBox.Min.X, EmbossContext.Instance.Project.BoundingBox.Max.Y, 0); // Upper left

        Line[] outline =
        {
          new Line(corner1, corner2),
          new Line(corner2, corner3),
          new Line(corner3, corner4),
          new Line(corner4, corner1)
        };

        e.Display.DrawLines(outline, System.Drawing.Color.Purple);
      }

      if (meshVisualizationEnabled)
      {
        // While the project reports IsComputing, the whole shader path is skipped, so no height
        // map is drawn in that frame.
        if (!EmbossContext.Instance.Project.IsComputing)
        {
          try
          {
            EmbossProject project = EmbossContext.Instance.Project;

            // Draw shaded heights map using shader
            if (e.Display.SupportsShading)
            {
              if (e.Display.IsOpenGL)
              {
                // The one-time setup waits for HeightsDataForShader. Until that data exists,
                // shaderInitialized stays false and setup is retried on every redraw.
                if (!shaderInitialized)
                {
                  if (project.HeightsDataForShader != null)
                  {
                    Shader.PreOpenGL();
                    Shader.SetHeightMap(project.HeightsDataForShader);
                    // The bitmap pixel size is passed as unsigned values, together with the
                    // project's X, Y and MaxZ extents.
                    Shader.ChangeSize(
                      (uint)project.BitmapX,
                      (uint)project.BitmapY,
                      project.X,
                      project.Y,
                      project.MaxZ,
                      1);
                    shaderInitialized = true;
                    // Clearing the flag after setup keeps the block below from uploading the same
                    // height data a second time in this frame.
                    project.UpdateShader = false;
                  }
                }
                // New HeightsData? Then update shader
                if (project.UpdateShader)
                {
                  Shader.SetHeightMap(project.HeightsDataForShader);
                  Shader.ChangeSize(
                    (uint)project.BitmapX,
                    (uint)project.BitmapY,
                    project.X,
                    project.Y,
                    project.MaxZ,
                    1);
                  // Resetting UpdateShader makes each new height map upload only once, not on
                  // every redraw.
                  project.UpdateShader = false;
                }
                // Per frame GL information and draw it
                if (shaderInitialized)
                  Shader.UploadForFrameAndDraw(e);
              }
            }
          }
          catch (Exception ex)
          {
            // Any error in the shader path is reported in a modal warning with the full exception
            // text. Drawing then goes on with the meshes below.
            MessageBox.Show(
              String.Format(Localize.sThere_is_a_problem_in_RhinoEmboss_0, ex.ToString()),
              Localize.sEmboss,
              MessageBoxButtons.OK,
              MessageBoxIcon.Warning);
          }
        }
      }

      // Shaded meshes of the enabled height field operations
      foreach (EmbossOperation operation in EmbossContext.Instance.Project.Operations)
      {
        // Only height field operations that are enabled and have both a mesh and a display
        // material are drawn.
        if (operation is EmbossOperationHeightField)
        {
          if (operation.Enable)
          {
            EmbossOperationHeightField operationHeightField = operation as EmbossOperationHeightField;

            if (operationHeightField.Mesh != null)
            {
              if (operationHeightField.DisplayMaterial != null)
              {
                e.Display.DrawMeshShaded(operationHeightField.Mesh, operationHeightField.DisplayMaterial);
              }
            }
          }
        }
      }

      if (EmbossContext.Instance.Project != null)
      {
        // The placed image mesh is drawn last, over the operation meshes, and only when both the
        // mesh and its material exist.
        if (EmbossContext.Instance.Project.PlaceImageMesh != null)
        {
          if (EmbossContext.Instance.Project.PlaceImageDisplayMaterial != null)
          {
            e.Display.DrawMeshShaded(EmbossContext.Instance.Project.PlaceImageMesh, EmbossContext.Instance.Project.PlaceImageDisplayMaterial);
          }
        }
      }
    }

    /// <summary>
    /// Calculate bounding box
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">event arguments</param>
    void CalculateProjectBounds(object sender, CalculateBoundingBoxEventArgs e)
    {
      if (EmbossContext.Instance.Project == null)
        return;

      BoundingBox boundingBox = EmbossContext.Instance.Project.BoundingBox;

      // The project box is always included, so the view covers the overlay even when no geometry
      // exists.
      e.IncludeBoundingBox(boundingBox);

      GeometryBase geometry = EmbossContext.Instance.Project.Geometry;
      // Passing false asks for the quick bounding box, which may be looser than the exact one.
      if (geometry != null)
        e.IncludeBoundingBox(geometry.GetBoundingBox(false));
    }
    #endregion

    /// <summary>
    /// Clean up any resources being used
    /// </summary>
    /// <param name="disposing">true if disposing</param>
    protected override void Dispose(bool disposing)
    {
      // Designer components are released only on explicit disposal. The base class is called in
      // both cases.
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }
  }
}
