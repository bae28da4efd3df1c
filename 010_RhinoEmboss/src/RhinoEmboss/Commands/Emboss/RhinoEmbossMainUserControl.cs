/*
 * Runs one emboss editing session in a Rhino panel. Each constructor creates or loads the
 * EmbossProject held by the shared EmbossContext singleton. Each project operation appears as an
 * OperationControl row stacked inside operationPanel. Button handlers add, remove, preview,
 * cancel, export or pass the project on to the output mesh dialog. OnShown creates the shader and
 * hooks the DisplayPipeline and project events. KillControl calls ClearOperationControls, which
 * unhooks them again, disposes the rows and disposes the project. Calls are expected in this
 * order: constructor, OnShown, then user clicks, then KillControl.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using EmbossOptions;
using Localization = LocalizationGlobal.Localization;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using RhinoEmboss.Kernel;
using RhinoEmboss.Kernel.OpenGL;
using RhinoEmboss.Kernel.Operations;
using RhinoEmboss.UI.Controls;
using Brep = Rhino.Geometry.Brep;
using Mesh = Rhino.Geometry.Mesh;
using RhinoEmboss.Commands.Emboss.OutputMesh;
using Control = System.Windows.Forms.Control;

namespace RhinoEmboss.Commands.Emboss
{
    /// <summary>
    /// Main user control of the emboss process
    /// </summary>
    public partial class RhinoEmbossMainUserControl : RhinoEmbossUserControl
    {
        private const int PreviewLayerCount = 2;

        /// <summary>
        /// Performs OpenGL visualization 
        /// </summary>
        protected RhinoEmbossShader Shader;

        /// <summary>
        /// Operations list
        /// </summary>
        private readonly List<OperationControl> operationControls;

        /// <summary>
        /// Size of the panel with each operation
        /// </summary>
        private readonly Size controlSize;

        /// <summary>
        /// Ids of the deleted objects
        /// </summary>
        private readonly List<Guid> deletedObjectIds;

        /// <summary>
        /// Ids of the replaced objects
        /// </summary>
        private readonly List<Guid> replacedObjectIds;

        /// <summary>
        /// Preview items
        /// </summary>
        private readonly List<EmbossState> previewItems;

        /// <summary>
        /// Pending argument
        /// </summary>
        private object pendingArgument;

        /// <summary>
        /// Outline curves
        /// </summary>
        private List<PolylineCurve> outlineCurves;

        /// <summary>
        /// View state
        /// </summary>
        private ViewState viewState;

        /// <summary>
        /// BackgroundWorker of the curve button
        /// </summary>
        private BackgroundWorker buttonCurveWorker;

        /// <summary>
        /// BackgroundWorker used for cancelling
        /// </summary>
        private BackgroundWorker cancelWorker;

        /// <summary>
        /// Number of invoke retries done
        /// </summary>
        private int invokeRetryCount;

        /// <summary>
        /// Maximum number of invoke retries
        /// </summary>
        private int maxInvokeRetries;

        /// <summary>
        /// True while refreshing
        /// </summary>
        private bool isRefreshing;

        /// <summary>
        /// Background workers that flash the curves of each operation control
        /// </summary>
        private Dictionary<OperationControl, BackgroundWorker> curveFlashWorkers;

        /// <summary>
        /// GUID of the cavity mesh
        /// </summary>
        private Guid cavityMeshId;
        
        /// <summary>
        /// GUID of the emboss object
        /// </summary>
        private Guid embossObjectId;

        /// <summary>
        /// Gumball indices
        /// </summary>
        private List<int> gumballIndices;

        /// <summary>
        /// True if the shader has been initialized
        /// </summary>
        private bool shaderInitialized;

        /// <summary>
        /// True while updating
        /// </summary>
        private bool isUpdating;

        /// <summary>
        /// True if drawing is enabled
        /// </summary>
        private bool drawingEnabled;

        /// <summary>
        /// True if the relief mesh is visualized
        /// </summary>
        private bool meshVisualizationEnabled;

        /// <summary>
        /// True if there are pending changes
        /// </summary>
        private bool hasPendingChanges;

        /// <summary>
        /// Project settings dialog
        /// </summary>
        private ProjectSettingsDlg projectSettingsDialog;

        /// <summary>
        /// Child controls used by the handlers below; operationPanel holds the OperationControl
        /// rows that RemoveOperation and ClearOperationControls walk through.
        /// </summary>
        private IContainer components;
        /// <summary>
        /// moveDownButton is the button whose image OnReliefToggleClick swaps between the
        /// relief-visible on and off icons.
        /// </summary>
        private DevComponents.DotNetBar.ButtonX moveDownButton;
        private DevComponents.DotNetBar.ButtonX cancelButton2;
        private DevComponents.DotNetBar.ButtonX addOperationButton;
        private System.Windows.Forms.Panel operationPanel;
        private DevComponents.DotNetBar.ButtonX addOperationButton2;
        private DevComponents.DotNetBar.ButtonX addProfileOperationButton;
        private DevComponents.DotNetBar.ButtonX loadButton;
        private DevComponents.DotNetBar.ButtonX clearButton;
        private DevComponents.DotNetBar.Controls.ProgressBarX progressBar;
        private ColorDialog colorDialog;
        private DevComponents.DotNetBar.ButtonX calculateButton;
        private DevComponents.DotNetBar.ButtonX cancelButton;
        private System.Windows.Forms.Panel topPanel;
        private System.Windows.Forms.Panel bottomPanel;
        private DevComponents.DotNetBar.ButtonX exportButton;

        /// <summary>
        /// The three indices start at -1, which lies outside the valid positions 0 to Count - 1
        /// that RemoveOperation relies on.
        /// </summary>
        private readonly List<int> operationOffsets = new List<int>();
        private int lastOperationPosition = -1;
        private int hoveredOperationIndex = -1;
        private int draggedOperationIndex = -1;
        
        /// <summary>
        /// Class constructor
        /// </summary>
        public RhinoEmbossMainUserControl(RhinoObject rhinoObject = null)
        {
            // The child controls are set up before any field or panel is touched.
            InitializeComponents();
            
            // Init the list of the operations
            operationControls = new List<OperationControl>();

            // Init Guid's lists
            replacedObjectIds = new List<Guid>();
            deletedObjectIds = new List<Guid>();

            // Shader not initialized yet
            shaderInitialized = false;

            // Mesh visualization on
            meshVisualizationEnabled = true;

            // Size of the panel with each operation
            controlSize = new Size(220, 50);

            // With an object supplied, the session resumes a stored project instead of starting a
            // new one.
            if (rhinoObject != null)
            {
                // If loading fails, the user is warned but the control still opens, and
                // embossObjectId stays Guid.Empty. KillControl therefore has nothing to show again
                // later.
                if (!LoadProjectFromObject(rhinoObject))
                {
                    MessageBox.Show(
                        Localization.Localize.sA_problem_occurred_while_loading_the_rhinoemboss_object__some_operations_could_fail,
                        Localization.Localize.sEmboss);
                }
                else
                {
                    // The id is kept so that KillControl(false) can make this object visible again
                    // when the session ends.
                    embossObjectId = rhinoObject.Id;

                    // Hide object			
                    RhinoDoc.ActiveDoc.Objects.Hide(embossObjectId, true);
                    // The cavity id is looked up before hiding, because it may not match any
                    // object in the active document.
                    if (RhinoDoc.ActiveDoc.Objects.Find(cavityMeshId) != null)
                    {
                        RhinoDoc.ActiveDoc.Objects.Hide(cavityMeshId, true);
                    }
                }
            }

            // Preview state is prepared and drawing is switched on in both constructors.
            previewItems = new List<EmbossState>();
            drawingEnabled = true;
            PerformAutoScale();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="bitmapX"></param>
        /// <param name="bitmapY"></param>
        /// <param name="capType"></param>
        /// <param name="deleteBase"></param>
        /// <param name="showBoundingBox"></param>
        public RhinoEmbossMainUserControl(double x, double y, int bitmapX, int bitmapY, ProjectCapType capType, bool deleteBase, bool showBoundingBox)
        {
            InitializeComponents();

            // Init the list of the operations
            operationControls = new List<OperationControl>();

            // Init Guid's lists
            replacedObjectIds = new List<Guid>();
            deletedObjectIds = new List<Guid>();

            // Mesh visualization on
            meshVisualizationEnabled = true;

            // Size of the panel with each operation
            controlSize = new Size(220, 50);

            // The new project replaces whatever the singleton held. The bitmap sizes are passed
            // one larger, so bitmapX 512 and bitmapY 256 become 513 by 257. shaderInitialized is
            // not assigned here and keeps its default of false.
            EmbossContext.Instance.Project = new EmbossProject(x, y, bitmapX + 1, bitmapY + 1, capType) { DeleteBase = deleteBase, ShowBoundingBox = showBoundingBox };
            RhinoDoc.ActiveDoc.Views.Redraw();
            previewItems = new List<EmbossState>();
            drawingEnabled = true;
        }

        /// <summary>
        /// GUID of the mesh being edited
        /// </summary>
        public Guid EditingCoreCavityMesh
        {
            // Lets callers read or set the cavity mesh id that the constructor hides and that
            // OnOutputMeshClick passes to the output dialog.
            get { return cavityMeshId; }
            set { cavityMeshId = value; }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="add"></param>
        public override void KillControl(bool add)
        {
            // The emboss object is shown again only when add is false and the object still exists
            // in the document. With add true it stays hidden.
            if (!add)
            {
                // Show object
                if (embossObjectId != Guid.Empty)
                {
                    if (RhinoDoc.ActiveDoc.Objects.Find(embossObjectId) != null)
                    {
                        RhinoDoc.ActiveDoc.Objects.Show(embossObjectId, true);
                    }
                }
            }
            // Runs in both cases. It disposes the rows and the project and unhooks the display
            // handlers, so the redraw below no longer paints the preview.
            ClearOperationControls();
            drawingEnabled = false;
            RhinoDoc.ActiveDoc.Views.Redraw();
            base.KillControl(add);
        }

        /// <summary>
        /// Add Operation button clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAddProfileOperationClick(object sender, EventArgs e)
        {
            HideAllSettings();
            // Get selected curves
            EmbossOperation newOperation = new EmbossOperationByProfile();
            // The two false arguments leave lights and grips out of the selection.
            IEnumerable<RhinoObject> rhinoObjects = RhinoDoc.ActiveDoc.Objects.GetSelectedObjects(false, false);
            // Records whether any curve was selected, because sorting and gumballs only apply to
            // curve input.
            bool curves = false;

            // Curves always go into CurvesID. Any Brep, mesh, extrusion or surface turns the
            // operation into a CurveOperation and goes into MeshesID. For example, a selection of
            // curve A, mesh M and curve B ends as a CurveOperation with CurvesID {A, B} and
            // MeshesID {M}.
            foreach (RhinoObject rhinoObject in rhinoObjects)
            {
                GeometryBase geometry = rhinoObject.Geometry;

                if (geometry is Curve)
                {
                    newOperation.CurvesID.Add(rhinoObject.Id);
                    curves = true;
                }
                else if (geometry is Brep || geometry is Mesh || geometry is Extrusion || geometry is Surface)
                {
                    // The switch happens once. The curve ids collected so far are copied into the
                    // new CurveOperation, and later curves are added to that new instance.
                    if (!(newOperation is CurveOperation))
                        newOperation = new CurveOperation { CurvesID = new List<Guid>(newOperation.CurvesID) };

                    (newOperation as CurveOperation).MeshesID.Add(rhinoObject.Id);
                }
            }
            // The operation is registered with the project before its row is created.
            EmbossContext.Instance.Project.AddOperation(newOperation);
            AddOperationControl(newOperation);
                    
            // Curves are sorted, and the gumballs are shown only on the row that holds this new
            // operation.
            if (curves)
            {
                newOperation.SortCurves();

                foreach (Control control in operationPanel.Controls)
                {
                    if (control is OperationControl)
                    {
                        OperationControl operationControl = control as OperationControl;
                        if (operationControl.Operation == newOperation)
                        {
                            operationControl.SetGumballsVisible(true);
                        }
                    }
                }
            }
            // The panel is laid out again so that the new row fits, and the visual assistant is
            // updated.
            OnResize();
            UpdateVisualAssistant();
        }

        /// <summary>
        /// Quit button clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnQuitClick(object sender, EventArgs e)
        {
            // Quitting calls KillControl(false), which also shows the hidden emboss object again.
            if (MessageBox.Show(Localization.Localize.sAreYouSureToQuit, Localization.Localize.sEmboss, MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                KillControl(false);
            }
        }

        /// <summary>
        /// Calculate button clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCalculateClick(object sender, EventArgs e)
        {
            PreviewPlaceImage();
        }

        /// <summary>
        /// Help button clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnHelpClick(object sender, EventArgs e)
        {
            HelpLauncher.OpenHelp("RhinoEmboss_SaveProject");
        }
    
        /// <summary>
        /// Save heightmap into disk
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSaveImageClick(object sender, EventArgs e)
        {
            // FilterIndex counts from one, so 2 preselects the Tiff entry.
            SaveFileDialog imageSaveDialog = new SaveFileDialog
            {
                Title = Localization.Localize.sSave_heightfield_image,
                Filter = @"PNG Files (*.png) | *.png | Tiff Files (*.tif) | *.tif",
                FilterIndex = 2,
                RestoreDirectory = true
            };
            // A cancelled dialog returns before any check, so the height data is only tested once
            // a file name has been chosen.
            if (imageSaveDialog.ShowDialog(RhinoApp.MainApplicationWindow) != DialogResult.OK)
            {
                return;
            }

            // The grayscale image is written only when height data exists. Otherwise the user is
            // asked to refresh.
            if (EmbossContext.Instance.Project.HeightsDataForShader == null)
            {
                MessageBox.Show(Localization.Localize.sPleaseClickRefreshButton, Localization.Localize.sEmboss);
                return;
            }
            // Writes the grayscale heightmap to the chosen file name.
            EmbossContext.Instance.Project.GetBitmapGrayScale(imageSaveDialog.FileName, null, null);
        }
        
        /// <summary>
        /// Go to the OutputMesh View
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnOutputMeshClick(object sender, EventArgs e)
        {
            // Three checks run in order. If heights exist but the project has no operations, the
            // user is asked to add one. If there is no project or no height data, a refresh is
            // asked for. If any operation is still flagged for calculation, a refresh is also
            // asked for.
            if (EmbossContext.Instance.Project.HeightsDataForShader != null)
            {
                if (!EmbossContext.Instance.Project.Operations.Any())
                {
                    MessageBox.Show(Localization.Localize.sPleaseAddAtLeastOneOperationToTheProject, Localization.Localize.sEmboss);
                    return;
                }
            }
            if (EmbossContext.Instance.Project == null || (EmbossContext.Instance.Project.HeightsDataForShader == null))
            {
                MessageBox.Show(Localization.Localize.sPleaseClickRefreshButton, Localization.Localize.sEmboss);
                return;
            }
            foreach (EmbossOperation op in EmbossContext.Instance.Project.Operations)
            {
                if (op.NeedToBeCalculate)
                {
                    MessageBox.Show(Localization.Localize.sPleaseClickRefreshButton, Localization.Localize.sEmboss);
                    return;
                }
            }

            // The output dialog is opened modeless with both object ids. This control is then
            // closed with add false, which shows the emboss object again.
            OutputMeshDlg outputMeshDialog = new OutputMeshDlg(embossObjectId, cavityMeshId);
            outputMeshDialog.Show(RhinoApp.MainWindow());
            KillControl(false);
        }

        /// <summary>
        /// Clicked to open the Heightmap settings
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnProjectSettingsClick(object sender, EventArgs e)
        {
            HideAllSettings();
            // Only one settings dialog exists at a time. A new one is created when none exists or
            // the previous one has been disposed.
            if (projectSettingsDialog == null || projectSettingsDialog.IsDisposed)
            {
                projectSettingsDialog = new ProjectSettingsDlg(true);
                // The relief preview is turned off while the dialog is open, and the redraw
                // applies that at once.
                meshVisualizationEnabled = false;

                RhinoDoc.ActiveDoc.Views.Redraw();
                projectSettingsDialog.Show(RhinoApp.MainApplicationWindow);
                // The closed handler is attached after Show, once per newly created dialog.
                projectSettingsDialog.FormClosed += OnEmbossFormClosed;
            }
        }

        /// <summary>
        /// Refresh button clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnRefreshClick(object sender, EventArgs e)
        {
            HideAllSettings();

            // Every operation is flagged so that Preview recomputes the whole stack, not only the
            // changed operations.
            foreach (EmbossOperation embossOperation in EmbossContext.Instance.Project.Operations)
            {
                embossOperation.NeedToBeCalculate = true;
            }

            EmbossContext.Instance.Project.Preview();
        }

        /// <summary>
        /// Cancel Button clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCancelClick(object sender, EventArgs e)
        {
            // A running computation is stopped through CancelThread. Otherwise only the
            // CanceledByUser flag is set on the project.
            if (EmbossContext.Instance.Project.IsComputing)
            {
                EmbossContext.Instance.Project.CancelThread();
            }
            else
            {
                EmbossContext.Instance.Project.CanceledByUser = true;
            }
            // Show the gumballs again
            SetAllGumballsVisible(true);
            SetControlsEnabled(true, true, true);

            SetProgressCurrentValue(0);
            SetProgressTextValue(string.Empty);
            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        /// <summary>
        /// Button Relief visible clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnReliefToggleClick(object sender, EventArgs e)
        {
            // Turning the relief on also turns drawing back on if it was off. Turning it off
            // leaves drawingEnabled as it is.
            meshVisualizationEnabled = !meshVisualizationEnabled;
            if (meshVisualizationEnabled && !drawingEnabled)
            {
                drawingEnabled = true;
            }
            moveDownButton.Image = meshVisualizationEnabled ? IconResources.ReliefVisibleOn : IconResources.ReliefVisibleOff;
            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        /// <summary>
        /// Clear button has been clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClearClick(object sender, EventArgs e)
        {
            PlaceImage();
        }

        /// <summary>
        /// Dispose all the data 
        /// </summary>
        private void ClearOperationControls()
        {
            // Each row's event handlers are removed before the row is disposed. Invoke moves the
            // disposal onto the UI thread when this runs from another thread.
            foreach (OperationControl control in operationControls)
            {
                SubscribeOperationEvents(control, false);
                try
                {
                    if (control.InvokeRequired)
                    {
                        Invoke((MethodInvoker)delegate { control.Dispose(); });
                    }
                    else
                    {
                        control.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    // Errors are shown rather than rethrown, so the loop goes on to dispose the
                    // remaining rows.
                    MessageBox.Show(String.Format(Localization.Localize.sThere_is_a_problem_in_RhinoEmboss_0, ex.ToString()),
                    Localization.Localize.sEmboss, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            try
            {
                if (operationPanel.InvokeRequired)
                {
                    Invoke((MethodInvoker)delegate { operationPanel.Controls.Clear(); });
                }
                else
                {
                    operationPanel.Controls.Clear();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(String.Format(Localization.Localize.sThere_is_a_problem_in_RhinoEmboss_0, ex.ToString()),
                Localization.Localize.sEmboss, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            // The project events are unhooked before the project is disposed, and the project is
            // disposed only after its rows.
            SubscribeProjectEvents(false);
            if (EmbossContext.Instance.Project != null)
            {
                EmbossContext.Instance.Project.Dispose();
            }

            // These detachments mirror the subscriptions made in OnShown.
            DisplayPipeline.CalculateBoundingBox -= OnCalculateBoundingBox;
            DisplayPipeline.CalculateBoundingBoxZoomExtents -= CalculateProjectBounds;
            DisplayPipeline.PostDrawObjects -= DrawProjectOverlay;
            EnableTheOpenGLBasedOnChecked(false);
        }

        /// <summary>
        /// Cancel calculation button has been clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCancelCalculationClick(object sender, EventArgs e)
        {
            // Unlike OnCancelClick, this always calls CancelThread and never sets CanceledByUser,
            // then resets the UI in the same way.
            EmbossContext.Instance.Project.CancelThread();
            SetAllGumballsVisible(true);
            SetControlsEnabled(true, true, true);
            SetProgressCurrentValue(0);
            SetProgressTextValue(string.Empty);
            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        /// <summary>
        /// The control has been shown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnShown(object sender, EventArgs e)
        {
            ApplyTooltips();
            operationPanel.AutoScroll = true;
            operationPanel.HorizontalScroll.Enabled = false;
            operationPanel.HorizontalScroll.Visible = false;
            // Event and pipeline hooks are attached here rather than in the constructors.
            // ClearOperationControls removes each of them.
            SubscribeProjectEvents(true);
            DisplayPipeline.CalculateBoundingBox += OnCalculateBoundingBox;
            DisplayPipeline.CalculateBoundingBoxZoomExtents += CalculateProjectBounds;
            DisplayPipeline.PostDrawObjects += DrawProjectOverlay;
            Shader = new RhinoEmbossShader();
            // The shader starts at the project's X and Y translation, with Z fixed at 0.
            Shader.SetTranslation((float)EmbossContext.Instance.Project.Translation.X, (float)EmbossContext.Instance.Project.Translation.Y, 0f);
            maxInvokeRetries = 100;
            EnableTheOpenGLBasedOnChecked(true);
            OnResize();
            RhinoDoc.ActiveDoc.Views.Redraw();
            UpdateVisualAssistant();
        }

        /// <summary>
        /// Delete Operation button has been clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RemoveOperation(object sender, EventArgs e)
        {
            // The sender is the operation itself, not its row, so a sender of any other type makes
            // this return with nothing changed.
            EmbossOperation operation = sender as EmbossOperation;
            if (EmbossContext.Instance.Project == null)
            {
                return;
            }
            if (operation == null)
            {
                return;
            }
            // Positions run from 0 to Count - 1. With 5 operations and Position 1, the 3
            // operations at positions 2, 3 and 4 must move up.
            int operationsToMove = EmbossContext.Instance.Project.Operations.Count - operation.Position - 1;
            OperationControl controlToDelete = null;
            List<OperationControl> currentControls = new List<OperationControl>();

            int position = operation.Position + 1;
            int i = 0;

            // Delete the parent objects of a stamp operation
            if (operation is EmbossOperationStamp)
            {
                List<Guid> guids =
                    new List<Guid>(
                        (operation as EmbossOperationStamp).ParentIds);

                foreach (Guid guid in guids)
                {
                    RhinoDoc.ActiveDoc.Objects.Delete(guid, true);
                }
            }


            // The row being removed is found by its position, not by reference.
            foreach (Control control in operationPanel.Controls)
            {
                OperationControl operationControl = control as OperationControl;

                if (operationControl != null)
                {
                    if (operationControl.Operation.Position == operation.Position)
                    {
                        controlToDelete = operationControl;
                    }
                }
            }

            // Panel order need not match operation order, so the panel is scanned repeatedly. Each
            // scan collects whatever rows continue the position sequence. The counter i caps the
            // scans at Count + 1.
            while (currentControls.Count < operationsToMove &&
                   i <= EmbossContext.Instance.Project.Operations.Count)
            {
                foreach (Control control in operationPanel.Controls)
                {
                    OperationControl followingControl = control as OperationControl;

                    if (followingControl != null)
                    {
                        if (followingControl.Operation.Position == position)
                        {
                            currentControls.Add(followingControl);
                            position++;
                        }
                    }
                }
                i++;
            }

            // Each following row moves up by one row height plus a 2 pixel gap. For example, a 50
            // pixel row moves up 52.
            int rowHeight = operationPanel.Controls[0].Size.Height;

            foreach (OperationControl operationControl in currentControls)
            {
                // Each moved operation gets its new position and is flagged for recalculation. Its
                // number label shows the new value in red.
                operationControl.Operation.Position -= 1;
                operationControl.Location = new System.Drawing.Point(operationControl.Location.X, operationControl.Location.Y - rowHeight - 2);
                operationControl.Operation.NeedToBeCalculate = true;
                operationControl.labelNumOperation.ForeColor = System.Drawing.Color.Red;
                operationControl.labelNumOperation.Text = operationControl.Operation.Position.ToString(CultureInfo.InvariantCulture);
            }
            if (controlToDelete != null)
            {
                operationPanel.Controls.Remove(controlToDelete);
            }
            // The operation leaves the project list only after the following rows have been
            // renumbered.
            EmbossContext.Instance.Project.Operations.Remove(operation);
            OnResize();

            EmbossContext.Instance.Project.NeedToSave = true;

            // If operations remain, the recalculate button is updated. If none remain, the visual
            // assistant is refreshed instead.
            if (EmbossContext.Instance.Project.Operations.Any())
            {
                UpdateRecalculateButton(true);
            }
            else
            {
                UpdateVisualAssistant();
            }
            // The removed row's flash worker entry is dropped, so the dictionary no longer refers
            // to the row.
            if (controlToDelete != null &&
                curveFlashWorkers != null &&
                curveFlashWorkers.ContainsKey(controlToDelete))
            {
                curveFlashWorkers.Remove(controlToDelete);
            }
            MoveOperation(0, 0);
            operationPanel.Refresh();
        }
    }
}
