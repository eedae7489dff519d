using System.IO;
using System.IO.Compression;
using System.Text;

namespace OfficeTestFiles
{
	/// <summary>Builds a small Office Open XML package (zip of parts) for a test.</summary>
	internal static class OfficePackage
	{
		public static byte[] Build(params (string Name, string Xml)[] parts)
		{
			using (var ms = new MemoryStream())
			{
				using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
				{
					foreach (var part in parts)
					{
						using (var w = new StreamWriter(zip.CreateEntry(part.Name).Open(), new UTF8Encoding(false)))
							w.Write(part.Xml);
					}
				}
				return ms.ToArray();
			}
		}

		public static string Rels(params (string Id, string Type, string Target)[] rels)
		{
			var sb = new StringBuilder("<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">");
			foreach (var r in rels)
				sb.Append("<Relationship Id=\"" + r.Id + "\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/" + r.Type + "\" Target=\"" + r.Target + "\"/>");
			return sb.Append("</Relationships>").ToString();
		}

		public const string W = "xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"";

		public static byte[] Docx(string body, string core = null, string custom = null)
		{
			return Build(
				("_rels/.rels", Rels(("r1", "officeDocument", "word/document.xml"))),
				("word/document.xml", "<w:document " + W + "><w:body>" + body + "</w:body></w:document>"),
				("docProps/core.xml", "<cp:coreProperties xmlns:cp=\"http://schemas.openxmlformats.org/package/2006/metadata/core-properties\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\" xmlns:dcterms=\"http://purl.org/dc/terms/\">" + core + "</cp:coreProperties>"),
				("docProps/custom.xml", "<Properties xmlns=\"http://schemas.openxmlformats.org/officeDocument/2006/custom-properties\" xmlns:vt=\"http://schemas.openxmlformats.org/officeDocument/2006/docPropsVTypes\">" + custom + "</Properties>"));
		}
	}
}
