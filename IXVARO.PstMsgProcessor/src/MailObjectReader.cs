using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IXVARO.PstMsgProcessor.Output;
using IXVARO.PstMsgProcessor.Util;

namespace IXVARO.PstMsgProcessor
{
	public abstract class MailObjectReader
	{
		protected readonly RtfInMsgCompresserDecompresser Decompresser;
		protected EmailAttachment CurrentAttachment;
		protected Email CurrentMessage;

		protected MailObjectReader()
		{
			Decompresser = RtfInMsgCompresserDecompresser.GetInstance();
		}

		/// <summary>
		/// Get the contents of a byte[] value PropertyType as a list of byte[] objects, where each Item represents a value in the multi-value property.
		/// </summary>
		/// <param name="propertyType">The PropertyType of the value in the bytes.</param>
		/// <param name="bytesObj">The unboxed byte[] object.</param>
		/// <returns></returns>
		protected static List<byte[]> GetByteArrayPropertyAsMultipleByteArrays(PropertyType propertyType, object bytesObj)
		{
			var result = new List<byte[]>();
			if (propertyType != PropertyType.PtypMultipleBinary || bytesObj == null)
			{
				return result;
			}

			var bytes = bytesObj as byte[];
			if (bytes == null || bytes.Length < 4)
			{
				return result;
			}

			var count = BitConverter.ToInt32(bytes, 0);
			if (count < 0 || count > bytes.Length / 4 - 1)
			{
				return result;
			}

			for (int i = 0; i < count; i++)
			{
				var position = BitConverter.ToInt32(bytes, (i + 1) * 4);
				var end = i == count - 1 ? bytes.Length : BitConverter.ToInt32(bytes, (i + 2) * 4);
				if (position < 0 || end < position || end > bytes.Length)
				{
					break;
				}

				var length = end - position;
				var part = new byte[length];
				Array.Copy(bytes, position, part, 0, length);
				result.Add(part);
			}
			return result;
		}

		/// <summary>
		/// Get the contents of a byte[] value PropertyType as a list of string objects, where each Item represents a value in the multi-value property.
		/// </summary>
		/// <param name="propertyType">The PropertyType of the value in the bytes.</param>
		/// <param name="bytesObj">The unboxed byte[] object.</param>
		/// <returns></returns>
		protected static List<string> GetByteArrayPropertyAsMultipleStrings(PropertyType propertyType, object bytesObj)
		{
			var result = new List<string>();
			if ((propertyType != PropertyType.PtypMultipleString && propertyType != PropertyType.PtypMultipleBinary) || bytesObj == null)
			{
				return result;
			}

			var bytes = GetByteArrayPropertyAsMultipleByteArrays(PropertyType.PtypMultipleBinary, bytesObj);
			result.AddRange(bytes.Select(array => Encoding.Unicode.GetString(array)));
			return result;
		}

		/// <summary>
		/// Get the value of a byte[] PropertyType as a readable string.
		/// </summary>
		/// <param name="propertyType">The PropertyType of the value in the bytes.</param>
		/// <param name="ciBytes">The unboxed byte[] object.</param>
		/// <returns></returns>
		protected static string GetByteStringProperty(PropertyType propertyType, object ciBytes)
		{
			if (propertyType == PropertyType.PtypBinary)
			{
				return ((byte[])ciBytes).ToHexString();
			}

			return String.Empty;
		}
	}
}
