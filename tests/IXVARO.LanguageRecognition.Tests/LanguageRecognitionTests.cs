using System;
using System.IO;
using IXVARO.LanguageRecognition;
using Xunit;

namespace IXVARO.LanguageRecognition.Tests
{
	public class LanguageRecognitionTests
	{
		[Fact]
		public void ProviderStartsInCommonModeAndReportsUnknownWhenNothingIsCounted()
		{
			var provider = new LanguageRecognitionProviderFactory().CreateLanguageRecognitionProvider();

			Assert.True(provider.DetectCommonLanguagesOnly);
			// The default is 1 MiB (1048576 bytes).
			Assert.Equal(1048576, provider.BytesToAnalyze);
			// Zero does not remove the limit: it selects 16 MiB (16777216 bytes).
			provider.BytesToAnalyze = 0;
			Assert.Equal(16 * 1024 * 1024, provider.BytesToAnalyze);
			provider.DetectCommonLanguagesOnly = false;
			Assert.False(provider.DetectCommonLanguagesOnly);

			// Empty text has no block for the engine, so only the placeholder comes back.
			var results = provider.GetLanguagesFromText(string.Empty);
			Assert.Single(results);
			Assert.Equal(KnownLanguages.Unknown, results[0].Language);
			Assert.Equal(0, results[0].HitCount);
			Assert.Equal("Unknown", provider.IdentifyLanguageFromText(string.Empty));

			var emptyFile = Path.GetTempFileName();
			try
			{
				// An empty file gives Unknown without reaching the native engine.
				Assert.Equal("Unknown", provider.IdentifyLanguageFromFile(emptyFile, "|"));
			}
			finally
			{
				File.Delete(emptyFile);
			}
		}

		[Fact]
		public void LanguageIdsMapToNamesAndFiltersAreChecked()
		{
			// Id 9 is English; an id with no entry gives null rather than throwing.
			Assert.Equal("English", PolyglotEngine.GetLanguageName((KnownLanguages)9));
			Assert.Equal("Chinese_Simplified", new LanguageRecognitionResult(KnownLanguages.Chinese_Simplified).Name);
			Assert.Null(PolyglotEngine.GetLanguageName((KnownLanguages)99999));

			var engine = new PolyglotEngine();
			Assert.Equal(LanguageFilteringModes.Common, engine.FilterMode);
			Assert.Contains(KnownLanguages.English, engine.CommonLanguages);
			Assert.DoesNotContain(KnownLanguages.Unknown, engine.CommonLanguages);

			// The first filter brings Unknown in with it, so Unknown can't be added afterwards.
			engine.AddLanguageFilter(KnownLanguages.French);
			// Adding the same language twice throws.
			Assert.Throws<Exception>(() => engine.AddLanguageFilter(KnownLanguages.French));
			Assert.Throws<Exception>(() => engine.AddLanguageFilter(KnownLanguages.Unknown));

			// MaximumLanguages must be positive.
			Assert.Throws<ArgumentException>(() => engine.MaximumLanguages = 0);
			// A missing file throws before any engine call.
			Assert.Throws<FileNotFoundException>(() => engine.GetLanguagesFromFile(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt")));
		}

		[Fact]
		public void TextIsHandedToTheNativeEngine()
		{
			// Polyglot3000.dll is a Windows engine that is not on this machine: the identification
			// path reaches its call.
			var provider = new LanguageRecognitionProviderFactory().CreateLanguageRecognitionProvider();
			Assert.Throws<DllNotFoundException>(() => provider.IdentifyLanguageFromText("The quick brown fox jumps over the lazy dog."));
		}
	}
}
