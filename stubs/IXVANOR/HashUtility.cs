// Stand-in for the maker's IXVANOR library (not in the first commit): text hashing.
using System.Security.Cryptography;
using System.Text;

namespace IXVANOR
{
  public static class HashUtility
  {
    /// <summary>The SHA-256 hash of the text's UTF-8 bytes, as lowercase hexadecimal.</summary>
    public static string ComputeHash(string text)
    {
      using (var sha = SHA256.Create())
      {
        var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(text));
        var builder = new StringBuilder(hash.Length * 2);
        foreach (var b in hash)
          builder.Append(b.ToString("x2"));
        return builder.ToString();
      }
    }
  }
}
