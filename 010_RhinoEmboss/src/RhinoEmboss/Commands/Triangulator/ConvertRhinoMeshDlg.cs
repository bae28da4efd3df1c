using System;
using System.Drawing;
using System.Windows.Forms;
using Kitware.VTK;
using Rhino.Geometry;

namespace RhinoEmboss.Commands.Triangulator
{
  /// <summary>
  /// Converts a Rhino mesh into VTK polygonal data while showing a progress bar, then closes with
  /// OK; the result is PolyData. Quads become two triangles.
  /// </summary>
  public class ConvertRhinoMeshDlg : Form
  {
    private readonly Mesh mesh;
    private ProgressBar progressBar;

    public ConvertRhinoMeshDlg(Mesh mesh)
    {
      this.mesh = mesh;
      InitializeComponent();
    }

    /// <summary>The converted mesh, null until the dialog has run.</summary>
    public vtkPolyData PolyData { get; private set; }

    /// <summary>The mesh's vertices as points and its faces as triangles.</summary>
    internal static vtkPolyData ToPolyData(Mesh mesh, Action<int> progress = null)
    {
      vtkPoints points = vtkPoints.New();
      foreach (Point3f p in mesh.Vertices)
        points.InsertNextPoint(p.X, p.Y, p.Z);
      vtkCellArray polys = vtkCellArray.New();
      for (int i = 0; i < mesh.Faces.Count; i++)
      {
        MeshFace face = mesh.Faces[i];
        AddTriangle(polys, face.A, face.B, face.C);
        if (face.IsQuad)
          AddTriangle(polys, face.A, face.C, face.D);
        // Progress is reported every 1000 faces, as a percentage in integer arithmetic. For
        // example, face 3000 of 12000 reports 25.
        if (progress != null && i % 1000 == 0)
          progress(i * 100 / mesh.Faces.Count);
      }
      vtkPolyData data = vtkPolyData.New();
      data.SetPoints(points);
      data.SetPolys(polys);
      return data;
    }

    private static void AddTriangle(vtkCellArray polys, int a, int b, int c)
    {
      polys.InsertNextCell(3);
      polys.InsertCellPoint(a);
      polys.InsertCellPoint(b);
      polys.InsertCellPoint(c);
    }

    private void OnShown(object sender, EventArgs e)
    {
      // With no mesh or no faces the dialog closes with Cancel, and PolyData stays null.
      if (mesh == null || mesh.Faces.Count == 0)
      {
        DialogResult = DialogResult.Cancel;
        Close();
        return;
      }
      // The conversion runs on the UI thread. DoEvents lets the progress bar repaint meanwhile.
      PolyData = ToPolyData(mesh, value => { progressBar.Value = Math.Min(100, value); Application.DoEvents(); });
      progressBar.Value = 100;
      DialogResult = DialogResult.OK;
      Close();
    }

    private void InitializeComponent()
    {
      progressBar = new ProgressBar { Dock = DockStyle.Fill, Maximum = 100 };
      SuspendLayout();
      AutoScaleDimensions = new SizeF(96f, 96f);
      AutoScaleMode = AutoScaleMode.Dpi;
      ClientSize = new Size(300, 40);
      Controls.Add(progressBar);
      FormBorderStyle = FormBorderStyle.FixedToolWindow;
      Name = "ConvertRhinoMeshDlg";
      Padding = new Padding(8);
      StartPosition = FormStartPosition.CenterScreen;
      Text = LocalizationGlobal.Localization.Localize.sDecimator;
      Shown += OnShown;
      ResumeLayout(false);
    }
  }
}
