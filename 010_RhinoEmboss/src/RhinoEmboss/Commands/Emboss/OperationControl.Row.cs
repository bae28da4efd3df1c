using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using EmbossOptions;
using LocalizationGlobal.Localization;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using RhinoEmboss.Kernel.Operations;

namespace RhinoEmboss.Commands.Emboss
{
  /// <summary>
  /// One row of the operation panel: the step's number, its kind, its curves, settings, visibility,
  /// gumballs, copy and delete. The row tells the main control what the user did through its
  /// events; it changes the step itself only where the row alone is concerned.
  /// </summary>
  public partial class OperationControl
  {
    /// <summary>The kinds of step the kind menu offers, with their names.</summary>
    private static readonly KeyValuePair<string, Type>[] Kinds =
    {
      new KeyValuePair<string, Type>(Localize.sBy_Brush, typeof(EmbossOperationByProfile)),
      new KeyValuePair<string, Type>(Localize.sExtrude, typeof(EmbossOperationExtrude)),
      new KeyValuePair<string, Type>(Localize.sCurves, typeof(EmbossOperationByCurves)),
      new KeyValuePair<string, Type>(Localize.sImage, typeof(EmbossOperationHeightField)),
      new KeyValuePair<string, Type>(Localize.sPlace_Image, typeof(EmbossOperationHeightOnly)),
      new KeyValuePair<string, Type>(Localize.sStamps, typeof(EmbossOperationStamp)),
      new KeyValuePair<string, Type>(Localize.sObjects, typeof(CurveOperation)),
      new KeyValuePair<string, Type>(Localize.sSculpt, typeof(EmbossOperationSculpt)),
      new KeyValuePair<string, Type>(Localize.sSmooth, typeof(EmbossOperationSmooth)),
      new KeyValuePair<string, Type>(Localize.sCarbon_Copy_by_Brush, typeof(EmbossOperationCarbonBrush)),
    };

    private IContainer components;
    private bool highlighted;
    private Curve inflateCurve;
    private bool pipelineEnabled;
    private Form settingsForm;

    public Label labelNumOperation;
    public ButtonX buttonKind;
    public ButtonX buttonCurve;
    public ButtonX buttonSettings;
    public ButtonX buttonVisible;
    public ButtonX buttonShowGumballs;
    public ButtonX buttonDuplicate;
    public ButtonX buttonDelete;
    public ButtonX buttonOnOff;
    public ButtonX buttonXUndo;

    public OperationControl(ref EmbossOperation operation)
    {
      Operation = operation;
      InitializeComponent();
      // Only mouse-driven steps get the on/off button. Its Tag holds the on state and starts as
      // off.
      buttonOnOff.Visible = operation is EmbossOperationMouse;
      buttonOnOff.Tag = false;
      buttonXUndo.Visible = false;
    }

    #region Events

    /// <summary>Sender: this row.</summary>
    public event EventHandler OnSculptSwitched;
    /// <summary>Sender: the step.</summary>
    public event EventHandler OnDeleteClick;
    /// <summary>Sender: the step.</summary>
    public event EventHandler OnVisibilityChanged;
    public event EventHandler OnMouseDraggingDown;
    public event EventHandler OnMouseDraggingUp;
    public event EventHandler OnMouseDraggingMove;
    /// <summary>Sender: the step.</summary>
    public event EventHandler OnLabelNumClick;
    public event EventHandler OnShowSettings;
    /// <summary>Sender: this row, whose step is now of another kind.</summary>
    public event EventHandler OnOperationTypeChanged;
    public event EventHandler OnStartSelectingCurve;
    public event EventHandler OnEndSelectingCurve;
    public event EventHandler OnDuplicateClick;
    /// <summary>Sender: the step.</summary>
    public event EventHandler OnSettingsChanged;
    public event EventHandler OnShowGumballsShiftClick;
    public event EventHandler OnControlMouseEnter;
    public event EventHandler OnPlaceImageRequired;
    public event EventHandler OnUndoClick;

    #endregion

    /// <summary>The step this row shows.</summary>
    public EmbossOperation Operation { get; private set; }

