using System;
using System.Linq;
using Relativity.FilePaaS.PathValidator;
using Relativity.FilePaaS.PathValidator.Exceptions;
using Relativity.FilePaaS.PathValidator.Models;
using Relativity.FilePaaS.PathValidator.Suggesters;
using Relativity.FilePaaS.PathValidator.Validators;
using Xunit;

namespace Relativity.FilePaaS.PathValidator.Tests
{
	/// <summary>
	/// Checks the ADLS path rules through AdlsValidators, and the suggester that turns a bad path
	/// into one the same validators accept.
	/// </summary>
	public class AdlsPathTests
	{
		private readonly ICompositePathValidator _validator = new AdlsValidators();

		[Fact]
		public void ValidatesPathsAgainstTheAdlsRules()
		{
			Assert.True(_validator.TryValidate("/case/docs/report.pdf").IsValid);
			// Validate throws instead of returning a result. With isWindowsPath set, a backslash
			// counts as a separator, so this path passes, while the same character is a violation
			// in a forward-slash path below.
			_validator.Validate(@"case\docs\report.pdf", isWindowsPath: true);

			// Every segment holds exactly one fault. Violations come back in segment order, and
			// segment indexes count from zero, so "case" is 0 and the control character's segment
			// is 1.
			PathValidationResult result = _validator.TryValidate("case/bad\u0001name/../trail./a\\b");
			Assert.False(result.IsValid);
			Assert.Equal(
				new[] { (ViolationRule.UnsupportedCharacter, 1), (ViolationRule.ReservedName, 2), (ViolationRule.TrailingDot, 3), (ViolationRule.PathSeparatorCharacter, 4) },
				result.Violations.Select(v => (v.Rule, v.Segment.Index)).ToArray());
			// The two slashes leave an empty segment between them, and Validate reports that as an
			// ArgumentException rather than as a violation.
			Assert.Throws<ArgumentException>(() => _validator.Validate("a//b"));
		}

		[Fact]
		public void LengthAndUnicodeRules()
		{
			Assert.Contains(_validator.TryValidate(new string('a', 256)).Violations, v => v.Rule == ViolationRule.SegmentLength);
			// Six 200-character segments plus five slashes make 1205 characters. That is over the
			// full-path limit although no single segment is too long, and the violation carries no
			// segment.
			Assert.Contains(_validator.TryValidate(string.Join("/", Enumerable.Repeat(new string('a', 200), 6))).Violations, v => v.Rule == ViolationRule.FullPathLength && v.Segment == null);
			Assert.Contains(_validator.TryValidate(string.Join("/", Enumerable.Repeat("a", 255))).Violations, v => v.Rule == ViolationRule.SegmentCount);
			Assert.Contains(_validator.TryValidate("x\uFDD0").Violations, v => v.Rule == ViolationRule.UnsupportedUnicodeCharacter);
			// A lone high surrogate is no UTF-32 character, but the complete surrogate pair on the
			// next line is accepted.
			Assert.Contains(_validator.TryValidate("x\uD800y").Violations, v => v.Rule == ViolationRule.UnsupportedUtf32Character);
			Assert.True(_validator.TryValidate("emoji\uD83D\uDE00.txt").IsValid);
		}

		[Fact]
		public void SuggestsValidPathsAndFreeNames()
		{
			var suggester = new AdlsPathSuggester();

			FileSharePath suggestion = suggester.SuggestValid(new FileSharePath("/case/bad\u0001name/../trail./a\\b/"));
			// Each bad character, each character of "..", and the trailing dot becomes "_". The
			// leading and trailing slashes are kept.
			Assert.Equal("/case/bad_name/__/trail_/a_b/", suggestion.Value);
			Assert.True(new AdlsValidators().TryValidate(suggestion).IsValid);

			FileSharePath taken = suggester.SuggestNewWhenPreviousAlreadyTaken(new FileSharePath("case/report.pdf"));
			// The counter goes before the extension, and a path that already has one gets the next
			// number.
			Assert.Equal("case/report (1).pdf", taken.Value);
			Assert.Equal("case/report (2).pdf", suggester.SuggestNewWhenPreviousAlreadyTaken(taken).Value);
			// Naming a segment makes the suggester number that segment only, even when the path is
			// valid.
			Assert.Equal("dir (1)/f.txt", suggester.SuggestValid(new FileSharePath("dir/f.txt"), new PathSegment("dir", 0)).Value);

			// When the repaired path would still be over the length limit, the suggester throws
			// rather than return a path that fails validation.
			Assert.Throws<SuggestedPathTooLongException>(() => suggester.SuggestValid(new FileSharePath(string.Join("/", Enumerable.Repeat(new string('a', 200), 6)))));
		}
	}
}
