using IXVARO.Dps.Mail.Mime;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace IXVARO.Dps.Mail
{
    /// <summary>
    /// Location of one message inside a MIME store: byte offset, length and message index. It
    /// round-trips through XmlSerializer, so it keeps a public parameterless constructor and
    /// settable properties.
    /// </summary>
    public class MimeStoreInfo
    {
        public MimeStoreInfo()
        {
        }

        public MimeStoreInfo(int length, long offset, int messageIndex)
        {
            Length = length;
            // Offset is a long so stores larger than 2 GB can be addressed, while a single message
            // Length stays an int.
            Offset = offset;
            MessageIndex = messageIndex;
        }

        public MimeStoreInfo(IxvaroMimeStoreExpander.MimeStoreItem item)
        {
            Length = item.Length;
            Offset = item.Offset;
            MessageIndex = item.MessageIndex;
        }

        public int Length { get; set; }

        public int MessageIndex { get; set; }

        public long Offset { get; set; }


        /// <summary>
        ///     Get a deserialized MimeStoreInfoItem array. This should contain all the contents of a list file for a given
        ///     email.
        /// </summary>
        /// <param name="additionalData">The full contents of a list file.</param>
        /// <returns>The deserialized MimeStoreInfo item.</returns>
        public static MimeStoreInfo[] GetDeserializedMimeStoreInfoList(string additionalData)
        {
            // The serializer type must match the array type used in
            // GetSerializedMimeStoreInfoList, or the root element will not be recognised.
            var xmlSerializer = new XmlSerializer(typeof(MimeStoreInfo[]));

            using (TextReader reader = new StringReader(additionalData))
            {
                return (MimeStoreInfo[])xmlSerializer.Deserialize(reader);
            }
        }

        /// <summary>
        ///     Creates a list of serialized mime store items. This method requires the user to pass all the MimeStoreInfo items
        ///     that are going to be serialized.
        /// </summary>
        /// <param name="infoList">The list of items that are going to be serialized.</param>
        /// <returns>The serialized MimeStoreInfo items.</returns>
        public static string GetSerializedMimeStoreInfoList(List<MimeStoreInfo> infoList)
        {
            // A null list throws here. An empty list serializes to an empty array element.
            return GetSerializedMimeStoreInfoList(infoList.ToArray());
        }

        /// <summary>
        ///     Creates a list of serialized mime store items and returns them as a string. This method requires the user to pass
        ///     all the MimeStoreInfo items that are going to be serialized.
        /// </summary>
        /// <param name="infoList">The list of items that are going to be serialized.</param>
        /// <returns>The serialized items as a string.</returns>
        public static string GetSerializedMimeStoreInfoList(MimeStoreInfo[] infoList)
        {
            var xmlSerializer = new XmlSerializer(typeof(MimeStoreInfo[]));

            using (var stringWriter = new StringWriter())
            {
                xmlSerializer.Serialize(stringWriter, infoList);
                return stringWriter.ToString();
            }
        }
    }
}
