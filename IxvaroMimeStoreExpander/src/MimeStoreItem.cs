/*
 * Describes one message inside a MIME store by byte offset and length, optionally with its store
 * file name, message index and an in-memory source array. Each constructor fills a different
 * subset of fields, and the properties read and write those fields directly. Offset is hidden from
 * COM, so COM clients reach the same field through OffsetDouble.
 */
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace IxvaroMimeStoreExpander
{
	[ComVisible(true)]
	[GuidAttribute("A36DB652-BAD6-4d90-8B90-D2C20719D1F9")]
	[ClassInterfaceAttribute(ClassInterfaceType.AutoDual)]
	public class MimeStoreItem
	{
		public MimeStoreItem() {
			this.length = 0;
			this.storeFileName = string.Empty;
			this.offset = 0;
			this.messageIndex = -1;
			this.sourceArray = null;
		}

		/// <summary>
		/// Leaves storeFileName and sourceArray at their default null, unlike the parameterless
		/// constructor, which sets the name to an empty string.
		/// </summary>
		public MimeStoreItem(long offset, int length) {
			this.length = length;
			this.offset = offset;
			this.messageIndex = -1;
		}

		// 指定したオフセット、長さ、メッセージインデックス番号を元に、暗黙のストアを特定します
		public MimeStoreItem(long offset, int length, int index) {
			this.length = length;
			this.offset = offset;
			this.messageIndex = index;
		}

		public MimeStoreItem(string storeFile, long offset, int length) {
			this.length = length;
			this.storeFileName = storeFile;
			this.offset = offset;
			this.messageIndex = -1;
		}

		public MimeStoreItem(string storeFile, long offset, int length, int index) {
			this.length = length;
			this.storeFileName = storeFile;
			this.offset = offset;
			this.messageIndex = index;
		}

		public MimeStoreItem(string storeFile, long offset, int length, int index, byte[] sourceFileArray) {
			this.length = length;
			this.storeFileName = storeFile;
			this.offset = offset;
			this.messageIndex = index;
			this.sourceArray = sourceFileArray;
		}

		public int Length {
			get {return this.length;}
			set {this.length = value;}
		}
		public string MimeStoreFile {
			get {return this.storeFileName;}
			set {this.storeFileName = value;}
		}
		[ComVisible(false)]
		public long Offset {
			get {return this.offset;}
			set {this.offset = value;}
		}
		/// <summary>
		/// Casting to long drops any fraction toward zero, so setting 12.9 stores 12; a double
		/// holds whole numbers exactly only up to 2^53.
		/// </summary>
		public double OffsetDouble {
			get {return this.offset;}
			set {this.offset = (long)value;}
		}
		public int MessageIndex {
			get {return this.messageIndex;}
			set {this.messageIndex = value;}
		}
		public byte[] MimeSourceArray {
			get {return this.sourceArray;}
			set {this.sourceArray = value;}
		}

		// メンバ列変数宣言
		private string  storeFileName;
		private long	offset;
		private int		length;
		private int     messageIndex;
		private byte[] sourceArray;
	}
}
