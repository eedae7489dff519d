using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using IxvaroMetadataLib;
using Xunit;

namespace IxvaroMetadataLib.Tests
{
	public class MetadataReaderTests
	{
		private const int Docx = 2208, Jpeg = 509;

		private static Dictionary<string, string> ByName(DocumentProperties props) => props.GroupBy(p => p.Name).ToDictionary(g => g.Key, g => g.First().Value);

		/// <summary>
		/// The Office and PDF readers set the Aspose licence by file name when their type is first
		/// used; no licence file ships, so the reader is refused there. A type the map lacks is refused
		/// before any reader is made.
		/// </summary>
		[Fact]
		public void AsposeReadersStopAtTheLicenceAndUnknownTypesAreRefused()
		{
			var refused = Assert.Throws<TypeInitializationException>(() => new MetadataReader()
				.GetDocumentPropertiesFromFile("any.docx", Docx, PropertyFlags.STANDARD_PROPERTIES));
			Assert.IsType<InvalidOperationException>(refused.InnerException);
			Assert.Equal("Cannot find license 'Aspose.Total.NET.lic'.", refused.InnerException.Message);

			var unsupported = Assert.Throws<Exception>(() => new MetadataReader().GetDocumentPropertiesFromStream(new byte[1], 99999, PropertyFlags.STANDARD_PROPERTIES));
			Assert.Equal("Unsupported file type: 99999", unsupported.Message);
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
