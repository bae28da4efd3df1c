using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Kitware.VTK;
using LocalizationGlobal.Localization;
using Rhino;
using Rhino.Geometry;
using RhinoEmboss.Commands.Decimator;

namespace RhinoEmboss.Commands.Triangulator
{
  /// <summary>
  /// Decimates the picked mesh: by percentage (that share of the triangles is removed) or by
  /// distance (edges shorter than it collapse), then smooths it the given number of times. Each
  /// decimation starts again from the picked mesh and replaces it in the document.
  /// </summary>
  public class DecimatorDlg : Form
  {
    private readonly vtkPolyData data;
    private readonly Guid objectId;
    private DevComponents.DotNetBar.ButtonX buttonPercentage;
    private DevComponents.DotNetBar.ButtonX buttonDistance;
    private NumericUpDown numericSmooth;
    private Label labelSmooth;
    private Label labelInfo;

    public DecimatorDlg(vtkPolyData data, Guid objectId)
    {
      this.data = data;
      this.objectId = objectId;
      InitializeComponent();
      labelInfo.Text = string.Format("{0} {1}", data?.GetNumberOfPolys() ?? 0, Localize.sFaces);
    }

    #region Decimation

    /// <summary>Decimates the picked mesh and puts the result in its place; null when nothing is left.</summary>
    internal Mesh Decimate(DecimationsParameters parameters)
    {
      // Always starts from the data the dialog was given, so repeated decimations do not stack.
      Mesh mesh = Decimate(data, parameters);
      if (mesh == null)
        return null;
      RhinoDoc doc = RhinoDoc.ActiveDoc;
      // The document is only changed if the picked object still exists. The decimated mesh is
      // returned either way.
      if (doc != null && doc.Objects.Find(objectId) != null)
      {
        uint undo = doc.BeginUndoRecord(Localize.sDecimator);
        doc.Objects.Replace(objectId, mesh);
        doc.EndUndoRecord(undo);
        doc.Views.Redraw();
      }
      labelInfo.Text = string.Format("{0} {1}", mesh.Faces.Count, Localize.sFaces);
      return mesh;
    }

    /// <summary>The decimated and smoothed triangle mesh of the data.</summary>
    internal static Mesh Decimate(vtkPolyData data, DecimationsParameters parameters)
    {
      if (data == null || data.GetNumberOfPoints() == 0 || parameters == null)
        return null;
      List<Point3d> points = new List<Point3d>();
      for (long i = 0; i < data.GetNumberOfPoints(); i++)
      {
        double[] p = data.GetPoint(i);
        points.Add(new Point3d(p[0], p[1], p[2]));
      }
      List<int[]> triangles = new List<int[]>();
      vtkIdList ids = vtkIdList.New();
      vtkCellArray polys = data.GetPolys();
      polys.InitTraversal();
      while (polys.GetNextCell(ids) != 0)
      {
        // Polygons fan out from their first point.
        for (int k = 1; k + 1 < ids.GetNumberOfIds(); k++)
          triangles.Add(new[] { (int)ids.GetId(0), (int)ids.GetId(k), (int)ids.GetId(k + 1) });
      }
      if (parameters is DecimationByPercentageParametrs byPercentage)
      {
        // The percentage is clamped to 0..100. For example, 1000 triangles at 30 gives a target of
        // 700.
        int target = (int)Math.Round(triangles.Count * (1.0 - Math.Max(0.0, Math.Min(100.0, byPercentage.Percentage)) / 100.0));
        // With no length limit, only the triangle count stops the collapsing.
        Collapse(points, triangles, target, double.MaxValue);
      }
      else if (parameters is DecimationByDistanceParametrs byDistance)
      {
        // With a target of zero, only the edge length stops the collapsing.
        Collapse(points, triangles, 0, byDistance.Error);
      }
      Smooth(points, triangles, parameters.SmmothFactor);

      Mesh mesh = new Mesh();
      // Renumbers only the points the kept triangles still use, so collapsed points are left out.
      Dictionary<int, int> map = new Dictionary<int, int>();
      foreach (int[] t in triangles)
      {
        foreach (int v in t)
        {
          if (!map.ContainsKey(v))
            map[v] = mesh.Vertices.Add(points[v]);
        }
        mesh.Faces.AddFace(map[t[0]], map[t[1]], map[t[2]]);
      }
      if (mesh.Faces.Count == 0)
        return null;
      mesh.Normals.ComputeNormals();
      return mesh;
    }

    private static Vector3d Normal(List<Point3d> points, int[] t)
    {
      return Vector3d.CrossProduct(points[t[1]] - points[t[0]], points[t[2]] - points[t[0]]);
    }

