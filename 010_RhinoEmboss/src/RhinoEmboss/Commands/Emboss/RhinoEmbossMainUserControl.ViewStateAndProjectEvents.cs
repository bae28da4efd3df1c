/*
 * Event handlers for the emboss panel. They record undo snapshots for the mouse operations
 * (sculpt, smooth, carbon brush), apply and undo those operations on the project's height arrays,
 * and mirror the project's save, progress and load events in the progress bar and operation
 * controls. They also queue Rhino document changes and process them on idle. RecordUndoSnapshot
 * must run before ApplyOperationChange, because it fills outlineCurves, which sculpt and smooth
 * consume, and it pushes the snapshot that UndoOperation later restores. Object ids gathered in
 * replacedObjectIds and deletedObjectIds are handled only in OnApplicationIdle, which then clears
 * both lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Commands;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.UI.Gumball;
using Rhino.UI.Controls;

using RhinoEmboss.Kernel.Operations;
using RhinoEmboss.Kernel;
using RhinoEmboss.Kernel.Interfaces;
using RhinoEmboss.Properties;
using RhinoEmboss.Kernel.OpenGL;

using DevComponents.DotNetBar;
using System.ComponentModel;
using EmbossOptions;

namespace RhinoEmboss.Commands.Emboss
{
  public partial class RhinoEmbossMainUserControl : UI.Controls.RhinoEmbossUserControl
  {
    #region Events

    /// <summary>
    /// Takes a snapshot before a mouse operation changes the heights. It refreshes the shader copy
    /// if needed, pushes an EmbossState holding copies of the operation's and the project's height
    /// arrays onto previewItems, enables that operation's undo button, rebuilds outlineCurves and
    /// refreshes a carbon brush's bitmap.
    /// </summary>
    private void RecordUndoSnapshot( object sender, EventArgs e )
    {
      // update shader model if necessary
      if ( !( viewState.Operation is EmbossOperationCarbonBrush ) || EmbossContext.Instance.Project.HeightsDataForShaderCopy == null || EmbossContext.Instance.Project.HeightsDataForShaderCopy.Length != EmbossContext.Instance.Project.HeightsDataForShader.Length )
      {
        // CopyMesh runs for any operation that is not a carbon brush, or when the shader copy is
        // missing or differs in length from HeightsDataForShader. A carbon brush with a matching
        // copy keeps its earlier copy unless Acumulate is set, which is the case handled below.
        EmbossContext.Instance.Project.CopyMesh();
      }
      else if ( ( viewState.Operation as EmbossOperationCarbonBrush ).Acumulate )
      {
        EmbossContext.Instance.Project.CopyMesh();
      }

      if ( null != viewState )
      {
        if ( null != viewState.Operation )
        {
          if ( null != viewState.Operation )
          {
            EmbossState undoInformation = new EmbossState();

            // The operation's own buffer is reallocated when it is missing or its length no longer
            // matches the project's. A new float array starts as all zeros, or as all NaN when
            // DeleteBase is set.
            if ( null == viewState.Operation.HeightsDataForShaderAlone || viewState.Operation.HeightsDataForShaderAlone.Length != EmbossContext.Instance.Project.HeightsDataForShader.Length )
            {
              viewState.Operation.HeightsDataForShaderAlone = new float[EmbossContext.Instance.Project.HeightsDataForShader.Length];
              
              //If delete base is checked set the heights to NaN
              if ( EmbossContext.Instance.Project.DeleteBase )
              {
                for ( int i = 0; i < viewState.Operation.HeightsDataForShaderAlone.Length; i++ )
                  viewState.Operation.HeightsDataForShaderAlone[i] = float.NaN;
              }
            }

            // copy operation heights to undo buffer
            float[] operationHeightsBefore = new float[viewState.Operation.HeightsDataForShaderAlone.Length];
            // The snapshot holds copies rather than references, so later edits to the live arrays
            // leave it unchanged. UndoOperation assigns these arrays back directly.
            float[] projectHeightsBefore = new float[EmbossContext.Instance.Project.HeightsDataForShader.Length];

            undoInformation.Operation = viewState.Operation;
            Array.Copy(viewState.Operation.HeightsDataForShaderAlone, operationHeightsBefore, viewState.Operation.HeightsDataForShaderAlone.Length);
            Array.Copy(EmbossContext.Instance.Project.HeightsDataForShader, projectHeightsBefore, EmbossContext.Instance.Project.HeightsDataForShader.Length);
            undoInformation.DepthValues = operationHeightsBefore;
            undoInformation.HeightValues = projectHeightsBefore;

            // previewItems keeps the snapshots of every operation in the order they were taken.
            // UndoOperation searches it from the end to find the latest one for a given operation.
            previewItems.Add(undoInformation);

            // undo available for this operation is available
            foreach ( var control in operationPanel.Controls )
            {
              OperationControl operationControl = control as OperationControl;
              if ( null != operationControl )
              {
                if ( operationControl.Operation == viewState.Operation )
                {
                  operationControl.buttonXUndo.Enabled = true;
                }
              }
            }

            // outlineCurves is replaced on every snapshot. Only closed top curves that convert to
            // a polyline are kept, so open or non-polyline curves add nothing, and the list may
            // end up empty.
            outlineCurves = new List<PolylineCurve>();
            List<NestedCurvesOneLevel> nestedCurves = viewState.Operation.GetNestedCurves();
            if ( null != nestedCurves )
            {
              if ( nestedCurves.Any() )
              {
                Polyline polyline;
                foreach ( NestedCurvesOneLevel nested in nestedCurves )
                {
                  if ( null != nested.TopCurve )
                  {
                    if ( nested.TopCurve.IsClosed )
                    {
                      if ( nested.TopCurve.TryGetPolyline( out polyline ) )
                      {
                        outlineCurves.Add( new PolylineCurve( polyline ) );
                      }
                    }
                  }
                }
              }
            }

            if ( viewState.Operation is EmbossOperationCarbonBrush )
            {
              EmbossOperationCarbonBrush brush = viewState.Operation as EmbossOperationCarbonBrush;
              // The brush stores the bitmap returned by GetBitmap after the snapshot has been
              // taken.
              brush.Bitmap = brush.GetBitmap();
            }
          }
        }
      }
    }

    /// <summary>
    /// Expects a ViewState as sender and does nothing otherwise. It disables the state and turns
    /// every mouse operation control off by setting its image and a false Tag and hiding its undo
    /// button. It then hands the control whose operation matches the state to ToggleMouseOperation,
    /// or null when none matches.
    /// </summary>
    void ResetMouseOperationButtons( object sender, EventArgs e )
    {
      ViewState state = sender as ViewState;
      if ( null == state )
        return;

      OperationControl opControl = null;
      state.Enabled = false;
      foreach ( var control in operationPanel.Controls )
      {
        OperationControl operationControl = control as OperationControl;
        if ( null != operationControl )
        {
          if ( operationControl.Operation is EmbossOperationMouse )
          {
            operationControl.buttonOnOff.BackgroundImage = IconResources.off;
            operationControl.buttonOnOff.Tag = false;
            operationControl.buttonXUndo.Visible = false;
            if ( operationControl.Operation == state.Operation )
              opControl = operationControl;
          }
        }
      }

      ToggleMouseOperation( opControl, null );
      RhinoDoc.ActiveDoc.Views.Redraw();
    }

    void ClearOutlineCurves( object sender, EventArgs e )
    {
      if ( null != outlineCurves )
        outlineCurves.Clear();
    }

    /// <summary>
    /// Dispatches on the operation type. Sculpt gets a two-point list of initial then final point
    /// plus outlineCurves, smooth gets only the final point plus outlineCurves, and carbon brush
    /// gets the final then the initial point. Other operation types cause no change.
    /// </summary>
    void ApplyOperationChange( object sender, EventArgs e )
    {
      if ( null == viewState )
        return;
      if ( null == viewState.Operation )
        return;

      if ( viewState.Operation is EmbossOperationSculpt )
      {
        List<Point3d> orientation = new List<Point3d>();
        orientation.Add( viewState.InitialPoint );
        orientation.Add( viewState.FinalPoint );

        EmbossContext.Instance.Project.UpdateHeightsDataForShader( viewState.Operation as EmbossOperationSculpt, orientation, outlineCurves );
      }
      else if ( viewState.Operation is EmbossOperationSmooth )
      {
        EmbossContext.Instance.Project.SmoothHeight( viewState.Operation as EmbossOperationSmooth, viewState.FinalPoint, outlineCurves );
      }
      else if ( viewState.Operation is EmbossOperationCarbonBrush )
      {
        EmbossContext.Instance.Project.CarbonCopyBrush( viewState.Operation as EmbossOperationCarbonBrush, viewState.FinalPoint, viewState.InitialPoint );
      }
    }

    /// <summary>
    /// Scans previewItems backwards. The first match is the snapshot to restore, and a second,
    /// earlier match sets onlyOneMoreOperation and stops the scan. For example, with [A, B, A] and
    /// operation A, index is 2 and the match at 0 sets the flag, so the undo button stays enabled.
    /// With [B, A], only index 1 matches and the button is disabled after the restore.
    /// </summary>
    private void UndoOperation( EmbossOperationMouse operation )
    {
      if ( null != previewItems )
      {
        if ( previewItems.Any() )
        {
          bool onlyOneMoreOperation = false;
          int index = -1;
          for ( int i = previewItems.Count - 1; i >= 0; i-- )
          {
            if ( previewItems[i].Operation == operation )
            {
              if ( -1 == index )
              {
                index = i;
              }
              else
              {
                onlyOneMoreOperation = true;
                break;
              }
            }
          }

          if ( -1 != index )
          {
            EmbossState undo = previewItems[index];
            if ( null != undo.Operation )
            {
              // The restore assigns the snapshot arrays themselves, and removing the entry
              // afterwards leaves no other holder of them. The UpdateShader flag is set before the
              // redraw.
              undo.Operation.HeightsDataForShaderAlone = undo.DepthValues;
              EmbossContext.Instance.Project.HeightsDataForShader = undo.HeightValues;
              EmbossContext.Instance.Project.UpdateShader = true;
              RhinoDoc.ActiveDoc.Views.Redraw();

              previewItems.RemoveAt( index );
            }
          }
          // When no further snapshot was found, the undo button is disabled on the control whose
          // operation equals viewState.Operation.
          if ( !onlyOneMoreOperation )
          {
            foreach ( var control in operationPanel.Controls )
            {
              OperationControl operationControl = control as OperationControl;
              if ( null != operationControl )
              {
                if ( operationControl.Operation == viewState.Operation )
                {
                  operationControl.buttonXUndo.Enabled = false;
                }
              }
            }
          }
        }
      }
    }
    #endregion

    #region Events Kernels (embossProject)
    /// <summary>
    /// While isRefreshing is set, it only calls KillControl(true) and returns, so no progress reset
    /// or message box follows.
    /// </summary>
    private void OnProjectSaveFinished( object sender, ProjectFinishEventArgs e )
    {
      if ( isRefreshing )
      {
        KillControl( true );
        return;
      }

      // pendingArgument is applied only as a three-element array whose first two entries equal the
      // two resource strings and whose third is a Size. It is then cleared, the density is set
      // from that Size and the image preview is placed again. Any other shape is left untouched.
      if ( null != pendingArgument )
      {
        object[] array = pendingArgument as object[];
        if ( null != array && array.Length == 3 )
        {
          string sp = array[0] as string;
          string dp = array[1] as string;
          if ( null != sp )
          {
            if ( sp == Resources.C9B9A60290602262C517F52A6347D61F )
            {
              if ( null != dp )
              {
                if ( dp == Resources.E46F55565807D58313E0BDB306B0C8FC )
                {
                  if ( array[2] is Size )
                  {
                    Size densitySize = (Size)array[2];
                    pendingArgument = null;
                    EmbossContext.Instance.Project.SetDensity( densitySize );
                    PreviewPlaceImage();
                  }
                }
              }
            }
          }
        }
      }

      // Resets and hides the progress bar and re-enables drawing before showing a message box. An
      // Exception in e.Object yields the failure text formatted with its Message, and anything
      // else yields the success text.
      SetProgressCurrentValue( 0 );
      SetProgressVisibleValue( false );
      drawingEnabled = true;

      if ( e.Object is Exception )
      {
        MessageBox.Show( string.Format( Resources.F7D4D5DE610D88068D79624CF5F52E8B, LocalizationGlobal.Localization.Localize.sBitmap_not_saved, ( e.Object as Exception ).Message ), LocalizationGlobal.Localization.Localize.sEmboss );
      }
      else
      {
        MessageBox.Show( LocalizationGlobal.Localization.Localize.sBitmap_saved_Succesfully, LocalizationGlobal.Localization.Localize.sEmboss );
      }
    }

    /// <summary>
    /// MaxValue takes precedence. When it has a value, the bar is shown with the generating text
    /// and that maximum, and CurrentValue is ignored. Otherwise only a present CurrentValue is
    /// applied.
    /// </summary>
    private void OnProjectProgressStarted( object sender, ProjectProgressEventArgs e )
    {
      int? maxValue = e.MaxValue;
      if ( maxValue.HasValue )
      {
        SetProgressVisibleValue( true );
        SetProgressTextValue( LocalizationGlobal.Localization.Localize.sGenerating_Bitmap___ );
        maxValue = e.MaxValue;
        SetProgressMaxValue( maxValue.Value );
      }
      else
      {
        maxValue = e.CurrentValue;
        if ( maxValue.HasValue )
        {
          maxValue = e.CurrentValue;
          SetProgressCurrentValue( maxValue.Value );
        }
      }
    }

    /// <summary>
    /// Increment first advances the bar by one from its current value. An explicit MaxValue and
    /// CurrentValue are applied after that, so an event carrying both Increment and CurrentValue
    /// ends at CurrentValue.
    /// </summary>
    private void OnProjectProgressUpdated( object sender, ProjectProgressEventArgs e )
    {
      if ( e.Increment )
      {
        SetProgressCurrentValue( progressBar.Value + 1 );
      }
      int? currentValue;
      int? maxValue = e.MaxValue;
      if ( maxValue.HasValue )
      {
        maxValue = e.MaxValue;
        SetProgressMaxValue( maxValue.Value );
      }
      currentValue = e.CurrentValue;
      if ( currentValue.HasValue )
      {
        currentValue = e.CurrentValue;
        SetProgressCurrentValue( currentValue.Value );
      }
    }

    private void OnProjectInfoTextChanged( object sender, ProjectInfoTextEventArgs e )
    {
      SetProgressTextValue( e.InfoText );
    }

    private void RefreshAfterChange( object sender, EventArgs e )
    {
      RefreshOperationControls();
      RhinoDoc.ActiveDoc.Views.Redraw();
    }

    /// <summary>
    /// Copies the project's blacklist to the shader when one exists, then re-enables mesh display,
    /// drawing and the controls, and shows the relief-visible icon.
    /// </summary>
    private void OnProjectLoaded( object sender, ProjectFinishEventArgs e )
    {
      // For eyesight copy blacklisted points to Shader
      if ( null != Shader )
        Shader.SetBlackList( EmbossContext.Instance.Project.BlackList );
      meshVisualizationEnabled = true;
      drawingEnabled = true;
      moveDownButton.Image = IconResources.ReliefVisibleOn;
      SetControlsEnabled( true, true, true );

      // gumballIndices lists positions in operationPanel.Controls whose gumballs are shown again
      // after loading. Indices at or beyond the control count are skipped, and the list is cleared
      // so a later load does not reapply them.
      if ( null != gumballIndices )
      {
        if ( gumballIndices.Any() )
        {
          if ( null != operationPanel )
          {
            foreach ( int i in gumballIndices )
            {
              if ( i < operationPanel.Controls.Count )
              {
                OperationControl operationControl = operationPanel.Controls[i] as OperationControl;
                if ( null != operationControl )
                {
                  operationControl.SetGumballsVisible( true );
                }
              }
            }
          }
          gumballIndices.Clear();
        }
      }
      RefreshOperationControls();
      UpdateRecalculateButton( false );

      RhinoDoc.ActiveDoc.Views.Redraw();
    }
    #endregion

    #region Events Rhino (radioObject)

    /// <summary>
    /// Adds or removes the same set of handlers depending on add. Removing with newly created
    /// delegates works because delegate equality compares the target and the method. Each add
    /// should be paired with one removal, since adding twice subscribes twice.
    /// </summary>
    private void SubscribeDocumentEvents( bool add )
    {
      if ( add )
      {
        RhinoDoc.DeleteRhinoObject += new EventHandler<RhinoObjectEventArgs>( OnRhinoObjectDeleted );
        RhinoDoc.ReplaceRhinoObject += new EventHandler<RhinoReplaceObjectEventArgs>( OnObjectReplaced );
        RhinoDoc.AddRhinoObject += new EventHandler<RhinoObjectEventArgs>( OnRhinoObjectAdded );
        RhinoDoc.NewDocument += new EventHandler<DocumentEventArgs>( OnDocumentChanged );
        RhinoDoc.BeginSaveDocument += new EventHandler<DocumentSaveEventArgs>( OnBeginSaveDocument );
        RhinoDoc.EndOpenDocument += new EventHandler<DocumentOpenEventArgs>( OnDocumentOpened );

        RhinoApp.Idle += new EventHandler( OnApplicationIdle );
      }
      else
      {
        RhinoDoc.DeleteRhinoObject -= new EventHandler<RhinoObjectEventArgs>( OnRhinoObjectDeleted );
        RhinoDoc.ReplaceRhinoObject -= new EventHandler<RhinoReplaceObjectEventArgs>( OnObjectReplaced );
        RhinoDoc.AddRhinoObject -= new EventHandler<RhinoObjectEventArgs>( OnRhinoObjectAdded );
        RhinoDoc.NewDocument -= new EventHandler<DocumentEventArgs>( OnDocumentChanged );
        RhinoDoc.EndOpenDocument -= new EventHandler<DocumentOpenEventArgs>( OnDocumentOpened );
        RhinoDoc.BeginSaveDocument -= new EventHandler<DocumentSaveEventArgs>( OnBeginSaveDocument );

        RhinoApp.Idle -= new EventHandler( OnApplicationIdle );
      }
    }

    /// <summary>
    /// Processes the ids queued by document events at idle time rather than inside those events.
    /// </summary>
    void OnApplicationIdle( object sender, EventArgs e )
    {
      // Thread on Control AutoReload
      if ( null != replacedObjectIds && replacedObjectIds.Any() )
      {
        // Without a project, the replaced ids cannot be matched to operations, so they are
        // dropped.
        if ( null == EmbossContext.Instance.Project )
        {
          replacedObjectIds.Clear();
          return;
        }
        else
        {
          // Every operation that uses a replaced object is marked for recalculation and reloads
          // its curves before its control is refreshed below.
          List<EmbossOperation> operations = EmbossContext.Instance.Project.OperationsUsingThisObjects( replacedObjectIds );
          // emboss operations reload curves if it is necessary
          foreach ( EmbossOperation operation in operations )
          {
            operation.NeedToBeCalculate = true;
            operation.ReloadCurves();
          }

          // It forces to recalculate Gumbalss or Operation's parameters
          foreach ( object control in operationPanel.Controls )
          {
            if ( control is OperationControl )
            {
              OperationControl operationControl = control as OperationControl;
              if ( operations.Contains( operationControl.Operation ) )
              {
                // Height field operations also reload curves, rebuild their base mesh and
                // recompute their emboss heights, so the control refresh that follows sees the new
                // geometry.
                if ( operationControl.Operation is EmbossOperationHeightField )
                {
                  EmbossOperationHeightField newOperation = operationControl.Operation as EmbossOperationHeightField;
                  newOperation.ReloadCurves();
                  newOperation.ComputeBaseMesh();
                  newOperation.GetEmbossHeights( true, false );
                }
                operationControl.RefreshControl();
                operationControl.ResetGumballs();
                operationControl.RefreshProfileCurve();
                if ( operationControl.Operation is IGeometricBased )
                {
                  GeometryWorker geometryWorker = new GeometryWorker();
                  geometryWorker.Geometry = operationControl.Operation as IGeometricBased;
                  BackgroundWorker backgroundWorker = new BackgroundWorker();
                  backgroundWorker.DoWork += geometryWorker.HandleDoWork;
                  // The worker has no completion handler and nothing waits for it, so the control
                  // refresh above finishes before the geometry work does.
                  backgroundWorker.RunWorkerAsync();
                }

              }
            }
          }

          // Clearing the queue after processing prevents the same ids from being handled again on
          // the next idle call.
          replacedObjectIds.Clear();
          UpdateRecalculateButton( false );
        }
      }

      // Thread on FormControl Change Parameters. Recompute UI
      if ( null != deletedObjectIds && deletedObjectIds.Any() )
      {
        // Operations are looked up before their ids are removed. An operation that loses all its
        // deleted ids is still refreshed below.
        List<EmbossOperation> operations = EmbossContext.Instance.Project.OperationsUsingThisObjects( deletedObjectIds );
        // Each deleted id is removed from an operation's CurvesID when present. NeedToBeCalculate
        // and ReloadCurves run once for every id removed, so an operation that loses two curves
        // reloads twice.
        foreach ( EmbossOperation operation in operations )
        {
          foreach ( Guid id in deletedObjectIds )
          {
            if ( operation.CurvesID.Contains( id ) )
            {
              operation.CurvesID.Remove( id );
              operation.NeedToBeCalculate = true;
              operation.ReloadCurves();
            }
          }
        }

        // It forces to recalculate Gumbalss or Operation's parameters
        foreach ( object control in operationPanel.Controls )
        {
          if ( control is OperationControl )
          {
            OperationControl operationControl = control as OperationControl;
            if ( operations.Contains( operationControl.Operation ) )
            {
              operationControl.RefreshControl();
              operationControl.ResetGumballs();
              operationControl.RefreshProfileCurve();

              // Besides the refresh, each affected control's curve flash is updated, which the
              // replaced-object path does not do.
              UpdateCurveFlash( operationControl );
            }
          }
        }
        deletedObjectIds.Clear();
        UpdateRecalculateButton( false );
      }
    }

    void OnRhinoObjectAdded( object sender, RhinoObjectEventArgs e )
    {
    }

    /// <summary>
    /// The list holds every EmbossedBrepObject in the document, not only the selected ones. A
    /// normal save stores the whole project through SaveProject, while an export of the selection
    /// writes each embossed object's user dictionary instead.
    /// </summary>
    void OnBeginSaveDocument( object sender, DocumentSaveEventArgs e )
    {
      List<RhinoObject> rhinoEmbossSelectedObjects = e.Document.Objects.GetObjectList( typeof( EmbossedBrepObject ) ).ToList();
      if ( !e.ExportSelected )
      {
        SaveProject();
      }
      else
      {
        foreach ( RhinoObject rhObject in rhinoEmbossSelectedObjects )
        {
          EmbossedBrepObject embossedObject = rhObject as EmbossedBrepObject;
          if ( null != embossedObject )
          {
            embossedObject.WriteUserDictionary();
          }
        }
      }
    }

    #endregion
  }
}
