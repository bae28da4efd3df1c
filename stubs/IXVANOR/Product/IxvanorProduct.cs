// Stand-in for the maker's IXVANOR library (not in the first commit): the product a plug-in
// registers with the maker's services, by name and version.
namespace IXVANOR.Product
{
  public class IxvanorProduct
  {
    public IxvanorProduct(string name, string version)
    {
      Name = name;
      Version = version;
    }

    public string Name { get; }
    public string Version { get; }
  }

  /// <summary>A product with the version of the kernel it runs on.</summary>
  public class IxvanorProductWithKernel
  {
    public IxvanorProductWithKernel(IxvanorProduct product, string kernelVersion)
    {
    }
  }
}
