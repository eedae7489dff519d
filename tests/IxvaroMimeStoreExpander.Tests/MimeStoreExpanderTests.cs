using System;
using System.IO;
using System.Linq;
using System.Text;
using IxvaroMimeStoreExpander;
using Xunit;

namespace IxvaroMimeStoreExpander.Tests
{
	public class MimeStoreExpanderTests : IDisposable
	{
		private readonly string _dir = Path.Combine(Path.GetTempPath(), "MimeStoreTests_" + Guid.NewGuid().ToString("N"));
		private static readonly string MboxFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "three.mbox");

		private const string Message1 = "From: a@example.com\r\nSubject: One\r\n\r\n";
		private const string Message1Tail = "Body of the first message.\r\n";
		private const string Message2 = "From: b@example.com\r\nSubject: Two\r\n\r\nSecond body.\r\n";

		public MimeStoreExpanderTests()
		{
			Directory.CreateDirectory(_dir);
		}

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		[Fact]
		public void MboxFileIsParsedAndEachMessageExtractedAsEml()
		{
			var expander = new MimeStoreExpanderFactory().GetMimeStoreExpander(IxvaroMimeStoreExpanderType.MboxExpander);

			Assert.True(expander.IsValidStoreFile(MboxFile));
			Assert.Equal(3, expander.ParseFile(MboxFile));

			var items = expander.GetItems().Cast<MimeStoreItem>().ToList();
			Assert.Equal(new[] { 1, 2, 3 }, items.Select(i => i.MessageIndex));
			Assert.All(items, i => Assert.Equal(MboxFile, i.MimeStoreFile));

			var eml = Path.Combine(_dir, "2.eml");
			Assert.True(expander.ExtractItemToFile(items[1], eml));
			Assert.Equal("From: bob@example.com\nTo: alice@example.com\nSubject: Second\n\nHello Alice.\n>From the desk of Bob\n\n",
				File.ReadAllText(eml));

			Assert.Equal("From: carol@example.com\nSubject: Third\n\nBye.\n",
				Encoding.ASCII.GetString(expander.ExtractItemToStream(items[2])));
		}

		[Fact]
		public void MboxBufferIsParsedAndAPlainTextIsNoStore()
		{
			var bytes = File.ReadAllBytes(MboxFile);
			var expander = new MimeStoreExpanderFactory().GetMimeStoreExpander(IxvaroMimeStoreExpanderType.MboxExpander);

			Assert.True(expander.IsValidStoreStream(bytes));
			Assert.Equal(3, expander.ParseStream(bytes));
			var first = (MimeStoreItem)expander.GetItems()[0];
			Assert.Same(bytes, first.MimeSourceArray);

			// A fresh expander extracts from the item's own buffer.
			var other = new MimeStoreExpanderFactory().GetMimeStoreExpander(IxvaroMimeStoreExpanderType.MboxExpander);
			Assert.StartsWith("From: alice@example.com\nTo: bob@example.com", Encoding.ASCII.GetString(other.ExtractItemToStream(first)));

			// One message only, or no "From " line at all, is not an mbox.
			Assert.False(expander.IsValidStoreStream(Encoding.ASCII.GetBytes("From a@b Mon\nSubject: x\n\nbody\n")));
			Assert.False(expander.IsValidStoreStream(Encoding.ASCII.GetBytes("just text\nFrom here\n")));
			Assert.Null(new MimeStoreExpanderFactory().GetMimeStoreExpander(IxvaroMimeStoreExpanderType.None));
		}

