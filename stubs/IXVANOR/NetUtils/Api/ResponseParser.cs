// Stand-in for the maker's IXVANOR library (not in the first commit): a service response, the
// result code and its payload, beside the request wrapper RequestParser of part 011.
namespace IXVANOR.NetUtils.Api
{
  public class ResponseParser<T>
  {
    /// <summary>The service's result code; null when no service answered.</summary>
    public string Result { get; set; }

    public T Data { get; set; }
  }
}
