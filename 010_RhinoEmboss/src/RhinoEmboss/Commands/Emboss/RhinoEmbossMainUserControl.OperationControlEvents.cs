/*
 * Event handlers for the emboss panel's list of operation controls, raised either by an
 * OperationControl or by an EmbossOperation passed as the sender. They keep the panel, the
 * project's operation list in EmbossContext.Instance.Project and the Rhino viewport in step. They
 * share state with the rest of the class: drawingEnabled, viewState, previewItems and the reorder
 * fields hasPendingChanges, draggedOperationIndex, hoveredOperationIndex and
 * lastOperationPosition. A reorder runs BeginReorderDrag, then UpdateDropIndicator repeatedly
 * (repainted through PaintDropIndicator), then EndReorderDrag. Turning a mouse operation on locks
 * every other control until it is turned off again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Display;
using RhinoEmboss.Kernel.Operations;
using RhinoEmboss.UI.Controls;
using EmbossOptions;

namespace RhinoEmboss.Commands.Emboss
{
    /// <summary>
    /// Actual logics for the Emboss tools. The main user control user interface is constructed and managed here.
    /// </summary>
    public partial class RhinoEmbossMainUserControl : RhinoEmbossUserControl
    {
        #region Event handlers

        /// <summary>
        /// Sets drawingEnabled before the sender check, so it is set even when the sender is not an
        /// OperationControl; OnDragEnded clears it again. Then it enables the sender's operation,
        /// redraws, flashes its curves and refreshes the Recalculate button.
        /// </summary>
        private void HandleOperationActivated(object sender, EventArgs e)
        {
            drawingEnabled = true;
            OperationControl control = sender as OperationControl;
            if (control == null)
            {
                return;
            }
            control.EnableOperationInControl(true, true);
            RhinoDoc.ActiveDoc.Views.Redraw();

            UpdateCurveFlash(control);

            UpdateRecalculateButton(false);
        }

        private void MarkOperationsForRecalculate(object sender, EventArgs e)
        {
            EmbossOperation op = sender as EmbossOperation;
            if (op != null)
            {
                // Flags this operation and every later one. With five operations and Position 2,
                // indices 2, 3 and 4 are flagged, while 0 and 1 keep their current flag.
                for (int i = op.Position; i < EmbossContext.Instance.Project.Operations.Count; i++)
                {
                    EmbossContext.Instance.Project.Operations[i].NeedToBeCalculate = true;
                }
            }
            // Runs even when the sender is not an EmbossOperation, so the controls are redrawn in
            // either case.
            RefreshOperationControls();

            UpdateRecalculateButton(false);
        }

        /// <summary>
        /// Prunes the operation's curve ids by type, using the first type test that matches.
        /// Profile operations drop only ids whose object or geometry is gone. Extrude and
        /// height-field operations also drop open curves, by-curves operations also drop closed
        /// curves, and a CurveOperation loses all of its ids. Geometry that is not a Curve is kept
        /// in every branch.
        /// </summary>
        private void RemoveInvalidCurves(object sender, EventArgs e)
        {
            OperationControl control = sender as OperationControl;
            if (control == null)
            {
                return;
            }

            EmbossOperation op = control.Operation;

            if (op is EmbossOperationByProfile)
            {
                // Remove null curves first
                if (op == null || op.CurvesID == null)
                {
                    return;
                }
                // Ids are gathered first and removed from a copy, so the sequence being enumerated
                // is not changed while the loop runs.
                List<Guid> toRemove = new List<Guid>();
                foreach (Guid id in op.CurvesID)
                {
                    RhinoObject obj = RhinoDoc.ActiveDoc.Objects.Find(id);
                    if ((obj == null) || (obj.Geometry == null))
                    {
                        toRemove.Add(id);
                    }
                }
                if (toRemove.Any())
                {
                    // List.Remove drops one occurrence per call. An id listed twice in CurvesID is
                    // also added twice to toRemove, so both copies go. The new list is then
                    // assigned back through the CurvesID setter.
                    List<Guid> ids = new List<Guid>(op.CurvesID);
                    foreach (Guid id in toRemove)
                    {
                        ids.Remove(id);
                    }
                    op.CurvesID = ids;
                }
            }
            else if (op is EmbossOperationExtrude)
            {
                if (op == null || op.CurvesID == null)
                {
                    return;
                }
                List<Guid> toRemove = new List<Guid>();
                foreach (Guid id in op.CurvesID)
                {
                    RhinoObject obj = RhinoDoc.ActiveDoc.Objects.Find(id);
                    if ((obj == null) || (obj.Geometry == null))
                    {
                        toRemove.Add(id);
                    }
                    else
                    {
                        // Only Curve geometry is tested for closure; any other geometry stays in
                        // the list.
                        if ((obj.Geometry as Curve) != null)
                        {
                            if (!(obj.Geometry as Curve).IsClosed)
                            {
                                toRemove.Add(id);
                            }
                        }
                    }
                }
                if (toRemove.Any())
                {
                    List<Guid> ids = new List<Guid>(op.CurvesID);
                    foreach (Guid id in toRemove)
                    {
                        ids.Remove(id);
                    }
                    op.CurvesID = ids;
                }
            }
            else if (op is EmbossOperationByCurves)
            {
                if (op == null || op.CurvesID == null)
                {
                    return;
                }
                List<Guid> toRemove = new List<Guid>();
                foreach (Guid id in op.CurvesID)
                {
                    RhinoObject obj = RhinoDoc.ActiveDoc.Objects.Find(id);
                    if ((obj == null) || (obj.Geometry == null))
                    {
                        toRemove.Add(id);
                    }
                    else
                    {
                        if ((obj.Geometry as Curve) != null)
                        {
                            // This is the reverse of the extrude branch: closed curves are dropped
                            // and only open ones stay.
                            if ((obj.Geometry as Curve).IsClosed)
                            {
                                toRemove.Add(id);
                            }
                        }
                    }
                }
                if (toRemove.Any())
                {
                    List<Guid> ids = new List<Guid>(op.CurvesID);
                    foreach (Guid id in toRemove)
                    {
                        ids.Remove(id);
                    }
                    op.CurvesID = ids;
                }
            }
            else if (op is EmbossOperationHeightField)
            {
                // Remove null curves first
                if (op == null || op.CurvesID == null)
                {
                    return;
                }
                List<Guid> toRemove = new List<Guid>();
                foreach (Guid id in op.CurvesID)
                {
                    RhinoObject obj = RhinoDoc.ActiveDoc.Objects.Find(id);
                    if ((obj == null) || (obj.Geometry == null))
                    {
                        toRemove.Add(id);
                    }
                    else
                    {
                        if ((obj.Geometry as Curve) != null)
                        {
                            if (!(obj.Geometry as Curve).IsClosed)
                            {
                                toRemove.Add(id);
                            }
                        }
                    }
                }
                if (toRemove.Any())
                {
                    List<Guid> ids = new List<Guid>(op.CurvesID);
                    foreach (Guid id in toRemove)
                    {
                        ids.Remove(id);
                    }
                    op.CurvesID = ids;
                }
            }
            else if (op is CurveOperation)
            {
                // Every id is discarded without checking the document.
                op.CurvesID = new List<Guid>();
            }
            // Writes the pruned operation back into the project list at its Position. A Position
            // at or past Count skips the write.
            if (control.Operation.Position < EmbossContext.Instance.Project.Operations.Count)
            {
                EmbossContext.Instance.Project.Operations[control.Operation.Position] = control.Operation;
            }

            RhinoDoc.ActiveDoc.Views.Redraw();

            UpdateRecalculateButton(false);
        }

        private void ToggleMouseOperation(object sender, EventArgs e)
        {
            try
            {
                OperationControl opControl = sender as OperationControl;
                if (opControl == null)
                {
                    return;
                }
                // The On/Off button's Tag holds the new state as a bool. The cast runs before the
                // viewState check, and if it fails the catch below writes the message.
                bool isOn = (bool)opControl.buttonOnOff.Tag;

                if (viewState == null)
                {
                    return;
                }
                EmbossOperationMouse mouseOperation = opControl.Operation as EmbossOperationMouse;
                if (mouseOperation == null)
                {
                    return;
                }
                // While the operation is on, the editing buttons are hidden or disabled and only
                // the undo button is shown.
                opControl.buttonKind.Enabled = !isOn;
                opControl.buttonDuplicate.Visible = !isOn;
                opControl.buttonDelete.Visible = !isOn;
                opControl.labelNumOperation.Enabled = !isOn;
                opControl.buttonVisible.Visible = !isOn;
                opControl.buttonShowGumballs.Visible = !isOn;
                opControl.buttonCurve.Enabled = !isOn;
                opControl.buttonXUndo.Visible = isOn;

                // Only one mouse operation can be on at a time. Every other mouse operation's
                // button is switched off, both its icon and its Tag, but its other buttons are
                // left as they are.
                foreach (Control control in operationPanel.Controls)
                {
                    OperationControl operationControl = control as OperationControl;
                    if (operationControl != null)
                    {
                        if (operationControl.Operation is EmbossOperationMouse)
                        {
                            if (operationControl.Operation != mouseOperation)
                            {
                                operationControl.buttonOnOff.BackgroundImage = IconResources.off;
                                operationControl.buttonOnOff.Tag = false;
                            }
                        }
                    }
                }
                if (isOn)
                {
                    // The view state starts driving this operation. The main controls and every
                    // other operation control are disabled, so only the sender stays usable.
                    viewState.Enabled = true;
                    viewState.Operation = mouseOperation;

                    SetControlsEnabled(false, false, false);

                    foreach (Control control in operationPanel.Controls)
                    {
                        OperationControl operationControl = control as OperationControl;
                        if (operationControl != null)
                        {
                            if (operationControl == sender)
                            {
                                continue;
                            }
                            operationControl.Enabled = false;
                        }
                    }
                }
                else
                {
                    // Turning off restores the main controls and the other operation controls. The
                    // sender's undo button stays visible but is disabled.
                    SetControlsEnabled(true, true, true);

                    foreach (Control control in operationPanel.Controls)
                    {
                        OperationControl operationControl = control as OperationControl;
                        if (operationControl != null)
                        {
                            if (operationControl == sender)
                            {
                                operationControl.buttonXUndo.Enabled = false;
                            }
                            else
                            {
                                operationControl.Enabled = true;
                            }
                        }
                    }

                    // Only Enabled is cleared. viewState.Operation is kept because it is used just
                    // below to find this operation's previews.
                    viewState.Enabled = false;

                    if ((previewItems != null) && (previewItems.Any()))
                    {
                        // The previews of this operation are collected first, then disposed and
                        // removed, so previewItems is not changed while it is being enumerated.
                        List<EmbossState> itemsToRemove = new List<EmbossState>();
                        foreach (EmbossState item in previewItems)
                        {
                            if (item.Operation == viewState.Operation)
                            {
                                itemsToRemove.Add(item);
                            }
                        }
                        foreach (EmbossState item in itemsToRemove)
                        {
                            item.Dispose();
                            previewItems.Remove(item);
                        }
                    }
                    RhinoDoc.ActiveDoc.Views.Redraw();
                }
            }
            catch (Exception ex)
            {
                // Any exception is only written to the Rhino command line. Controls changed before
                // the throw keep their new state.
                RhinoApp.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Enables the first control whose operation Position equals the sender's; the break stops
        /// at that match. If nothing matches, nothing is enabled, but the Recalculate button is
        /// still updated.
        /// </summary>
        private void ActivateControlAtPosition(object sender, EventArgs e)
        {
            EmbossOperation op = sender as EmbossOperation;
            if (op != null)
            {
                int opPosition = op.Position;
                foreach (Control control in operationPanel.Controls)
                {
                    OperationControl opControl = control as OperationControl;
                    if (opControl != null)
                    {
                        if (opControl.Operation.Position == opPosition)
                        {
                            opControl.EnableOperationInControl(true, true);
                            break;
                        }
                    }
                }
            }
            UpdateRecalculateButton(false);
        }

        /// <summary>
        /// Only hides every settings panel. DuplicateOperation calls it first, before the duplicate
        /// is added.
        /// </summary>
        private void RefreshOperationList(object sender, EventArgs e)
        {
            HideAllSettings();
        }

        /// <summary>
        /// Ends the drawing started in HandleOperationActivated and redraws so that the drawing
        /// disappears from the viewport.
        /// </summary>
        private void OnDragEnded(object sender, EventArgs e)
        {
            drawingEnabled = false;
            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        /// <summary>
        /// Flips the operation's Enable flag. Height-only and carbon-brush operations are left
        /// unchanged while the project has no placed image bitmap. That path, like a missing
        /// project, returns before RefreshOperationControls, so no refresh happens.
        /// </summary>
        private void ToggleOperationEnabled(object sender, EventArgs e)
        {
            if (EmbossContext.Instance.Project == null)
            {
                return;
            }
            EmbossOperation op = sender as EmbossOperation;
            if (op != null)
            {
                if (op is EmbossOperationHeightOnly || op is EmbossOperationCarbonBrush)
                {
                    if (EmbossContext.Instance.Project.PlaceImageBitmap == null)
                    {
                        return;
                    }
                }
                op.Enable = !op.Enable;
            }
            RefreshOperationControls();
        }

        /// <summary>
        /// hasPendingChanges marks that a reorder drag is in progress. UpdateDropIndicator reads it
        /// and EndReorderDrag clears it.
        /// </summary>
        private void BeginReorderDrag(object sender, EventArgs e)
        {
            hasPendingChanges = true;
            Cursor.Current = Cursors.Hand;
        }

        /// <summary>
        /// Works in operationPanel client coordinates, because the indicator is painted there.
        /// </summary>
        private void UpdateDropIndicator(object sender, EventArgs e)
        {
            System.Drawing.Point pCursor = Cursor.Position;
            System.Drawing.Point pContainer = operationPanel.PointToClient(pCursor);

            if (hasPendingChanges)
            {
                // -1 means the dragged index has not been recorded yet. Only the first update of a
                // drag records it, from the cursor's Y.
                if (draggedOperationIndex == -1)
                {
                    draggedOperationIndex = FindOperationIndexAt(pContainer.Y);
                }
                // lastOperationPosition holds a Y offset in the panel, not an index;
                // PaintDropIndicator draws the line there.
                int newIndex = FindNearestOffset(pContainer.Y);
                bool redraw = lastOperationPosition != newIndex;
                lastOperationPosition = newIndex;
                // The panel is repainted only when the offset changes, not on every mouse move.
                if (redraw)
                {
                    operationPanel.Refresh();
                }
            }
            else
            {
                // Outside a drag the offset is reset to -1, which hides the line. The panel is
                // repainted once, only if a line was showing.
                bool redraw = lastOperationPosition != -1;
                lastOperationPosition = -1;
                if (redraw)
                {
                    operationPanel.Refresh();
                }
            }
        }

        /// <summary>
        /// Moves the dragged control and swaps the two project operations, using
        /// hoveredOperationIndex as the target. It then hides the indicator and repaints. Resetting
        /// draggedOperationIndex to -1 lets the next drag record a fresh index, and nothing moves
        /// if none was recorded.
        /// </summary>
        private void EndReorderDrag(object sender, EventArgs e)
        {
            hasPendingChanges = false;

            if (draggedOperationIndex > -1)
            {
                MoveOperation(draggedOperationIndex, hoveredOperationIndex);
                EmbossContext.Instance.Project.SwapOperation(draggedOperationIndex, hoveredOperationIndex);
                lastOperationPosition = -1;
                operationPanel.Refresh();
            }
            draggedOperationIndex = -1;
        }

        /// <summary>
        /// Duplicates the sender's operation and adds the copy to both the project and the panel.
        /// OnResize then lays the panel out again.
        /// </summary>
        private void DuplicateOperation(object sender, EventArgs e)
        {
            RefreshOperationList(sender, e);
            OperationControl originalControl = sender as OperationControl;

            if (EmbossContext.Instance.Project == null)
            {
                return;
            }

            if (originalControl == null || originalControl.Operation == null)
            {
                return;
            }

            EmbossOperation op = originalControl.Operation.Duplicate();
            EmbossContext.Instance.Project.AddOperation(op);
            AddOperationControl(op);

            OnResize();
            UpdateRecalculateButton(false);
        }

        /// <summary>
        /// Clears the highlight on every control except the sender, so only the sender can stay
        /// highlighted; ClearAllHighlights below also clears the sender.
        /// </summary>
        private void ClearOtherHighlights(object sender, EventArgs e)
        {
            foreach (Control control in operationPanel.Controls)
            {
                OperationControl opControl = control as OperationControl;
                if (opControl != null)
                {
                    if (opControl != sender)
                    {
                        opControl.DisableHighLight();
                    }
                }
            }
            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        private void OnRefreshRequested(object sender, EventArgs e)
        {
            // A refresh request places the image again.
            PlaceImage();
        }

        /// <summary>
        /// Copies the sender's ShowGumballs state to each control whose flag differs. The sender
        /// always matches itself, so it is never touched.
        /// </summary>
        private void SyncGumballsVisibility(object sender, EventArgs e)
        {
            OperationControl control = sender as OperationControl;
            if (control == null)
            {
                return;
            }

            foreach (Control child in operationPanel.Controls)
            {
                OperationControl otherControl = child as OperationControl;
                if (otherControl != null)
                {
                    if (otherControl.Operation.ShowGumballs != control.Operation.ShowGumballs)
                    {
                        otherControl.SetGumballsVisible(control.Operation.ShowGumballs);
                    }
                }
            }
        }

        private void OnMouseOperationSelected(object sender, EventArgs e)
        {
            OperationControl control = sender as OperationControl;
            if (control != null)
            {
                EmbossOperationMouse mouseOperation = control.Operation as EmbossOperationMouse;
                // mouseOperation is null when the operation is not an EmbossOperationMouse, and it
                // is passed to UndoOperation as is.
                UndoOperation(mouseOperation);
            }
        }

        private void PaintDropIndicator(object sender, PaintEventArgs e)
        {
            if (lastOperationPosition > -1)
            {
                // Draws a 4-pixel red line across the full panel width at the Y offset set by
                // UpdateDropIndicator; -1 draws nothing.
                e.Graphics.DrawLine(new Pen(Color.Red, 4), 0, lastOperationPosition, operationPanel.Width, lastOperationPosition);
            }
        }

        private void ClearAllHighlights(object sender, EventArgs e)
        {
            foreach (Control control in operationPanel.Controls)
            {
                OperationControl opControl = control as OperationControl;
                if (opControl != null)
                {
                    opControl.DisableHighLight();
                }
            }
            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        /// <summary>
        /// Needs a project with a low-density mesh, or it does nothing.
        /// </summary>
        private void InitializeIntersectionMesh(object sender, EventArgs e)
        {
            if (EmbossContext.Instance.Project == null)
            {
                return;
            }
            if (EmbossContext.Instance.Project.LowDensityMesh == null)
            {
                return;
            }
            // The ViewState is created and its events subscribed only once. Later calls just swap
            // in the current mesh, so the handlers are never attached twice.
            if (viewState == null)
            {
                viewState = new ViewState(EmbossContext.Instance.Project.LowDensityMesh);
                viewState.UndoSnapshotRequested += RecordUndoSnapshot;
                viewState.TransformationChanged += ApplyOperationChange;
                viewState.OutlineCurvesCleared += ClearOutlineCurves;
                viewState.MouseOperationReset += ResetMouseOperationButtons;
            }
            else
            {
                viewState.IntersectionMesh = EmbossContext.Instance.Project.LowDensityMesh;
            }
        }

        #endregion

    }
}
