// Stand-in for the maker's IXVANOR library (not in the first commit): the update service client.
// Update services are plain here: no service is asked, and every check ends with an empty response
// (no result code, no data).
using System;
using System.Threading.Tasks;
using IXVANOR.NetUtils.Api;
using IXVANOR.Product;

namespace IXVANOR.Updater
{
  public enum UpdaterType
  {
    Manual
  }

  /// <summary>An update check for a product on a release channel and Rhino version.</summary>
  public class DataUpdaterRequest
  {
    public DataUpdaterRequest(IxvanorProduct product, string channel, int rhinoVersion)
    {
    }
  }

  public class DataUpdaterResponse
  {
    public bool NewVersionAvailable { get; set; }
    public string Product { get; set; }
    public string Url { get; set; }
  }

  public static class IxvanorUpdater
  {
    public static void CheckUpdates(UpdaterType type, DataUpdaterRequest request, Action<ResponseParser<DataUpdaterResponse>> callback)
    {
      callback(new ResponseParser<DataUpdaterResponse>());
    }

    public static Task<ResponseParser<DataUpdaterResponse>> CheckUpdates(int version, DataUpdaterRequest request)
    {
      return Task.FromResult(new ResponseParser<DataUpdaterResponse>());
    }
  }
}
