/*
 * Shows a progress dialog that builds the project's mesh on a BackgroundWorker once the form
 * loads. Progress reports from the worker drive the bar. When the work completes, the result is
 * either reported as a failure or turned into a Rhino object: a sphere texture mapping is applied,
 * then the mesh is either swapped into the edited object or added as a new one, all inside one
 * undo record. The MakingMesh flag stops the user from closing the dialog while this runs. The
 * dialog then closes itself.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using EmbossOptions;
using LocalizationGlobal.Localization;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Render;

namespace RhinoEmboss.Commands.Emboss.OutputMesh
{
  public class OutputMeshDlg : Form
  {
    #region Variables

    private readonly Guid CavityCoreID;
    private readonly Guid EditingMesh;
    private BackgroundWorker worker;
    /// <summary>
    /// Set on the worker thread when work starts. It is cleared in WorkFinished before each Close
    /// call, because ClosingDlg cancels any close while it is true.
    /// </summary>
    private bool MakingMesh;
    private IContainer components = null;
    private ProgressBar progressBar1;

    #endregion

    #region Constructor & Dispose

    public OutputMeshDlg(Guid editingMesh, Guid editingCavityCore)
    {
      EditingMesh = editingMesh;
      CavityCoreID = editingCavityCore;
      InitializeComponent();
    }

    private void OnLoad(object sender, EventArgs e)
    {
      worker = new BackgroundWorker() { WorkerSupportsCancellation = true, WorkerReportsProgress = true };
      worker.DoWork += Work;
      worker.ProgressChanged += ProgressChanged;
      worker.RunWorkerCompleted += WorkFinished;
      // The build starts only when the form loads, so the bar is already visible for the first
      // progress report.
      worker.RunWorkerAsync();
    }

    private void Work(object sender, DoWorkEventArgs e)
    {
      MakingMesh = true;
      // Runs off the UI thread. The worker is passed in so CreateMesh can report progress, and the
      // returned object reaches WorkFinished as e.Result.
      e.Result = EmbossContext.Instance.Project.CreateMesh(worker);
    }

    private void CreateMesh(Mesh mesh)
    {
      RhinoEmbossMainUserControl.SaveInfoToRhinoObj(mesh, Guid.Empty);

      BoundingBox bbox = mesh.GetBoundingBox(false);
      // The sphere is centred on the bounding box, with a radius of half its diagonal, so it
      // encloses the mesh. For example, a 2×2×1 box has a diagonal of 3, giving a radius of 1.5.
      TextureMapping mapping = TextureMapping.CreateSphereMapping(new Sphere(bbox.Center, bbox.Diagonal.Length / 2));
      mesh.TextureCoordinates.SetTextureCoordinates(mapping);

      uint undo = RhinoDoc.ActiveDoc.BeginUndoRecord(Localize.sRhinoEmboss);
      Guid id = Guid.Empty;

      // A non-empty id means an existing object is being edited. It is made visible and its
      // geometry replaced, keeping the same id. Otherwise a new mesh object is added.
      if (EditingMesh != Guid.Empty)
      {
        RhinoDoc.ActiveDoc.Objects.Show(EditingMesh, true);
        RhinoDoc.ActiveDoc.Objects.Replace(EditingMesh, mesh);
        id = EditingMesh;
      }
      else id = RhinoDoc.ActiveDoc.Objects.AddMesh(mesh);

      RhinoObject obj = RhinoDoc.ActiveDoc.Objects.Find(id);
      // Render meshes are built for whichever object now holds the mesh, then committed before the
      // redraw and the end of the undo record.
      obj.CreateMeshes(MeshType.Render, new MeshingParameters(), false);
      obj.CommitChanges();

      RhinoDoc.ActiveDoc.Views.Redraw();
      RhinoDoc.ActiveDoc.EndUndoRecord(undo);
    }

    private void ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
      setProgress(e.ProgressPercentage);
    }

    private void WorkFinished(object sender, RunWorkerCompletedEventArgs e)
    {
      // e.Error is tested first, so e.Result is never read when the work threw. MakingMesh is
      // cleared before Close, otherwise ClosingDlg would cancel the close.
      if (e.Error != null || e.Result == null)
      {
        MessageBox.Show(Localize.sThere_Is_a_Problem_Creating_The_Geometry, Localize.sEmboss);
        MakingMesh = false;
        Close();
        return;
      }

      CreateMesh(e.Result as Mesh);

      setProgress(100);
      MakingMesh = false;
      Close();
    }

    private delegate void ProgressDelegate(int val);
    private void setProgress(int val)
    {
      // When called from a non-UI thread, Invoke re-enters this method on the UI thread, which
      // then sets the bar directly.
      if (InvokeRequired)
      {
        ProgressDelegate handler = setProgress;
        Invoke(handler, new object[] { val });
        return;
      }

      progressBar1.Value = val;
    }

    private void ClosingDlg(object sender, FormClosingEventArgs e)
    {
      // Any close attempted while the mesh is being made, including the title-bar button, is
      // refused with a message.
      if (MakingMesh)
      {
        MessageBox.Show(Localize.sRhinoEmbossIsAddingTheMeshToRhino, Localize.sEmboss, MessageBoxButtons.OK, MessageBoxIcon.Error);
        e.Cancel = true;
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null) components.Dispose();
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      progressBar1 = new ProgressBar();
      SuspendLayout();
      // 
      // progressBar1
      // 
      progressBar1.Dock = DockStyle.Fill;
      progressBar1.Location = new System.Drawing.Point(10, 10);
      progressBar1.Name = "progressBar1";
      progressBar1.Size = new System.Drawing.Size(437, 43);
      progressBar1.TabIndex = 0;
      // 
      // OutputMeshDlg
      // 
      AutoScaleDimensions = new System.Drawing.SizeF(96f, 96f);
      AutoScaleMode = AutoScaleMode.Dpi;
      ClientSize = new System.Drawing.Size(457, 63);
      Controls.Add(progressBar1);
      FormBorderStyle = FormBorderStyle.FixedToolWindow;
      Name = "OutputMeshDlg";
      Padding = new Padding(10);
      StartPosition = FormStartPosition.CenterScreen;
      Text = "Output Mesh";
      FormClosing += ClosingDlg;
      Load += OnLoad;
      ResumeLayout(false);
    }
    #endregion
  }
}
