/*
 * Reads an object of type T from bytes holding binary XML through DataContractSerializer, and
 * yields the type's default value if reading fails.
 */
using System;
using System.Linq;

using System.IO;
using System.Xml;
using System.Runtime.Serialization;

using Rhino.Geometry;

namespace ClayMeshing
{
    static class SerializedObjectReader
    {
        internal static T Deserialize<T>(byte[] data)
        {
            try
            {
                using (var reader = new System.IO.MemoryStream(data))
                {
                    reader.Position = 0;
                    DataContractSerializer deserializer = new DataContractSerializer(typeof(T));
                    // Max quotas lift the reader's size limits, so large payloads are not refused.
                    using (XmlDictionaryReader readerXml = XmlDictionaryReader.CreateBinaryReader(reader, XmlDictionaryReaderQuotas.Max))
                    {
                        return (T)deserializer.ReadObject(readerXml);
                    }
                }
            }
            catch (Exception)
            {
                // Callers get null or zero here and must check for it.
                return default(T);
            }
        }
    }
}
