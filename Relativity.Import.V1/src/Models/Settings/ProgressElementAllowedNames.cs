/*
 * Allowed progress element names; nameof makes each value equal its identifier, so renaming a
 * constant changes its string.
 */
namespace Relativity.Import.V1.Models.Settings
{
	public static class ProgressElementAllowedNames
	{
		public const string MdbConversion = nameof(MdbConversion);
		public const string NativeImport = nameof(NativeImport);
		public const string ImageImport = nameof(ImageImport);
		public const string DocumentsImported = nameof(DocumentsImported);
	}
}
