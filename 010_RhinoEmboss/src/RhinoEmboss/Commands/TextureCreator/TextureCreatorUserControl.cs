using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using EmbossOptions;
using LocalizationGlobal.Localization;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using RhinoEmboss.Kernel;
using RhinoEmboss.UI.Controls;

namespace RhinoEmboss.Commands.TextureCreator
{
  /// <summary>
  /// Makes a texture from a relief: the picked mesh is sampled from above (or below) over its box
  /// into a gray image, white the highest, which joins the texture library under the given name.
  /// </summary>
  public class TextureCreatorUserControl : RhinoEmbossUserControl
  {
    private TextBox textBoxName;
    private NumericUpDown numericWidth;
    private NumericUpDown numericHeight;
    private CheckBox checkBoxUpside;
    private DevComponents.DotNetBar.ButtonX buttonMesh;
    private DevComponents.DotNetBar.ButtonX buttonCreate;
    private DevComponents.DotNetBar.ButtonX buttonClose;
    private ProgressBar progressBar;
    private Guid meshId;

    public TextureCreatorUserControl()
    {
      InitializeComponent();
      SetTopic(Localize.sTexture_Creator);
    }

    /// <summary>The mesh the texture is made from.</summary>
    internal Guid MeshId
    {
      get { return meshId; }
      set { meshId = value; }
    }

    /// <summary>
    /// Samples the mesh into a gray image of the size and adds it to the texture library; the new
    /// texture, or null when the name is taken or the mesh gives no image.
    /// </summary>
    internal static Texture CreateTexture(Mesh mesh, string name, Size size, bool upside, BackgroundWorker worker = null)
    {
      if (mesh == null || string.IsNullOrEmpty(name) || EmbossContext.Instance.TextureLibrary.ExistByName(name))
        return null;
      string file = Path.Combine(Path.GetTempPath(), name + ".png");
      if (!From3DtoBitmap.CreateBitmap(file, size, mesh, mesh.GetBoundingBox(true), upside, worker))
        return null;
      bool added = EmbossContext.Instance.TextureLibrary.AddNewTexture(file);
      File.Delete(file);
      return added ? EmbossContext.Instance.TextureLibrary.Textures.Find(t => t.Name == name) : null;
    }

    /// <summary>The texture of the picked mesh with the control's settings.</summary>
    internal Texture Create()
    {
      Mesh mesh = RhinoDoc.ActiveDoc?.Objects.Find(meshId)?.Geometry as Mesh;
      Size size = new Size((int)numericWidth.Value, (int)numericHeight.Value);
      BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true };
      worker.ProgressChanged += (s, a) => progressBar.Value = Math.Min(100, a.ProgressPercentage);
      Texture texture = CreateTexture(mesh, textBoxName.Text, size, checkBoxUpside.Checked, worker);
      progressBar.Value = 0;
      return texture;
    }

    private void ButtonMeshClick(object sender, EventArgs e)
    {
      if (RhinoGet.GetOneObject(Localize.sSelect_a_mesh, false, ObjectType.Mesh, out ObjRef objRef) == Result.Success && objRef != null)
        meshId = objRef.ObjectId;
    }

    private void ButtonCreateClick(object sender, EventArgs e)
    {
      if (Create() == null)
        MessageBox.Show(Localize.sThere_Is_a_Problem_Creating_The_Image, Localize.sTexture_Creator);
    }

    private void ButtonCloseClick(object sender, EventArgs e)
    {
      KillControl(false);
    }

    private void InitializeComponent()
    {
      textBoxName = new TextBox { Location = new System.Drawing.Point(5, 5), Width = 200, Text = Localize.sTextures };
      numericWidth = new NumericUpDown { Location = new System.Drawing.Point(5, 32), Width = 95, Minimum = 10, Maximum = 8000, Value = 512 };
      numericHeight = new NumericUpDown { Location = new System.Drawing.Point(110, 32), Width = 95, Minimum = 10, Maximum = 8000, Value = 512 };
      checkBoxUpside = new CheckBox { Location = new System.Drawing.Point(5, 59), Width = 200, Checked = true, Text = Localize.sUp };
      buttonMesh = new DevComponents.DotNetBar.ButtonX { Location = new System.Drawing.Point(5, 86), Size = new Size(95, 24), Text = Localize.sMesh };
      buttonCreate = new DevComponents.DotNetBar.ButtonX { Location = new System.Drawing.Point(110, 86), Size = new Size(95, 24), Text = Localize.sApply };
      buttonClose = new DevComponents.DotNetBar.ButtonX { Location = new System.Drawing.Point(5, 116), Size = new Size(95, 24), Text = Localize.sCancel };
      progressBar = new ProgressBar { Location = new System.Drawing.Point(5, 146), Width = 200, Height = 16 };
      buttonMesh.Click += ButtonMeshClick;
      buttonCreate.Click += ButtonCreateClick;
      buttonClose.Click += ButtonCloseClick;
      panelItems.Controls.AddRange(new Control[] { textBoxName, numericWidth, numericHeight, checkBoxUpside, buttonMesh, buttonCreate, buttonClose, progressBar });
      Name = "TextureCreatorUserControl";
    }
  }
}
