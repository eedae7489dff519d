/*
 * Holds one message read from a mail store, its type-specific sub-records, and a text rendering of
 * it all. The constructor fills every collection and most strings, so ToString can dereference
 * them directly. The MessageClass string is classified lazily into a MessageClassMappings value,
 * which decides which of the appointment, contact, journal and task records gets printed. ToString
 * first pushes PrintProperties down to the recipient lists, attachments and appointment data. It
 * then reflects over its own public properties, and finally appends attachments, distribution-list
 * members and, optionally, raw and named property dumps. Static helpers turn numeric importance,
 * sensitivity and last-verb codes into labels.
 */
using IXVARO.PstMsgProcessor.Output;
using IXVARO.PstMsgProcessor.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace IXVARO.PstMsgProcessor.Output
{
	public class Email
	{
		/// <summary>
		/// Indexed directly by the Importance value 0 to 3. GetImportance checks the range before
		/// indexing.
		/// </summary>
		private static readonly string[] ImportanceMap = new[] {"Low", "Normal", "High", "None"};
		/// <summary>
		/// Indexed directly by the Sensitivity value 0 to 3. Index 3 is "Normal", which
		/// GetSensitivity can hide.
		/// </summary>
		private static readonly string[] SensitivityMap = new[] {"Personal", "Private", "Confidential", "Normal"};
		/// <summary>
		/// Cache for MessageClassMapping. Null means the mapping has not been computed yet.
		/// </summary>
		private MessageClassMappings? _messageClassMapping;

		public Email()
		{
			From = new Sender();
			To = new RecipientList();
			Cc = new RecipientList();
			Bcc = new RecipientList();
			Attachments = new List<EmailAttachment>();

			MessageHeaders = string.Empty;
			EntryId = string.Empty;
			MessageClass = string.Empty;
			MessageHeaders = string.Empty;
			InReplyToId = string.Empty;
			InternetMessageId = string.Empty;
			ConversationIndex = string.Empty;
			ConversationTopic = string.Empty;
			Subject = string.Empty;
			SubjectPrefix = string.Empty;
			Author = string.Empty;
			DisplayTo = string.Empty;
			DisplayCc = string.Empty;
			DisplayBcc = string.Empty;
			Content = string.Empty;
			HtmlContent = string.Empty;
			RtfContent = string.Empty;
			// Label and LastVerbExecuted start at -1. MapLastVerbExecuted prints -1 as "None".
			Label = -1;
			LastVerbExecuted = -1;

			AppointmentData = new Appointment();
			ContactData = new Contact();
			JournalData = new Journal();
			TaskData = new Task();

			DistributionList = new List<DistributionListMember>();
			Properties = new Dictionary<uint, object>();
			NamedProperties = new List<NamedProperty>();
			Keywords = new List<string>();
			BodyType = NativeBodyType.Undefined;
		}

		public Appointment AppointmentData { get; set; }
		public List<EmailAttachment> Attachments { get; }
		public string Author { get; set; }
		public RecipientList Bcc { get; set; }
		public NativeBodyType BodyType { get; set; }
		public RecipientList Cc { get; set; }
		public Contact ContactData { get; set; }
		public string Content { get; set; }
		public string ConversationIndex { get; set; }
		public string ConversationTopic { get; set; }
		public DateTime Created { get; set; }
		public bool DeliveryReceipt { get; set; }
		public string DisplayBcc { get; set; }
		public string DisplayCc { get; set; }
		public string DisplayTo { get; set; }
		public List<DistributionListMember> DistributionList { get; }
		public string EntryId { get; set; }
		public string Filename { get; set; }
		public DateTime FlagDueBy { get; set; } = DateTime.MinValue;
		public int FlagIcon { get; set; }
		public string FlagStatus { get; set; }
		public Folder Folder { get; set; }
		public Sender From { get; set; }
		public string HtmlContent { get; set; }
		public long IconIndex { get; set; }
		public int Importance { get; set; }
		/// <summary>
		/// Passes ignoreDefault = true, so Importance values 1 and 3 produce an empty string.
		/// </summary>
		public string ImportanceString => GetImportance(Importance, true);
		public string InReplyToId { get; set; }
		public string InternetMessageId { get; set; }
		public bool IsPrivate { get; set; }
		public Journal JournalData { get; set; }
		public List<string> Keywords { get; set; }
		public long Label { get; set; }
		public DateTime LastModified { get; set; }
		public int LastVerbExecuted { get; set; }
		public string LastVerbExecutedString => MapLastVerbExecuted(LastVerbExecuted);
		public DateTime LastVerbExecutionTime { get; set; }
		public string MessageClass { get; set; }

		/// <summary>
		/// Computed from MessageClass on the first read, then cached. MessageClass must therefore
		/// be set before anything reads this property, ToString included. A later change to
		/// MessageClass is not reflected here.
		/// </summary>
		public MessageClassMappings MessageClassMapping
		{
			get
			{
				if (this._messageClassMapping.HasValue)
					return (this._messageClassMapping.Value);
				this._messageClassMapping = GetMessageClassMapping(this.MessageClass);
				return (this._messageClassMapping.Value);
			}
		}
		public long MessageCodePage { get; set; }
		public int MessageFlags { get; set; }
		public string MessageHeaders { get; set; }
		public List<NamedProperty> NamedProperties { get; }
		public Dictionary<uint, object> Properties { get; }
		/// <summary>
		/// Read tests bit 0x1 of MessageFlags, and Unsent below tests bit 0x8. For example,
		/// MessageFlags = 9 makes both true.
		/// </summary>
		public bool Read => ((this.MessageFlags & 1) == 1);
		public bool ReadReceipt { get; set; }
		public DateTime Received { get; set; }
		public byte[] RtfBytes { get; set; }
		public string RtfContent { get; set; }
		public int Sensitivity { get; set; }
		public string SensitivityString => GetSensitivity(Sensitivity, true);
		public DateTime Sent { get; set; }
		public long Size { get; set; }
		public bool PrintProperties { get; set; }
		public string Subject { get; set; }
		public string SubjectPrefix { get; set; }
		public Task TaskData { get; set; }
		public RecipientList To { get; set; }
		public bool Unsent => ((this.MessageFlags & 8) == 8);

		/// <summary>
		/// This property is internal, so the public-only GetProperties call in ToString never lists
		/// it.
		/// </summary>
		internal bool IsParentStoreAnsi { get; set; }

		/// <summary>
		/// Examples: (2, true) gives "High", (1, true) gives "", (1, false) gives "Normal", and (5,
		/// false) gives "" because 5 is outside 0 to 3.
		/// </summary>
		public static string GetImportance(int value, bool ignoreDefault)
		{
			if (ignoreDefault)
			{
				if (value == 1 || value == 3)
					return (string.Empty);
			}
			if (value >= 0 && value <= 3)
				return (ImportanceMap[value]);
			return (string.Empty);
		}

		/// <summary>
		/// Upper-cases the class and tests patterns in a fixed order, and the first match wins. The
		/// order matters where prefixes overlap: "IPM.Schedule.Meeting.Resp.Pos" must reach
		/// MeetingResponse before the shorter IPM.SCHEDULE.MEETING prefix would claim it as a
		/// request. Null, empty or whitespace input returns Unknown.
		/// </summary>
		public static MessageClassMappings GetMessageClassMapping(string messageClass)
		{
			if (string.IsNullOrWhiteSpace(messageClass))
				return (MessageClassMappings.Unknown);

			var upper = messageClass.ToUpper();
			if (upper.StartsWith("IPM.APPOINTMENT") || upper.StartsWith("APPOINTMENT") || upper.StartsWith("NOTICE"))
				return (MessageClassMappings.Appointment);
			// IPM.APPOINTMENT / APPOINTMENT / NOTICE
			if (upper.StartsWith("IPM.SCHEDULE.MEETING.RESP"))
				return (MessageClassMappings.MeetingResponse);
			// MEETING.RESP
			if (upper.StartsWith("IPM.SCHEDULE.MEETING") || upper.StartsWith("MEETING"))
				return (MessageClassMappings.MeetingRequest);
			// IPM.SCHEDULE.MEETING / MEETING
			if (upper == "IPM.OLE.CLASS.{00061055-0000-0000-C000-000000000046}")
				return (MessageClassMappings.AppointmentException);
			// IPM.OLE.CLASS.{00061055-0000-0000-C000-000000000046}
			if (upper.StartsWith("IPM.CONTACT") || upper.StartsWith("PERSON"))
				return (MessageClassMappings.Contact);
			// IPM.CONTACT / PERSON
			if (upper.StartsWith("IPM.DOCUMENT"))
				return (MessageClassMappings.Document);
			// IPM.DOCUMENT
			if (upper.StartsWith("IPM.TASK") || upper.StartsWith("TASK"))
				return (MessageClassMappings.Task);
			// IPM.TASK / TASK
			if (upper.StartsWith("IPM.ACTIVITY")) // Activity is the type of Journal entry
				return (MessageClassMappings.Journal);
			// IPM.ACTIVITY
			if (upper.StartsWith("IPM.STICKYNOTE"))
				return (MessageClassMappings.StickyNote);
			// IPM.STICKYNOTE
			if (upper.StartsWith("REPORT.IPM.NOTE.IPNRN"))
				return (MessageClassMappings.ReadReceipt);
			// REPORT.IPM.NOTE.IPNRN
			if (upper.StartsWith("REPORT.IPM.NOTE.DR"))
				return (MessageClassMappings.DeliveryReceipt);
			// REPORT.IPM.NOTE.DR
			if (upper.StartsWith("REPORT.IPM.NOTE.NDR"))
				return (MessageClassMappings.NonDeliveryReceipt);
			// REPORT.IPM.NOTE.NDR
			if (upper.StartsWith("IPM.NOTE") || upper.StartsWith("IPM.POST") || upper.StartsWith("MEMO") ||
				upper.StartsWith("REPLY") || upper.StartsWith("NOTE"))
				return (MessageClassMappings.Note);
			// IPM.NOTE / IPM.POST / MEMO / REPLY / NOTE
			if (upper.StartsWith("IPM.DISTLIST"))
				return (MessageClassMappings.DistributionList);
			// IPM.DISTLIST
			if (upper.StartsWith("GROUP"))
				return (MessageClassMappings.Group);
			// GROUP
			if (upper.StartsWith("ACCOUNT"))
				return (MessageClassMappings.Account);
			// ACCOUNT
			if (upper.StartsWith("MAILRULE"))
				return (MessageClassMappings.Rule);
			// MAILRULE
			return (MessageClassMappings.Unknown);
		}

		/// <summary>
		/// Only value 3 is hidden when ignoreDefault is true. For example, (2, true) gives
		/// "Confidential" and (3, false) gives "Normal".
		/// </summary>
		public static string GetSensitivity(int value, bool ignoreDefault)
		{
			if (ignoreDefault)
			{
				if (value == 3)
					return (string.Empty);
			}
			if (value >= 0 && value <= 3)
				return (SensitivityMap[value]);
			return (string.Empty);
		}

		/// <summary>
		/// The flag is copied down first, so the nested ToString calls below print their property
		/// dumps consistently with this message.
		/// </summary>
		public override string ToString()
		{
			this.To.PrintProperties = this.PrintProperties;
			this.Cc.PrintProperties = this.PrintProperties;
			this.Bcc.PrintProperties = this.PrintProperties;
			foreach (var ea in this.Attachments)
				ea.PrintProperties = this.PrintProperties;
			this.AppointmentData.PrintProperties = this.PrintProperties;
			var output = new StringBuilder();

			foreach (var pi in typeof(Email).GetProperties())
			{
				var piName = pi.Name;
				var piValue = string.Empty;
				// These cases override the generic formatting. Any case that leaves piValue empty
				// is dropped by the check after the switch, so an empty HtmlContent, a null
				// Folder, or the four collection names produce no line here.
				switch (pi.Name)
				{
					case "From":
						piValue = Environment.NewLine + this.From?.ToString();
						break;
					case "To":
						piValue = this.To.ToString();
						break;
					case "Cc":
						piValue = this.Cc.ToString();
						break;
					case "Bcc":
						piValue = this.Bcc.ToString();
						break;
					case "LastVerbExecuted":
						piValue = MapLastVerbExecuted(this.LastVerbExecuted);
						break;
					case "Keywords":
						// An empty keyword list prints "<empty>" instead of being dropped.
						piValue = !this.Keywords.Any() ? "<empty>" : string.Join("; ", this.Keywords);
						break;
					case "Content":
					case "MessageHeaders":
						piValue = pi.GetValue(this) == null ? string.Empty : ContentToString(pi.GetValue(this).ToString(), false);
						break;
					case "HtmlContent":
					case "RtfContent":
						piValue = pi.GetValue(this) == null ? string.Empty : ContentToString(pi.GetValue(this).ToString(), true);
						break;
					case "AppointmentData":
						// A sub-record is printed only when the class mapping matches and the
						// record has something set. For example, a contact message shows
						// "AppointmentData:\t<empty>". Reading MessageClassMapping here also fills
						// the cache.
						piValue = (this.MessageClassMapping == MessageClassMappings.Appointment) && this.AppointmentData.IsDirty() ? Environment.NewLine + this.AppointmentData?.ToString() : "<empty>";
						break;
					case "ContactData":
						piValue = (this.MessageClassMapping == MessageClassMappings.Contact) && this.ContactData.IsDirty() ? Environment.NewLine + this.ContactData?.ToString() : "<empty>";
						break;
					case "JournalData":
						piValue = (this.MessageClassMapping == MessageClassMappings.Journal) && this.JournalData.IsDirty() ? Environment.NewLine + this.JournalData?.ToString() : "<empty>";
						break;
					case "TaskData":
						piValue = (this.MessageClassMapping == MessageClassMappings.Task) && this.TaskData.IsDirty() ? Environment.NewLine + this.TaskData?.ToString() : "<empty>";
						break;
					case "Folder":
						piValue = this.Folder == null ? String.Empty : Environment.NewLine + this.Folder?.ToString();
						break;
					case "DistributionList":
					case "Attachments":
					case "Properties":
					case "NamedProperties":
						// These four collections are printed in full after the loop, so they are
						// skipped here.
						break;
					default:
						// Null values show as "<null>". A non-null value whose text is empty, such
						// as an empty Subject, is still dropped.
						piValue = pi.GetValue(this) == null ? "<null>" : pi.GetValue(this).ToString();
						break;
				}
				if (!string.IsNullOrEmpty(piValue))
					output.AppendLine($"{piName}:\t{piValue}");
			}

			if (this.Attachments.Count == 0)
				output.AppendLine("No Attachments");
			else
			{
				// Gives the heading "1 Attachment:" or "N Attachments:". The numbered "Attachment
				// #i" sub-headings appear only when there is more than one attachment.
				output.AppendLine(this.Attachments.Count == 1 ? "1 Attachment:" : $"{this.Attachments.Count} Attachments:");
				var i = 1;
				foreach (var ea in this.Attachments)
				{
					if (this.Attachments.Count > 1) output.AppendLine($"Attachment #{i}");
					output.AppendLine(ea.ToString());
					i++;
				}
			}
			if (this.DistributionList.Count == 0)
				output.AppendLine("Not a Distribution List");
			else
			{
				output.AppendLine("Distribution List:");
				foreach (var dlm in this.DistributionList)
					output.AppendLine($"\t{dlm}");
			}
			if (this.PrintProperties)
			{
				if (this.Properties.Any())
				{
					output.AppendLine();
					output.AppendLine("Properties:");
				}
				// Each key packs the identifier in the high 16 bits and the type in the low 16.
				// For example, 0x12340003 splits into tag 0x1234 and type 0x0003. Null values are
				// skipped.
				foreach (var pId in this.Properties.Keys)
				{
					if (this.Properties[pId] == null)
						continue;
					var tag = (ushort) (pId >> 16);
					var type = (ushort) (pId & 0xFFFF);
					// Identifiers not defined in PropertyIdentifier print as hex. The type is cast
					// without a check, so an undefined type prints as its number.
					var tagName = Enum.IsDefined(typeof(PropertyIdentifier), tag) ? ((PropertyIdentifier) tag).ToString() : Bytes.HexShort(tag, true);
					var typeName = ((PropertyType) type).ToString();
					// Byte-array values are summarised by their length instead of their content.
					output.AppendLine(this.Properties[pId].GetType() == typeof(byte[])
						? $"\t{tagName}:  [Type = {typeName}]; Length: {((byte[]) this.Properties[pId]).Length} bytes"
						: $"\t{tagName}:  [Type = {typeName}]  {this.Properties[pId]}");
				}
				if (this.NamedProperties.Any())
				{
					output.AppendLine();
					output.AppendLine("NamedProperties:");
				}
				foreach (var prop in this.NamedProperties)
					output.AppendLine($"\t{prop}");
			}
			return (output.ToString());
		}

		/// <summary>
		/// Empty or null text becomes "&lt;empty&gt;", or an empty string when hideIfEmpty is true,
		/// which removes the line in ToString. Other text is prefixed with a "Length: N chars"
		/// line.
		/// </summary>
		private static string ContentToString(string value, bool hideIfEmpty)
		{
			if (string.IsNullOrEmpty(value))
			{
				return (hideIfEmpty ? string.Empty : "<empty>");
			}
			else
			{
				var output = new StringBuilder();
				output.AppendLine($"Length: {value.Length} chars");
				output.AppendLine(value);
				return (output.ToString());
			}
		}
		/// <summary>
		/// Only 102, 103 and 104 have names. Every other value, including the default -1, maps to
		/// "None".
		/// </summary>
		private static string MapLastVerbExecuted(int lastVerbExecuted)
		{
			switch (lastVerbExecuted)
			{
				case 102:
					return ("ReplyToSender");
				case 103:
					return ("ReplyToAll");
				case 104:
					return ("Forward");
				default:
					return ("None");
			}
		}
	}
}
