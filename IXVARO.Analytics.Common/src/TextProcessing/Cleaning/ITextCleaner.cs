/*
 * Declares a single operation that maps input text to a cleaned string.
 */
namespace IXVARO.Analytics.Common.TextProcessing.Cleaning
{
    public interface ITextCleaner
    {
        string Clean(string text);
    }
}
