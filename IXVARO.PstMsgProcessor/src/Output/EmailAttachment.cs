/*
 * Holds one attachment's metadata and payload, which may be raw bytes, OLE bytes or an embedded
 * Email, and formats them as text. SetAttachmentFlags and SetAttachmentTag turn raw values read
 * elsewhere into the Flags list and the Tag enum. ToString prints the non-empty names, the first
 * payload that is present, the flags and, when PrintProperties is set (usually by the parent
 * Email.ToString), the raw and named property dumps. An embedded message is printed by recursing
 * into Email.ToString.
 */
using IXVARO.PstMsgProcessor.Output;
using IXVARO.PstMsgProcessor.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IXVARO.PstMsgProcessor.Output
{
	public class EmailAttachment
	{
		/// <summary>
		/// SetAttachmentTag compares these reference sequences whole with SequenceEqual. A tag
		/// value matches only when its length and every byte are equal.
		/// </summary>
		internal static readonly byte[] AfTagValue = {0x2A, 0x86, 0x48, 0x86, 0xF7, 0x14, 0x03, 0x0A, 0x03, 0x02, 0x01};
		internal static readonly byte[] MimeTagValue = {0x2A, 0x86, 0x48, 0x86, 0xF7, 0x14, 0x03, 0x0A, 0x04};
		internal static readonly byte[] TnefTagValue = {0x2A, 0x86, 0x48, 0x86, 0xF7, 0x14, 0x03, 0x0A, 0x01};
		public EmailAttachment()
		{
			this.AttachmentMethod = AttachmentMethod.None;
			this.ContentId = string.Empty;
			this.ContentLocation = string.Empty;
			this.DisplayName = string.Empty;
			this.Filename = string.Empty;
			this.Flags = new List<AttachmentFlag>();
			this.LongFilename = string.Empty;
			this.LongPathname = string.Empty;
			this.MimeTag = string.Empty;
			this.NamedProperties = new List<NamedProperty>();
			this.Pathname = string.Empty;
			this.Properties = new Dictionary<uint, object>();
			// Defaults: RenderingPosition is UInt32.MaxValue and is printed in hex. Tag stays None
			// until SetAttachmentTag finds a match.
			this.RenderingPosition = UInt32.MaxValue;
			this.Size = 0;
			this.Tag = AttachmentTag.None;
		}
		public byte[] Attachment { get; set; }

		public AttachmentMethod AttachmentMethod { get; set; }
		public string ContentId { get; set; }
		public string ContentLocation { get; set; }
		public string DisplayName { get; set; }
		public Email EmbeddedMessage { get; set; }
		public string Filename { get; set; }

		public IList<AttachmentFlag> Flags { get; set; }
		public string LongFilename { get; set; }
		public string LongPathname { get; set; }
		public string MimeTag { get; set; }
		public List<NamedProperty> NamedProperties { get; }
		public byte[] OleAttachment { get; set; }
		public string Pathname { get; set; }
		public bool PrintProperties { get; set; }
		public Dictionary<uint, object> Properties { get; }
		public uint RenderingPosition { get; set; }
		public int Size { get; set; }
		public AttachmentTag Tag { get; private set; }

		/// <summary>
		/// Adds to Flags rather than replacing it, so calling this twice with 3 leaves four
		/// entries. For example, 5 adds InvisibleInHtml and RenderedInBody. Bits above the low
		/// three are ignored.
		/// </summary>
		public void SetAttachmentFlags(uint flagValue)
		{
			if ((flagValue & 0x00000001) == 0x00000001) this.Flags.Add(AttachmentFlag.InvisibleInHtml);
			if ((flagValue & 0x00000002) == 0x00000002) this.Flags.Add(AttachmentFlag.InvisibleInRtf);
			if ((flagValue & 0x00000004) == 0x00000004) this.Flags.Add(AttachmentFlag.RenderedInBody);
		}
		/// <summary>
		/// Tag keeps its current value when no sequence matches. Its private setter makes this the
		/// only place outside the constructor that changes it.
		/// </summary>
		public void SetAttachmentTag(byte[] tagValue)
		{
			if (tagValue.SequenceEqual(EmailAttachment.TnefTagValue)) this.Tag = AttachmentTag.Tnef;
			else if (tagValue.SequenceEqual(EmailAttachment.AfTagValue)) this.Tag = AttachmentTag.ApplicationSpecific;
			else if (tagValue.SequenceEqual(EmailAttachment.MimeTagValue)) this.Tag = AttachmentTag.Mime;
		}
		public override string ToString()
		{
			var output = new StringBuilder();
			if (!string.IsNullOrEmpty(this.Filename)) output.AppendLine($"Filename: {this.Filename}");
			if (!string.IsNullOrEmpty(this.LongFilename)) output.AppendLine($"LongFilename: {this.LongFilename}");
			if (!string.IsNullOrEmpty(this.Pathname)) output.AppendLine($"Pathname: {this.Pathname}");
			if (!string.IsNullOrEmpty(this.LongPathname)) output.AppendLine($"LongPathname: {this.LongPathname}");
			if (!string.IsNullOrEmpty(this.DisplayName)) output.AppendLine($"DisplayName: {this.DisplayName}");
			output.AppendLine($"AttachmentMethod: {this.AttachmentMethod}");
			// RenderingPosition, Tag and Size are always printed. Only the string fields are
			// skipped when empty.
			output.AppendLine($"RenderingPosition: {Bytes.HexInt(this.RenderingPosition, true)}");
			output.AppendLine($"Tag: {this.Tag}");
			if (!string.IsNullOrEmpty(this.MimeTag)) output.AppendLine($"MimeTag: {this.MimeTag}");
			if (!string.IsNullOrEmpty(this.ContentId)) output.AppendLine($"ContentId: {this.ContentId}");
			if (!string.IsNullOrEmpty(this.ContentLocation)) output.AppendLine($"ContentLocation: {this.ContentLocation}");
			output.AppendLine($"Size: {Bytes.HexInt(this.Size, true)} ({this.Size}) bytes");
			// Only the first non-null payload is reported, in the order Attachment, OleAttachment,
			// EmbeddedMessage. When all are null, "No recognized content" is printed.
			if (this.Attachment != null) output.AppendLine($"Content:\tByte[] - Length: {this.Attachment.Length}");
			else if (this.OleAttachment != null) output.AppendLine($"OLE Attachment:\tByte[] - Length: {this.OleAttachment.Length}");
			else if (this.EmbeddedMessage != null)
			{
				output.AppendLine("Embedded Message:");
				output.AppendLine($"{this.EmbeddedMessage}");
			}
			else output.AppendLine("No recognized content");

			if (this.Flags.Count == 0) output.AppendLine("Flags: <none>");
			else
			{
				output.Append("Flags: ");
				var first = true;
				foreach (var flag in this.Flags)
				{
					if (!first) output.Append(", ");
					output.Append(flag.ToString());
					first = false;
				}
				output.AppendLine();
			}
			if (this.PrintProperties)
			{
				if (this.Properties.Any())
				{
					output.AppendLine();
					output.AppendLine("Properties:");
				}
				// Uses the same layout as Email: the high 16 bits of the key are the identifier
				// and the low 16 the type. Null values are skipped and byte arrays are shown by
				// length.
				foreach (var pId in this.Properties.Keys)
				{
					if (this.Properties[pId] == null)
						continue;
					var tag = (ushort)(pId >> 16);
					var type = (ushort)(pId & 0xFFFF);
					var tagName = Enum.IsDefined(typeof(PropertyIdentifier), tag) ? ((PropertyIdentifier)tag).ToString() : Bytes.HexShort(tag, true);
					var typeName = ((PropertyType)type).ToString();
					output.AppendLine(this.Properties[pId].GetType() == typeof(byte[])
						? $"\t{tagName}:  [Type = {typeName}]; Length: {((byte[])this.Properties[pId]).Length} bytes"
						: $"\t{tagName}:  [Type = {typeName}]  {this.Properties[pId]}");
				}
				if (this.NamedProperties.Count > 0)
				{
					output.AppendLine();
					output.AppendLine("NamedProperties:");
				}
				foreach (var prop in this.NamedProperties)
					output.AppendLine($"\t{prop}");
			}
			return(output.ToString());
		}
	}
}
