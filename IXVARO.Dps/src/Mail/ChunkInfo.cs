/*
 * Round-trips an offset and a count through XML text with XmlSerializer; the string built by
 * GetSerializedChunkInfo is the form GetDeserializedChunkInfo expects back.
 */
using System.IO;
using System.Xml.Serialization;

namespace IXVARO.Dps.Mail
{
    public class ChunkInfo
    {
        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create instances while
        /// deserializing.
        /// </summary>
        public ChunkInfo()
        {
        }

        public ChunkInfo(int offset, int count)
        {
            Offset = offset;
            Count = count;
        }

        /// <summary>
        /// Serialized under its property name, so renaming Count or Offset makes previously written
        /// strings deserialize with that value left at 0.
        /// </summary>
        public int Count { get; set; }

        public int Offset { get; set; }

        public static ChunkInfo GetDeserializedChunkInfo(string additionalData)
        {
            var xmlSerializer = new XmlSerializer(typeof(ChunkInfo));

            using (TextReader reader = new StringReader(additionalData))
            {
                // Malformed XML makes Deserialize throw InvalidOperationException.
                return (ChunkInfo)xmlSerializer.Deserialize(reader);
            }
        }

        //Create an xml serialized ChunkInfo item 
        public static string GetSerializedChunkInfo(int offset, int count)
        {
            return GetSerializedChunkInfo(new ChunkInfo(offset, count));
        }

        public static string GetSerializedChunkInfo(ChunkInfo chunkInfo)
        {
            var xmlSerializer = new XmlSerializer(typeof(ChunkInfo));

            using (var stringWriter = new StringWriter())
            {
                xmlSerializer.Serialize(stringWriter, chunkInfo);
                return stringWriter.ToString();
            }
        }
    }
}
