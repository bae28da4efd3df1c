/*
 * Lets the user choose an emboss project's cap type, relief size, bitmap resolution and display
 * material, either for a new project or for the current one, while a shaded rectangle in the Rhino
 * viewports previews the relief footprint. On Load, values come from Settings or from the open
 * project. They are clamped to the control ranges and pushed into the controls while _updateWorks
 * holds Draw back. Draw then builds the preview mesh, and display pipeline handlers are hooked
 * until FormClosed removes them. Size and resolution changes rebuild the mesh and the point-count
 * label, and the cap buttons reapply the cap-size rules. OK stores the values in Settings before
 * it updates the project or opens a new main panel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using EmbossOptions;
using RhinoEmboss.Kernel;
using Rhino.Geometry;
using Rhino.Display;
using Rhino;
using RhinoEmboss.Kernel.OpenGL;
using RhinoEmboss.UI.Controls;
using Utils;

namespace RhinoEmboss.Commands.Emboss
{
  /// <summary>
  /// Class object for the project settings dialog
  /// </summary>
  public class ProjectSettingsDlg : Form
  {
    /// <summary>
    /// Pixels the form and the type group grow by while the caption row is shown; EnableCaption
    /// adds and removes it as a pair.
    /// </summary>
    private const int _scaleBase = 30;

    /// <summary>
    /// Chooses between editing EmbossContext's current project and creating a new one; it sets the
    /// title, where Load reads values from and what OK does.
    /// </summary>
    private readonly bool _editMode;
    private DisplayMaterial _displayMaterial;
    private OpenGLMaterial.MaterialName _openGLMaterial;
    private bool _deleteBase;
    /// <summary>
    /// Holds the state of the show bounding box check box and is saved to Settings.ShowBoundingBox;
    /// the visual assistant check box is read and saved directly instead.
    /// </summary>
    private bool _visualAssistant;
    /// <summary>
    /// True while Load copies values into the controls, so the ValueChanged handlers that call Draw
    /// do nothing until every control holds its final value.
    /// </summary>
    private bool _updateWorks;
    private int _resolution;
    private Mesh _mesh;
    /// <summary>
    /// Set by each cap button handler and by the load methods; HandleDeleteBasePolicy,
    /// CheckDeleteMirrort and numericUpDownCapSize_ValueChanged read it.
    /// </summary>
    private ProjectCapType _capType;
    /// <summary>
    /// Bitmap size in points: the rounded relief size times the resolution factor, rebuilt by Draw.
    /// </summary>
    private Size _size;
    /// <summary>
    /// True while the form and type group carry the extra _scaleBase height, so EnableCaption never
    /// adds or removes it twice.
    /// </summary>
    private bool _scale;
    private double _sizex;
    private double _sizey;

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.NumericUpDown numericUpDownSizeX;
    private System.Windows.Forms.NumericUpDown numericUpDownSizeY;
    private DevComponents.DotNetBar.Controls.Slider sliderResolution;
    private DevComponents.DotNetBar.ButtonX buttonXHelp;
    private DevComponents.DotNetBar.ButtonX buttonXCancel;
    private DevComponents.DotNetBar.ButtonX buttonXOk;
    private DevComponents.DotNetBar.LabelX labelXSizeY;
    private DevComponents.DotNetBar.LabelX labelXSizeX;
    private System.Windows.Forms.CheckBox checkBoxDeleteBase;
    private DevComponents.DotNetBar.Controls.GroupPanel groupPanelSettings;
    private DevComponents.DotNetBar.LabelX labelXMaterial;
    private System.Windows.Forms.ComboBox comboBoxMaterial;
    private System.Windows.Forms.CheckBox checkBoxShowBoundingBox;
    private DevComponents.DotNetBar.LabelX labelX_Distance;
    private System.Windows.Forms.NumericUpDown numericUpDownCapSize;
    private System.Windows.Forms.CheckBox checkBoxVisualAssistant;
    private DevComponents.DotNetBar.Controls.GroupPanel groupPanelType;
    private DevComponents.DotNetBar.ButtonX buttonXCore;
    private DevComponents.DotNetBar.ButtonX buttonXMirror;
    private DevComponents.DotNetBar.ButtonX buttonXThickness;
    private DevComponents.DotNetBar.ButtonX buttonXMesh;
    private DevComponents.DotNetBar.Controls.GroupPanel groupPanelSizes;
    private DevComponents.DotNetBar.PanelEx panelExMain;
    private DevComponents.DotNetBar.LabelX labelX_Bitmap;
    private System.Windows.Forms.NumericUpDown numericUpDownResolution;

    /// <summary>
    /// Constructor
    /// </summary>
    public ProjectSettingsDlg(bool editMode = false)
    {
      // Must be set before EnglishLanguage, which picks the window title from it.
      _editMode = editMode;
      InitializeComponent();
      EnglishLanguage();
      ExtensionStyles.SetStyleColor(groupPanelSettings);
      ExtensionStyles.SetStyleColor(groupPanelSizes);
      ExtensionStyles.SetStyleColor(groupPanelType);
      ExtensionStyles.SetStyleColor(sliderResolution);
    }

    /// <summary>
    /// Bitmap size
    /// </summary>
    public Size BitmapSize => _size;

    /// <summary>
    /// Relief X size
    /// </summary>
    public double X => _sizex;

    /// <summary>
    /// Relief Y size
    /// </summary>
    public double Y => _sizey;

    /// <summary>
    /// Show the bounding box
    /// </summary>
    private void Draw()
    {
      // Skipped while loading, so the mesh and label are built once from the final control values
      // rather than from each intermediate one.
      if (_updateWorks)
        return;

      // Get values -------------------------------

      var bitmapWidth = Convert.ToInt32(Math.Round(numericUpDownSizeX.Value, 0));
      // Decimal Math.Round rounds halves to even: widths 12.6 and 12.5 give 13 and 12. With height
      // 10 and resolution 10, the bitmap is 130 x 100 or 120 x 100 points.
      var bitmapHeight = Convert.ToInt32(Math.Round(numericUpDownSizeY.Value, 0));

      _resolution = Convert.ToInt32(numericUpDownResolution.Value);
      _size = new Size(bitmapWidth * _resolution, bitmapHeight * _resolution);
      // The preview uses the unrounded sizes, while the bitmap size uses the rounded ones.
      _sizex = (double)numericUpDownSizeX.Value;
      _sizey = (double)numericUpDownSizeY.Value;

      //  Mesh ----------------------------------
      var vertices = new List<Point3d>
      {
        new Point3d(0, 0, 0),
        new Point3d(_sizex, 0, 0),
        new Point3d(_sizex, _sizey, 0),
        new Point3d(0, _sizey, 0)
      };

      //  Create Mesh
      _mesh = new Mesh();
      // One quad face in the XY plane, with corners counterclockwise seen from +Z, so
      // ComputeNormals yields normals along +Z.
      _mesh.Vertices.AddVertices(vertices);
      _mesh.Faces.AddFace(0, 1, 2, 3);
      _mesh.Normals.ComputeNormals();
      // Centres the quad on the world origin; a 10 x 10 relief spans -5 to 5 on both axes.
      var t = Transform.Translation(new Vector3d(-_sizex / 2, -_sizey / 2, 0));
      _mesh.Transform(t);
        
      // Update label
      var points = _size.Width * _size.Height;
      // Shows width x height = total points, replacing the provisional text LoadDataFromScreen
      // wrote.
      labelX_Bitmap.Text = string.Format(@"{0}" + LocalizationGlobal.Localization.Localize.sPoints + @" x {1}" + LocalizationGlobal.Localization.Localize.sPoints + @" = ({2})" + LocalizationGlobal.Localization.Localize.sPoints,
        _size.Width, _size.Height, points.ToString(CultureInfo.InvariantCulture));
      // Redraws so PostDrawObjects draws the new _mesh.
      RhinoDoc.ActiveDoc.Views.Redraw();
    }

    /// <summary>
    /// Enable or disable caption
    /// </summary>
    /// <param name="enabled">TRUE enable caption</param>
    private void EnableCaption(bool enabled)
    {
      // Growing happens only when not yet grown and shrinking only when grown, so a show followed
      // by a hide returns the form to its designer height.
      if (enabled)
      {
        if (!_scale)
        {
          Height += _scaleBase;
          groupPanelType.Height += _scaleBase;
          _scale = true;
        }
      }

      if (enabled || !_scale)
        return;

      Height = Height - _scaleBase;
      groupPanelType.Height -= _scaleBase;
      _scale = false;
    }

    /// <summary>
    /// Call the control to create a new project
    /// </summary>
    /// <param name="x">Relief X size</param>
    /// <param name="y">Relief Y size</param>
    /// <param name="bitmapWidth">Image width</param>
    /// <param name="bitmapHeight">Image height</param>
    /// <param name="deleteBase">TRUE delete base</param>
    private void NewProjectDialog(double x, double y, int bitmapWidth,
      int bitmapHeight, bool deleteBase)
    {
      // Shows and opens the emboss panel so RhinoEmbossControl has a current control to host the
      // project UI; without one, nothing is created.
      EmbossContext.ShowPanel();

      Rhino.UI.Panels.OpenPanel(new Guid(@"4A255343-6C32-48CD-98FC-740CE14AAAC5"));
      var control = RhinoEmbossControl.GetCurrentControl();
      if (control == null)
        return;

      RhinoEmbossUserControl hostedControl = null;
      // Only the panel's first child is checked; if it is already a main user control, it is kept
      // and no new one is built.
      if (control.Controls.Count > 0)
        hostedControl = (RhinoEmbossUserControl)control.Controls[0];
      if (hostedControl != null && hostedControl.GetType() == typeof(RhinoEmbossMainUserControl))
        return;

      // Any other hosted control is killed before the new one is added, so a single control fills
      // the panel.
      hostedControl?.KillControl(true);

      // The new control receives the relief size, bitmap size, cap type, delete-base choice and
      // bounding box choice.
      RhinoEmbossMainUserControl embossUC = new RhinoEmbossMainUserControl(x, y, 
        bitmapWidth, bitmapHeight, _capType, deleteBase, checkBoxShowBoundingBox.Checked)
      {
        Dock = DockStyle.Fill,
        Height = control.Height,
        Width = control.Width
      };
      control.Controls.Add(embossUC);
    }

    /// <summary>
    /// Load the last used values
    /// </summary>
    private void LoadDataFromDefault()
    {
      // The cap size value is not set here; LoadDataFromScreen reads it from Settings by cap type.
      DeselectAllCaps();
      _capType = Settings.LastCapType;
      _openGLMaterial = Settings.LastMaterialName;
      _deleteBase = Settings.LastDeleteBase;
      _visualAssistant = Settings.ShowBoundingBox;
      checkBoxVisualAssistant.Checked = Settings.VisualAssistant;
      // Clamping keeps the later Value assignments inside the control limits; a stored factor of
      // 1500 becomes 1000 and a stored X of 0.5 becomes 1.
      _resolution = Clamp(Settings.LastFactorResolution, numericUpDownResolution.Minimum, numericUpDownResolution.Maximum);
      _sizex = Clamp(Settings.LastX, numericUpDownSizeX.Minimum, numericUpDownSizeX.Maximum);
      _sizey = Clamp(Settings.LastY, numericUpDownSizeY.Minimum, numericUpDownSizeY.Maximum);

      CheckCapButton();

      // True for each of the four cap types the buttons set, so the caption row is shown;
      // LoadDataFromScreen hides it again for Symmetry.
      EnableCaption(_capType == ProjectCapType.None || _capType == ProjectCapType.Thickness ||
                    _capType == ProjectCapType.Mirror || _capType == ProjectCapType.Core);
    }

    /// <summary>
    /// Load the values of the current project
    /// </summary>
    private void LoadDataFromProject()
    {
      // Without an open project, nothing is read from it here.
      if (EmbossContext.Instance.Project == null)
        return;

      var project = EmbossContext.Instance.Project;
      DeselectAllCaps();
      _capType = project.ProjectCapType;
      // Material, bounding box and visual assistant values are taken from Settings, not from the
      // project.
      _openGLMaterial = Settings.LastMaterialName;
      _deleteBase = project.DeleteBase;
      _visualAssistant = Settings.ShowBoundingBox;
      checkBoxVisualAssistant.Checked = Settings.VisualAssistant;
      // Thickness and the other cap types have separate stored values; the shared control shows
      // the one that matches the cap type.
      numericUpDownCapSize.Value = _capType == ProjectCapType.Thickness
        ? (decimal)Settings.LastMeshThickness
        : (decimal)Settings.LastZDistance;
      _sizex = Clamp(project.X, numericUpDownSizeX.Minimum, numericUpDownSizeX.Maximum);
      _sizey = Clamp(project.Y, numericUpDownSizeY.Minimum, numericUpDownSizeY.Maximum);
      _resolution = Clamp(project.FactorResolution, numericUpDownResolution.Minimum, numericUpDownResolution.Maximum);

      CheckCapButton();

      EnableCaption(_capType == ProjectCapType.None || _capType == ProjectCapType.Thickness ||
                    _capType == ProjectCapType.Mirror || _capType == ProjectCapType.Core);
    }

    /// <summary>
    /// Check the button of the current cap type
    /// </summary>
    private void CheckCapButton()
    {
      // A cap type outside these four leaves every button unchecked, because callers deselect all
      // buttons first.
      switch (_capType)
      {
        case ProjectCapType.None:
          buttonXMesh.Checked = true;
          break;
        case ProjectCapType.Thickness:
          buttonXThickness.Checked = true;
          break;
        case ProjectCapType.Mirror:
          buttonXMirror.Checked = true;
          break;
        case ProjectCapType.Core:
          buttonXCore.Checked = true;
          break;
      }
    }

    /// <summary>
    /// Store the values as the last used ones
    /// </summary>
    private void SaveSettings()
    {
      // OK calls this before the project is touched, so the next new project starts from these
      // values; cap size values are stored as they change instead.
      Settings.LastX = _sizex;
      Settings.LastY = _sizey;
      Settings.LastFactorResolution = _resolution;
      Settings.LastCapType = _capType;
      Settings.LastMaterialName = _openGLMaterial;
      Settings.LastDeleteBase = _deleteBase;
      Settings.ShowBoundingBox = _visualAssistant;
      Settings.VisualAssistant = checkBoxVisualAssistant.Checked;
    }

    /// <summary>
    /// Limit a value to a range
    /// </summary>
    private double Clamp(double value, decimal minimum, decimal maximum)
    {
      // The bounds arrive as NumericUpDown decimal limits and are converted before comparing; a
      // value equal to a bound is returned unchanged.
      var min = Convert.ToDouble(minimum);
      var max = Convert.ToDouble(maximum);
      if (value < min)
        return min;

      return value > max ? max : value;
    }

    /// <summary>
    /// Limit a value to a range
    /// </summary>
    private int Clamp(int value, decimal minimum, decimal maximum)
    {
      // The resolution limits are whole numbers, so converting them to int keeps them exact.
      var min = Convert.ToInt32(minimum);
      var max = Convert.ToInt32(maximum);
      if (value < min)
        return min;

      return value > max ? max : value;
    }

    /// <summary>
    /// Enable the cap size and set its minimum
    /// </summary>
    private void HandleDeleteBasePolicy()
    {
      // The Mesh type has no cap, so the cap size input is disabled and its limits are left as
      // they are.
      if (_capType == ProjectCapType.None)
      {
        numericUpDownCapSize.Enabled = false;
        return;
      }

      numericUpDownCapSize.Enabled = true;
      // A cap that keeps its base, or any Thickness cap, must be at least 0.1; only a
      // non-Thickness cap with the base deleted may be 0.
      if (!checkBoxDeleteBase.Checked || _capType == ProjectCapType.Thickness)
      {
        // The value is raised before the minimum changes, so it never sits below the new minimum;
        // 0.05 becomes 0.1.
        if (numericUpDownCapSize.Value < 0.1m)
          numericUpDownCapSize.Value = 0.1m;
        numericUpDownCapSize.Minimum = 0.1m;
        return;
      }

      numericUpDownCapSize.Minimum = 0m;
    }

    /// <summary>
    /// Copy the values to the controls
    /// </summary>
    private void LoadDataFromScreen()
    {
      // Each assignment fires the matching ValueChanged handler; Draw returns early because Load
      // has set _updateWorks.
      numericUpDownSizeX.Value = (decimal)_sizex;
      numericUpDownSizeY.Value = (decimal)_sizey;
      // The slider handler also copies its value into numericUpDownResolution, so both end at
      // _resolution.
      sliderResolution.Value = _resolution;
      numericUpDownResolution.Value = _resolution;
      // The material enum value is used as the list index; the assignment fires
      // SelectedIndexChanged, which sets EmbossContext's OpenGL material and the preview material.
      comboBoxMaterial.SelectedIndex = (int)_openGLMaterial;
      DeselectAllCaps();

      CheckCapButton();

      // On first load, Draw has not computed _size yet, so this text is provisional; the Draw call
      // at the end of Load replaces it.
      var points = Convert.ToString((long)(_size.Width * _size.Height));
      labelX_Bitmap.Text = string.Format(@"{0} x {1} = ({2}){3}", _size.Width, _size.Height, points,
        LocalizationGlobal.Localization.Localize.sPoints);

      if (_capType != ProjectCapType.None)
      {
        numericUpDownCapSize.Enabled = true;
        // Setting the value fires numericUpDownCapSize_ValueChanged, which writes the same value
        // back to Settings.
        numericUpDownCapSize.Value = _capType == ProjectCapType.Thickness
          ? (decimal)Settings.LastMeshThickness
          : (decimal)Settings.LastZDistance;
      }

      // Symmetry always deletes the base: the check box is forced on and the caption row is
      // removed.
      if (buttonXMirror.Checked)
      {
        checkBoxDeleteBase.Checked = true;
        _deleteBase = true;
        EnableCaption(false);
      }
      else
      {
        checkBoxDeleteBase.Checked = _deleteBase;
      }

      checkBoxShowBoundingBox.Checked = _visualAssistant;
    }

    /// <summary>
    /// Set the minimum of the cap size
    /// </summary>
    private void CheckDeleteMirrort()
    {
      // Applies the same minimum rule as HandleDeleteBasePolicy but leaves the enabled state and
      // the current value alone.
      if (_capType == ProjectCapType.None)
        return;

      if (_capType == ProjectCapType.Thickness || !checkBoxDeleteBase.Checked)
      {
        numericUpDownCapSize.Minimum = 0.1m;
        return;
      }

      numericUpDownCapSize.Minimum = 0m;
    }

    /// <summary>
    /// Localize the dialog text
    /// </summary>
    private void EnglishLanguage()
    {
      Text = _editMode ? LocalizationGlobal.Localization.Localize.sProject_Settings : LocalizationGlobal.Localization.Localize.sNew_Project;
      groupPanelSettings.Text = LocalizationGlobal.Localization.Localize.sSettings;
      groupPanelSizes.Text = LocalizationGlobal.Localization.Localize.sSizes;
      groupPanelType.Text = LocalizationGlobal.Localization.Localize.sType;
      checkBoxDeleteBase.Text = LocalizationGlobal.Localization.Localize.sDelete_Base;
      sliderResolution.Text = @"Resolution";
      labelX_Distance.Text = LocalizationGlobal.Localization.Localize.sCap_distance;
      buttonXMesh.Text = LocalizationGlobal.Localization.Localize.sMesh;
      buttonXThickness.Text = LocalizationGlobal.Localization.Localize.sThickness;
      buttonXMirror.Text = LocalizationGlobal.Localization.Localize.sSymmetry;
      buttonXCore.Text = LocalizationGlobal.Localization.Localize.sCore;
      labelXSizeY.Text = LocalizationGlobal.Localization.Localize.sHeight;
      labelXSizeX.Text = LocalizationGlobal.Localization.Localize.sWidth;
      labelXMaterial.Text = LocalizationGlobal.Localization.Localize.sDisplay_material;
      checkBoxShowBoundingBox.Text = LocalizationGlobal.Localization.Localize.sShow_Bounding_Box;
      checkBoxVisualAssistant.Text = LocalizationGlobal.Localization.Localize.sVisualAssistant;

      // The order of these names must match OpenGLMaterial.MaterialName, because the selected
      // index is cast to that enum; index 5 becomes its sixth member.
      var materials = new[]
      {
        LocalizationGlobal.Localization.Localize.sBrass,
        LocalizationGlobal.Localization.Localize.sBronze,
        LocalizationGlobal.Localization.Localize.sChrome,
        LocalizationGlobal.Localization.Localize.sCopper,
        LocalizationGlobal.Localization.Localize.sEmerald,
        LocalizationGlobal.Localization.Localize.sGold,
        LocalizationGlobal.Localization.Localize.sJade,
        LocalizationGlobal.Localization.Localize.sObsidian,
        LocalizationGlobal.Localization.Localize.sPearl,
        LocalizationGlobal.Localization.Localize.sPlastic_Black,
        LocalizationGlobal.Localization.Localize.sPlastic_Cyan,
        LocalizationGlobal.Localization.Localize.sPlastic_Green,
        LocalizationGlobal.Localization.Localize.sPlastic_Red,
        LocalizationGlobal.Localization.Localize.sPlastic_White,
        LocalizationGlobal.Localization.Localize.sPlastic_Yellow,
        LocalizationGlobal.Localization.Localize.sRubber_Black,
        LocalizationGlobal.Localization.Localize.sRubber_Cyan,
        LocalizationGlobal.Localization.Localize.sRubber_Green,
        LocalizationGlobal.Localization.Localize.sRubber_Red,
        LocalizationGlobal.Localization.Localize.sRubber_White,
        LocalizationGlobal.Localization.Localize.sRubber_Yellow,
        LocalizationGlobal.Localization.Localize.sRuby,
        LocalizationGlobal.Localization.Localize.sSilver,
        LocalizationGlobal.Localization.Localize.sTurquoise
      };
      // Binding the array replaces the item list set in InitializeComponent.
      comboBoxMaterial.DataSource = materials;
    }

    /// <summary>
    /// Deselect all caps
    /// </summary>
    private void DeselectAllCaps()
    {
      buttonXMesh.Checked = false;
      buttonXThickness.Checked = false;
      buttonXMirror.Checked = false;
      buttonXCore.Checked = false;
    }

    /*------------------------------------------------
    * Event Handling
    */

    /// <summary>
    /// Call help
    /// </summary>
    private void buttonXHelp_Click(object sender, EventArgs e)
    {
      HelpLauncher.OpenHelp("#ProjectSettings");
    }

    /// <summary>
    /// Cancel dialog
    /// </summary>
    private void buttonXCancel_Click(object sender, EventArgs e)
    {
      // Leaves Settings and the project unchanged; FormClosed still unhooks the preview handlers.
      DialogResult = DialogResult.Cancel;
      Close();
    }

    /// <summary>
    /// Create a new project
    /// </summary>
    private void buttonXOk_Click(object sender, EventArgs e)
    {
      // Settings are saved in both modes.
      SaveSettings();

      if (_editMode)
      {
        // The open project takes the new sizes, bitmap size, cap type and delete-base choice; the
        // resolution factor is set separately after that.
        EmbossContext.Instance.Project.SetParameters(_sizex, _sizey,
              _size.Width, _size.Height, _capType, _deleteBase);
        EmbossContext.Instance.Project.FactorResolution = _resolution;
        RhinoDoc.ActiveDoc.Views.Redraw();
        Close();
      }
      else
      {
        // Creates the main panel control, then writes the resolution factor to whatever project
        // EmbossContext holds afterwards.
        NewProjectDialog(X, Y, BitmapSize.Width, BitmapSize.Height, _deleteBase);
        EmbossContext.Instance.Project.FactorResolution = _resolution;
        Close();
      }

      // Set after Close in both branches.
      DialogResult = DialogResult.OK;
    }

    /// <summary>
    /// Hide or show the first cap
    /// </summary>
    private void checkBoxDeleteBase_CheckedChanged(object sender, EventArgs e)
    {
      // Also fires when code sets the check box, as LoadDataFromScreen and the Symmetry button do.
      _deleteBase = checkBoxDeleteBase.Checked;
      HandleDeleteBasePolicy();
      CheckDeleteMirrort();
    }

    /// <summary>
    /// Select shw or hide the bounding box
    /// </summary>
    private void checkBoxShowBoundingBox_CheckedChanged(object sender, EventArgs e)
    {
      _visualAssistant = checkBoxShowBoundingBox.Checked;
    }

    /// <summary>
    /// Change of material
    /// </summary>
    private void comboBoxMaterial_SelectedIndexChanged(object sender, EventArgs e)
    {
      // The list index maps straight to the material enum.
      _openGLMaterial = (OpenGLMaterial.MaterialName)comboBoxMaterial.SelectedIndex;
      EmbossContext.Instance.OpenGLMaterial = OpenGLMaterial.GetOpenGLMaterial(_openGLMaterial);
      // Material channels lie in 0 to 1 and are scaled to 0 to 255 with truncation, so 0.5 gives
      // 127.
      var colorDiffuse = System.Drawing.Color.FromArgb((int)(EmbossContext.Instance.OpenGLMaterial.DiffuseR * 255), (int)(EmbossContext.Instance.OpenGLMaterial.DiffuseG * 255), (int)(EmbossContext.Instance.OpenGLMaterial.DiffuseB * 255));
      var colorSpecular = System.Drawing.Color.FromArgb((int)(EmbossContext.Instance.OpenGLMaterial.SpecularR * 255), (int)(EmbossContext.Instance.OpenGLMaterial.SpecularG * 255), (int)(EmbossContext.Instance.OpenGLMaterial.SpecularB * 255));
      // Only the diffuse and specular colours carry over into the preview material.
      _displayMaterial = new DisplayMaterial(colorDiffuse) { Specular = colorSpecular };
      RhinoDoc.ActiveDoc.Views.Redraw();
    }

    /// <summary>
    /// Kill drawing
    /// </summary>
    private void ProjectSettingsDlg_FormClosed(object sender, FormClosedEventArgs e)
    {
      // Unhooks the handlers added in Load so the preview stops drawing; the redraw clears it from
      // the views.
      DisplayPipeline.PostDrawObjects -= DisplayPipelineOnPostDrawObjects;
      DisplayPipeline.CalculateBoundingBox -= DisplayPipelineOnCalculateBoundingBox;
      RhinoDoc.ActiveDoc.Views.Redraw();
    }

    /// <summary>
    /// Create a new project
    /// </summary>
    private void ProjectSettingsDlg_KeyPress(object sender, KeyPressEventArgs e)
    {
      // Enter does the same as OK; any other key does nothing here.
      if (e.KeyChar != '\r')
        return;

      buttonXOk_Click(sender, e);
    }

    /// <summary>
    /// Loading and initializing everything
    /// </summary>
    private void ProjectSettingsDlg_Load(object sender, EventArgs e)
    {
      // Order matters: values are loaded, pushed to the controls and the cap-size minimum is set
      // while Draw is held back. One Draw then builds _mesh before the pipeline handlers that read
      // it are hooked.
      _updateWorks = true;

      if (_editMode)
        LoadDataFromProject();
      else
        LoadDataFromDefault();

      LoadDataFromScreen();

      CheckDeleteMirrort();

      _updateWorks = false;
      Draw();
      DisplayPipeline.PostDrawObjects += DisplayPipelineOnPostDrawObjects;
      DisplayPipeline.CalculateBoundingBox += DisplayPipelineOnCalculateBoundingBox;
      RhinoDoc.ActiveDoc.Views.Redraw();
      Focus();
    }

    /// <summary>
    /// Change cap distance or thickness
    /// </summary>
    private void numericUpDownCapSize_ValueChanged(object sender, EventArgs e)
    {
      // One control edits two settings; the cap type at the moment of the change picks which one
      // is written.
      if (_capType == ProjectCapType.Thickness)
        Settings.LastMeshThickness = Convert.ToDouble(numericUpDownCapSize.Value);
      else
        Settings.LastZDistance = Convert.ToDouble(numericUpDownCapSize.Value);
    }

    /// <summary>
    /// Change size Y
    /// </summary>
    private void numericUpDownSizeY_ValueChanged(object sender, EventArgs e)
    {
      Draw();
    }

    /// <summary>
    /// Change size X
    /// </summary>
    private void numericUpDownSizeX_ValueChanged(object sender, EventArgs e)
    {
      Draw();
    }

    /// <summary>
    /// Change the image resolution
    /// </summary>
    private void sliderResolution_ValueChanged(object sender, EventArgs e)
    {
      // Moving the slider only updates the numeric box, whose own handler redraws; typing in the
      // box does not move the slider.
      numericUpDownResolution.Value = sliderResolution.Value;
    }

    /// <summary>
    /// Calculate the bounding box
    /// </summary>
    private void DisplayPipelineOnCalculateBoundingBox(object sender, CalculateBoundingBoxEventArgs e)
    {
      // Adds the preview quad to the scene bounds so the view's clipping range covers it; Load
      // builds _mesh before hooking this handler.
      e.IncludeBoundingBox(_mesh.GetBoundingBox(false));
    }

    /// <summary>
    /// Draw the bounding box
    /// </summary>
    private void DisplayPipelineOnPostDrawObjects(object sender, DrawEventArgs e)
    {
      // Nothing is drawn while the mesh is missing or invalid.
      if (_mesh == null || !_mesh.IsValid)
        return;

      e.Display.DrawMeshShaded(_mesh, _displayMaterial);
    }

    /// <summary>
    /// Select core
    /// </summary>
    private void buttonXCore_Click(object sender, EventArgs e)
    {
      // Each cap button deselects all buttons, checks its own, sets _capType and then reapplies
      // the cap-size rules.
      EnableCaption(true);
      DeselectAllCaps();
      buttonXCore.Checked = true;
      _capType = ProjectCapType.Core;
      HandleDeleteBasePolicy();
    }

    /// <summary>
    /// Select mesh
    /// </summary>
    private void buttonXMesh_Click(object sender, EventArgs e)
    {
      EnableCaption(true);
      DeselectAllCaps();
      buttonXMesh.Checked = true;
      _capType = ProjectCapType.None;
      HandleDeleteBasePolicy();
    }

    /// <summary>
    /// Select mirroring emboss
    /// </summary>
    private void buttonXMirror_Click(object sender, EventArgs e)
    {
      // _capType is set before the check box changes, so its CheckedChanged handler sees Symmetry;
      // _deleteBase is also set directly because that handler does not fire when the box is
      // already checked.
      EnableCaption(false);
      DeselectAllCaps();
      buttonXMirror.Checked = true;
      _capType = ProjectCapType.Mirror;
      checkBoxDeleteBase.Checked = true;
      _deleteBase = true;
      HandleDeleteBasePolicy();
    }

    /// <summary>
    /// Select thichkness
    /// </summary>
    private void buttonXThickness_Click(object sender, EventArgs e)
    {
      EnableCaption(true);
      DeselectAllCaps();
      buttonXThickness.Checked = true;
      _capType = ProjectCapType.Thickness;
      HandleDeleteBasePolicy();
    }

    /// <summary>
    /// Redraw when image resolution changes and colour the bitmap size label
    /// </summary>
    private void numericUpDownResolution_ValueChanged(object sender, EventArgs e)
    {
      // Draw recomputes _size first, so the thresholds below use the new point count; size changes
      // alone do not recolour the label.
      Draw();
      labelX_Bitmap.BackgroundStyle.BackColor2 = System.Drawing.Color.AliceBlue;
      var n = _size.Width * _size.Height;
      // Up to 2,000,000 points the label stays AliceBlue; below 2,200,000 it turns Yellow, below
      // 2,400,000 Orange, below 2,600,000 DarkOrange, below 2,800,000 OrangeRed, and Red
      // otherwise. Example: 150 x 150 at factor 10 gives 1500 x 1500 = 2,250,000 points, which is
      // Orange.
      if (n <= 2000000)
        return;

      if (n >= 2200000)
      {
        if (n >= 2400000)
        {
          if (n >= 2600000)
          {
            if (n >= 2800000)
            {
              labelX_Bitmap.BackgroundStyle.BackColor2 = System.Drawing.Color.Red;
            }
            else
            {
              labelX_Bitmap.BackgroundStyle.BackColor2 = System.Drawing.Color.OrangeRed;
            }
          }
          else
          {
            labelX_Bitmap.BackgroundStyle.BackColor2 = System.Drawing.Color.DarkOrange;
          }
        }
        else
        {
          labelX_Bitmap.BackgroundStyle.BackColor2 = System.Drawing.Color.Orange;
        }
      }
      else
      {
        labelX_Bitmap.BackgroundStyle.BackColor2 = System.Drawing.Color.Yellow;
      }
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // Disposes the container's components before the form itself.
      if (disposing && components != null)
        components.Dispose();
      base.Dispose(disposing);
    }

    /// <summary>
    /// Values set here, such as sizes 10, resolution 10, slider 8 and Mesh checked, are starting
    /// values that Load overwrites, and EnglishLanguage replaces the texts. The size inputs run
    /// from 1 to 999999999, the resolution input from 1 to 1000 and the slider from 1 to 20.
    /// </summary>
    private void InitializeComponent()
    {
      var resources = new System.ComponentModel.ComponentResourceManager(typeof(ProjectSettingsDlg));
      numericUpDownSizeX = new System.Windows.Forms.NumericUpDown();
      numericUpDownSizeY = new System.Windows.Forms.NumericUpDown();
      sliderResolution = new DevComponents.DotNetBar.Controls.Slider();
      buttonXHelp = new DevComponents.DotNetBar.ButtonX();
      buttonXCancel = new DevComponents.DotNetBar.ButtonX();
      buttonXOk = new DevComponents.DotNetBar.ButtonX();
      labelXSizeY = new DevComponents.DotNetBar.LabelX();
      labelXSizeX = new DevComponents.DotNetBar.LabelX();
      checkBoxVisualAssistant = new System.Windows.Forms.CheckBox();
      labelX_Distance = new DevComponents.DotNetBar.LabelX();
      numericUpDownCapSize = new System.Windows.Forms.NumericUpDown();
      checkBoxShowBoundingBox = new System.Windows.Forms.CheckBox();
      labelXMaterial = new DevComponents.DotNetBar.LabelX();
      comboBoxMaterial = new System.Windows.Forms.ComboBox();
      checkBoxDeleteBase = new System.Windows.Forms.CheckBox();
      groupPanelSettings = new DevComponents.DotNetBar.Controls.GroupPanel();
      groupPanelType = new DevComponents.DotNetBar.Controls.GroupPanel();
      buttonXCore = new DevComponents.DotNetBar.ButtonX();
      buttonXMirror = new DevComponents.DotNetBar.ButtonX();
      buttonXThickness = new DevComponents.DotNetBar.ButtonX();
      buttonXMesh = new DevComponents.DotNetBar.ButtonX();
      groupPanelSizes = new DevComponents.DotNetBar.Controls.GroupPanel();
      numericUpDownResolution = new System.Windows.Forms.NumericUpDown();
      labelX_Bitmap = new DevComponents.DotNetBar.LabelX();
      panelExMain = new DevComponents.DotNetBar.PanelEx();
      ((System.ComponentModel.ISupportInitialize)numericUpDownSizeX).BeginInit();
      ((System.ComponentModel.ISupportInitialize)numericUpDownSizeY).BeginInit();
      ((System.ComponentModel.ISupportInitialize)numericUpDownCapSize).BeginInit();
      groupPanelSettings.SuspendLayout();
      groupPanelType.SuspendLayout();
      groupPanelSizes.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)numericUpDownResolution).BeginInit();
      panelExMain.SuspendLayout();
      SuspendLayout();
      // 
      // numericUpDownSizeX
      // 
      numericUpDownSizeX.DecimalPlaces = 2;
      numericUpDownSizeX.Location = new System.Drawing.Point(128, 20);
      numericUpDownSizeX.Maximum = new decimal(new int[] { 999999999, 0, 0, 0 });
      numericUpDownSizeX.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
      numericUpDownSizeX.Name = "numericUpDownSizeX";
      numericUpDownSizeX.Size = new System.Drawing.Size(91, 20);
      numericUpDownSizeX.TabIndex = 2;
      numericUpDownSizeX.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
      numericUpDownSizeX.Value = new decimal(new int[] { 10, 0, 0, 0 });
      numericUpDownSizeX.ValueChanged += new System.EventHandler(numericUpDownSizeX_ValueChanged);
      numericUpDownSizeX.KeyPress += new System.Windows.Forms.KeyPressEventHandler(ProjectSettingsDlg_KeyPress);
      // 
      // numericUpDownSizeY
      // 
      numericUpDownSizeY.DecimalPlaces = 2;
      numericUpDownSizeY.Location = new System.Drawing.Point(248, 20);
      numericUpDownSizeY.Maximum = new decimal(new int[] { 999999999, 0, 0, 0 });
      numericUpDownSizeY.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
      numericUpDownSizeY.Name = "numericUpDownSizeY";
      numericUpDownSizeY.Size = new System.Drawing.Size(91, 20);
      numericUpDownSizeY.TabIndex = 1;
      numericUpDownSizeY.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
      numericUpDownSizeY.Value = new decimal(new int[] { 10, 0, 0, 0 });
      numericUpDownSizeY.ValueChanged += new System.EventHandler(numericUpDownSizeY_ValueChanged);
      numericUpDownSizeY.KeyPress += new System.Windows.Forms.KeyPressEventHandler(ProjectSettingsDlg_KeyPress);
      // 
      // sliderResolution
      // 
      sliderResolution.BackColor = System.Drawing.Color.Transparent;
      sliderResolution.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
      sliderResolution.LabelPosition = DevComponents.DotNetBar.eSliderLabelPosition.Top;
      sliderResolution.LabelWidth = 20;
      sliderResolution.Location = new System.Drawing.Point(15, 46);
      sliderResolution.Maximum = 20;
      sliderResolution.Minimum = 1;
      sliderResolution.Name = "sliderResolution";
      sliderResolution.Size = new System.Drawing.Size(341, 37);
      sliderResolution.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
      sliderResolution.TabIndex = 3;
      sliderResolution.Text = "Resolution";
      sliderResolution.Value = 8;
      sliderResolution.ValueChanged += new System.EventHandler(sliderResolution_ValueChanged);
      sliderResolution.KeyPress += new System.Windows.Forms.KeyPressEventHandler(ProjectSettingsDlg_KeyPress);
      // 
      // buttonXHelp
      // 
      buttonXHelp.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
      buttonXHelp.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
      buttonXHelp.ColorTable = DevComponents.DotNetBar.eButtonColor.Flat;
      buttonXHelp.FocusCuesEnabled = false;
      buttonXHelp.Image = (System.Drawing.Image)resources.GetObject("buttonXHelp.Image");
      buttonXHelp.Location = new System.Drawing.Point(73, 324);
      buttonXHelp.Name = "buttonXHelp";
      buttonXHelp.Size = new System.Drawing.Size(26, 32);
      buttonXHelp.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
      buttonXHelp.TabIndex = 12;
      buttonXHelp.Click += new System.EventHandler(buttonXHelp_Click);
      // 
      // buttonXCancel
      // 
      buttonXCancel.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
      buttonXCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
      buttonXCancel.ColorTable = DevComponents.DotNetBar.eButtonColor.Flat;
      buttonXCancel.FocusCuesEnabled = false;
      buttonXCancel.Image = (System.Drawing.Image)resources.GetObject("buttonXCancel.Image");
      buttonXCancel.Location = new System.Drawing.Point(41, 324);
      buttonXCancel.Name = "buttonXCancel";
      buttonXCancel.Size = new System.Drawing.Size(26, 32);
      buttonXCancel.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
      buttonXCancel.TabIndex = 11;
      buttonXCancel.Click += new System.EventHandler(buttonXCancel_Click);
      // 
      // buttonXOk
      // 
      buttonXOk.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
      buttonXOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
      buttonXOk.ColorTable = DevComponents.DotNetBar.eButtonColor.Flat;
      buttonXOk.FocusCuesEnabled = false;
      buttonXOk.Image = (System.Drawing.Image)resources.GetObject("buttonXOk.Image");
      buttonXOk.Location = new System.Drawing.Point(9, 324);
      buttonXOk.Name = "buttonXOk";
      buttonXOk.Size = new System.Drawing.Size(26, 32);
      buttonXOk.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
      buttonXOk.TabIndex = 10;
      buttonXOk.Click += new System.EventHandler(buttonXOk_Click);
      buttonXOk.KeyPress += new System.Windows.Forms.KeyPressEventHandler(ProjectSettingsDlg_KeyPress);
      // 
      // labelXSizeY
      // 
      labelXSizeY.BackColor = System.Drawing.Color.Transparent;
      labelXSizeY.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
      labelXSizeY.Location = new System.Drawing.Point(248, 0);
      labelXSizeY.Name = "labelXSizeY";
      labelXSizeY.Size = new System.Drawing.Size(91, 20);
      labelXSizeY.TabIndex = 53;
      labelXSizeY.Text = "Height";
      labelXSizeY.TextAlignment = System.Drawing.StringAlignment.Center;
      // 
      // labelXSizeX
      // 
      labelXSizeX.BackColor = System.Drawing.Color.Transparent;
      labelXSizeX.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
      labelXSizeX.Location = new System.Drawing.Point(128, 0);
      labelXSizeX.Name = "labelXSizeX";
      labelXSizeX.Size = new System.Drawing.Size(91, 20);
      labelXSizeX.TabIndex = 52;
      labelXSizeX.Text = "Width";
      labelXSizeX.TextAlignment = System.Drawing.StringAlignment.Center;
      // 
      // checkBoxVisualAssistant
      // 
      checkBoxVisualAssistant.BackColor = System.Drawing.Color.Transparent;
      checkBoxVisualAssistant.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
      checkBoxVisualAssistant.Location = new System.Drawing.Point(285, 26);
      checkBoxVisualAssistant.Name = "checkBoxVisualAssistant";
      checkBoxVisualAssistant.Size = new System.Drawing.Size(175, 17);
      checkBoxVisualAssistant.TabIndex = 28;
      checkBoxVisualAssistant.Text = "Visual assistant";
      checkBoxVisualAssistant.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      checkBoxVisualAssistant.UseVisualStyleBackColor = false;
      // 
      // labelX_Distance
      // 
      labelX_Distance.BackColor = System.Drawing.Color.Transparent;
      labelX_Distance.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
      labelX_Distance.Location = new System.Drawing.Point(218, 74);
      labelX_Distance.Name = "labelX_Distance";
      labelX_Distance.Size = new System.Drawing.Size(111, 20);
      labelX_Distance.TabIndex = 26;
      labelX_Distance.Text = "Cap distance";
      labelX_Distance.TextAlignment = System.Drawing.StringAlignment.Far;
      // 
      // numericUpDownCapSize
      // 
      numericUpDownCapSize.DecimalPlaces = 2;
      numericUpDownCapSize.Enabled = false;
      numericUpDownCapSize.Increment = new decimal(new int[] { 1, 0, 0, 131072 });
      numericUpDownCapSize.Location = new System.Drawing.Point(336, 74);
      numericUpDownCapSize.Maximum = new decimal(new int[] { 999999999, 0, 0, 0 });
      numericUpDownCapSize.Name = "numericUpDownCapSize";
      numericUpDownCapSize.Size = new System.Drawing.Size(123, 20);
      numericUpDownCapSize.TabIndex = 7;
      numericUpDownCapSize.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
      numericUpDownCapSize.Value = new decimal(new int[] { 1, 0, 0, 0 });
      numericUpDownCapSize.ValueChanged += new System.EventHandler(numericUpDownCapSize_ValueChanged);
      // 
      // checkBoxShowBoundingBox
      // 
      checkBoxShowBoundingBox.BackColor = System.Drawing.Color.Transparent;
      checkBoxShowBoundingBox.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
      checkBoxShowBoundingBox.Location = new System.Drawing.Point(331, 3);
      checkBoxShowBoundingBox.Name = "checkBoxShowBoundingBox";
      checkBoxShowBoundingBox.Size = new System.Drawing.Size(129, 17);
      checkBoxShowBoundingBox.TabIndex = 5;
      checkBoxShowBoundingBox.Text = "Show bounding box";
      checkBoxShowBoundingBox.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      checkBoxShowBoundingBox.UseVisualStyleBackColor = false;
      checkBoxShowBoundingBox.CheckedChanged += new System.EventHandler(checkBoxShowBoundingBox_CheckedChanged);
      // 
      // labelXMaterial
      // 
      labelXMaterial.BackColor = System.Drawing.Color.Transparent;
      labelXMaterial.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
      labelXMaterial.Location = new System.Drawing.Point(9, 1);
      labelXMaterial.Name = "labelXMaterial";
      labelXMaterial.Size = new System.Drawing.Size(213, 20);
      labelXMaterial.TabIndex = 11;
      labelXMaterial.Text = "Display material";
      labelXMaterial.TextAlignment = System.Drawing.StringAlignment.Center;
      // 
      // comboBoxMaterial
      // 
      comboBoxMaterial.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      comboBoxMaterial.FormattingEnabled = true;
      comboBoxMaterial.Items.AddRange(new object[]
      {
        "Brass",
        "Bronze",
        "Chrome",
        "Copper",
        "Emerald",
        "Gold",
        "Jade",
        "Obsidian",
        "Pearl",
        "Plastic Black",
        "Plastic Cyan",
        "Plastic Green",
        "Plastic Red",
        "Plastic White",
        "Plastic Yellow",
        "Rubber Black",
        "Rubber Cyan",
        "Rubber Green",
        "Rubber Red",
        "Rubber White",
        "Rubber Yellow",
        "Ruby",
        "Silver",
        "Turquoise"
      });
      comboBoxMaterial.Location = new System.Drawing.Point(9, 24);
      comboBoxMaterial.Name = "comboBoxMaterial";
      comboBoxMaterial.Size = new System.Drawing.Size(213, 21);
      comboBoxMaterial.TabIndex = 9;
      comboBoxMaterial.SelectedIndexChanged += new System.EventHandler(comboBoxMaterial_SelectedIndexChanged);
      // 
      // checkBoxDeleteBase
      // 
      checkBoxDeleteBase.BackColor = System.Drawing.Color.Transparent;
      checkBoxDeleteBase.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
      checkBoxDeleteBase.Location = new System.Drawing.Point(43, 77);
      checkBoxDeleteBase.Name = "checkBoxDeleteBase";
      checkBoxDeleteBase.Size = new System.Drawing.Size(169, 17);
      checkBoxDeleteBase.TabIndex = 4;
      checkBoxDeleteBase.Text = "Delete base";
      checkBoxDeleteBase.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      checkBoxDeleteBase.UseVisualStyleBackColor = false;
      checkBoxDeleteBase.CheckedChanged += new System.EventHandler(checkBoxDeleteBase_CheckedChanged);
      // 
      // groupPanelSettings
      // 
      groupPanelSettings.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      groupPanelSettings.CanvasColor = System.Drawing.SystemColors.Control;
      groupPanelSettings.ColorSchemeStyle = DevComponents.DotNetBar.eDotNetBarStyle.Office2007;
      groupPanelSettings.Controls.Add(checkBoxVisualAssistant);
      groupPanelSettings.Controls.Add(labelXMaterial);
      groupPanelSettings.Controls.Add(comboBoxMaterial);
      groupPanelSettings.Controls.Add(checkBoxShowBoundingBox);
      groupPanelSettings.DisabledBackColor = System.Drawing.Color.Empty;
      groupPanelSettings.Location = new System.Drawing.Point(9, 246);
      groupPanelSettings.Name = "groupPanelSettings";
      groupPanelSettings.Size = new System.Drawing.Size(471, 70);
      groupPanelSettings.Style.BackColor2SchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground2;
      groupPanelSettings.Style.BackColorGradientAngle = 90;
      groupPanelSettings.Style.BackColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground;
      groupPanelSettings.Style.BorderBottom = DevComponents.DotNetBar.eStyleBorderType.Solid;
      groupPanelSettings.Style.BorderBottomWidth = 1;
      groupPanelSettings.Style.BorderColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
      groupPanelSettings.Style.BorderLeft = DevComponents.DotNetBar.eStyleBorderType.Solid;
      groupPanelSettings.Style.BorderLeftWidth = 1;
      groupPanelSettings.Style.BorderRight = DevComponents.DotNetBar.eStyleBorderType.Solid;
      groupPanelSettings.Style.BorderRightWidth = 1;
      groupPanelSettings.Style.BorderTop = DevComponents.DotNetBar.eStyleBorderType.Solid;
      groupPanelSettings.Style.BorderTopWidth = 1;
      groupPanelSettings.Style.CornerDiameter = 4;
      groupPanelSettings.Style.CornerType = DevComponents.DotNetBar.eCornerType.Rounded;
      groupPanelSettings.Style.TextAlignment = DevComponents.DotNetBar.eStyleTextAlignment.Center;
      groupPanelSettings.Style.TextColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
      groupPanelSettings.Style.TextLineAlignment = DevComponents.DotNetBar.eStyleTextAlignment.Near;
      groupPanelSettings.StyleMouseDown.CornerType = DevComponents.DotNetBar.eCornerType.Square;
      groupPanelSettings.StyleMouseOver.CornerType = DevComponents.DotNetBar.eCornerType.Square;
      groupPanelSettings.TabIndex = 63;
      groupPanelSettings.Text = "Settings";
      // 
      // groupPanelType
      // 
      groupPanelType.CanvasColor = System.Drawing.SystemColors.Control;
      groupPanelType.ColorSchemeStyle = DevComponents.DotNetBar.eDotNetBarStyle.Office2007;
      groupPanelType.Controls.Add(numericUpDownCapSize);
      groupPanelType.Controls.Add(labelX_Distance);
      groupPanelType.Controls.Add(checkBoxDeleteBase);
      groupPanelType.Controls.Add(buttonXCore);
      groupPanelType.Controls.Add(buttonXMirror);
      groupPanelType.Controls.Add(buttonXThickness);
      groupPanelType.Controls.Add(buttonXMesh);
      groupPanelType.DisabledBackColor = System.Drawing.Color.Empty;
      groupPanelType.Location = new System.Drawing.Point(9, 8);
      groupPanelType.Margin = new System.Windows.Forms.Padding(30);
      groupPanelType.Name = "groupPanelType";
      groupPanelType.Padding = new System.Windows.Forms.Padding(5);
      groupPanelType.Size = new System.Drawing.Size(471, 91);
      groupPanelType.Style.BackColor2SchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground2;
      groupPanelType.Style.BackColorGradientAngle = 90;
      groupPanelType.Style.BackColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground;
      groupPanelType.Style.BorderBottom = DevComponents.DotNetBar.eStyleBorderType.Solid;
      groupPanelType.Style.BorderBottomWidth = 1;
      groupPanelType.Style.BorderColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
      groupPanelType.Style.BorderLeft = DevComponents.DotNetBar.eStyleBorderType.Solid;
      groupPanelType.Style.BorderLeftWidth = 1;
      groupPanelType.Style.BorderRight = DevComponents.DotNetBar.eStyleBorderType.Solid;
      groupPanelType.Style.BorderRightWidth = 1;
      groupPanelType.Style.BorderTop = DevComponents.DotNetBar.eStyleBorderType.Solid;
      groupPanelType.Style.BorderTopWidth = 1;
      groupPanelType.Style.CornerDiameter = 4;
      groupPanelType.Style.CornerType = DevComponents.DotNetBar.eCornerType.Rounded;
      groupPanelType.Style.TextAlignment = DevComponents.DotNetBar.eStyleTextAlignment.Center;
      groupPanelType.Style.TextColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
      groupPanelType.Style.TextLineAlignment = DevComponents.DotNetBar.eStyleTextAlignment.Near;
      groupPanelType.StyleMouseDown.CornerType = DevComponents.DotNetBar.eCornerType.Square;
      groupPanelType.StyleMouseOver.CornerType = DevComponents.DotNetBar.eCornerType.Square;
      groupPanelType.TabIndex = 64;
      groupPanelType.Text = "Type";
      // 
      // buttonXCore
      // 
      buttonXCore.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
      buttonXCore.ColorTable = DevComponents.DotNetBar.eButtonColor.BlueWithBackground;
      buttonXCore.Image = IconResources.ICO_MODE_CORE;
      buttonXCore.ImagePosition = DevComponents.DotNetBar.eImagePosition.Top;
      buttonXCore.Location = new System.Drawing.Point(335, 4);
      buttonXCore.Name = "buttonXCore";
      buttonXCore.Size = new System.Drawing.Size(69, 62);
      buttonXCore.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
      buttonXCore.TabIndex = 65;
      buttonXCore.Text = "Core";
      buttonXCore.Click += new System.EventHandler(buttonXCore_Click);
      // 
      // buttonXMirror
      // 
      buttonXMirror.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
      buttonXMirror.ColorTable = DevComponents.DotNetBar.eButtonColor.BlueWithBackground;
      buttonXMirror.Image = IconResources.ICO_MODE_MIRROR;
      buttonXMirror.ImagePosition = DevComponents.DotNetBar.eImagePosition.Top;
      buttonXMirror.Location = new System.Drawing.Point(244, 4);
      buttonXMirror.Name = "buttonXMirror";
      buttonXMirror.Size = new System.Drawing.Size(69, 62);
      buttonXMirror.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
      buttonXMirror.TabIndex = 2;
      buttonXMirror.Text = "Symmetry";
      buttonXMirror.Click += new System.EventHandler(buttonXMirror_Click);
      // 
      // buttonXThickness
      // 
      buttonXThickness.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
      buttonXThickness.ColorTable = DevComponents.DotNetBar.eButtonColor.BlueWithBackground;
      buttonXThickness.Image = IconResources.ICO_MODE_THICKNESS;
      buttonXThickness.ImagePosition = DevComponents.DotNetBar.eImagePosition.Top;
      buttonXThickness.Location = new System.Drawing.Point(152, 4);
      buttonXThickness.Name = "buttonXThickness";
      buttonXThickness.Size = new System.Drawing.Size(69, 62);
      buttonXThickness.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
      buttonXThickness.TabIndex = 1;
      buttonXThickness.Text = "Thickness";
      buttonXThickness.Click += new System.EventHandler(buttonXThickness_Click);
      // 
      // buttonXMesh
      // 
      buttonXMesh.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
      buttonXMesh.Checked = true;
      buttonXMesh.ColorTable = DevComponents.DotNetBar.eButtonColor.BlueWithBackground;
      buttonXMesh.Image = IconResources.ICO_MODE_NOTHICKNESS;
      buttonXMesh.ImagePosition = DevComponents.DotNetBar.eImagePosition.Top;
      buttonXMesh.Location = new System.Drawing.Point(63, 4);
      buttonXMesh.Name = "buttonXMesh";
      buttonXMesh.Size = new System.Drawing.Size(69, 62);
      buttonXMesh.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
      buttonXMesh.TabIndex = 0;
      buttonXMesh.Text = "Mesh";
      buttonXMesh.Click += new System.EventHandler(buttonXMesh_Click);
      // 
      // groupPanelSizes
      // 
      groupPanelSizes.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      groupPanelSizes.CanvasColor = System.Drawing.SystemColors.Control;
      groupPanelSizes.ColorSchemeStyle = DevComponents.DotNetBar.eDotNetBarStyle.Office2007;
      groupPanelSizes.Controls.Add(numericUpDownResolution);
      groupPanelSizes.Controls.Add(labelX_Bitmap);
      groupPanelSizes.Controls.Add(labelXSizeX);
      groupPanelSizes.Controls.Add(numericUpDownSizeY);
      groupPanelSizes.Controls.Add(numericUpDownSizeX);
      groupPanelSizes.Controls.Add(labelXSizeY);
      groupPanelSizes.Controls.Add(sliderResolution);
      groupPanelSizes.DisabledBackColor = System.Drawing.Color.Empty;
      groupPanelSizes.Location = new System.Drawing.Point(9, 103);
      groupPanelSizes.Name = "groupPanelSizes";
      groupPanelSizes.Size = new System.Drawing.Size(471, 137);
      groupPanelSizes.Style.BackColor2SchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground2;
      groupPanelSizes.Style.BackColorGradientAngle = 90;
      groupPanelSizes.Style.BackColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground;
      groupPanelSizes.Style.BorderBottom = DevComponents.DotNetBar.eStyleBorderType.Solid;
      groupPanelSizes.Style.BorderBottomWidth = 1;
      groupPanelSizes.Style.BorderColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
      groupPanelSizes.Style.BorderLeft = DevComponents.DotNetBar.eStyleBorderType.Solid;
      groupPanelSizes.Style.BorderLeftWidth = 1;
      groupPanelSizes.Style.BorderRight = DevComponents.DotNetBar.eStyleBorderType.Solid;
      groupPanelSizes.Style.BorderRightWidth = 1;
      groupPanelSizes.Style.BorderTop = DevComponents.DotNetBar.eStyleBorderType.Solid;
      groupPanelSizes.Style.BorderTopWidth = 1;
      groupPanelSizes.Style.CornerDiameter = 4;
      groupPanelSizes.Style.CornerType = DevComponents.DotNetBar.eCornerType.Rounded;
      groupPanelSizes.Style.TextAlignment = DevComponents.DotNetBar.eStyleTextAlignment.Center;
      groupPanelSizes.Style.TextColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
      groupPanelSizes.Style.TextLineAlignment = DevComponents.DotNetBar.eStyleTextAlignment.Near;
      groupPanelSizes.StyleMouseDown.CornerType = DevComponents.DotNetBar.eCornerType.Square;
      groupPanelSizes.StyleMouseOver.CornerType = DevComponents.DotNetBar.eCornerType.Square;
      groupPanelSizes.TabIndex = 65;
      groupPanelSizes.Text = "Sizes";
      // 
      // numericUpDownResolution
      // 
      numericUpDownResolution.Location = new System.Drawing.Point(375, 60);
      numericUpDownResolution.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
      numericUpDownResolution.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
      numericUpDownResolution.Name = "numericUpDownResolution";
      numericUpDownResolution.Size = new System.Drawing.Size(69, 20);
      numericUpDownResolution.TabIndex = 55;
      numericUpDownResolution.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
      numericUpDownResolution.Value = new decimal(new int[] { 10, 0, 0, 0 });
      numericUpDownResolution.ValueChanged += new System.EventHandler(numericUpDownResolution_ValueChanged);
      // 
      // labelX_Bitmap
      // 
      labelX_Bitmap.BackColor = System.Drawing.Color.Transparent;
      labelX_Bitmap.BackgroundStyle.BackColor2 = System.Drawing.Color.AliceBlue;
      labelX_Bitmap.BackgroundStyle.BackColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarBackground2;
      labelX_Bitmap.BackgroundStyle.BorderBottom = DevComponents.DotNetBar.eStyleBorderType.Solid;
      labelX_Bitmap.BackgroundStyle.BorderColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarCaptionInactiveText;
      labelX_Bitmap.BackgroundStyle.BorderGradientAngle = 0;
      labelX_Bitmap.BackgroundStyle.BorderLeft = DevComponents.DotNetBar.eStyleBorderType.Solid;
      labelX_Bitmap.BackgroundStyle.BorderRight = DevComponents.DotNetBar.eStyleBorderType.Solid;
      labelX_Bitmap.BackgroundStyle.BorderTop = DevComponents.DotNetBar.eStyleBorderType.Solid;
      labelX_Bitmap.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
      labelX_Bitmap.ForeColor = System.Drawing.Color.Black;
      labelX_Bitmap.Location = new System.Drawing.Point(3, 96);
      labelX_Bitmap.Name = "labelX_Bitmap";
      labelX_Bitmap.Size = new System.Drawing.Size(460, 23);
      labelX_Bitmap.TabIndex = 54;
      labelX_Bitmap.TextAlignment = System.Drawing.StringAlignment.Center;
      // 
      // panelExMain
      // 
      panelExMain.CanvasColor = System.Drawing.SystemColors.Control;
      panelExMain.ColorSchemeStyle = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
      panelExMain.Controls.Add(groupPanelType);
      panelExMain.Controls.Add(buttonXHelp);
      panelExMain.Controls.Add(groupPanelSettings);
      panelExMain.Controls.Add(buttonXCancel);
      panelExMain.Controls.Add(groupPanelSizes);
      panelExMain.Controls.Add(buttonXOk);
      panelExMain.DisabledBackColor = System.Drawing.Color.Empty;
      panelExMain.Dock = System.Windows.Forms.DockStyle.Fill;
      panelExMain.Location = new System.Drawing.Point(0, 0);
      panelExMain.Name = "panelExMain";
      panelExMain.Size = new System.Drawing.Size(491, 363);
      panelExMain.Style.Alignment = System.Drawing.StringAlignment.Center;
      panelExMain.Style.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground;
      panelExMain.Style.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground2;
      panelExMain.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
      panelExMain.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
      panelExMain.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
      panelExMain.Style.GradientAngle = 90;
      panelExMain.TabIndex = 66;
      // 
      // ProjectSettingsDlg
      // 
      AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
      AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
      ClientSize = new System.Drawing.Size(491, 363);
      Controls.Add(panelExMain);
      FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
      MaximizeBox = false;
      MinimizeBox = false;
      Name = "ProjectSettingsDlg";
      StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      Text = "Project Settings";
      FormClosed += new System.Windows.Forms.FormClosedEventHandler(ProjectSettingsDlg_FormClosed);
      Load += new System.EventHandler(ProjectSettingsDlg_Load);
      KeyPress += new System.Windows.Forms.KeyPressEventHandler(ProjectSettingsDlg_KeyPress);
      ((System.ComponentModel.ISupportInitialize)numericUpDownSizeX).EndInit();
      ((System.ComponentModel.ISupportInitialize)numericUpDownSizeY).EndInit();
      ((System.ComponentModel.ISupportInitialize)numericUpDownCapSize).EndInit();
      groupPanelSettings.ResumeLayout(false);
      groupPanelType.ResumeLayout(false);
      groupPanelSizes.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)numericUpDownResolution).EndInit();
      panelExMain.ResumeLayout(false);
      ResumeLayout(false);
    }
  }
}
