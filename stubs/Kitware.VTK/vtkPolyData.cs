// Stand-in for Kitware.VTK (ActiViz, the .NET wrapper of the VTK visualization toolkit, not
// served): the polygonal data set the emboss decimator passes from its mesh conversion to its
// decimation window, with its points and polygon cells. It holds them as VTK does; no VTK filter
// or renderer is stood in.
using System.Collections.Generic;

namespace Kitware.VTK
{
  public class vtkPolyData
  {
    private vtkPoints m_points;
    private vtkCellArray m_polys;

    public static vtkPolyData New() => new vtkPolyData();

    public void SetPoints(vtkPoints points) => m_points = points;
    public vtkPoints GetPoints() => m_points;
    public void SetPolys(vtkCellArray polys) => m_polys = polys;
    public vtkCellArray GetPolys() => m_polys;
    public long GetNumberOfPoints() => m_points == null ? 0 : m_points.GetNumberOfPoints();
    public long GetNumberOfPolys() => m_polys == null ? 0 : m_polys.GetNumberOfCells();
    public double[] GetPoint(long id) => m_points.GetPoint(id);
  }

  public class vtkPoints
  {
    private readonly List<double[]> m_points = new List<double[]>();

    public static vtkPoints New() => new vtkPoints();

    public long InsertNextPoint(double x, double y, double z)
    {
      m_points.Add(new[] { x, y, z });
      return m_points.Count - 1;
    }

    public long GetNumberOfPoints() => m_points.Count;
    public double[] GetPoint(long id) => (double[])m_points[(int)id].Clone();
  }

  /// <summary>Cells as lists of point ids: InsertNextCell opens one, InsertCellPoint fills it.</summary>
  public class vtkCellArray
  {
    private readonly List<long[]> m_cells = new List<long[]>();
    private List<long> m_open;
    private int m_traversal;

    public static vtkCellArray New() => new vtkCellArray();

    public long InsertNextCell(int npts)
    {
      m_open = new List<long>(npts);
      m_cells.Add(null);
      return m_cells.Count - 1;
    }

    public void InsertCellPoint(long id)
    {
      m_open.Add(id);
      m_cells[m_cells.Count - 1] = m_open.ToArray();
    }

    public long GetNumberOfCells() => m_cells.Count;

    public void InitTraversal() => m_traversal = 0;

    /// <summary>Puts the next cell's point ids in the list; 0 past the last cell.</summary>
    public int GetNextCell(vtkIdList pts)
    {
      if (m_traversal >= m_cells.Count)
        return 0;
      pts.Reset();
      foreach (long id in m_cells[m_traversal++] ?? new long[0])
        pts.InsertNextId(id);
      return 1;
    }
  }

  public class vtkIdList
  {
    private readonly List<long> m_ids = new List<long>();

    public static vtkIdList New() => new vtkIdList();

    public void Reset() => m_ids.Clear();
    public long InsertNextId(long id) { m_ids.Add(id); return m_ids.Count - 1; }
    public long GetNumberOfIds() => m_ids.Count;
    public long GetId(long i) => m_ids[(int)i];
  }
}
