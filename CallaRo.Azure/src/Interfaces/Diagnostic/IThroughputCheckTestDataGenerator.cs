using System;
using System.Threading.Tasks;

namespace CallaRo.Azure.Interfaces.Diagnostic
{
    /// <summary>
    /// Disposable, so generated test data can be released after a throughput check.
    /// </summary>
    internal interface IThroughputCheckTestDataGenerator : IDisposable
    {
        /// <returns>
        /// Test data location.
        /// </returns>
        string Location { get; }

        /// <summary>
        /// Asynchronously generate data.
        /// </summary>
        Task GenerateAsync();

        /// <summary>
        /// Delete folder where transferred files places.
        /// </summary>
        void CleanTransferredFilesOnLocal();
    }
}
