using System;
using System.IO;
using IxvaroHiddenTextExtractor;
using OfficeTestFiles;
using Xunit;

namespace IxvaroHiddenTextExtractor.Tests
{
	public class HiddenTextTests
	{
		private static string Extract(HiddenTextExtractorType type, byte[] document)
		{
			var text = string.Empty;
			new HiddenTextExtractorFactory().GetHiddenTextExtractor(type).ExtractHiddenTextFromBufferToString(document, ref text);
			return text.Replace("\r\n", "\n");
		}

		[Fact]
		public void WordHiddenAndWhiteTextIsFoundWithItsPage()
		{
			var docx = OfficePackage.Docx(
				"<w:p><w:r><w:t>Visible text.</w:t></w:r><w:r><w:rPr><w:vanish/></w:rPr><w:t>Secret one</w:t></w:r></w:p>"
				+ "<w:p><w:r><w:br w:type=\"page\"/></w:r></w:p>"
				+ "<w:p><w:r><w:rPr><w:color w:val=\"FFFFFF\"/></w:rPr><w:t>White on white</w:t></w:r><w:r><w:rPr><w:color w:val=\"FF0000\"/></w:rPr><w:t>Red</w:t></w:r></w:p>");

			var text = Extract(HiddenTextExtractorType.Word, docx);

			Assert.Equal("<<< START HIDDEN CONTENT >>>\nPage No. 1\n Secret one\nPage No. 2\n White on white\n<<< END HIDDEN CONTENT >>>\n", text);
		}

		[Fact]
		public void ExcelHiddenSheetRowsColumnsAndInvisibleFormatsAreFound()
		{
			const string S = "xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"";
			var xlsx = OfficePackage.Build(
				("_rels/.rels", OfficePackage.Rels(("r1", "officeDocument", "xl/workbook.xml"))),
				("xl/workbook.xml", "<workbook " + S + "><sheets><sheet name=\"Main\" sheetId=\"1\" r:id=\"s1\"/><sheet name=\"Stash\" sheetId=\"2\" state=\"hidden\" r:id=\"s2\"/></sheets></workbook>"),
				("xl/_rels/workbook.xml.rels", OfficePackage.Rels(("s1", "worksheet", "worksheets/sheet1.xml"), ("s2", "worksheet", "worksheets/sheet2.xml"), ("st", "styles", "styles.xml"))),
				("xl/styles.xml", "<styleSheet " + S + "><numFmts count=\"1\"><numFmt numFmtId=\"164\" formatCode=\";;;\"/></numFmts>"
					+ "<fonts><font/><font><color rgb=\"FFFFFFFF\"/></font></fonts><fills><fill><patternFill patternType=\"none\"/></fill></fills>"
					+ "<cellXfs><xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\"/><xf numFmtId=\"164\" fontId=\"0\" fillId=\"0\"/><xf numFmtId=\"0\" fontId=\"1\" fillId=\"0\"/></cellXfs></styleSheet>"),
				("xl/worksheets/sheet1.xml", "<worksheet " + S + "><cols><col min=\"3\" max=\"3\" hidden=\"1\"/></cols><sheetData>"
					+ "<row r=\"1\"><c r=\"A1\" t=\"inlineStr\"><is><t>Shown</t></is></c><c r=\"C1\" t=\"inlineStr\"><is><t>HiddenColumn</t></is></c></row>"
					+ "<row r=\"2\" hidden=\"1\"><c r=\"A2\" t=\"inlineStr\"><is><t>HiddenRow</t></is></c></row>"
					+ "<row r=\"3\"><c r=\"A3\" s=\"1\"><v>42</v></c><c r=\"B3\" s=\"2\" t=\"inlineStr\"><is><t>WhiteText</t></is></c></row>"
					+ "</sheetData></worksheet>"),
				("xl/worksheets/sheet2.xml", "<worksheet " + S + "><sheetData><row r=\"1\"><c r=\"A1\" t=\"inlineStr\"><is><t>All of it</t></is></c></row></sheetData></worksheet>"));

			var text = Extract(HiddenTextExtractorType.Excel, xlsx);

			Assert.Contains("Sheet Name: Main\n", text);
			Assert.Contains("HiddenColumn", text);
			Assert.Contains("HiddenRow", text);
			Assert.Contains("42", text);
			Assert.Contains("WhiteText", text);
			Assert.DoesNotContain("Shown", text);
			Assert.Contains("Sheet Name: Stash\nAll of it", text);
		}

