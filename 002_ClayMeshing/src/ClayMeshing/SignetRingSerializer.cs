/*
 * Converts a SignetRingTemplate to and from bytes with DataContractSerializer over the binary XML
 * encoding, so the bytes can only be read back with the matching binary reader. Serializing writes
 * into a memory stream and flushes it before copying the bytes out. Deserializing reads from the
 * start of the buffer with default reader quotas.
 */
namespace ClayMeshing
{
    using System.IO;
    using System.Runtime.Serialization;
    using System.Xml;

    using global::ClayKernel.SignetRingTemplate;

    internal static class SignetRingSerializer
    {
        public static string LookupText = StringTable.GetString(11960);

        public static byte[] SerializeTemplate(SignetRingTemplate template)
        {
            byte[] data;

            using (var stream = new MemoryStream())
            {
                var serializer =
                    new DataContractSerializer(
                        typeof(SignetRingTemplate));
                XmlDictionaryWriter binaryWriter = XmlDictionaryWriter.CreateBinaryWriter(stream);
                
                serializer.WriteObject(binaryWriter, template);
                // Without the flush the writer can still hold buffered output, and ToArray would
                // return incomplete data.
                binaryWriter.Flush();

                data = stream.ToArray();
            }

            return data;
        }

        public static SignetRingTemplate DeserializeTemplate(byte[] data)
        {
            using (var stream = new MemoryStream(data))
            {
                stream.Position = 0;
                var serializer = new DataContractSerializer(typeof(SignetRingTemplate));
                // A new quotas object carries the default limits, so data with strings or arrays
                // larger than those limits makes reading throw.
                using (XmlDictionaryReader binaryReader = XmlDictionaryReader.CreateBinaryReader(stream,new XmlDictionaryReaderQuotas()))
                {
                    return (SignetRingTemplate)serializer.ReadObject(binaryReader);
                }
            }
        }
    }
}
