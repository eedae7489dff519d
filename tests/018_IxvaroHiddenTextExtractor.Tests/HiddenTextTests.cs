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
	}
}
