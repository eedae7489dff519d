namespace IXVARO.Analytics.Common.TextProcessing.Cleaning
{
	/// <summary>
	/// Converts the input text to lower case. 
	/// </summary>
	public class LowerCaser : ITextCleaner
	{
		/// <summary>
		/// Invariant culture keeps results the same on every machine regardless of the current
		/// culture.
		/// </summary>
		public string Clean(string text)
		{
			return text.ToLowerInvariant();
		}
	}
}