    #region Methods

    /// <summary>Shows the step's number, red while it must be calculated, and its state.</summary>
    public void RefreshControl()
    {
      // InvariantCulture keeps the number from being written in the user's local format.
      labelNumOperation.Text = Operation.Position.ToString(CultureInfo.InvariantCulture);
      labelNumOperation.ForeColor = Operation.NeedToBeCalculate ? Color.Red : Color.Black;
      // The type must match a Kinds entry exactly. A kind missing from the list gives null text.
      buttonKind.Text = Kinds.FirstOrDefault(k => k.Value == Operation.GetType()).Key;
      buttonVisible.Checked = Operation.Enable;
      buttonShowGumballs.Checked = Operation.ShowGumballs;
      BackColor = Operation.Enable ? SystemColors.Control : SystemColors.ControlDark;
    }

    public void EnableControl(bool value)
    {
      Enabled = value;
    }

    /// <summary>Lets the step's settings and visibility be used, or not.</summary>
    public void EnableOperationInControl(bool enable, bool refresh)
    {
      buttonSettings.Enabled = enable;
      buttonVisible.Enabled = enable;
      if (refresh)
        RefreshControl();
    }

    public void SetGumballsVisible(bool visible)
    {
      Operation.ShowGumballs = visible;
      buttonShowGumballs.Checked = visible;
      // Showing the gumballs turns drawing on, but hiding them leaves drawing as it was.
      if (visible)
        EnablePipeline();
      RhinoDoc.ActiveDoc?.Views.Redraw();
    }

    /// <summary>Forgets the inflate curve picked for editing; the gumballs start again.</summary>
    public void ResetGumballs()
    {
      inflateCurve = null;
    }

    /// <summary>A profile step inflates along its closed curves.</summary>
    public void RefreshProfileCurve()
    {
      EmbossOperationByProfile profile = Operation as EmbossOperationByProfile;
      if (profile == null)
        return;
      profile.InflateCurves = profile.GetNestedCurves().Select(n => (Curve)n.TopCurve).ToList();
    }

    public void HideSettings()
    {
      if (settingsForm != null && !settingsForm.IsDisposed)
        settingsForm.Close();
      settingsForm = null;
    }

    public void DisableHighLight()
    {
      highlighted = false;
    }

    /// <summary>Draws the step's curves in the views.</summary>
    public void EnablePipeline()
    {
      // This guard keeps the handler from being attached twice, which would draw twice and need
      // two removals.
      if (pipelineEnabled)
        return;
      DisplayPipeline.DrawForeground += DrawForeground;
      pipelineEnabled = true;
    }

    public void DisablePipeline()
    {
      // Removing a handler that is not attached does nothing, so this can be called at any time.
      DisplayPipeline.DrawForeground -= DrawForeground;
      pipelineEnabled = false;
    }

    /// <summary>Makes the step one of another kind, keeping its curves, place and colour.</summary>
    internal void ChangeKind(EmbossOperation operation)
    {
      // Only these members carry over to the new step. Every other setting, such as an objects
      // step's imprinted ids, starts at the new kind's defaults.
      operation.Position = Operation.Position;
      operation.Color = Operation.Color;
      operation.Enable = Operation.Enable;
      operation.OperationType = Operation.OperationType;
      operation.ShowGumballs = Operation.ShowGumballs;
      // The curve ids are given a new list, so the old and new steps don't share one.
      operation.CurvesID = new List<Guid>(Operation.CurvesID);
      // The step is replaced before the event, so handlers already see the new kind.
      Operation = operation;
      buttonOnOff.Visible = operation is EmbossOperationMouse;
      RefreshControl();
      OnOperationTypeChanged?.Invoke(this, EventArgs.Empty);
      // A place-image or carbon-copy step needs the project's bitmap. When there is none, a
      // request is raised after the change.
      if ((operation is EmbossOperationHeightOnly || operation is EmbossOperationCarbonBrush) && EmbossContext.Instance.Project?.PlaceImageBitmap == null)
        OnPlaceImageRequired?.Invoke(this, EventArgs.Empty);
    }

    #endregion

