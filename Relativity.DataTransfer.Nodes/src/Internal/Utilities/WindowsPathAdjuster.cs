/*
 * Adjusts a Windows path by stripping leading dots, then converting it with the converter the
 * factory picks for that dot-free path.
 */
using Relativity.DataTransfer.Nodes.PathConversion;

namespace Relativity.DataTransfer.Nodes.Internal.Utilities
{
	class WindowsPathAdjuster : IPathAdjuster
	{
		private readonly ICanonicalFormConverterFactory _canonicalFormConverterFactory;

		public WindowsPathAdjuster(ICanonicalFormConverterFactory canonicalFormConverterFactory)
		{
			_canonicalFormConverterFactory = canonicalFormConverterFactory;
		}

		public string Adjust(string path)
		{
			string dotlessPath = FixDots(path);
			ICanonicalFormConverter converter = _canonicalFormConverterFactory.Create(dotlessPath);
			return converter.Convert(dotlessPath);
		}

		private static string FixDots(string path)
		{
			// Removes every leading dot, e.g. "..\a" becomes "\a"; dots later in the path stay.
			return path.TrimStart('.');
		}
	}
}
