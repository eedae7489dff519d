/*
 * Carries the references gathered for one message: an ID string, data and subnode block IDs, its
 * node and parent node, block pointers and a chain of parent types. These come either from the
 * full constructor or from the setters. The empty constructor leaves every member at its default.
 */
using System;

namespace IXVARO.PstMsgProcessor.Util
{
	/// <summary>
	/// Holds referencing numbers used to locate a MessageObject from the complete
	/// B-Tree.
	/// </summary>
	[Serializable]
	public class MessageData
	{
		public MessageData() { }

		public MessageData(string messageId, ulong bidData, ulong bidSub, Nid nid, Nid parentNid, BlockPointer dataPointer, BlockPointer subPointer, ParentType[] parentChain)
		{
			MessageId = messageId;
			BidData = bidData;
			BidSub = bidSub;
			Nid = nid;
			ParentNid = parentNid;
			DataPointer = dataPointer;
			SubPointer = subPointer;
			ParentChain = parentChain;
		}

		public string MessageId { get; set; }

		public ulong BidData { get; set; }

		public ulong BidSub { get; set; }

		public Nid Nid { get; set; }

		public Nid ParentNid { get; set; }

		public BlockPointer DataPointer { get; set; }

		public BlockPointer SubPointer { get; set; }

		public ParentType[] ParentChain { get; set; }

		/// <summary>
		/// Writes one line per member. BidData and BidSub are printed as hex padded to at least
		/// eight digits. Nid, ParentNid and DataPointer use their own ToString.
		/// </summary>
		public override string ToString()
		{
			var result = new System.Text.StringBuilder();

			result.AppendLine("MessageId: " + MessageId);
			result.AppendLine(String.Format("BidData: 0x{0:X8}", BidData));
			result.AppendLine(String.Format("BidSub: 0x{0:X8}", BidSub));
			result.AppendLine(String.Format("Nid: {0}", Nid));
			result.AppendLine(String.Format("ParentNid: {0}", ParentNid));
			result.AppendLine(String.Format("DataPointer: {0}", DataPointer));
			// SubPointer and ParentChain are the only members given a placeholder when null. A
			// null Nid or DataPointer prints as empty text after its label.
			result.AppendLine(SubPointer == null ? "SubPointer: <null>" : String.Format("SubPointer: {0}", SubPointer));

			string chainString = ParentChain == null ? "<empty>" : String.Join(", ", ParentChain);
			result.AppendLine("ParentChain: " + chainString);

			return result.ToString();
		}
	}
}