		[Fact]
		public void PowerPointHiddenSlidesShapesAndSameColourTextAreFound()
		{
			const string Ns = "xmlns:p=\"http://schemas.openxmlformats.org/presentationml/2006/main\" xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"";
			string Shape(string attrs, string fill, string runs) =>
				"<p:sp><p:nvSpPr><p:cNvPr id=\"2\" name=\"s\"" + attrs + "/></p:nvSpPr><p:spPr>" + fill + "</p:spPr><p:txBody><a:p>" + runs + "</a:p></p:txBody></p:sp>";
			string Run(string color, string text) =>
				"<a:r><a:rPr><a:solidFill><a:srgbClr val=\"" + color + "\"/></a:solidFill></a:rPr><a:t>" + text + "</a:t></a:r>";
			string Slide(string attrs, string shapes) =>
				"<p:sld " + Ns + attrs + "><p:cSld><p:spTree>" + shapes + "</p:spTree></p:cSld></p:sld>";
			const string BlueFill = "<a:solidFill><a:srgbClr val=\"0000FF\"/></a:solidFill>";

			var pptx = OfficePackage.Build(
				("_rels/.rels", OfficePackage.Rels(("r1", "officeDocument", "ppt/presentation.xml"))),
				("ppt/presentation.xml", "<p:presentation " + Ns + "><p:sldIdLst><p:sldId id=\"256\" r:id=\"a\"/><p:sldId id=\"257\" r:id=\"b\"/></p:sldIdLst></p:presentation>"),
				("ppt/_rels/presentation.xml.rels", OfficePackage.Rels(("a", "slide", "slides/slide1.xml"), ("b", "slide", "slides/slide2.xml"))),
				("ppt/slides/slide1.xml", Slide("", Shape("", BlueFill, Run("0000FF", "Blue on blue") + Run("000000", "Black on blue"))
					+ Shape(" hidden=\"1\"", BlueFill, Run("000000", "Hidden shape")))),
				("ppt/slides/slide2.xml", Slide(" show=\"0\"", Shape("", BlueFill, Run("000000", "On a hidden slide")))));

			var text = Extract(HiddenTextExtractorType.PowerPoint, pptx);

			Assert.Equal("<<< START HIDDEN CONTENT >>>\nSlide No. 1\nBlue on blue \nHidden shape\nSlide No. 2\nOn a hidden slide\n<<< END HIDDEN CONTENT >>>\n", text);
		}

		[Fact]
		public void FileExtractionPutsHiddenTextAheadOfTheTextFileAndBadInputFails()
		{
			var dir = Path.Combine(Path.GetTempPath(), "HiddenText_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				var doc = Path.Combine(dir, "a.docx");
				File.WriteAllBytes(doc, OfficePackage.Docx("<w:p><w:r><w:rPr><w:vanish/></w:rPr><w:t>Psst</w:t></w:r></w:p>"));
				var textFile = Path.Combine(dir, "a.txt");
				File.WriteAllText(textFile, "Extracted body");

				var word = new HiddenTextExtractorFactory().GetHiddenTextExtractor(HiddenTextExtractorType.Word);
				Assert.True(word.ExtractHiddenText(doc, textFile));
				Assert.Equal("<<< START HIDDEN CONTENT >>>\nPage No. 1\n Psst\n<<< END HIDDEN CONTENT >>>\nExtracted body\n",
					File.ReadAllText(textFile).Replace("\r\n", "\n"));

				var none = string.Empty;
				Assert.False(word.ExtractHiddenTextFromBufferToString(OfficePackage.Docx("<w:p><w:r><w:t>plain</w:t></w:r></w:p>"), ref none));
				Assert.Equal(string.Empty, none);

				Assert.Throws<Exception>(() => new HiddenTextExtractorFactory().GetHiddenTextExtractor(HiddenTextExtractorType.None));
				var ignored = string.Empty;
				var ex = Assert.Throws<Exception>(() => word.ExtractHiddenTextFromBufferToString(new byte[] { 1, 2, 3 }, ref ignored));
				Assert.StartsWith("Unable to Extract Hidden text from the source document.", ex.Message);
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}
