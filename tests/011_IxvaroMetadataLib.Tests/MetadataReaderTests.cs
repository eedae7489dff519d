using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using IxvaroMetadataLib;
using IxvaroMetadataLib.Pdf;
using OfficeTestFiles;
using Xunit;

namespace IxvaroMetadataLib.Tests
{
	public class MetadataReaderTests
	{
		private const int Docx = 2208, Xlsx = 2209, Pdf = 258, Jpeg = 509;

		private static Dictionary<string, string> ByName(DocumentProperties props) => props.GroupBy(p => p.Name).ToDictionary(g => g.Key, g => g.First().Value);

		[Fact]
		public void WordPropertiesAreReadWithDatesShiftedToTheTargetTimeZone()
		{
			var file = Path.GetTempFileName();
			try
			{
				File.WriteAllBytes(file, OfficePackage.Docx(
					"<w:p><w:r><w:t>Body</w:t></w:r><w:ins w:id=\"1\" w:author=\"x\"><w:r><w:t>added</w:t></w:r></w:ins></w:p>",
					"<dc:creator>Ann</dc:creator><dc:title>Plan</dc:title><dcterms:created>2021-03-04T20:30:00Z</dcterms:created>",
					"<property fmtid=\"{D5CDD505-2E9C-101B-9397-08002B2CF9AE}\" pid=\"2\" name=\"Due\"><vt:filetime>2021-03-04T20:30:00Z</vt:filetime></property>"
					+ "<property fmtid=\"{D5CDD505-2E9C-101B-9397-08002B2CF9AE}\" pid=\"3\" name=\"Approved\"><vt:bool>true</vt:bool></property>"));

				var reader = new MetadataReader { IxvaroTimeZone = "Asia/Tokyo" };
				var props = reader.GetDocumentPropertiesFromFile(file, Docx,
					PropertyFlags.STANDARD_PROPERTIES | PropertyFlags.CUSTOM_OFFICE_PROPERTIES | PropertyFlags.DETECT_TRACK_CHANGES | PropertyFlags.DETECT_COMMENTS);

				var values = ByName(props);
				Assert.Equal("Ann", values["Author"]);
				Assert.Equal("Plan", values["Title"]);
				Assert.Equal("2021-03-05 05:30:00 AM", values["CreatedTime"]);
				Assert.Equal("2021-03-05", values["Due"]);
				Assert.Equal("Yes", values["Approved"]);
				Assert.True(props.Single(p => p.Name == "Due").IsCustomProperty);
				Assert.Equal("Yes", values["HasTrackChanges"]);
				Assert.Equal("No", values["HasComments"]);
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void PdfInfoIsReadFromFileOrBufferWithItsDatesAndCustomEntries()
		{
			var pdf = Encoding.ASCII.GetBytes("%PDF-1.4\n"
				+ "1 0 obj << /Type /Catalog /Pages 2 0 R >> endobj\n"
				+ "2 0 obj << /Type /Pages /Kids [3 0 R] /Count 1 >> endobj\n"
				+ "3 0 obj << /Type /Page /Parent 2 0 R /Annots [5 0 R] >> endobj\n"
				+ "4 0 obj << /Title (Quarterly \\(draft\\)) /Author (Bob) /CreationDate (D:20150105102030Z) /Company (Acme) /Project (Apollo) >> endobj\n"
				+ "5 0 obj << /Type /Annot /Subtype /Text /Contents (note) >> endobj\n"
				+ "trailer << /Root 1 0 R /Info 4 0 R >>\nstartxref\n0\n%%EOF\n");

			var props = new MetadataReader().GetDocumentPropertiesFromStream(pdf, Pdf,
				PropertyFlags.STANDARD_PROPERTIES | PropertyFlags.CUSTOM_PDF_PROPERTIES | PropertyFlags.DETECT_COMMENTS);

			var values = ByName(props);
			Assert.Equal("Quarterly (draft)", values["Title"]);
			Assert.Equal("Bob", values["Author"]);
			Assert.Equal(new DateTime(2015, 1, 5, 10, 20, 30, DateTimeKind.Utc).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"), values["CreationDate"]);
			Assert.Equal("1", values["NumberofPages"]);
			Assert.Equal("Acme", values["Company"]);
			Assert.Equal("No", values["Encrypted"]);
			Assert.Equal("Yes", values["HasComments"]);
			Assert.True(props.Single(p => p.Name == "Project").IsCustomProperty);

			Assert.Equal("D:20150101000000", PdfMetadataReader.AddMissingDateTimeParts("D:2015"));
			Assert.Equal("20150301000000", PdfMetadataReader.AddMissingDateTimeParts("201503"));

			var encrypted = Encoding.ASCII.GetBytes("%PDF-1.4\n1 0 obj << /Type /Catalog >> endobj\ntrailer << /Root 1 0 R /Encrypt 9 0 R >>\nstartxref\n0\n%%EOF\n");
			var ex = Assert.Throws<Exception>(() => new MetadataReader().GetDocumentPropertiesFromStream(encrypted, Pdf, PropertyFlags.STANDARD_PROPERTIES));
			Assert.Equal("The file is encrypted.", ex.Message);
		}

		[Fact]
		public void ExifTagsOfAJpegAreReported()
		{
			var file = Path.GetTempFileName();
			DocumentProperties props;
			try
			{
				File.WriteAllBytes(file, JpegWithExif());
				props = new MetadataReader().GetDocumentPropertiesFromFile(file, Jpeg, PropertyFlags.STANDARD_PROPERTIES);
			}
			finally
			{
				File.Delete(file);
			}

			var values = ByName(props);
			Assert.Equal("TestCam", values["Make"]);
			Assert.Equal("72", values["XResolution"]);
			Assert.Equal("2021-03-04 08:30:00 PM", values["DateTime"]);
			Assert.Equal(PropertyType.DateTime, props.Single(p => p.Name == "DateTime").Type);
			Assert.All(props, p => Assert.Equal("EXIF", p.Category));
		}

		[Fact]
		public void ExcelDetectionFlagsAndUnknownTypesAreHandled()
		{
			const string S = "xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"";
			var xlsx = OfficePackage.Build(
				("_rels/.rels", OfficePackage.Rels(("r1", "officeDocument", "xl/workbook.xml"))),
				("xl/workbook.xml", "<workbook " + S + "><sheets><sheet name=\"A\" sheetId=\"1\" r:id=\"s1\"/><sheet name=\"B\" sheetId=\"2\" state=\"veryHidden\" r:id=\"s2\"/></sheets></workbook>"),
				("xl/_rels/workbook.xml.rels", OfficePackage.Rels(("s1", "worksheet", "worksheets/sheet1.xml"), ("s2", "worksheet", "worksheets/sheet2.xml"))),
				("xl/worksheets/sheet1.xml", "<worksheet " + S + "><sheetData><row r=\"1\"><c r=\"A1\"><v>1</v></c></row><row r=\"2\" hidden=\"1\"><c r=\"A2\"><v>2</v></c></row></sheetData></worksheet>"),
				("xl/worksheets/sheet2.xml", "<worksheet " + S + "><sheetData/></worksheet>"));

			var values = ByName(new MetadataReader().GetDocumentPropertiesFromStream(xlsx, Xlsx,
				PropertyFlags.DETECT_HIDDEN_ROWCOL | PropertyFlags.DETECT_HIDDEN_SHEET | PropertyFlags.DETECT_COMMENTS | PropertyFlags.DETECT_TRACK_CHANGES));
			Assert.Equal("Yes", values["HasHiddenRowCol"]);
			Assert.Equal("Yes", values["HasHiddenSheet"]);
			Assert.Equal("No", values["HasComments"]);
			Assert.Equal("No", values["HasTrackChanges"]);

			var unsupported = Assert.Throws<Exception>(() => new MetadataReader().GetDocumentPropertiesFromStream(new byte[1], 99999, PropertyFlags.STANDARD_PROPERTIES));
			Assert.Equal("Unsupported file type: 99999", unsupported.Message);
			var broken = Assert.Throws<Exception>(() => new MetadataReader().GetDocumentPropertiesFromStream(new byte[] { 1, 2 }, Xlsx, PropertyFlags.STANDARD_PROPERTIES));
			Assert.StartsWith("Unable to open the MS Excel Workbook.", broken.Message);
		}

		/// <summary>An 8x8 JPEG with an EXIF block: Make, XResolution 72/1 and DateTime.</summary>
		private static byte[] JpegWithExif()
		{
			byte[] jpeg;
			using (var bitmap = new Bitmap(8, 8))
			using (var ms = new MemoryStream())
			{
				bitmap.Save(ms, ImageFormat.Jpeg);
				jpeg = ms.ToArray();
			}

			var tiff = new List<byte>();
			void U16(int v) { tiff.Add((byte)v); tiff.Add((byte)(v >> 8)); }
			void U32(int v) { U16(v & 0xFFFF); U16(v >> 16); }
			var make = Encoding.ASCII.GetBytes("TestCam\0");
			var date = Encoding.ASCII.GetBytes("2021:03:04 20:30:00\0");
			const int entries = 3, ifdEnd = 8 + 2 + entries * 12 + 4;
			tiff.AddRange(new byte[] { (byte)'I', (byte)'I', 42, 0 });
			U32(8);
			U16(entries);
			U16(271); U16(2); U32(make.Length); U32(ifdEnd);
			U16(282); U16(5); U32(1); U32(ifdEnd + make.Length);
			U16(306); U16(2); U32(date.Length); U32(ifdEnd + make.Length + 8);
			U32(0);
			tiff.AddRange(make);
			U32(72); U32(1);
			tiff.AddRange(date);

			var app1 = new List<byte> { 0xFF, 0xE1 };
			var length = 2 + 6 + tiff.Count;
			app1.Add((byte)(length >> 8));
			app1.Add((byte)length);
			app1.AddRange(Encoding.ASCII.GetBytes("Exif\0\0"));
			app1.AddRange(tiff);

			// The EXIF block goes after the JFIF (APP0) segment the encoder wrote.
			var insertAt = jpeg[3] == 0xE0 ? 4 + (jpeg[4] << 8 | jpeg[5]) : 2;
			var result = new List<byte>(jpeg.Take(insertAt));
			result.AddRange(app1);
			result.AddRange(jpeg.Skip(insertAt));
			return result.ToArray();
		}
	}
}
