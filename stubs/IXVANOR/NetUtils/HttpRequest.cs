// Stand-in for the maker's IXVANOR library (not in the first commit): its HTTP helper. Plain: no
// download is made and nothing is run.
using System;
using System.Threading.Tasks;

namespace IXVANOR.NetUtils
{
  public static class HttpRequest
  {
    /// <summary>Would download the file at the address and run it; here it completes at once.</summary>
    public static Task DownloadAndExecute(string url, IProgress<long> progress) => Task.CompletedTask;
  }
}
