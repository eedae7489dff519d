using IXVARO.Eda;

namespace IXVARO.Eda.Diff
{
    /// <summary>
    /// Basic component file differences.
    /// </summary>
    public interface IFileDifferenceProvider
    {
        FileDifferences CompareFiles(string leftFile, string rightFile, int maxLength);

        /// <summary>
        /// Writes the comparison to outFile instead of returning FileDifferences.
        /// </summary>
        void WriteToDisk(string leftFile, string rightFile, string outFile);
    }

    /// <summary>
    /// Defines the operation of the given difference.
    /// </summary>
    public enum Operation
    {
        /// <summary>
        /// Values are 0, 1 and 2 in the order listed.
        /// </summary>
        DELETE, INSERT, EQUAL
    }
}