    /// <summary>
    /// Collapses the shortest edges into their middles until the triangle count falls to target or
    /// no edge shorter than maxLength is left. An edge whose collapse would turn a triangle over
    /// is kept, and so is the open border.
    /// </summary>
    private static void Collapse(List<Point3d> points, List<int[]> triangles, int target, double maxLength)
    {
      // Union-find: a collapsed point's parent is the point it merged into. The find step
      // compresses the path.
      int[] parent = Enumerable.Range(0, points.Count).ToArray();
      Func<int, int> find = null;
      find = v => parent[v] == v ? v : (parent[v] = find(parent[v]));
      List<HashSet<int>> faces = Enumerable.Range(0, points.Count).Select(i => new HashSet<int>()).ToList();
      for (int f = 0; f < triangles.Count; f++)
        foreach (int v in triangles[f])
          faces[v].Add(f);
      // Points of the open border stay where they are, so the outline is kept.
      Dictionary<long, int> edgeUse = new Dictionary<long, int>();
      foreach (int[] t in triangles)
      {
        for (int k = 0; k < 3; k++)
        {
          // An unordered edge as one number, min × count + max. With 10 points, the edge (7, 3)
          // gives 37. The border step below splits it back.
          long key = Math.Min(t[k], t[(k + 1) % 3]) * (long)points.Count + Math.Max(t[k], t[(k + 1) % 3]);
          edgeUse[key] = edgeUse.TryGetValue(key, out int n) ? n + 1 : 1;
        }
      }
      bool[] border = new bool[points.Count];
      foreach (long key in edgeUse.Where(e => e.Value == 1).Select(e => e.Key))
      {
        border[key / points.Count] = true;
        border[key % points.Count] = true;
      }
      bool[] removed = new bool[triangles.Count];
      int alive = triangles.Count;
      // Ordered by length, so Min is always the shortest edge. An edge shared by two triangles
      // gives equal tuples and is held once.
      SortedSet<Tuple<double, int, int>> queue = new SortedSet<Tuple<double, int, int>>();
      foreach (int[] t in triangles)
      {
        for (int k = 0; k < 3; k++)
        {
          int a = Math.Min(t[k], t[(k + 1) % 3]), b = Math.Max(t[k], t[(k + 1) % 3]);
          queue.Add(Tuple.Create(points[a].DistanceTo(points[b]), a, b));
        }
      }
      while (alive > target && queue.Count > 0)
      {
        Tuple<double, int, int> edge = queue.Min;
        queue.Remove(edge);
        if (edge.Item1 >= maxLength)
          break;
        int a = edge.Item2, b = edge.Item3;
        // Skips entries for points that have already been merged away.
        if (find(a) != a || find(b) != b || a == b)
          continue;
        double length = points[a].DistanceTo(points[b]);
        // Skips entries whose stored length no longer matches the current positions. These are
        // stale, because the edge was queued again after a move.
        if (Math.Abs(length - edge.Item1) > 1e-12)
          continue;
        // Collapsing two border points would change the outline.
        if (border[a] && border[b])
          continue;
        if (border[b])
        {
          // The border point stays: the other one moves onto it.
          int swap = a;
          a = b;
          b = swap;
        }
        // A border point keeps its place. Otherwise both points meet at their midpoint.
        Point3d middle = border[a] ? points[a] : (points[a] + points[b]) / 2.0;
        List<int> around = faces[a].Union(faces[b]).Where(f => !removed[f]).ToList();
        bool flips = false;
        foreach (int f in around)
        {
          int[] t = triangles[f];
          // Triangles that hold both points vanish with the collapse, so they are not tested for
          // flipping.
          if (t.Contains(a) && t.Contains(b))
            continue;
          Vector3d before = Normal(points, t);
          Point3d[] moved = t.Select(v => v == a || v == b ? middle : points[v]).ToArray();
          Vector3d after = Vector3d.CrossProduct(moved[1] - moved[0], moved[2] - moved[0]);
          // A non-positive dot product means the normal turned over or the triangle became flat.
          if (before * after <= 0)
          {
            flips = true;
            break;
          }
        }
        if (flips)
          continue;
        points[a] = middle;
        parent[b] = a;
        foreach (int f in around)
        {
          int[] t = triangles[f];
          for (int k = 0; k < 3; k++)
            if (t[k] == b)
              t[k] = a;
          // Triangles that now repeat a point are degenerate and are dropped from the count.
          if (t[0] == t[1] || t[1] == t[2] || t[0] == t[2])
          {
            removed[f] = true;
            alive--;
          }
          else
          {
            // Triangles of b now use a, so they are listed under a.
            faces[a].Add(f);
          }
        }
        faces[b].Clear();
        // Queues a's edges again with their new lengths. The old entries become stale.
        foreach (int f in faces[a].Where(f => !removed[f]))
        {
          int[] t = triangles[f];
          for (int k = 0; k < 3; k++)
          {
            int u = Math.Min(t[k], t[(k + 1) % 3]), w = Math.Max(t[k], t[(k + 1) % 3]);
            queue.Add(Tuple.Create(points[u].DistanceTo(points[w]), u, w));
          }
        }
      }
      // Compacts the list in place, so the caller's list holds the result.
      List<int[]> kept = new List<int[]>();
      for (int f = 0; f < triangles.Count; f++)
        if (!removed[f])
          kept.Add(triangles[f]);
      triangles.Clear();
      triangles.AddRange(kept);
    }

