/*
 * COM-visible contract for parsing a MIME store from a file path or byte array, listing its items,
 * checking validity, and extracting one item to a file or bytes.
 */
using System.Runtime.InteropServices;

namespace IxvaroMimeStoreExpander
{
	[ComVisible(true)]
	[GuidAttribute("DE1882B5-8197-43d1-B983-B2CF20064010")]
	public interface IMimeStoreExpander
	{
		// Parse処理
		int      ParseFile(string file);
		int      ParseStream(byte[] bytes);
		MimeStoreItems GetItems();
		bool     IsValidStoreStream(byte[] bytes);
		bool     IsValidStoreFile(string srcFilePath);
		bool     ExtractItemToFile(MimeStoreItem item, string outputFile);
		byte[]   ExtractItemToStream(MimeStoreItem item);
	}
}
