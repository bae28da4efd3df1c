using System;
using System.Runtime.InteropServices;

using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.DocObjects;
using RhinoEmboss.Commands.Triangulator;
using System.Windows.Forms;
using EmbossOptions;
using Kitware.VTK;

namespace RhinoEmboss.Commands.Decimator
{
  /// <summary>
  /// The host identifies the command by this GUID, so it must stay unchanged between builds.
  /// </summary>
  [System.Runtime.InteropServices.Guid("8ED432B8-95E3-4246-A170-9087F1D06B4A")]
  public sealed class RhinoEmbossDecimator : Rhino.Commands.Command
  {
    #region Variables
    /// <summary>
    /// instance variable
    /// </summary>
    static RhinoEmbossDecimator mInstance;
    /// <summary>
    /// dialog
    /// </summary>
    private DecimatorDlg mDecimationDlg;
    #endregion

    #region Constructors
    /// <summary>
    /// Default RhinoEmboss constructor
    /// </summary>
    public RhinoEmbossDecimator()
    {
      // Instance refers to the most recently constructed command object.
      mInstance = this;
    }
    #endregion

    #region Properties

    /// <summary>
    /// returns instance
    /// </summary>
    public static RhinoEmbossDecimator Instance
    {
      get { return mInstance; }
    }

    /// <summary>
    /// gets an english string
    /// </summary>
    public override string EnglishName
    {
      get { return LocalizationGlobal.Localization.Common._ClayEmbossDecimator; }
    }

    /// <summary>
    /// gets a local string
    /// </summary>
    public override string LocalName
    {
      get { return LocalizationGlobal.Localization.Localize._ClayEmbossDecimator; }
    }
    #endregion

    #region command
    /// <summary>
    /// runcommand for decimator
    /// </summary>
    protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      //if not started
      if (EmbossContext.Instance.Manager == null || !((HostManager)EmbossContext.Instance.Manager).CheckLog())
        return Result.Failure;
      //32 bits not supported
      if (System.IntPtr.Size == 4)
      {
        MessageBox.Show(LocalizationGlobal.Localization.Localize.sRhinoEmbossRunsOnlyOnRhinoceros64bit, LocalizationGlobal.Localization.Localize.sRhinoEmboss, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        return Result.Failure;
      }
      //pickup convert mesh
      ObjRef pickRef;
      // The result code is not checked. A cancelled pick is caught below by the null pickRef.
      RhinoGet.GetOneObject(LocalizationGlobal.Localization.Localize.sSelect_a_mesh, false, ObjectType.Mesh, out pickRef);  
      //not valid geometry
      if (pickRef == null)
        return Result.Failure;
      Mesh mesh = pickRef.Mesh();
      if (mesh == null)
        return Result.Failure;
      //convert all quad to triangles
      mesh.Faces.ConvertQuadsToTriangles();
      //convert mesh to exact points
      ConvertRhinoMeshDlg dlg = new ConvertRhinoMeshDlg(mesh);
      // Cancelling the conversion ends the command before any decimation window is created.
      if (dlg.ShowDialog(RhinoApp.MainApplicationWindow) != System.Windows.Forms.DialogResult.OK)
        return Result.Failure;
      //get polydata
      vtkPolyData data = dlg.PolyData;
      if (data == null)
        return Result.Failure;
      //if dialog is null or disposed
      if (mDecimationDlg != null && mDecimationDlg.IsDisposed)
        mDecimationDlg = null;
      if (mDecimationDlg == null)
        mDecimationDlg = new DecimatorDlg(data,pickRef.ObjectId);
      // An existing visible window is reused as is and keeps its earlier data. Only one modeless
      // window is open at a time.
      if (!mDecimationDlg.Visible)
        mDecimationDlg.Show(RhinoApp.MainWindow());
      // Success is reported once the window is shown. The decimation itself happens later in the
      // window.
      return Result.Success;
    }
    #endregion
  }
}
