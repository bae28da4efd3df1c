// Stand-in for the Grasshopper SDK (not served): the kernel's enumerations.
namespace Grasshopper.Kernel
{
  public enum GH_ParamAccess { item = 0, list = 1, tree = 2 }
  public enum GH_RuntimeMessageLevel { Blank = 0, Remark = 1, Warning = 10, Error = 20 }
}
