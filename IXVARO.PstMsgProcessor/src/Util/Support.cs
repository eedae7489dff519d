using VELMELIA.GenUtils.Windows;
using IXVARO.PstMsgProcessor.Output;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace IXVARO.PstMsgProcessor.Util
{
    public static class Support
    {
        // WARNING: NEVER convert the constants in this block to something environmental or from a config file
        // If the strings in here are altered, PST processing will break

        private const string AttachmentStreamNamePrefix = "__attach_version1.0_#";

        private const string EmbeddedMessageStreamName = "__substg1.0_3701000D";

        private const string NameIdStorage = "__nameid_version1.0";

        private const string NoSubject = "[No Subject]";

        private const string PstRootFolderName = "Top of Outlook data file";

        private const string RecipientStreamNamePrefix = "__recip_version1.0_#";

        private const string RootEntryStreamName = "Root Entry";

        private const string TopPstFolderName = "Top of Personal Folders";

        /// <summary>
        ///     Buffer the entire input pst into a local byte array
        /// </summary>
        /// <param name="inputFile">the filename of the pst file to buffer</param>
        /// <returns>a byte array containing the contents of the pst file</returns>
        public static byte[] BufferInputFile(string inputFile)
        {
            try
            {
                return FileExtensions.ReadAllBytes(inputFile);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        ///     Cleans a string by trimming any leading or trailing whitespace and removing whitespace characters and control
        ///     characters from the string.
        /// </summary>
        /// <param name="s">the string to clean</param>
        /// <returns>a cleaned string</returns>
        public static string CleanString(this string s)
        {
            s = s.Trim();

            return new string(s.Where(c => !char.IsControl(c)).ToArray());
        }

        /// <summary>
        ///     Returns a windows safe file name from a message subject and the supplied extension
        /// </summary>
        /// <param name="subject">the message subject from which to base the output file name</param>
        /// <param name="extension">the desired extension for the output file</param>
        /// <returns>a windows safe output file name</returns>
        public static string FileTitleFromSubject(string subject, string extension)
        {
            string name = FileExtensions.ToSafeWindowsFileName(subject ?? "", " ");

            if (string.IsNullOrWhiteSpace(name))
            {
                name = NoSubject;
            }

            return name + "." + extension;
        }

        /// <summary>
        /// Cleans up the folder path to be stored with the output object
        /// </summary>
        /// <param name="embeddedPath">the full, top of data file path for the message</param>
        /// <returns>the cleaned-up path for the message to be embedded with the output object</returns>
        public static string FormatItemPath(string embeddedPath)
        {
            string path = embeddedPath.Replace(TopPstFolderName + "\\", string.Empty);
            path = path.Replace(PstRootFolderName, string.Empty);

            if (path.StartsWith("\\"))
            {
                path = path.TrimStart('\\');
            }

            if (path.EndsWith("\\"))
            {
                path = path.TrimEnd('\\');
            }

            return path;
        }

        /// <summary>
        /// Converts data of a specific type to a byte array based upon the propertyType supplied
        /// </summary>
        /// <param name="data">the data to interpret and convert to a byte array</param>
        /// <param name="propType">the specified propertyType to perform the interpretation and conversion</param>
        /// <returns>a byte array interpreted and converted from the data object given the propertyType</returns>
        public static byte[] GetBytesForObject(object data, PropertyType propType)
        {
            switch (propType)
            {
                case PropertyType.PtypInteger16:
                    return BitConverter.GetBytes((short)data);

                case PropertyType.PtypInteger32:
                case PropertyType.PtypErrorCode:
                    return BitConverter.GetBytes((int)data);

                case PropertyType.PtypCurrency:
                case PropertyType.PtypInteger64:
                    return BitConverter.GetBytes((long)data);

                case PropertyType.PtypFloating32:
                    return BitConverter.GetBytes((float)data);

                case PropertyType.PtypFloating64:
                    return BitConverter.GetBytes((double)data);

                case PropertyType.PtypBoolean:
                    return BitConverter.GetBytes((bool)data);

                case PropertyType.PtypFloatingTime:
                    return Bytes.ToFloatingTimeBytes((DateTime)data);

                case PropertyType.PtypTime:
                    return Bytes.ToDateTimeBytes((DateTime)data);

                case PropertyType.PtypGuid:
                    return ((Guid)data).ToByteArray();

                case PropertyType.PtypString8:
                    return Encoding.UTF8.GetBytes(data.ToString());

                case PropertyType.PtypString:
                    return Encoding.Unicode.GetBytes(data.ToString());

                case PropertyType.PtypObject:
                case PropertyType.PtypServerId:
                case PropertyType.PtypRestriction:
                case PropertyType.PtypRuleAction:
                case PropertyType.PtypBinary:
                    return (byte[])data;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns an enum value representing the storage type of the provided object name string
        /// </summary>
        /// <param name="objectName">the name of the stream object in an OLE storage object that is to be classified</param>
        /// <returns>a MessageStorageType enum value classifying the type of storage that objectName represents</returns>
        public static MessageStorageType GetMessageStorageType(this string objectName)
        {
            if (string.IsNullOrWhiteSpace(objectName))
            {
                return MessageStorageType.Unknown;
            }

            if (objectName == RootEntryStreamName)
            {
                return MessageStorageType.TopLevel;
            }

            if (objectName == NameIdStorage)
            {
                return MessageStorageType.NameId;
            }

            if (objectName == EmbeddedMessageStreamName)
            {
                return MessageStorageType.EmbeddedMessage;
            }

            if (objectName.StartsWith(AttachmentStreamNamePrefix))
            {
                return MessageStorageType.Attachment;
            }

            if (objectName.StartsWith(RecipientStreamNamePrefix))
            {
                return MessageStorageType.Recipient;
            }

            return MessageStorageType.Unknown;
        }

        /// <summary>
        /// Classifies the desired PropertyType into a category describing how the data is expected to be stored
        /// </summary>
        /// <param name="propType">the PropertyType to classify</param>
        /// <returns>a PropertyCategory, representing how the data for a particular PropertyType is stored</returns>
        public static PropertyTypeCategory GetPropertyTypeCategory(this PropertyType propType)
        {
            switch (propType)
            {
                case PropertyType.PtypInteger16:
                case PropertyType.PtypInteger32:
                case PropertyType.PtypFloating32:
                case PropertyType.PtypFloating64:
                case PropertyType.PtypCurrency:
                case PropertyType.PtypFloatingTime:
                case PropertyType.PtypErrorCode:
                case PropertyType.PtypBoolean:
                case PropertyType.PtypInteger64:
                case PropertyType.PtypTime:
                    return PropertyTypeCategory.FixedLength;

                case PropertyType.PtypObject:
                case PropertyType.PtypString8:
                case PropertyType.PtypString:
                case PropertyType.PtypGuid:
                case PropertyType.PtypServerId:
                case PropertyType.PtypRestriction:
                case PropertyType.PtypRuleAction:
                case PropertyType.PtypBinary:
                    return PropertyTypeCategory.VariableLength;

                case PropertyType.PtypMultipleInteger16:
                case PropertyType.PtypMultipleInteger32:
                case PropertyType.PtypMultipleFloating32:
                case PropertyType.PtypMultipleFloating64:
                case PropertyType.PtypMultipleCurrency:
                case PropertyType.PtypMultipleFloatingTime:
                case PropertyType.PtypMultipleInteger64:
                case PropertyType.PtypMultipleTime:
                case PropertyType.PtypMultipleGuid:
                    return PropertyTypeCategory.FixedLengthMultipleValue;

                case PropertyType.PtypMultipleString8:
                case PropertyType.PtypMultipleString:
                case PropertyType.PtypMultipleBinary:
                    return PropertyTypeCategory.VariableLengthMultipleValue;

                default:
                    return PropertyTypeCategory.Null;
            }
        }

        /// <summary>
        /// Creates a timezone definition object given the timezone data in the 0x8233 property
        /// </summary>
        /// <param name="data">the binary data from the 0x8233 property</param>
        /// <returns>a the constructed timezone definition object from the data</returns>
        public static AppointmentTimeZone GetTimeZoneDefinition(this byte[] data)
        {
            ushort ruleOffset = BitConverter.ToUInt16(data, 2);
            uint numDescChars = BitConverter.ToUInt16(data, 6) * 2u;
            if (8L + numDescChars + 2L > data.Length)
            {
                throw new ArgumentException("The time zone name extends past the end of the data.", nameof(data));
            }

            byte[] descBytes = new byte[numDescChars];
            Array.Copy(data, 8, descBytes, 0, numDescChars);
            var name = Encoding.Unicode.GetString(descBytes);
            ushort numRules = BitConverter.ToUInt16(data, 8 + (int)numDescChars);
            if (ruleOffset + 4L + numRules * 66L > data.Length)
            {
                throw new ArgumentException("The time zone rules extend past the end of the data.", nameof(data));
            }

            var rules = new List<AppointmentTimeZoneRule>();
            for (int i = 0; i < numRules; i++)
            {
                byte[] ruleBytes = new byte[66];
                Array.Copy(data, ruleOffset + 4 + i * 66, ruleBytes, 0, 66);
                var rule = AppointmentTimeZoneRule.GenerateTimeZoneRule(ruleBytes);
                rules.Add(rule);
            }

            return new AppointmentTimeZone(name, rules);
        }

        /// <summary>
        /// Gets the binary definition for a timezone given the timezone definition object
        /// </summary>
        /// <param name="timeZoneDef">the timezone defintion object containing the information to get the bytes of</param>
        /// <returns>the binary representation of the timezone</returns>
        public static byte[] GetTimeZoneDefinitionBytes(this AppointmentTimeZone timeZoneDef)
        {
            short nameLen = (short)timeZoneDef.Name.Length;
            short ruleOffsetStart = (short)(6 + nameLen * 2);
            int idx = ruleOffsetStart + 4;

            var data = new byte[idx + timeZoneDef.Rules.Count * 66];

            data[0] = 2;
            data[1] = 1;
            Array.Copy(BitConverter.GetBytes(ruleOffsetStart), 0, data, 2, 2);
            Array.Copy(BitConverter.GetBytes((short)2), 0, data, 4, 2);
            Array.Copy(BitConverter.GetBytes(nameLen), 0, data, 6, 2);
            Array.Copy(Encoding.Unicode.GetBytes(timeZoneDef.Name), 0, data, 8, nameLen * 2);
            Array.Copy(BitConverter.GetBytes((short)timeZoneDef.Rules.Count), 0, data, idx - 2, 2);

            foreach (var r in timeZoneDef.Rules)
            {
                Array.Copy(r.GetBytes(), 0, data, idx, 66);
                idx += 66;
            }

            return data;
        }

        /// <summary>
        /// Inflates a deflated byte buffer given the buffer, the deflated size and the inflated size
        /// </summary>
        /// <param name="buffer">the byte array to be inflated</param>
        /// <param name="storedSize">the deflated size of the buffer to be inflated</param>
        /// <param name="inflatedSize">the inflated size the buffer will be when it is inflated</param>
        /// <returns>the inflated byte buffer</returns>
        public static byte[] InflateBlockData(byte[] buffer, uint storedSize, uint inflatedSize)
        {
            if (buffer != null && storedSize > buffer.Length)
            {
                throw new ArgumentException("The stored size exceeds the length of the buffer.", nameof(storedSize));
            }

            byte[] baDataCompressed = new byte[storedSize];
            Array.Copy(buffer, baDataCompressed, storedSize);
            byte[] inflatedBytes = new byte[inflatedSize];
            using (var memoryStream = new MemoryStream(baDataCompressed))
            {
                memoryStream.ReadByte();
                memoryStream.ReadByte();
                using (var deflateStream = new DeflateStream(memoryStream, CompressionMode.Decompress))
                {
                    int total = 0;
                    int read;
                    while (total < inflatedBytes.Length && (read = deflateStream.Read(inflatedBytes, total, inflatedBytes.Length - total)) > 0)
                    {
                        total += read;
                    }
                }
            }

            return inflatedBytes;
        }

        /// <summary>
        /// Reads a byte buffer from a file given the position in the file and the length to read.
        /// </summary>
        /// <param name="fileName">the name of the file to read</param>
        /// <param name="position">the position to start reading from within the file</param>
        /// <param name="length">the number of bytes to read into the buffer from the file</param>
        /// <returns>a byte buffer from a section of a file</returns>
        public static byte[] ReadSelectedBytes(string fileName, long position, int length)
        {
            using (FileStream fs = FileExtensions.OpenRead(fileName, null, 8096) as FileStream)
            {
                var buffer = new byte[length];

                fs.Seek(position, SeekOrigin.Begin);
                fs.Lock(position, length);
                fs.Read(buffer, 0, length);
                fs.Unlock(position, length);

                return buffer;
            }
        }

        /// <summary>
        /// Returns the byte in a file at the specified position
        /// </summary>
        /// <param name="fileName">the file in which to read a single byte</param>
        /// <param name="position">the 0-based index of the position in the file at which to read the byte</param>
        /// <returns>the byte in the file at the specified position</returns>
        public static byte ReadSingleByte(string fileName, long position)
        {
            using (FileStream fs = FileExtensions.OpenRead(fileName, null, 8096) as FileStream)
            {
                fs.Seek(position, SeekOrigin.Begin);
                fs.Lock(position, 1);
                byte ret = (byte)fs.ReadByte();
                fs.Unlock(position, 1);

                return ret;
            }
        }

        /// <summary>
        /// Converts a sequence of bytes from a buffer to a string representation, 
        /// which will contain the hex representation of the bytes from the offsets specified
        /// </summary>
        /// <param name="bytes">the buffer containing the bytes to convert</param>
        /// <param name="start">the 0-based index of the first position in bytes to start converting</param>
        /// <param name="length">the number of bytes to convert from bytes</param>
        /// <returns>a string with the hex values of the specified bytes</returns>
        public static string StringifyBytes(byte[] bytes, uint start, int length)
        {
            var reps = new string[length];
            for (uint i = start; i < start + length; ++i)
            {
                reps[i - start] = Bytes.HexByte(bytes[i], true);
            }

            return "{ " + string.Join(", ", reps) + " }";
        }
    }
}
