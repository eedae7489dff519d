/*
 * Turns each batch of source documents into target documents, one for one and in order. Each
 * mapped field is copied as a string, then folder, file, image and text properties are copied
 * across. The field definitions are built once in the constructor and shared by every document.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DiscoveryPortal.Jobs.Communicator;
using DiscoveryPortal.Jobs.Ixvaro.DataSource;
using DiscoveryPortal.Jobs.Relativity.Destination;
using VELMELIA.Communicator;
using VELMELIA.Logging;

namespace DiscoveryPortal.Jobs.IxvaroToRelativity;

internal class IxvaroToRelativityTransformer : IDataProcessor<IxvaroCommunicatorDocument[], RelativityTargetDocument[]>
{
    private readonly CancellationToken cancellationToken;

    private readonly IReadOnlyCollection<FieldMapEntry> fieldMap;

    private readonly List<FieldDefinition> relativityFieldDefinitions;

    /// <summary>
    /// Counts calls to Process; it is used only in the log messages.
    /// </summary>
    private int runCounter;

    public IxvaroToRelativityTransformer(IReadOnlyCollection<FieldMapEntry> fieldMap, CancellationToken cancellationToken)
    {
        this.fieldMap = fieldMap;
        this.cancellationToken = cancellationToken;

        // Every mapped target field is declared as a string, followed by the target document's
        // static fields.
        relativityFieldDefinitions = fieldMap.Select(f => new FieldDefinition(f.TargetFieldId, typeof(string)))
                                             .Concat(RelativityTargetDocument.StaticFields)
                                             .ToList();
    }

    public Task<RelativityTargetDocument[]> Process(IxvaroCommunicatorDocument[] documents)
    {
        // The counter is incremented atomically, so concurrent calls each add one.
        Interlocked.Add(ref runCounter, 1);
        var totalStopwatch = Stopwatch.StartNew();
        Log.Debug($"Starting transform in {nameof(IxvaroToRelativityTransformer)}, run #{runCounter}");

        var resultDocuments = new List<RelativityTargetDocument>();
        foreach (IxvaroCommunicatorDocument document in documents)
        {
            var documentStopwatch = Stopwatch.StartNew();
            // Cancellation is checked before each document and throws OperationCanceledException,
            // so a batch can stop partway through.
            cancellationToken.ThrowIfCancellationRequested();
            // The source identifier serves as both the target identifier and the document name
            // passed to the constructor.
            var resultDocument = new RelativityTargetDocument(new RelativityTargetDocumentIdentifier(document.Identifier), document.Identifier, relativityFieldDefinitions);
            foreach (FieldMapEntry field in fieldMap)
            {
                // Each source value is read as a string with ";" passed as the separator, then
                // stored under the mapped target field.
                resultDocument.SetValue(field.TargetFieldId, document.GetValueAsString(field.SourceFieldId, ";"));
            }

            resultDocument.FolderPath      = document.LogicalDirectory;
            resultDocument.ImageFilePaths  = document.ImageFilePaths;
            resultDocument.ImageFileSizes  = document.ImageFileSizes;
            resultDocument.NativeFilePath  = document.NativeFilePath;
            resultDocument.FileName        = document.Filename;
            resultDocument.FileSize        = document.Filesize;
            resultDocument.ExtractedText   = document.Text;

            resultDocuments.Add(resultDocument);

            Log.Trace($"Transformed {nameof(IxvaroCommunicatorDocument)} [{document.Identifier}] to {nameof(RelativityTargetDocument)} in {documentStopwatch.ElapsedMilliseconds}ms");
        }

        Log.Debug($"Completed transform in {nameof(IxvaroToRelativityTransformer)}, run #{runCounter}, in {totalStopwatch.ElapsedMilliseconds}ms");
        // The work is synchronous, so an already-completed task is returned.
        return Task.FromResult(resultDocuments.ToArray());
    }
}