		[Fact]
		public void DbxFileAndBufferAreParsedAndMessagesJoinedFromTheirSegments()
		{
			var dbx = BuildDbx();
			var file = Path.Combine(_dir, "Inbox.dbx");
			File.WriteAllBytes(file, dbx);

			var expander = new MimeStoreExpanderFactory().GetMimeStoreExpander(IxvaroMimeStoreExpanderType.DbxExpander);
			Assert.True(expander.IsValidStoreFile(file));
			Assert.Equal(2, expander.ParseFile(file));

			var items = expander.GetItems().Cast<MimeStoreItem>().ToList();
			Assert.Equal(new long[] { 1024, 2200 }, items.Select(i => i.Offset));

			var eml = Path.Combine(_dir, "1.eml");
			Assert.True(expander.ExtractItemToFile(items[0], eml));
			Assert.Equal(Message1 + Message1Tail, File.ReadAllText(eml));

			var fromBuffer = new MimeStoreExpanderFactory().GetMimeStoreExpander(IxvaroMimeStoreExpanderType.DbxExpander);
			Assert.True(fromBuffer.IsValidStoreStream(dbx));
			Assert.Equal(2, fromBuffer.ParseStream(dbx));
			var second = (MimeStoreItem)fromBuffer.GetItems()[1];
			Assert.Equal(Message2, Encoding.ASCII.GetString(fromBuffer.ExtractItemToStream(second)));

			// A segment chain that points back at itself is refused.
			var looped = (byte[])dbx.Clone();
			WriteInt(looped, 2200 + 12, 2200);
			var loopExpander = new MimeStoreExpanderFactory().GetMimeStoreExpander(IxvaroMimeStoreExpanderType.DbxExpander);
			loopExpander.ParseStream(looped);
			Assert.Throws<Exception>(() => loopExpander.ExtractItemToStream((MimeStoreItem)loopExpander.GetItems()[1]));

			Assert.False(fromBuffer.IsValidStoreStream(new byte[] { 0xCF, 0xAD, 0x12, 0xFE, 0x00 }));
		}

		[Fact]
		public void DbxEntryWithoutABodyRecordStillLeadsToItsChildMessages()
		{
			// The root entry's local header keeps only its 0x01 record; its child node holds message 2.
			var dbx = BuildDbx();
			dbx[716] = 0x01;
			var file = Path.Combine(_dir, "NoBody.dbx");
			File.WriteAllBytes(file, dbx);

			var expander = new MimeStoreExpanderFactory().GetMimeStoreExpander(IxvaroMimeStoreExpanderType.DbxExpander);
			Assert.Equal(1, expander.ParseFile(file));
			Assert.Equal(2200, ((MimeStoreItem)expander.GetItems()[0]).Offset);
		}

		/// <summary>
		/// A two-message store: the root tree node's entry points at message 1 (direct 0x84 record)
		/// and at a child node whose entry points at message 2 (indirect 0x04 record). Message 1
		/// lies in two chained segments.
		/// </summary>
		private static byte[] BuildDbx()
		{
			var b = new byte[2400];
			b[4] = 0xC5;
			WriteInt(b, 196, 2);
			WriteInt(b, 228, 512);

			// root node, one entry: local header 700, child node 600
			WriteInt(b, 512 + 16, 1 << 8);
			WriteInt(b, 536, 700);
			WriteInt(b, 540, 600);
			// child node, one entry: local header 800
			WriteInt(b, 600 + 16, 1 << 8);
			WriteInt(b, 624, 800);

			// local header A: two records, the second a direct pointer to 1024
			b[700 + 10] = 2;
			b[712] = 0x01;
			b[716] = 0x84; b[717] = 1024 & 0xFF; b[718] = 1024 >> 8;
			// local header B: one indirect record; the pointer sits 4 bytes past the records
			b[800 + 10] = 1;
			b[812] = 0x04; b[813] = 4;
			WriteInt(b, 820, 2200);

			WriteSegment(b, 1024, Message1, 1600);
			WriteSegment(b, 1600, Message1Tail, 0);
			WriteSegment(b, 2200, Message2, 0);
			return b;
		}

		private static void WriteSegment(byte[] b, int at, string text, int next)
		{
			var bytes = Encoding.ASCII.GetBytes(text);
			WriteInt(b, at, at);
			WriteInt(b, at + 4, 512);
			WriteInt(b, at + 8, bytes.Length);
			WriteInt(b, at + 12, next);
			Array.Copy(bytes, 0, b, at + 16, bytes.Length);
		}

		private static void WriteInt(byte[] b, int at, int value)
		{
			Array.Copy(BitConverter.GetBytes(value), 0, b, at, 4);
		}
	}
}
