// Stand-in for the maker's IXVANOR.Json library (not in the first commit): JSON to and from
// data-contract objects, done by the framework's DataContractJsonSerializer.
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace IXVANOR.Json
{
  public static class Parser
  {
    /// <summary>Serializes a data-contract object to JSON text.</summary>
    public static string Parse<T>(T value, bool simpleDictionaries)
    {
      var serializer = new DataContractJsonSerializer(typeof(T), Settings(simpleDictionaries));
      using (var stream = new MemoryStream())
      {
        serializer.WriteObject(stream, value);
        return Encoding.UTF8.GetString(stream.ToArray());
      }
    }

    /// <summary>Reads a data-contract object from JSON text, encoded with the given encoding.</summary>
    public static T Parse<T>(string json, Encoding encoding, bool simpleDictionaries)
    {
      var serializer = new DataContractJsonSerializer(typeof(T), Settings(simpleDictionaries));
      using (var stream = new MemoryStream(encoding.GetBytes(json)))
      using (var reader = JsonReaderWriterFactory.CreateJsonReader(stream, encoding, System.Xml.XmlDictionaryReaderQuotas.Max, null))
        return (T)serializer.ReadObject(reader);
    }

    private static DataContractJsonSerializerSettings Settings(bool simpleDictionaries) =>
      new DataContractJsonSerializerSettings { UseSimpleDictionaryFormat = simpleDictionaries };
  }
}
