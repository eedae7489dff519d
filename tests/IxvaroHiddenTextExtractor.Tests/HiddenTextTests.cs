using System;
using IxvaroHiddenTextExtractor;
using Xunit;

namespace IxvaroHiddenTextExtractor.Tests
{
	public class HiddenTextTests
	{
		/// <summary>
		/// Each extractor sets the Aspose licence by file name when its type is first used; no
		/// licence file ships, so the factory's extractor is refused there. "None" is refused before any is made.
		/// </summary>
		[Fact]
		public void ExtractorsStopAtTheLicenceAndNoneIsRefused()
		{
			var refused = Assert.Throws<TypeInitializationException>(() => new HiddenTextExtractorFactory().GetHiddenTextExtractor(HiddenTextExtractorType.Word));
			Assert.IsType<InvalidOperationException>(refused.InnerException);
			Assert.Equal("Cannot find license 'Aspose.Total.NET.lic'.", refused.InnerException.Message);

			var none = Assert.Throws<Exception>(() => new HiddenTextExtractorFactory().GetHiddenTextExtractor(HiddenTextExtractorType.None));
			Assert.Equal("Invalid hidden text extractor specified.", none.Message);
		}

		/// <summary>Writes the given line as hidden text, or nothing when it is null.</summary>
		private sealed class LineExtractor : HiddenTextExtractorBase
		{
			public string Hidden;
			public override void ReadHiddenText() { }
			public override void ReadHiddenTextFromStream() { if (Hidden != null) WriteLineToFile(Hidden); }
		}

		[Fact]
		public void AReusedExtractorReportsNothingWhenTheNextDocumentHasNoHiddenText()
		{
			var extractor = new LineExtractor { Hidden = "secret" };
			var text = "";
			Assert.True(extractor.ExtractHiddenTextFromBufferToString(new byte[1], ref text));
			Assert.Contains("secret", text);

			extractor.Hidden = null;
			Assert.False(extractor.ExtractHiddenTextFromBufferToString(new byte[1], ref text));
			Assert.Equal("", text);
		}
	}
}
