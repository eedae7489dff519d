using System;
using System.IO;
using ImageMagick;
using QuaroVik.HtmlGeneration;
using Xunit;

namespace QuaroVik.HtmlGeneration.Tests
{
	/// <summary>
	/// xUnit creates an instance per test, so each test gets its own temp folder, deleted with its
	/// contents on Dispose.
	/// </summary>
	public class HtmlGeneratorTests : IDisposable
	{
		private readonly string _dir = Path.Combine(Path.GetTempPath(), "HtmlGenerationTests_" + Guid.NewGuid().ToString("N"));

		public HtmlGeneratorTests()
		{
			Directory.CreateDirectory(_dir);
		}

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		private string MakeImage(string name, MagickFormat format, uint width, uint height)
		{
			var path = Path.Combine(_dir, name);
			using (var image = new MagickImage(MagickColors.Red, width, height))
			{
				image.Format = format;
				image.Write(path);
			}
			return path;
		}

		/// <summary>
		/// Windows paths put inside JSON string literals need their backslashes doubled.
		/// </summary>
		private static string Json(string path) => path.Replace("\\", "\\\\");

		[Fact]
		public void MessageIsRenderedWithFieldsAndEmbeddedImage()
		{
			var png = MakeImage("photo.png", MagickFormat.Png, 4, 4);
			var output = Path.Combine(_dir, "message.html");
			var data = "{\"CommunicationType\":\"SMS\",\"SentDate\":\"2024-01-02 10:00\",\"Status\":\"Sent\",\"From\":\"Alice\",\"To\":\"Bob;Carol\","
				+ "\"MessageBody\":\"Hi<br>Tom & Jerry <b>\",\"Attachments\":["
				+ "{\"NativeFilePath\":\"" + Json(png) + "\",\"AttachmentFileName\":\"photo.png\"},"
				+ "{\"NativeFilePath\":\"" + Json(Path.Combine(_dir, "notes.txt")) + "\",\"AttachmentFileName\":\"notes.txt\"}]}";

			new HtmlGenerator().GenerateHtmlFromMessageData(data, output);

			var html = File.ReadAllText(output);
			// Recipients separated by a bare semicolon are shown with a space after it.
			Assert.Contains("<td>Bob; Carol</td>", html);
			// The br tag is kept, while the ampersand and other markup are HTML-encoded.
			Assert.Contains("Hi<br>Tom &amp; Jerry &lt;b&gt;", html);
			Assert.Contains("<img class=\"visible\" src=\"data:image/png;base64," + Convert.ToBase64String(File.ReadAllBytes(png)) + "\"", html);
			// A non-image attachment gets a hidden img with an empty src and the file name as alt
			// text.
			Assert.Contains("<img class=\"hidden\" src=\"\" alt=\"notes.txt\">", html);
			// No template placeholder is left unfilled.
			Assert.DoesNotContain("{{", html);
		}

		[Fact]
		public void ThreadIsRenderedWithAlignmentPlaceholdersAndConvertedImage()
		{
			// At 2400 by 1600 the image is scaled to 1200 wide with its ratio kept, which gives
			// 800 high.
			var tiff = MakeImage("scan.tif", MagickFormat.Tiff, 2400, 1600);
			var output = Path.Combine(_dir, "thread.html");
			var data = "{\"dailyThreadId\":\"d-1\",\"masterThreadId\":\"m-1\",\"participants\":\"Alice; Bob\",\"records\":["
				+ "{\"controlNumber\":\"C1\",\"dateTime\":\"10:00\",\"sender\":\"Alice\",\"text\":\"hello\",\"attachments\":[{\"attachmentPath\":\"" + Json(tiff) + "\"}]},"
				+ "{\"controlNumber\":\"C2\",\"dateTime\":\"10:01\",\"sender\":\"Bob\",\"text\":\"hey\",\"isPlaceholder\":true},"
				+ "{\"controlNumber\":\"C3\",\"dateTime\":\"10:02\",\"sender\":\"Alice\",\"text\":\"bye\"}]}";

			new HtmlGenerator().GenerateHtmlFromThreadData(data, output);

			var html = File.ReadAllText(output);
			Assert.Contains("<td>d-1</td>", html);
			// Alice's record sits on the left; Bob's placeholder record sits on the right and gets
			// the placeholder class.
			Assert.Contains("<div class=\"bubble align-left \">\n<p class=\"meta\">Control ID: C1 | 10:00 | Alice</p>", html.Replace("\r\n", "\n"));
			Assert.Contains("<div class=\"bubble align-right placeholder\">", html);
			Assert.Contains("Control ID: C3 | 10:02 | Alice", html);
			// With no displayName, the attachment is labelled with its file name.
			Assert.Contains("<p>scan.tif</p>", html);
			Assert.DoesNotContain("{{", html);

			// The TIFF is embedded as a JPEG scaled down to 1200 pixels wide.
			const string prefix = "<img src=\"data:image/jpeg;base64,";
			var start = html.IndexOf(prefix, StringComparison.Ordinal) + prefix.Length;
			var base64 = html.Substring(start, html.IndexOf('"', start) - start);
			using (var jpeg = new MagickImage(Convert.FromBase64String(base64)))
			{
				Assert.Equal(MagickFormat.Jpeg, jpeg.Format);
				Assert.Equal(1200u, jpeg.Width);
				Assert.Equal(800u, jpeg.Height);
			}
		}

		[Fact]
		public void BadInputFailsAndABrokenAttachmentOnlyHidesItsImage()
		{
			var generator = new HtmlGenerator();
			var output = Path.Combine(_dir, "out.html");

			// Blank data and a thread with no records both throw, and neither writes an output
			// file.
			Assert.Throws<HtmlGenerationException>(() => generator.GenerateHtmlFromMessageData(" ", output));
			Assert.Throws<HtmlGenerationException>(() => generator.GenerateHtmlFromThreadData("{\"records\":[]}", output));
			Assert.False(File.Exists(output));

			// A .tif that is not an image fails to convert; the thread still renders.
			var broken = Path.Combine(_dir, "broken.tif");
			File.WriteAllText(broken, "not an image");
			generator.GenerateHtmlFromThreadData("{\"controlNumberLabel\":\"Bates\",\"records\":[{\"controlNumber\":\"B7\",\"sender\":\"Ann\",\"text\":\"x\","
				+ "\"attachments\":[{\"attachmentPath\":\"" + Json(broken) + "\",\"displayName\":\"Broken scan\"}]}]}", output);

			var html = File.ReadAllText(output);
			// controlNumberLabel replaces the default "Control ID" label.
			Assert.Contains("Bates: B7", html);
			Assert.Contains("<div class=\"hidden\"><img src=\"\" alt=\"Broken scan\"></div>", html);
		}
	}
}
