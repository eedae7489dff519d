namespace CallaRo.Azure.Interfaces.Diagnostic
{
    /// <summary>
    /// Sets the number of files and the size of each; the size units are left to the
    /// implementation.
    /// </summary>
    internal interface IThroughputCheckTestDataGeneratorFactory
    {
        /// <summary>
        /// Create a new instance of data generator to use.
        /// </summary>
        /// <param name="filesCount">Files count.</param>
        /// <param name="fileSize">Size of each file.</param>
        /// <returns>
        /// Test data generator.
        /// </returns>
        IThroughputCheckTestDataGenerator Create(int filesCount, int fileSize);
    }
}