    /// <summary>Moves each inner point halfway to the mean of its neighbours, passes times.</summary>
    private static void Smooth(List<Point3d> points, List<int[]> triangles, int passes)
    {
      if (passes <= 0)
        return;
      Dictionary<long, int> edgeUse = new Dictionary<long, int>();
      List<HashSet<int>> neighbours = points.Select(p => new HashSet<int>()).ToList();
      foreach (int[] t in triangles)
      {
        for (int k = 0; k < 3; k++)
        {
          int a = t[k], b = t[(k + 1) % 3];
          neighbours[a].Add(b);
          neighbours[b].Add(a);
          long key = Math.Min(a, b) * (long)points.Count + Math.Max(a, b);
          edgeUse[key] = edgeUse.TryGetValue(key, out int n) ? n + 1 : 1;
        }
      }
      // Points on the open border keep their place.
      HashSet<int> border = new HashSet<int>();
      foreach (KeyValuePair<long, int> e in edgeUse.Where(e => e.Value == 1))
      {
        border.Add((int)(e.Key / points.Count));
        border.Add((int)(e.Key % points.Count));
      }
      for (int pass = 0; pass < passes; pass++)
      {
        // Each pass reads a snapshot, so the order in which points are visited does not change the
        // result.
        Point3d[] before = points.ToArray();
        for (int v = 0; v < points.Count; v++)
        {
          // Isolated points are skipped, which also avoids dividing by zero.
          if (border.Contains(v) || neighbours[v].Count == 0)
            continue;
          Point3d mean = Point3d.Origin;
          foreach (int n in neighbours[v])
            mean += before[n];
          mean /= neighbours[v].Count;
          // Halfway to the mean. For example, a point at 0 with a mean of 2 moves to 1.
          points[v] = (before[v] + mean) / 2.0;
        }
      }
    }

    #endregion

    #region Handlers

    private void ApplyMode(InputDlg.Mode mode)
    {
      using (InputDlg input = new InputDlg(mode))
      {
        if (input.ShowDialog(this) != DialogResult.OK)
          return;
        DecimationsParameters parameters = mode == InputDlg.Mode.ByDistance
          ? (DecimationsParameters)new DecimationByDistanceParametrs { Error = input.Value }
          : new DecimationByPercentageParametrs { Percentage = input.Value };
        // The number of smoothing passes, 0 to 100 from the spinner.
        parameters.SmmothFactor = (int)numericSmooth.Value;
        if (Decimate(parameters) == null)
          MessageBox.Show(Localize.sThere_Is_a_Problem_Creating_The_Geometry, Localize.sDecimator);
      }
    }

    private void ButtonPercentageClick(object sender, EventArgs e)
    {
      ApplyMode(InputDlg.Mode.ByPercentage);
    }

    private void ButtonDistanceClick(object sender, EventArgs e)
    {
      ApplyMode(InputDlg.Mode.ByDistance);
    }

    #endregion

    private void InitializeComponent()
    {
      buttonPercentage = new DevComponents.DotNetBar.ButtonX();
      buttonDistance = new DevComponents.DotNetBar.ButtonX();
      numericSmooth = new NumericUpDown();
      labelSmooth = new Label();
      labelInfo = new Label();
      SuspendLayout();
      buttonPercentage.Location = new System.Drawing.Point(10, 10);
      buttonPercentage.Size = new Size(180, 26);
      buttonPercentage.Text = Localize.sDecimate_by_Percentage;
      buttonPercentage.Click += ButtonPercentageClick;
      buttonDistance.Location = new System.Drawing.Point(10, 42);
      buttonDistance.Size = new Size(180, 26);
      buttonDistance.Text = Localize.sDecimate_by_Error;
      buttonDistance.Click += ButtonDistanceClick;
      labelSmooth.Location = new System.Drawing.Point(10, 78);
      labelSmooth.Size = new Size(110, 20);
      labelSmooth.Text = Localize.sSmooth_Level;
      numericSmooth.Location = new System.Drawing.Point(125, 76);
      numericSmooth.Size = new Size(65, 20);
      numericSmooth.Maximum = 100;
      labelInfo.Location = new System.Drawing.Point(10, 104);
      labelInfo.Size = new Size(180, 20);
      AutoScaleDimensions = new SizeF(96f, 96f);
      AutoScaleMode = AutoScaleMode.Dpi;
      ClientSize = new Size(200, 130);
      Controls.AddRange(new Control[] { buttonPercentage, buttonDistance, labelSmooth, numericSmooth, labelInfo });
      FormBorderStyle = FormBorderStyle.FixedToolWindow;
      Name = "DecimatorDlg";
      StartPosition = FormStartPosition.CenterScreen;
      Text = Localize.sDecimator;
      ResumeLayout(false);
    }
  }
}
