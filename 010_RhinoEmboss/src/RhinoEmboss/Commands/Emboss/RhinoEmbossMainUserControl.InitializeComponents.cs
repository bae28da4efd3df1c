/*
 * Builds the main emboss panel's control tree and reacts when the project settings form closes.
 * InitializeComponents creates the toolbar buttons, the scrolling operation list, the progress bar
 * and the bottom button strip, and places them inside panelItems. It wires each control to a
 * handler of this class, so the handler in the wiring, not the field name, decides what a button
 * does. OnEmbossFormClosed runs after the settings form closes. Unless that dialog ended with OK,
 * it pushes the stored project translation back into the shader, rebuilds the image mesh and
 * refreshes the operation rows; in every case it then re-enables mesh display and redraws the
 * viewports. GeometryWorker carries one geometry object into a background work callback.
 */
#region -=Using directives =-
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects.Tables;
using Rhino.UI;
using RhinoEmboss.Commands;
using RhinoEmboss.Kernel;
using RhinoEmboss.Kernel.OpenGL;
using RhinoEmboss.Kernel.Interfaces;
using RhinoEmboss.UI.Controls;
using Rhino.Commands;
using EmbossOptions;
#endregion -=Using directives =-

namespace RhinoEmboss.Commands.Emboss
{
  public partial class RhinoEmbossMainUserControl : RhinoEmbossUserControl
  {
    #region -=Constructor=-
    #endregion -=Constructor=-

    #region -=Event handling =-
    /// <summary>
    /// The branch is chosen from projectSettingsDialog.DialogResult, not from the sender or the
    /// event arguments.
    /// </summary>
    private void OnEmbossFormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
    {
      // Any result other than OK, such as Cancel or None, enters this block and rebuilds shader
      // and mesh state from the project's stored values; an OK result skips straight to the last
      // two steps.
      if (projectSettingsDialog.DialogResult != System.Windows.Forms.DialogResult.OK)
      {
        RhinoEmbossShader shader = Shader;
        // Translation is a double-precision Rhino vector; X and Y are narrowed to float for the
        // shader and Z is forced to 0, so a translation of (12.5, -3.0, 7.0) reaches the shader as
        // (12.5f, -3.0f, 0f).
        Rhino.Geometry.Vector3d translation = EmbossContext.Instance.Project.Translation;
        float x = (float)translation.X;
        translation = EmbossContext.Instance.Project.Translation;
        shader.SetTranslation(x, (float)translation.Y, 0f);
        CreatePlaceImageMesh();

        // The global VisualAssistant setting picks between two refreshes: when on, the assistant
        // view, the recalculate button and every operation's curve flash are updated; when off,
        // both toggle workers and every operation's flashing are stopped.
        if (Kernel.Settings.VisualAssistant)
        {
          UpdateVisualAssistant();
          UpdateRecalculateButton(false);
          // operationPanel may hold children that are not OperationControl; the as-cast yields
          // null for those and the null check skips them, so only operation rows get
          // UpdateCurveFlash.
          foreach (System.Windows.Forms.Control control in operationPanel.Controls)
          {
            OperationControl operationControl = control as OperationControl;
            if (operationControl != null)
              UpdateCurveFlash(operationControl);
          }
        }
        else
        {
          // Both worker fields are passed by reference, so StopButtonToggle can assign to the
          // fields themselves, not only act on the objects they point to.
          StopButtonToggle(ref buttonCurveWorker);
          StopButtonToggle(ref cancelWorker);
          foreach (System.Windows.Forms.Control control in operationPanel.Controls)
          {
            // Same filtering as above: only OperationControl children have their flashing stopped.
            OperationControl operationControl = control as OperationControl;
            if (operationControl != null)
              StopCurveFlash(operationControl);
          }
        }
        // Runs after either branch, so the rows are refreshed once their flashing has been updated
        // or stopped.
        RefreshOperationControls();
      }
      // Set whatever the dialog result, including OK, so mesh display is on again after every
      // close; the redraw then repaints the views of whichever document is active at that moment.
      meshVisualizationEnabled = true;
      Rhino.RhinoDoc.ActiveDoc.Views.Redraw();
    }
    #endregion -=Event handling =-

    #region -=Drawing=-
    #endregion -=Drawing=-

