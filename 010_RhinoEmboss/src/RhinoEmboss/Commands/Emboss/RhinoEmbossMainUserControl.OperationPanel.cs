/*
 * Drives the emboss panel's list of operation controls and the placed-picture feature. Turning the
 * placed picture on builds a textured rectangle mesh for the project and unlocks the height-only
 * and carbon-brush operations. Turning it off clears that picture state from the project and locks
 * those operations again. New operation controls are stacked top to bottom, and a table of
 * vertical offsets lets a dragged position be matched to the nearest slot. UI-state helpers
 * marshal onto the UI thread before touching controls, and the preview path hides gumballs and
 * locks the panel before starting the project preview.
 */
using EmbossOptions;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Render;
using RhinoEmboss.Kernel.Operations;
using RhinoEmboss.UI.Controls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace RhinoEmboss.Commands.Emboss
{
  public partial class RhinoEmbossMainUserControl : RhinoEmbossUserControl
  {
    /// <summary>
    /// When active, builds the placed-picture mesh and, if a picture is loaded, shows it as the
    /// thumbnail of each height-only and carbon-brush control. When inactive, drops the project's
    /// picture, material and mesh and disables those operations. The calculate button's checked
    /// state and a viewport redraw follow in both cases.
    /// </summary>
    private void SetPlaceImageEnabled(bool active)
    {
      if (active)
      {
        // prepare placed picture
        CreatePlaceImageMesh();

        System.Drawing.Bitmap image = EmbossContext.Instance.Project.PlaceImageBitmapOriginal;
        if (image != null)
        {
          System.Collections.IEnumerator enumerator = operationPanel.Controls.GetEnumerator();
          {
            while (enumerator.MoveNext())
            {
              OperationControl control = enumerator.Current as OperationControl;
              if (control != null)
              {
                if (control.Operation is EmbossOperationHeightOnly || control.Operation is EmbossOperationCarbonBrush)
                {
                  control.buttonSettings.Image = new Bitmap(image, control.buttonSettings.Size);
                  control.EnableOperationInControl(true, true);
                  if (control.Operation is EmbossOperationCarbonBrush)
                  {
                    EmbossOperationCarbonBrush carbonBrushOp = control.Operation as EmbossOperationCarbonBrush;
                    // now set bitmap for default/start function
                    carbonBrushOp.Bitmap = carbonBrushOp.GetBitmap();
                    if (carbonBrushOp.Bitmap != null) control.buttonOnOff.Enabled = true;
                  }
                }
              }
            }
          }
        }
      }

      // disable placeimage control
      else
      {
        // disable placeimage operation
        if (EmbossContext.Instance.Project != null)
        {
          EmbossContext.Instance.Project.PlaceImageBitmapOriginal = null;
          EmbossContext.Instance.Project.PlaceImageDisplayMaterial = null;
          EmbossContext.Instance.Project.PlaceImageMesh = null;

          // Positions of the disabled operations are collected so the matching controls can be
          // found by their operation's Position in the loop below.
          List<int> posList = new List<int>();

          foreach (EmbossOperation op in EmbossContext.Instance.Project.Operations)
          {
            if (op is EmbossOperationHeightOnly || op is EmbossOperationCarbonBrush)
            {
              op.HeightsDataForShaderAlone = null;
              op.Enable = false;
              posList.Add(op.Position);
            }
          }

          System.Collections.IEnumerator enumerator = operationPanel.Controls.GetEnumerator();
          {
            while (enumerator.MoveNext())
            {
              OperationControl control = enumerator.Current as OperationControl;
              if (control != null)
              {
                if (posList.Contains(control.Operation.Position))
                {
                  control.EnableOperationInControl(false, true);
                  control.buttonSettings.Image = null;
                  if (control.Operation is EmbossOperationCarbonBrush)
                  {
                    control.buttonOnOff.Enabled = false;

                  }
                }
              }
            }
          }
        }
      }

      calculateButton.Checked = active;

      RhinoDoc.ActiveDoc.Views.Redraw();
    }


    /// <summary>
    /// GetNextControlTop runs before the new control is added, so it measures only the existing
    /// controls and places this one below the lowest of them. The offset table is rebuilt last so
    /// drag lookups include the new slot.
    /// </summary>
    private void AddOperationControl(EmbossOperation operation)
    {
      OperationControl control = new OperationControl(ref operation)
      {
        Size = controlSize,
        Location = new System.Drawing.Point(0, GetNextControlTop()),
      };

      control.RefreshControl();

      operationControls.Add(control);

      SubscribeOperationEvents(control, true);

      control.Width = operationPanel.Width - 4;
      operationPanel.Controls.Add(control);
      operationPanel.Refresh();

      UpdateCurveFlash(control);

      // An operation that arrives with curves already attached turns the recalculate button off.
      if (operation.CurvesID != null)
      {
        if (operation.CurvesID.Any())
        {
          UpdateRecalculateButton(false);
        }
      }

      RecalculateOperationOffsets();
    }

    /// <summary>
    /// Called from worker threads as well; re-invokes itself on the UI thread before changing the
    /// button.
    /// </summary>
    void SetCancelButtonVisible(bool value)
    {
      if (InvokeRequired)
      {
        BoolValueHandler handler = new BoolValueHandler(SetCancelButtonVisible);
        Invoke(handler, new object[] { value });
      }
      else
      {
        cancelButton2.Visible = value;
      }
    }

    /// <summary>
    /// Builds Count + 1 slot offsets, the last being the slot after the final control, using the
    /// first control's height for every slot plus 2 pixels of padding per slot. Example: three
    /// controls 48 high give 0, 50, 100, 150.
    /// </summary>
    void RecalculateOperationOffsets()
    {
      operationOffsets.Clear();

      if (operationPanel.Controls.Count == 0) return;

      for (int i = 0; i <= operationPanel.Controls.Count; i++)
      {
        System.Drawing.Size size = operationPanel.Controls[0].Size;
        int offset = (i * size.Height);

        // padding
        offset += (2 * i);
        operationOffsets.Add(offset);
      }

    }

    /// <summary>
    /// The mesh is reset to an empty Mesh before the null check, so with no picture the project
    /// keeps an empty mesh. The picture is saved to a temp file because the display material takes
    /// its texture from a file path.
    /// </summary>
    private void CreatePlaceImageMesh()
    {
      var project = EmbossContext.Instance.Project;

      project.PlaceImageMesh = new Mesh();
      if (project.PlaceImageBitmapOriginal == null) return;

      string texturePath = Path.Combine(Path.GetTempPath(), StringTable.GetString(20170));

      // recreate the display material with the picture as texture
      if (project.PlaceImageDisplayMaterial != null)
      {
        project.PlaceImageDisplayMaterial.Dispose();
      }
      project.PlaceImageDisplayMaterial = null;
      project.PlaceImageDisplayMaterial = new DisplayMaterial();
      project.PlaceImageBitmapOriginal.Save(texturePath);
      project.PlaceImageDisplayMaterial.SetBitmapTexture(texturePath, true);

      System.Drawing.Bitmap original = project.PlaceImageBitmapOriginal;
      double width;
      double height;

      // fit the picture into the project area keeping its aspect ratio
      if (project.X != project.Y)
      {
        if (Math.Abs(Math.Min(project.X, project.Y) - project.X) < double.Epsilon)
        {
          width = project.X;
          height = original.Height * (width / original.Width);
        }
        else
        {
          height = project.Y;
          width = original.Width * (height / original.Height);
        }
      }
      else
      {
        if (Math.Abs(Math.Min(original.Width, original.Height) - original.Width) < double.Epsilon)
        {
          height = project.Y;
          width = original.Width * (height / original.Height);
        }
        else
        {
          width = project.X;
          height = original.Height * (width / original.Width);
        }
      }

      // Resamples the picture to one pixel per PixelSizeMm, truncated to whole pixels. Example:
      // 100 mm at 0.5 mm per pixel gives 200 pixels.
      double pixelWidth = width / project.PixelSizeMm;
      double pixelHeight = height / project.PixelSizeMm;
      project.PlaceImageBitmap = new System.Drawing.Bitmap(original, new System.Drawing.Size((int)pixelWidth, (int)pixelHeight));

      Plane plane = Plane.WorldXY;

      Mesh mesh = project.PlaceImageMesh;
      // Quad corners run counterclockwise from the origin in the XY plane before the transform
      // moves them.
      mesh.Vertices.Add(new Point3d(0.0, 0.0, 0.0));
      mesh.Vertices.Add(new Point3d(width, 0.0, 0.0));
      mesh.Vertices.Add(new Point3d(width, height, 0.0));
      mesh.Vertices.Add(new Point3d(0.0, height, 0.0));
      mesh.Faces.AddFace(0, 1, 2, 3);

      // center the plane in the project area, then apply the project offset
      Transform xform = Transform.Translation(new Point3d(project.X / 2.0, project.Y / 2.0, 0.0) - mesh.GetBoundingBox(false).Center);
      xform *= Transform.Translation(project.Translation);
      mesh.Transform(xform);
      // The mapping plane gets the same transform as the mesh so the texture stays aligned with
      // the moved quad.
      plane.Transform(xform);

      // The planar mapping spans exactly width by height, so the whole picture covers the quad
      // once.
      TextureMapping mapping = TextureMapping.CreatePlaneMapping(plane, new Interval(0.0, width), new Interval(0.0, height), new Interval(-20.0, 20.0));
      if (mapping != null)
      {
        mesh.TextureCoordinates.SetTextureCoordinates(mapping);
      }
    }

    /// <summary>
    /// Returns the Controls indices of operations whose gumballs were shown before this call, so
    /// the caller can restore them later. Only controls whose state differs from the requested one
    /// are toggled.
    /// </summary>
    private List<int> SetAllGumballsVisible(bool state)
    {
      List<int> visibleIndices = new List<int>();

      System.Collections.IEnumerator enumerator = operationPanel.Controls.GetEnumerator();
      {
        while (enumerator.MoveNext())
        {
          object control = enumerator.Current;
          if (control is OperationControl)
          {
            switch (((OperationControl)control).Operation.ShowGumballs)
            {
              case true:
                visibleIndices.Add(operationPanel.Controls.IndexOf((OperationControl)control));
                break;
              case false:
                break;
            }

            if (((OperationControl)control).Operation.ShowGumballs != state)
              ((OperationControl)control).SetGumballsVisible(state);
          }
        }
      }

      return visibleIndices;
    }

    /// <summary>
    /// Re-invokes itself on the UI thread when needed, passing all three flags on. The second
    /// cancel button is shown exactly when the other controls are disabled.
    /// </summary>
    private void SetControlsEnabled(bool value, bool setCancelButton = true, bool setAllOpControls = true)
    {
      // To invoke form controls at the main thread
      if (InvokeRequired)
      {
        BoolTripleHandler setMainButtonsCallback = new BoolTripleHandler(SetControlsEnabled);
        Invoke(setMainButtonsCallback, new object[] { value, setCancelButton, setAllOpControls });
      }
      else
      {
        calculateButton.Enabled = value;
        addOperationButton.Enabled = value;
        cancelButton.Enabled = value;
        addOperationButton2.Enabled = value;
        moveDownButton.Enabled = value;
        clearButton.Enabled = value;
        loadButton.Enabled = value;
        addProfileOperationButton.Enabled = value;
        exportButton.Enabled = value;

        // Show or hide the cancel button
        if (setCancelButton == true)
        {
          cancelButton2.Visible = !value;
        }

        if (setAllOpControls == true)
        {
          System.Collections.IEnumerator enumerator = operationPanel.Controls.GetEnumerator();
          {
            while (enumerator.MoveNext())
            {
              OperationControl control = enumerator.Current as OperationControl;
              if (control != null)
              {
                control.EnableControl(value);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Returns the stored offset closest to value and, as a side effect, stores its slot in
    /// hoveredOperationIndex. On equal distances the earlier slot wins. With no offsets it returns
    /// -1 and leaves hoveredOperationIndex unchanged. Example: offsets 0, 50, 100 and value 70 give
    /// distances 70, 20, 30, so the result is 50 and the index is 1.
    /// </summary>
    int FindNearestOffset(int value)
    {
      int result = -1;
      int nearestDistance = int.MaxValue;

      for (int i = 0; i < operationOffsets.Count; i++)
      {
        int distance = Math.Abs(value - operationOffsets[i]);
        if (distance < nearestDistance)
        {
          nearestDistance = distance;
          result = operationOffsets[i];
          hoveredOperationIndex = i;
        }
      }

      return result;
    }


    /// <summary>
    /// Maps a vertical position to a control index using fixed 50-pixel bands with strict bounds.
    /// Example: 75 gives 1, while exactly 50 falls in no band and gives -1.
    /// </summary>
    private int FindOperationIndexAt(int value)
    {

      for (int i = 0; i < operationPanel.Controls.Count; i++)
      {
        int minValue = i * 50;
        int maxValue = (i + 1) * 50;
        if (value > minValue && value < maxValue)
          return i;

      }
      return -1;
    }

    /// <summary>
    /// Returns 2 for an empty panel, otherwise the lowest control bottom plus 2. Example: one
    /// control at top 2 with height 48 gives 52.
    /// </summary>
    private int GetNextControlTop()
    {
      if (operationPanel.Controls.Count == 0)
      {
        return 2;
      }

      int operationHeight = 0;
      if (operationPanel.Controls.Count > 0)
      {
        for (int i = 0; i < operationPanel.Controls.Count; i++)
        {
          Control control = operationPanel.Controls[i];
          if (control.Location.Y + control.Size.Height > operationHeight)
            operationHeight = control.Location.Y + control.Size.Height;
        }
      }

      operationHeight += 2;

      return operationHeight;
    }

    private void HideAllSettings()
    {
      System.Collections.IEnumerator enumerator = operationPanel.Controls.GetEnumerator();
      {
        while (enumerator.MoveNext())
        {
          OperationControl control = enumerator.Current as OperationControl;
          if (control != null)
          {
            control.HideSettings();
          }
        }
      }
    }

    /// <summary>
    /// Order matters here: settings are closed, the currently shown gumballs are remembered and
    /// hidden, and the panel is locked before the project preview starts.
    /// </summary>
    private void PreviewPlaceImage()
    {
      if (EmbossContext.Instance.Project == null) return;

      HideAllSettings();
      gumballIndices = SetAllGumballsVisible(false);
      SetControlsEnabled(false, true, true);
      SetCancelButtonVisible(true);

      EmbossContext.Instance.Project.Preview();
    }
  }
}