    #region Handlers

    private void KindMenuClick(object sender, EventArgs e)
    {
      ContextMenuStrip menu = new ContextMenuStrip();
      foreach (KeyValuePair<string, Type> kind in Kinds)
      {
        Type type = kind.Value;
        // Each item builds its step through the type's parameterless constructor, so every kind in
        // Kinds needs one.
        menu.Items.Add(kind.Key, null, (s, a) => ChangeKind((EmbossOperation)Activator.CreateInstance(type)));
      }
      menu.Show(buttonKind, new System.Drawing.Point(0, buttonKind.Height));
    }

    private void CurveClick(object sender, EventArgs e)
    {
      OnStartSelectingCurve?.Invoke(this, EventArgs.Empty);
      // An objects step also accepts breps, meshes, extrusions and surfaces; every other step
      // takes curves only.
      ObjectType filter = Operation is CurveOperation ? ObjectType.Curve | ObjectType.Brep | ObjectType.Mesh | ObjectType.Extrusion | ObjectType.Surface : ObjectType.Curve;
      Result result = RhinoGet.GetMultipleObjects(Localize.sSelect_Curves, true, filter, out ObjRef[] refs);
      if (result == Result.Success && refs != null)
      {
        // Curves replace CurvesID. For an objects step, every non-curve pick replaces MeshesID, so
        // an empty pick clears it.
        List<Guid> curves = refs.Where(r => r.Curve() != null).Select(r => r.ObjectId).ToList();
        if (Operation is CurveOperation curveOperation)
          curveOperation.MeshesID = refs.Where(r => r.Curve() == null).Select(r => r.ObjectId).ToList();
        Operation.CurvesID = curves;
        // The profile curves are rebuilt only after the new curves are set.
        RefreshProfileCurve();
        RefreshControl();
      }
      OnEndSelectingCurve?.Invoke(this, EventArgs.Empty);
    }

    private void SettingsClick(object sender, EventArgs e)
    {
      OnShowSettings?.Invoke(this, EventArgs.Empty);
      settingsForm = new Form { Text = Localize.sSettings, FormBorderStyle = FormBorderStyle.SizableToolWindow, Size = new Size(300, 400), StartPosition = FormStartPosition.CenterScreen };
      // The grid edits the step directly, with no copy in between.
      PropertyGrid grid = new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = Operation, ToolbarVisible = false };
      grid.PropertyValueChanged += (s, a) =>
      {
        // Every edited value marks the step for recalculation and is reported with the step as
        // sender.
        Operation.NeedToBeCalculate = true;
        OnSettingsChanged?.Invoke(Operation, EventArgs.Empty);
      };
      settingsForm.Controls.Add(grid);
      settingsForm.Show(this);
    }

    private void VisibleClick(object sender, EventArgs e)
    {
      OnVisibilityChanged?.Invoke(Operation, EventArgs.Empty);
    }

    private void ShowGumballsClick(object sender, EventArgs e)
    {
      SetGumballsVisible(!Operation.ShowGumballs);
      // A shift-click toggles the gumballs and then also raises its own event.
      if ((ModifierKeys & Keys.Shift) == Keys.Shift)
        OnShowGumballsShiftClick?.Invoke(this, EventArgs.Empty);
    }

    private void DuplicateClick(object sender, EventArgs e)
    {
      OnDuplicateClick?.Invoke(this, EventArgs.Empty);
    }

    private void DeleteClick(object sender, EventArgs e)
    {
      // Drawing is stopped before the delete event, while this row still holds the step.
      DisablePipeline();
      OnDeleteClick?.Invoke(Operation, EventArgs.Empty);
    }

    private void OnOffClick(object sender, EventArgs e)
    {
      // A Tag that is not a bool counts as off, so the click turns it on.
      bool on = !(buttonOnOff.Tag is bool && (bool)buttonOnOff.Tag);
      buttonOnOff.Tag = on;
      buttonOnOff.BackgroundImage = on ? IconResources.on : IconResources.off;
      OnSculptSwitched?.Invoke(this, EventArgs.Empty);
    }