    #region -=Methods=-
    /// <summary>
    /// Creates and lays out every child control. panelTopic, panelControl and panelItems are
    /// configured but not constructed in this method, so they must already exist when it runs.
    /// </summary>
    private void InitializeComponents()
    {
      // Only calculateButton and the three bottom-strip buttons take their images from this
      // resource manager, by keys looked up in StringTable; the other buttons use IconResources.
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RhinoEmbossMainUserControl));
      this.moveDownButton = new DevComponents.DotNetBar.ButtonX();
      this.cancelButton2 = new DevComponents.DotNetBar.ButtonX();
      this.addOperationButton = new DevComponents.DotNetBar.ButtonX();
      this.operationPanel = new System.Windows.Forms.Panel();
      this.addOperationButton2 = new DevComponents.DotNetBar.ButtonX();
      this.addProfileOperationButton = new DevComponents.DotNetBar.ButtonX();
      this.loadButton = new DevComponents.DotNetBar.ButtonX();
      this.clearButton = new DevComponents.DotNetBar.ButtonX();
      this.progressBar = new DevComponents.DotNetBar.Controls.ProgressBarX();
      this.colorDialog = new System.Windows.Forms.ColorDialog();
      this.calculateButton = new DevComponents.DotNetBar.ButtonX();
      this.cancelButton = new DevComponents.DotNetBar.ButtonX();
      this.topPanel = new System.Windows.Forms.Panel();
      this.exportButton = new DevComponents.DotNetBar.ButtonX();
      this.bottomPanel = new System.Windows.Forms.Panel();
      // Layout is suspended on each container being filled so that the many Dock, Size and
      // Location changes below do not each trigger a layout pass; the matching ResumeLayout calls
      // come at the end.
      this.panelControl.SuspendLayout();
      this.panelItems.SuspendLayout();
      this.topPanel.SuspendLayout();
      this.bottomPanel.SuspendLayout();
      this.SuspendLayout();
      //
      // panelTopic
      //
      this.panelTopic.Size = new System.Drawing.Size(1146, 19);
      // The gradient runs at 90 degrees from BackColor1 to BackColor2, a vertical blend across the
      // 19-pixel-high title strip.
      this.panelTopic.Style.Alignment = System.Drawing.StringAlignment.Center;
      this.panelTopic.Style.BackColor1.Color = System.Drawing.Color.FromArgb(227, 239, 255);
      this.panelTopic.Style.BackColor2.Color = System.Drawing.SystemColors.ActiveCaptionText;
      this.panelTopic.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
      this.panelTopic.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
      this.panelTopic.Style.ForeColor.Color = System.Drawing.Color.White;
      this.panelTopic.Style.GradientAngle = 90;
      //
      // panelControl
      //
      this.panelControl.Dock = System.Windows.Forms.DockStyle.Fill;
      this.panelControl.Size = new System.Drawing.Size(1146, 608);
      //
      // panelItems
      //
      this.panelItems.Controls.Add(this.operationPanel);
      // Docking is resolved in reverse order of adding: topPanel, added last, takes the top first,
      // then bottomPanel the bottom, progressBar the strip above it, and operationPanel (Fill)
      // whatever remains. The locations agree: topPanel spans y 5 to 43, operationPanel 43 to 536
      // (43 + 493), progressBar 536 to 555, bottomPanel 555 to 593.
      this.panelItems.Controls.Add(this.progressBar);
      this.panelItems.Controls.Add(this.bottomPanel);
      this.panelItems.Controls.Add(this.topPanel);
      this.panelItems.Dock = System.Windows.Forms.DockStyle.Fill;
      this.panelItems.Size = new System.Drawing.Size(1136, 598);
      //
      // moveDownButton
      //
      this.moveDownButton.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
      this.moveDownButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
      this.moveDownButton.ColorTable = DevComponents.DotNetBar.eButtonColor.Flat;
      this.moveDownButton.Dock = System.Windows.Forms.DockStyle.Left;
      this.moveDownButton.FocusCuesEnabled = false;
      this.moveDownButton.Image = IconResources.ReliefVisibleOn;
      this.moveDownButton.Location = new System.Drawing.Point(74, 4);
      this.moveDownButton.Name = StringTable.GetString(20250);
      this.moveDownButton.Size = new System.Drawing.Size(35, 30);
      this.moveDownButton.TabIndex = 51;
      // The click runs OnReliefToggleClick, which is what this button actually does.
      this.moveDownButton.Click += new System.EventHandler(this.OnReliefToggleClick);
      //
      // cancelButton2
      //
      this.cancelButton2.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
      this.cancelButton2.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
      this.cancelButton2.ColorTable = DevComponents.DotNetBar.eButtonColor.Flat;
      this.cancelButton2.Image = IconResources.ICO_REMOVE;
      // The negative Y places it above topPanel's top edge and Visible is false, so it neither
      // shows nor takes a slot in the docked row; its click still goes to OnCancelClick if it is
      // made visible.
      this.cancelButton2.Location = new System.Drawing.Point(28, -63);
      this.cancelButton2.Name = StringTable.GetString(20277);
      this.cancelButton2.Size = new System.Drawing.Size(26, 32);
      this.cancelButton2.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
      this.cancelButton2.TabIndex = 50;
      this.cancelButton2.Visible = false;
      this.cancelButton2.Click += new System.EventHandler(this.OnCancelClick);
      //
      // addOperationButton
      //
      this.addOperationButton.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
      this.addOperationButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
      this.addOperationButton.ColorTable = DevComponents.DotNetBar.eButtonColor.Flat;
      this.addOperationButton.Dock = System.Windows.Forms.DockStyle.Left;
      this.addOperationButton.FocusCuesEnabled = false;
      this.addOperationButton.Image = IconResources.ReliefAdd;
      this.addOperationButton.Location = new System.Drawing.Point(4, 4);
      this.addOperationButton.Name = StringTable.GetString(20298);
      this.addOperationButton.Size = new System.Drawing.Size(35, 30);
      this.addOperationButton.TabIndex = 2;
      // Clicking runs OnAddProfileOperationClick; addProfileOperationButton in the bottom strip is
      // wired to OnHelpClick instead, so trace a button's action through these bindings.
      this.addOperationButton.Click += new System.EventHandler(this.OnAddProfileOperationClick);
      //
      // operationPanel
      //
      this.operationPanel.AutoScroll = true;
      this.operationPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.operationPanel.BackColor = System.Drawing.Color.Transparent;
      this.operationPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.operationPanel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.operationPanel.Location = new System.Drawing.Point(5, 43);
      this.operationPanel.Margin = new System.Windows.Forms.Padding(0);
      this.operationPanel.Name = StringTable.GetString(20335);
      this.operationPanel.Size = new System.Drawing.Size(1126, 493);
      this.operationPanel.TabIndex = 49;
      // Paint draws the drop indicator over the operation list, and moving the mouse into the
      // panel clears all row highlights.
      this.operationPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.PaintDropIndicator);
      this.operationPanel.MouseEnter += new System.EventHandler(this.ClearAllHighlights);
      //
      // addOperationButton2
      //
      this.addOperationButton2.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
      this.addOperationButton2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
      this.addOperationButton2.ColorTable = DevComponents.DotNetBar.eButtonColor.Flat;
      this.addOperationButton2.Dock = System.Windows.Forms.DockStyle.Left;
      this.addOperationButton2.FocusCuesEnabled = false;
      this.addOperationButton2.Image = IconResources.ReliefRecompute;
      this.addOperationButton2.Location = new System.Drawing.Point(39, 4);
      this.addOperationButton2.Name = StringTable.GetString(20366);
      this.addOperationButton2.Size = new System.Drawing.Size(35, 30);
      this.addOperationButton2.TabIndex = 3;
      // A single click runs OnCalculateClick and a double click OnRefreshClick, so one button
      // carries two actions.
      this.addOperationButton2.Click += new System.EventHandler(this.OnCalculateClick);
      this.addOperationButton2.DoubleClick += new System.EventHandler(this.OnRefreshClick);
      //
      // addProfileOperationButton
      //
      this.addProfileOperationButton.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
      // The three bottom-strip buttons are anchored rather than docked, at x 3, 35 and 67:
      // 26-pixel-wide buttons with a 6-pixel gap (3 + 26 + 6 = 35).
      this.addProfileOperationButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
      this.addProfileOperationButton.ColorTable = DevComponents.DotNetBar.eButtonColor.Flat;
      // GetObject returns object, hence the cast to Image.
      this.addProfileOperationButton.Image = (System.Drawing.Image)resources.GetObject(StringTable.GetString(20397));
      this.addProfileOperationButton.Location = new System.Drawing.Point(67, 2);
      this.addProfileOperationButton.Name = StringTable.GetString(673);
      this.addProfileOperationButton.Size = new System.Drawing.Size(26, 32);
      this.addProfileOperationButton.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
      this.addProfileOperationButton.TabIndex = 48;
      this.addProfileOperationButton.Click += new System.EventHandler(this.OnHelpClick);
      //
      // loadButton
      //
      this.loadButton.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
      this.loadButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
      this.loadButton.ColorTable = DevComponents.DotNetBar.eButtonColor.Flat;
      this.loadButton.Image = (System.Drawing.Image)resources.GetObject(StringTable.GetString(20430));
      this.loadButton.Location = new System.Drawing.Point(35, 2);
      this.loadButton.Name = StringTable.GetString(365);
      this.loadButton.Size = new System.Drawing.Size(26, 32);
      this.loadButton.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
      this.loadButton.TabIndex = 47;
      // Clicking runs OnQuitClick.
      this.loadButton.Click += new System.EventHandler(this.OnQuitClick);
      //
      // clearButton
      //
      this.clearButton.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
      this.clearButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
      this.clearButton.ColorTable = DevComponents.DotNetBar.eButtonColor.Flat;
      this.clearButton.Image = (System.Drawing.Image)resources.GetObject(StringTable.GetString(20469));
      this.clearButton.Location = new System.Drawing.Point(3, 2);
      this.clearButton.Name = StringTable.GetString(20500);
      this.clearButton.Size = new System.Drawing.Size(26, 32);
      this.clearButton.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
      this.clearButton.TabIndex = 46;
      // Clicking runs OnOutputMeshClick.
      this.clearButton.Click += new System.EventHandler(this.OnOutputMeshClick);
      //
      // progressBar
      //
      this.progressBar.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
      // Docked Bottom but added before bottomPanel, so it is placed after bottomPanel and sits
      // directly above it.
      this.progressBar.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.progressBar.Location = new System.Drawing.Point(5, 536);
      this.progressBar.Margin = new System.Windows.Forms.Padding(0);
      this.progressBar.Name = StringTable.GetString(20519);
      this.progressBar.Size = new System.Drawing.Size(1126, 19);
      this.progressBar.TabIndex = 11;
      this.progressBar.TextVisible = true;
      // A click on the bar itself runs the calculation-cancel handler.
      this.progressBar.Click += new System.EventHandler(this.OnCancelCalculationClick);
      //
      // calculateButton
      //
      this.calculateButton.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
      this.calculateButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
      this.calculateButton.ColorTable = DevComponents.DotNetBar.eButtonColor.Flat;
      this.calculateButton.Dock = System.Windows.Forms.DockStyle.Left;
      this.calculateButton.FocusCuesEnabled = false;
      this.calculateButton.Image = (System.Drawing.Image)resources.GetObject(StringTable.GetString(20554));
      this.calculateButton.Location = new System.Drawing.Point(109, 4);
      this.calculateButton.Name = StringTable.GetString(20599);
      this.calculateButton.Size = new System.Drawing.Size(35, 30);
      this.calculateButton.TabIndex = 52;
      this.calculateButton.Click += new System.EventHandler(this.OnClearClick);
      //
      // cancelButton
      //
      this.cancelButton.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
      this.cancelButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
      this.cancelButton.ColorTable = DevComponents.DotNetBar.eButtonColor.Flat;
      this.cancelButton.Dock = System.Windows.Forms.DockStyle.Left;
      this.cancelButton.FocusCuesEnabled = false;
      this.cancelButton.Image = IconResources.ReliefSettingsKey;
      this.cancelButton.Location = new System.Drawing.Point(179, 4);
      this.cancelButton.Name = StringTable.GetString(20632);
      this.cancelButton.Size = new System.Drawing.Size(35, 30);
      this.cancelButton.TabIndex = 6;
      this.cancelButton.Click += new System.EventHandler(this.OnProjectSettingsClick);
      //
      // topPanel
      //
      this.topPanel.Controls.Add(this.cancelButton);
      // Left-docked buttons are placed in reverse order of adding, starting at the 4-pixel
      // padding: addOperationButton (added last) sits at x 4, addOperationButton2 at 39,
      // moveDownButton at 74, calculateButton at 109, exportButton at 144 and cancelButton at 179,
      // each 35 pixels wide. cancelButton2 is anchored, not docked, so it takes no slot.
      this.topPanel.Controls.Add(this.exportButton);
      this.topPanel.Controls.Add(this.calculateButton);
      this.topPanel.Controls.Add(this.cancelButton2);
      this.topPanel.Controls.Add(this.moveDownButton);
      this.topPanel.Controls.Add(this.addOperationButton2);
      this.topPanel.Controls.Add(this.addOperationButton);
      this.topPanel.Dock = System.Windows.Forms.DockStyle.Top;
      this.topPanel.Location = new System.Drawing.Point(5, 5);
      this.topPanel.Margin = new System.Windows.Forms.Padding(0);
      this.topPanel.Name = StringTable.GetString(17869);
      this.topPanel.Padding = new System.Windows.Forms.Padding(4);
      this.topPanel.Size = new System.Drawing.Size(1126, 38);
      this.topPanel.TabIndex = 53;
      //
      // exportButton
      //
      this.exportButton.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
      this.exportButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
      this.exportButton.ColorTable = DevComponents.DotNetBar.eButtonColor.Flat;
      this.exportButton.Dock = System.Windows.Forms.DockStyle.Left;
      this.exportButton.FocusCuesEnabled = false;
      this.exportButton.Image = IconResources.ICO_MODE_IMAGE;
      // The image is drawn at a fixed 28 x 28 inside the 35 x 30 button.
      this.exportButton.ImageFixedSize = new System.Drawing.Size(28, 28);
      this.exportButton.Location = new System.Drawing.Point(144, 4);
      this.exportButton.Name = StringTable.GetString(20661);
      this.exportButton.Size = new System.Drawing.Size(35, 30);
      this.exportButton.TabIndex = 53;
      this.exportButton.Click += new System.EventHandler(this.OnSaveImageClick);
      //
      // bottomPanel
      //
      this.bottomPanel.Controls.Add(this.loadButton);
      this.bottomPanel.Controls.Add(this.addProfileOperationButton);
      this.bottomPanel.Controls.Add(this.clearButton);
      this.bottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.bottomPanel.Location = new System.Drawing.Point(5, 555);
      this.bottomPanel.Margin = new System.Windows.Forms.Padding(0);
      this.bottomPanel.Name = StringTable.GetString(15911);
      this.bottomPanel.Size = new System.Drawing.Size(1126, 38);
      this.bottomPanel.TabIndex = 0;
      //
      // RhinoEmbossMainUserControl
      //
      this.AutoScaleDimensions = new System.Drawing.SizeF(96f, 96f);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
      // Painting goes through an off-screen buffer, which reduces flicker when the view updates.
      this.DoubleBuffered = true;
      this.Name = StringTable.GetString(20684);
      this.Size = new System.Drawing.Size(1146, 627);
      // Load is wired to OnShown, so that handler runs when the control first loads, before it is
      // shown.
      this.Load += new System.EventHandler(this.OnShown);
      // Setting panelTopic and then panelControl to index 0 leaves panelControl frontmost with
      // panelTopic just behind it; index 0 is docked last, so panelControl's Fill takes the space
      // its docked siblings leave.
      this.Controls.SetChildIndex(this.panelTopic, 0);
      this.Controls.SetChildIndex(this.panelControl, 0);
      // ResumeLayout(false) re-enables layout without running it at once; the two PerformLayout
      // calls then lay out panelControl and this control in one pass each.
      this.panelControl.ResumeLayout(false);
      this.panelControl.PerformLayout();
      this.panelItems.ResumeLayout(false);
      this.topPanel.ResumeLayout(false);
      this.bottomPanel.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
    #endregion -=Methods=-

    /// <summary>
    /// HandleDoWork has the DoWorkEventHandler signature, so it can be attached to
    /// BackgroundWorker.DoWork and then calls UpdateGeometry on the worker thread.
    /// </summary>
    private sealed class GeometryWorker
    {
      /// <summary>
      /// Must be assigned before the work starts; a null value throws when HandleDoWork runs.
      /// </summary>
      public IGeometricBased Geometry;

      internal void HandleDoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
      {
        // When run through BackgroundWorker, an exception thrown here is reported through
        // RunWorkerCompleted's Error rather than raised on the UI thread.
        Geometry.UpdateGeometry();
      }
    }
  }
}
