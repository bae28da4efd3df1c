/*
 * Connects the operation controls and the shared project to this control's handlers, and manages
 * the stack of operation controls in the panel: clearing, reordering and resizing them. It also
 * writes the project geometry into a hidden Rhino document object when saving. It moves
 * progress-bar and close updates onto the UI thread through a shared invokeRetryCount. Attach and
 * detach calls must be paired around the lifetime of each OperationControl and of
 * EmbossContext.Instance.Project, or handlers stay attached to old instances.
 */
using DevComponents.DotNetBar.Controls;
using EmbossOptions;
using LocalizationGlobal.Localization;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Render;
using RhinoEmboss.Kernel;
using RhinoEmboss.UI.Controls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace RhinoEmboss.Commands.Emboss
{
	public partial class RhinoEmbossMainUserControl : RhinoEmbossUserControl
	{
		/// <summary>
		/// Attaches or detaches the same set of handlers. Detaching with a freshly created delegate
		/// works because delegate equality compares target and method. Calling it twice with true
		/// adds each handler twice, so every event would then run its handler twice.
		/// </summary>
		private void SubscribeOperationEvents(OperationControl operationControl, bool subscribe)
		{
			if (subscribe)
			{
				operationControl.OnSculptSwitched += new EventHandler(ToggleMouseOperation);
				operationControl.OnDeleteClick += new EventHandler(RemoveOperation);
				operationControl.OnVisibilityChanged += new EventHandler(ToggleOperationEnabled);
				operationControl.OnMouseDraggingDown += new EventHandler(BeginReorderDrag);
				operationControl.OnMouseDraggingUp += new EventHandler(EndReorderDrag);
				operationControl.OnMouseDraggingMove += new EventHandler(UpdateDropIndicator);
				operationControl.OnLabelNumClick += new EventHandler(ActivateControlAtPosition);
				operationControl.OnShowSettings += new EventHandler(RefreshOperationList);
				operationControl.OnOperationTypeChanged += new EventHandler(RemoveInvalidCurves);
				operationControl.OnStartSelectingCurve += new EventHandler(OnDragEnded);
				operationControl.OnEndSelectingCurve += new EventHandler(HandleOperationActivated);
				operationControl.OnDuplicateClick += new EventHandler(DuplicateOperation);
				operationControl.OnSettingsChanged += new EventHandler(MarkOperationsForRecalculate);
				operationControl.OnShowGumballsShiftClick += new EventHandler(SyncGumballsVisibility);
				operationControl.OnControlMouseEnter += new EventHandler(ClearOtherHighlights);
				operationControl.OnPlaceImageRequired += new EventHandler(OnRefreshRequested);
				operationControl.OnUndoClick += new EventHandler(OnMouseOperationSelected);
				return;
			}

			// This list must mirror the attach list above; an event added there but not here keeps
			// the control referenced after removal.
			operationControl.OnSculptSwitched -= new EventHandler(ToggleMouseOperation);
			operationControl.OnDeleteClick -= new EventHandler(RemoveOperation);
			operationControl.OnVisibilityChanged -= new EventHandler(ToggleOperationEnabled);
			operationControl.OnMouseDraggingDown -= new EventHandler(BeginReorderDrag);
			operationControl.OnMouseDraggingUp -= new EventHandler(EndReorderDrag);
			operationControl.OnMouseDraggingMove -= new EventHandler(UpdateDropIndicator);
			operationControl.OnLabelNumClick -= new EventHandler(ActivateControlAtPosition);
			operationControl.OnShowSettings -= new EventHandler(RefreshOperationList);
			operationControl.OnOperationTypeChanged -= new EventHandler(RemoveInvalidCurves);
			operationControl.OnStartSelectingCurve -= new EventHandler(OnDragEnded);
			operationControl.OnEndSelectingCurve -= new EventHandler(HandleOperationActivated);
			operationControl.OnDuplicateClick -= new EventHandler(DuplicateOperation);
			operationControl.OnSettingsChanged -= new EventHandler(MarkOperationsForRecalculate);
			operationControl.OnShowGumballsShiftClick -= new EventHandler(SyncGumballsVisibility);
			operationControl.OnControlMouseEnter -= new EventHandler(ClearOtherHighlights);
			operationControl.OnPlaceImageRequired -= new EventHandler(OnRefreshRequested);
			operationControl.OnUndoClick -= new EventHandler(OnMouseOperationSelected);
		}

		/// <summary>
		/// Works as a toggle keyed on calculateButton.Checked. When unchecked, it asks for an image
		/// and, on OK, stores it and enables placement. When checked, or when the dialog is
		/// cancelled, it disables placement and marks the project as needing a save.
		/// </summary>
		private void PlaceImage()
		{
			if (EmbossContext.Instance.Project == null)
				return;

			if (!this.calculateButton.Checked)
			{
				OpenFileDialog openFileDialog = new OpenFileDialog()
				{
					Filter = Localize.sImage_files____png___bmp___jpg,
					FilterIndex = 2,
					RestoreDirectory = true
				};

				if (openFileDialog.ShowDialog() == DialogResult.OK)
				{
					// The file-backed bitmap is copied and then disposed, so the project keeps an
					// in-memory image and the file is not held open.
					Bitmap bitmap = new Bitmap(openFileDialog.FileName);
					EmbossContext.Instance.Project.PlaceImageBitmapOriginal = new Bitmap(bitmap);
					bitmap.Dispose();
					this.SetPlaceImageEnabled(true);
					return;
				}
			}

			this.SetPlaceImageEnabled(false);
			EmbossContext.Instance.Project.NeedToSave = true;
		}

		/// <summary>
		/// Does nothing while no project exists, so it must be called with true after a project is
		/// assigned and with false before that project is replaced.
		/// </summary>
		private void SubscribeProjectEvents(bool subscribe)
		{
			if (EmbossContext.Instance.Project == null)
				return;

			if (subscribe)
			{
				EmbossContext.Instance.Project.OnChange += new EventHandler(RefreshAfterChange);
				EmbossContext.Instance.Project.OnComputeFinish += new EventHandler<ProjectFinishEventArgs>(OnProjectLoaded);
				EmbossContext.Instance.Project.OnProgressChanged += new EventHandler<ProjectProgressEventArgs>(OnProjectProgressUpdated);
				EmbossContext.Instance.Project.OnTextInfoChanged += new EventHandler<ProjectInfoTextEventArgs>(OnProjectInfoTextChanged);
				EmbossContext.Instance.Project.OnMeshLowDensityGenerated += new EventHandler(InitializeIntersectionMesh);
				return;
			}

			EmbossContext.Instance.Project.OnChange -= new EventHandler(RefreshAfterChange);
			EmbossContext.Instance.Project.OnComputeFinish -= new EventHandler<ProjectFinishEventArgs>(OnProjectLoaded);
			EmbossContext.Instance.Project.OnProgressChanged -= new EventHandler<ProjectProgressEventArgs>(OnProjectProgressUpdated);
			EmbossContext.Instance.Project.OnTextInfoChanged -= new EventHandler<ProjectInfoTextEventArgs>(OnProjectInfoTextChanged);
			EmbossContext.Instance.Project.OnMeshLowDensityGenerated -= new EventHandler(InitializeIntersectionMesh);
		}

		/// <summary>
		/// Children that are not OperationControl are skipped.
		/// </summary>
		private void RefreshOperationControls()
		{
			foreach (var item in this.operationPanel.Controls)
			{
				OperationControl controlOperation = item as OperationControl;
				if (controlOperation != null)
					controlOperation.RefreshControl();
			}
		}

		/// <summary>
		/// Resetting embossObjectId makes the next SaveProject add a new document mesh instead of
		/// reusing the old one. This method expects Project and its HeightsDataForShader to be
		/// non-null.
		/// </summary>
		private void ClearOperations()
		{
			this.embossObjectId = Guid.Empty;
			this.isUpdating = false;

			// The list is copied first because disposing a child control removes it from
			// operationPanel.Controls, which would change the collection during enumeration.
			foreach (OperationControl control in this.operationPanel.Controls.OfType<OperationControl>().ToList())
			{
				control.DisablePipeline();
				control.SetGumballsVisible(false);
				control.Dispose();
			}

			this.operationPanel.Controls.Clear();
			EmbossContext.Instance.Project.Operations.Clear();
			// Replaces the heights with an all-zero array of the same length and flags the shader
			// for an update, so the cleared relief is redrawn flat.
			EmbossContext.Instance.Project.HeightsDataForShader = new float[EmbossContext.Instance.Project.HeightsDataForShader.Length];
			EmbossContext.Instance.Project.UpdateShader = true;
			this.RefreshOperationControls();
		}

		/// <summary>
		/// destinationIndex is an insertion slot counted before removal, so moving downward
		/// subtracts one. Example: with A,B,C,D, moving 1 to 3 gives 2; after removal A,C,D is
		/// rebuilt as A,C,B,D. Moving 1 to 4 gives 3, which equals count-1, so B is appended at the
		/// end.
		/// </summary>
		private void MoveOperation(int sourceIndex, int destinationIndex)
		{
			if (sourceIndex < destinationIndex)
				destinationIndex--;

			if (this.operationPanel == null || this.operationPanel.Controls == null || this.operationPanel.Controls.Count == 0)
				return;

			int count = this.operationPanel.Controls.Count;
			// The cast assumes every child of the panel is an OperationControl.
			OperationControl movedControl = (OperationControl)this.operationPanel.Controls[sourceIndex];
			this.operationPanel.Controls.Remove(movedControl);

			List<OperationControl> orderedControls = new List<OperationControl>();
			// Walks the remaining count-1 controls and inserts the moved control before the one at
			// destinationIndex.
			for (int index = 0; index < count - 1; index++)
			{
				if (index == destinationIndex)
					orderedControls.Add(movedControl);

				orderedControls.Add((OperationControl)this.operationPanel.Controls[index]);
			}

			// A destination past the last remaining control is handled here, because the loop
			// above never reaches that index.
			if (count - 1 == destinationIndex)
				orderedControls.Add(movedControl);

			this.operationPanel.Controls.Clear();

			for (int position = 0; position < orderedControls.Count; position++)
			{
				OperationControl control = orderedControls[position];
				// Stacks the controls with a 2-pixel gap using the moved control's height, so all
				// controls are taken to share one height. Example: height 50 gives Y = 2, 54, 106.
				control.Location = new System.Drawing.Point(0, 2 + position * (movedControl.Size.Height + 2));
				this.operationPanel.Controls.Add(control);
				control.Operation.Position = position;
				// Labels and Position are both zero-based, matching the order in the panel.
				control.labelNumOperation.Text = position.ToString();
			}

			// Positions are reassigned by vertical placement, so Operation.Position follows what
			// the user sees.
			List<OperationControl> sortedControls = this.operationPanel.Controls.OfType<OperationControl>().ToList().OrderBy(x => x.Location.Y).ToList();

			int newPosition = 0;
			foreach (OperationControl control in sortedControls)
			{
				control.Operation.Position = newPosition;
				newPosition++;
			}

			this.operationPanel.Refresh();
		}

		/// <summary>
		/// Tooltips come from localized strings, and the text does not follow the field names. For
		/// example, calculateButton shows Place Image, which matches its use in PlaceImage.
		/// </summary>
		private void ApplyTooltips()
		{
			this.addOperationButton.Tooltip = Localize.sAdd_a_new_operation;
			this.addOperationButton2.Tooltip = Localize.sRefresh;
			this.moveDownButton.Tooltip = Localize.sShow_or_Hide_Relief;
			this.cancelButton.Tooltip = Localize.sProject_Settings;
			this.calculateButton.Tooltip = Localize.sPlace_Image;
			this.exportButton.Tooltip = Localize.sSave_heightfield_image;
			this.SetTopic(Localize.sEmboss);
		}

		/// <summary>
		/// The flag is set on the calling thread first. From a background thread, the method
		/// re-runs itself on the UI thread to change the icon. Redraw then runs after both the
		/// inner and the outer call.
		/// </summary>
		public void EnableMeshVisualization()
		{
			this.meshVisualizationEnabled = true;

			if (this.moveDownButton.InvokeRequired)
			{
				var handler = new EnableMeshVisualizationHandler(EnableMeshVisualization);
				this.Invoke(handler, new object[] { });
			}
			else
			{
				this.moveDownButton.Image = IconResources.ReliefVisibleOn;
			}
			RhinoDoc.ActiveDoc.Views.Redraw();
		}

		/// <summary>
		/// Both getters read the progress bar directly, without switching to the UI thread.
		/// </summary>
		public int GetProgressBarMaxValue()
		{
			return this.progressBar.Maximum;
		}

		public int GetProgressBarValue()
		{
			return this.progressBar.Value;
		}

		/// <summary>
		/// Starts from a flat X-by-Y rectangle at z = 0, moved by Project.Translation. If the
		/// stored document object still exists and holds a mesh, a copy of that mesh is used
		/// instead. Otherwise a sphere-mapped copy of the rectangle is added to the document and
		/// its id kept. Any exception becomes the failure text plus the exception message.
		/// </summary>
		public string SaveProject()
		{
			try
			{
				Rhino.Geometry.Mesh mesh = new Rhino.Geometry.Mesh();
				int p1 = mesh.Vertices.Add(new Rhino.Geometry.Point3d(0, 0, 0));
				int p2 = mesh.Vertices.Add(new Rhino.Geometry.Point3d(EmbossContext.Instance.Project.X, 0, 0));
				mesh.Vertices.Add(new Rhino.Geometry.Point3d(EmbossContext.Instance.Project.X, EmbossContext.Instance.Project.Y, 0));
				int p4 = mesh.Vertices.Add(new Rhino.Geometry.Point3d(0, EmbossContext.Instance.Project.Y, 0));
				// Corners are (0,0), (X,0), (X,Y) and (0,Y). Count-1 is the third vertex, whose
				// index was not kept.
				mesh.Faces.AddFace(p1, p2, mesh.Vertices.Count - 1, p4);
				mesh.Translate(EmbossContext.Instance.Project.Translation);

				if (this.embossObjectId != Guid.Empty && Rhino.RhinoDoc.ActiveDoc.Objects.Find(this.embossObjectId) != null)
				{
					RhinoObject rhinoMesh = Rhino.RhinoDoc.ActiveDoc.Objects.Find(this.embossObjectId);

					if (rhinoMesh != null && rhinoMesh.Geometry != null)
					{
						Rhino.Geometry.Mesh importedMesh = rhinoMesh.Geometry as Rhino.Geometry.Mesh;

						if (importedMesh != null)
							mesh = importedMesh.DuplicateMesh();
					}
				}
				else
				{
					var newMesh = mesh.DuplicateMesh();
					if(newMesh != null)
					{
						var bbox = newMesh.GetBoundingBox(false);
						// The mapping sphere is centred on the bounding box, with half its
						// diagonal as radius. Example: X=100, Y=50 gives a diagonal of about 111.8
						// and a radius of about 55.9, which encloses every corner.
						TextureMapping textureMapping = Rhino.Render.TextureMapping.CreateSphereMapping(new Sphere(bbox.Center, bbox.Diagonal.Length / 2));
						newMesh.TextureCoordinates.SetTextureCoordinates(textureMapping);
						this.embossObjectId = Rhino.RhinoDoc.ActiveDoc.Objects.AddMesh(newMesh);
					}
				}

				// The rectangle or copied mesh becomes Project.Geometry only when the project has
				// none yet; existing geometry is never overwritten here.
				if (EmbossContext.Instance.Project.Geometry == null)
				{
					EmbossContext.Instance.Project.Geometry = mesh.DuplicateMesh();
				}

				if (SaveInfoToRhinoObj(EmbossContext.Instance.Project.Geometry, this.EditingCoreCavityMesh))
				{
					// The object is shown for the Replace and hidden again afterwards, so it
					// always ends hidden in the document.
					Rhino.RhinoDoc.ActiveDoc.Objects.Show(this.embossObjectId, true);

					// Only mesh or brep geometry is written back; any other type leaves the
					// document object unchanged, yet the save is still reported as successful.
					if (EmbossContext.Instance.Project.Geometry.ObjectType == Rhino.DocObjects.ObjectType.Mesh)
					{
						Rhino.Geometry.Mesh geometry = EmbossContext.Instance.Project.Geometry as Rhino.Geometry.Mesh;
						if (geometry != null)
						{
							Rhino.RhinoDoc.ActiveDoc.Objects.Replace(this.embossObjectId, geometry);
						}
					}
					else if (EmbossContext.Instance.Project.Geometry.ObjectType == Rhino.DocObjects.ObjectType.Brep)
					{
						Rhino.Geometry.Brep geometry = EmbossContext.Instance.Project.Geometry as Rhino.Geometry.Brep;
						if (geometry != null)
						{
							Rhino.RhinoDoc.ActiveDoc.Objects.Replace(this.embossObjectId, geometry);
						}
					}

					Rhino.RhinoDoc.ActiveDoc.Objects.Hide(this.embossObjectId, true);

					EmbossContext.Instance.Project.NeedToSave = false;
					return Localize.sSaved_Succesfully;
				}
				else
					return Localize.sProject_is_NOT_Saved;
			}
			catch (Exception ex)
			{
				return Localize.sProject_is_NOT_Saved + " " + ex.Message;
			}
		}

		/// <summary>
		/// The cross-thread setters here share one retry pattern. Off the UI thread, each call
		/// raises invokeRetryCount and gives up silently once it exceeds maxInvokeRetries,
		/// resetting it to 0. On the UI thread, the counter is reset to 0 before the work runs.
		/// </summary>
		public void SetCloseDialog(bool value)
		{
			if (this.InvokeRequired)
			{
				this.invokeRetryCount += 1;
				if (this.invokeRetryCount > this.maxInvokeRetries)
				{
					this.invokeRetryCount = 0;
					return;
				}

				var handler = new BoolValueHandler(SetCloseDialog);
				this.Invoke(handler, new object[] { value });
				return;
			}
			this.invokeRetryCount = 0;
			this.KillControl(value);
		}

		/// <summary>
		/// A null argument leaves that property unchanged. The current value is applied before the
		/// maximum.
		/// </summary>
		public void SetProgress(int? max, int? current)
		{
			if (current != null)
				SetProgressCurrentValue((int)current);

			if (max != null)
				SetProgressMaxValue((int)max);
		}

		public void SetProgressCurrentValue(int value)
		{
			if (this.progressBar.InvokeRequired)
			{
				this.invokeRetryCount += 1;
				if (this.invokeRetryCount > this.maxInvokeRetries)
				{
					this.invokeRetryCount = 0;
					return;
				}

				var handler = new IntValueHandler(SetProgressCurrentValue);
				this.Invoke(handler, new object[] { value });
				return;
			}
			this.invokeRetryCount = 0;
			this.progressBar.Value = value;
		}

		public void SetProgressMaxValue(int value)
		{
			if (this.progressBar.InvokeRequired)
			{
				this.invokeRetryCount += 1;
				if (this.invokeRetryCount > this.maxInvokeRetries)
				{
					this.invokeRetryCount = 0;
					return;
				}

				var handler = new IntValueHandler(SetProgressMaxValue);
				this.Invoke(handler, new object[] { value });
				return;
			}
			// This branch sets Maximum without resetting invokeRetryCount.
			this.progressBar.Maximum = value;
		}

		public void SetProgressTextValue(string value)
		{
			if (this.progressBar.InvokeRequired)
			{
				this.invokeRetryCount += 1;
				if (this.invokeRetryCount > this.maxInvokeRetries)
				{
					this.invokeRetryCount = 0;
					return;
				}

				var handler = new StringValueHandler(SetProgressTextValue);
				this.Invoke(handler, new object[] { value });
				return;
			}
			this.invokeRetryCount = 0;
			this.progressBar.Text = value;
		}

		public void SetProgressVisibleValue(bool value)
		{
			if (this.progressBar.InvokeRequired)
			{
				this.invokeRetryCount += 1;
				if (this.invokeRetryCount > this.maxInvokeRetries)
				{
					this.invokeRetryCount = 0;
					return;
				}

				var handler = new BoolValueHandler(SetProgressVisibleValue);
				this.Invoke(handler, new object[] { value });
				return;
			}
			this.invokeRetryCount = 0;
			this.progressBar.Visible = value;
		}

		/// <summary>
		/// Fits each operation control to the panel width minus 4, and minus 18 more when the
		/// vertical scrollbar shows. Example: a width of 300 gives 296, or 278 with the scrollbar.
		/// X is pinned to 0, while Y and height are kept.
		/// </summary>
		public override void OnResize()
		{
			if (this.operationPanel == null)
				return;

			int width = this.operationPanel.Width - 4;
			if (this.operationPanel.VerticalScroll.Visible)
				width -= 18;

			foreach (var item in this.operationPanel.Controls)
			{
				OperationControl controlOperation = item as OperationControl;
				if (controlOperation != null)
				{
					controlOperation.Location = new System.Drawing.Point(0, controlOperation.Location.Y);
					controlOperation.Size = new Size(width, controlOperation.Size.Height);
				}
			}
		}

		/// <summary>
		/// Adds the project's bounding box to the display pipeline's scene box, so view clipping
		/// and zoom extents include the relief drawn for the project.
		/// </summary>
		private void OnCalculateBoundingBox(Object sender, CalculateBoundingBoxEventArgs e)
		{
			if (EmbossContext.Instance.Project == null)
				return;

			e.IncludeBoundingBox(EmbossContext.Instance.Project.BoundingBox);
		}
	}
}