    private void UndoClick(object sender, EventArgs e)
    {
      OnUndoClick?.Invoke(this, EventArgs.Empty);
    }

    private void LabelNumClick(object sender, EventArgs e)
    {
      OnLabelNumClick?.Invoke(Operation, EventArgs.Empty);
    }

    private void ControlMouseEnter(object sender, EventArgs e)
    {
      highlighted = true;
      EnablePipeline();
      OnControlMouseEnter?.Invoke(this, EventArgs.Empty);
      // The redraw shows the step's curves now that the row is highlighted.
      RhinoDoc.ActiveDoc?.Views.Redraw();
    }

    private void DragMouseDown(object sender, MouseEventArgs e)
    {
      // Only the left button drags the row.
      if (e.Button == MouseButtons.Left)
        OnMouseDraggingDown?.Invoke(this, EventArgs.Empty);
    }

    private void DragMouseMove(object sender, MouseEventArgs e)
    {
      if (e.Button == MouseButtons.Left)
        OnMouseDraggingMove?.Invoke(this, EventArgs.Empty);
    }

    private void DragMouseUp(object sender, MouseEventArgs e)
    {
      if (e.Button == MouseButtons.Left)
        OnMouseDraggingUp?.Invoke(this, EventArgs.Empty);
    }

    #endregion

    private ButtonX NewButton(Image image, string tooltip, EventHandler click)
    {
      // Every button is 24 × 24 and docked left, so the row lays them out side by side.
      ButtonX button = new ButtonX
      {
        AccessibleRole = AccessibleRole.PushButton,
        ColorTable = eButtonColor.Flat,
        Image = image,
        Size = new Size(24, 24),
        Dock = DockStyle.Left,
        Tooltip = tooltip
      };
      button.Click += click;
      return button;
    }

    /// <summary>
    /// With Dock Left, the control added last sits leftmost, so the list is in reverse. The row
    /// then reads number, kind, curves, settings, visibility, gumballs, duplicate, delete, on/off
    /// and undo from the left.
    /// </summary>
    private void InitializeComponent()
    {
      components = new Container();
      labelNumOperation = new Label { Dock = DockStyle.Left, Width = 24, TextAlign = ContentAlignment.MiddleCenter, Cursor = Cursors.Hand };
      buttonKind = NewButton(null, Localize.sType, KindMenuClick);
      buttonKind.Width = 70;
      buttonCurve = NewButton(IconResources.ReliefAdd, Localize.sSelect_Curves, CurveClick);
      buttonSettings = NewButton(IconResources.ReliefSettingsKey, Localize.sSettings, SettingsClick);
      buttonVisible = NewButton(IconResources.ReliefVisibleOn, Localize.sShow_or_Hide_Relief, VisibleClick);
      buttonShowGumballs = NewButton(IconResources.ICO_MODE_IMAGE, Localize.sShowHide_Gumball, ShowGumballsClick);
      buttonDuplicate = NewButton(IconResources.ICO_ADD, Localize.sDuplicate_Operation, DuplicateClick);
      buttonDelete = NewButton(IconResources.ICO_TRASH1, Localize.sDelete, DeleteClick);
      buttonOnOff = NewButton(null, Localize.sOn, OnOffClick);
      buttonOnOff.BackgroundImage = IconResources.off;
      buttonXUndo = NewButton(IconResources.ICO_REMOVE, Localize.sUndo, UndoClick);
      labelNumOperation.Click += LabelNumClick;
      labelNumOperation.MouseDown += DragMouseDown;
      labelNumOperation.MouseMove += DragMouseMove;
      labelNumOperation.MouseUp += DragMouseUp;
      SuspendLayout();
      Controls.AddRange(new Control[] { buttonXUndo, buttonOnOff, buttonDelete, buttonDuplicate, buttonShowGumballs, buttonVisible, buttonSettings, buttonCurve, buttonKind, labelNumOperation });
      Name = "OperationControl";
      Size = new Size(220, 50);
      BorderStyle = BorderStyle.FixedSingle;
      MouseEnter += ControlMouseEnter;
      ResumeLayout(false);
    }
  }
}
