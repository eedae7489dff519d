namespace IXVARO.Analytics.Common.TextProcessing.Cleaning
{
	/// <summary>
	/// Makes no modifications to the input.
	/// </summary>
	public class DummyCleaner : ITextCleaner
	{
		public string Clean(string text)
		{
			return text;
		}
	}
}
