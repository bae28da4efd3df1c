// Stand-in for Kitware.VTK (ActiViz, the .NET wrapper of the VTK visualization toolkit, not
// served): the polygonal data set the emboss decimator passes from its mesh conversion to its
// decimation window. Plain: it holds nothing.
namespace Kitware.VTK
{
  public class vtkPolyData
  {
  }
}
