/*
 * Handles Rhino document and object events for the emboss control, and runs the "visual assistant"
 * button cues. Replace and delete events share the isUpdating flag and fill the replacedObjectIds
 * and deletedObjectIds lists. A merged open turns tagged Brep objects back into EmbossedBrepObject
 * instances. A plain open or any document change clears the operations. Each cue is a
 * BackgroundWorker loop that toggles a button's checked state or colour every 500 ms and sends
 * each change to the UI thread through Invoke.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using EmbossOptions;
using Rhino;
using Rhino.DocObjects;
using RhinoEmboss.UI.Controls;

namespace RhinoEmboss.Commands.Emboss
{
    public partial class RhinoEmbossMainUserControl : RhinoEmbossUserControl
    {
        #region Form Events
        private void OnRhinoObjectDeleted(object sender, RhinoObjectEventArgs e)
        {
            // OnObjectReplaced sets this flag, so the first delete after a replace is not recorded.
            // The flag is cleared here, so it covers exactly one delete.
            if (isUpdating)
            {
                isUpdating = false;
                return;
            }
            deletedObjectIds.Add(e.ObjectId);
        }

        private void OnDocumentOpened(object sender, DocumentOpenEventArgs e)
        {
            if (e.Merge)
            {
                // ToList takes a snapshot, so the loop does not walk the object table while it
                // adds and deletes objects.
                foreach (var rhObject in e.Document.Objects.GetObjectList(typeof(BrepObject)).ToList())
                {
                    var brepObject = rhObject as BrepObject;
                    if (brepObject == null || brepObject.Geometry == null)
                        continue;
                    // Only Rhino_Emboss Brep
                    bool isRhinoEmbossBrep;
                    // Only the presence of the flag is checked; its value is ignored, so a stored
                    // false still passes.
                    if (!brepObject.Geometry.UserDictionary.TryGetBool("RHINO_EMBOSS_BREP", out isRhinoEmbossBrep))
                        continue;
                    Guid id;
                    if (!brepObject.Geometry.UserDictionary.TryGetGuid("RHINO_EMBOSS_TEXT_ID", out id))
                        continue;
                    // The stored id is looked up in the active document. The brep is skipped
                    // unless that object is an EmbossedBrepObject with a non-null Component.
                    var rhTextObject = RhinoDoc.ActiveDoc.Objects.Find(id);
                    if (rhTextObject as EmbossedBrepObject == null)
                        continue;

                    var rhEmbossText = (EmbossedBrepObject)rhTextObject;
                    var text = rhEmbossText.Component;
                    if (text == null)
                        continue;
                    // The merged brep's geometry is copied into a new EmbossedBrepObject that
                    // shares the found object's Component. The plain brep is then deleted with the
                    // quiet flag set.
                    var brep = brepObject.DuplicateBrepGeometry();
                    EmbossedBrepObject rhNewTextObject = new EmbossedBrepObject(text, brep);
                    RhinoDoc.ActiveDoc.Objects.AddRhinoObject(rhNewTextObject);

                    RhinoDoc.ActiveDoc.Objects.Delete(brepObject, true);
                }
            }
            else
            {
                ClearOperations();
            }
        }

        private void OnDocumentChanged(object sender, DocumentEventArgs e)
        {
            ClearOperations();
        }

        private void OnObjectReplaced(object sender, RhinoReplaceObjectEventArgs e)
        {
            replacedObjectIds.Add(e.ObjectId);
            isUpdating = true;
        }

        /// <summary>
        /// Switches the back colour between LightYellow and Transparent. A button that starts with
        /// any other colour turns LightYellow first. The button is always left Transparent when the
        /// loop ends.
        /// </summary>
        private void FlashButtonWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            System.Windows.Forms.Button button = e.Argument as System.Windows.Forms.Button;
            if (worker == null || button == null)
                return;
            // Cancellation is checked only between sleeps, so a stop request can take up to 500 ms
            // to take effect.
            while (!worker.CancellationPending)
            {
                SetButtonColor(button, button.BackColor == Color.LightYellow ? Color.Transparent : Color.LightYellow);
                Thread.Sleep(500);
            }
            SetButtonColor(button, Color.Transparent);
        }

        /// <summary>
        /// Flips the checked state each cycle and leaves the button unchecked once cancelled.
        /// </summary>
        private void ToggleButtonWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            ButtonX button = e.Argument as ButtonX;
            if (worker == null || button == null)
                return;
            while (!worker.CancellationPending)
            {
                SetButtonChecked(button, !button.Checked);
                Thread.Sleep(500);
            }
            SetButtonChecked(button, false);
        }

        /// <summary>
        /// The worker is passed by ref so that a lazily created worker is stored back into the
        /// caller's field. The IsBusy check skips a second RunWorkerAsync while the first is still
        /// running, which BackgroundWorker would reject.
        /// </summary>
        private void StartButtonToggle(ref BackgroundWorker worker, ButtonX button)
        {
            if (worker == null)
            {
                worker = new BackgroundWorker() { WorkerSupportsCancellation = true };
                worker.DoWork += ToggleButtonWorkerDoWork;
            }
            if (!worker.IsBusy)
                worker.RunWorkerAsync(button);
        }

        /// <summary>
        /// Each OperationControl gets its own flash worker, created on first use and kept in the
        /// dictionary for reuse.
        /// </summary>
        private void StartCurveFlash(OperationControl operationControl)
        {
            if (curveFlashWorkers == null)
                curveFlashWorkers = new Dictionary<OperationControl, BackgroundWorker>();

            BackgroundWorker newWorker;
            if (!curveFlashWorkers.ContainsKey(operationControl))
            {
                newWorker = new BackgroundWorker() { WorkerSupportsCancellation = true };
                newWorker.DoWork += FlashButtonWorkerDoWork;
                curveFlashWorkers.Add(operationControl, newWorker);
            }
            var worker = curveFlashWorkers[operationControl];
            if (!worker.IsBusy)
                worker.RunWorkerAsync(operationControl.buttonCurve);
        }

        /// <summary>
        /// CancelAsync only requests a stop. The worker stays in the field so a later start can
        /// reuse it.
        /// </summary>
        private void StopButtonToggle(ref BackgroundWorker worker)
        {
            if (worker != null)
                if (worker.IsBusy)
                    worker.CancelAsync();
        }

        private void StopCurveFlash(OperationControl operationControl)
        {
            if (curveFlashWorkers == null)
                return;
            if (!curveFlashWorkers.ContainsKey(operationControl))
                return;
            var worker = curveFlashWorkers[operationControl];
            if (worker != null)
                if (worker.IsBusy)
                    worker.CancelAsync();
        }

        /// <summary>
        /// When called from a worker thread, this method invokes itself on the UI thread. Invoke is
        /// synchronous, so the worker waits until the change is applied.
        /// </summary>
        private void SetButtonChecked(ButtonX button, bool value)
        {
            if (InvokeRequired)
            {
                var handler = new ButtonFlagHandler(SetButtonChecked);
                Invoke(handler, new object[] { button, value });
            }
            else
                button.Checked = value;
        }

        private void SetButtonColor(System.Windows.Forms.Button button, Color value)
        {
            if (InvokeRequired)
            {
                var handler = new ButtonColorHandler(SetButtonColor);
                Invoke(handler, new object[] { button, value });
            }
            else
                button.BackColor = value;
        }

        /// <summary>
        /// The add button keeps toggling while the operation panel is empty and stops once any
        /// control is added.
        /// </summary>
        private void UpdateVisualAssistant()
        {
            if (!Kernel.Settings.VisualAssistant)
                return;
            if (operationPanel.Controls.Count == 0)
                StartButtonToggle(ref buttonCurveWorker, addOperationButton);
            else
                StopButtonToggle(ref buttonCurveWorker);
        }

        /// <summary>
        /// Passing start as true forces the toggle even when no operation needs to be calculated.
        /// </summary>
        private void UpdateRecalculateButton(bool start = false)
        {
            if (!Kernel.Settings.VisualAssistant)
                return;
            if (operationPanel.Controls.OfType<OperationControl>().Any(x => x.Operation.NeedToBeCalculate) || start)
            {
                StartButtonToggle(ref cancelWorker, addOperationButton2);
            }
            else
            {
                StopButtonToggle(ref cancelWorker);
            }
        }

        private void UpdateCurveFlash(OperationControl operationControl)
        {
            if (!Kernel.Settings.VisualAssistant)
                return;
            if (operationControl == null)
                return;

            // A CurveOperation counts as uninitialised while its ACGT is null or empty; any other
            // operation uses CurvesID. For example, a new curve operation with an empty ACGT
            // flashes, and the flash stops once ACGT has an entry.
            bool isInitialize;
            if (operationControl.Operation as CurveOperation != null)
            {
                var curveOperation = operationControl.Operation as CurveOperation;
                isInitialize = (curveOperation.ACGT == null || !curveOperation.ACGT.Any());
            }
            else
                isInitialize = (operationControl.Operation.CurvesID == null || !operationControl.Operation.CurvesID.Any());

            if (isInitialize)
            {
                StartCurveFlash(operationControl);
            }
            else
                StopCurveFlash(operationControl);
        }
        #endregion
    }
}
