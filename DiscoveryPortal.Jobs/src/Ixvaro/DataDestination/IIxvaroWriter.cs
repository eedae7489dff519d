/*
 * Writes batches of import documents, given as arrays, to the destination.
 */
using DiscoveryPortal.Ixvaro.Document;
using VELMELIA.Communicator;

namespace DiscoveryPortal.Jobs.Ixvaro.DataDestination;

/// <summary>
/// Takes true while case creation is in progress and false otherwise.
/// </summary>
public delegate void CaseCreationProgressDelegate(bool caseCreationInProgress);

internal interface IIxvaroWriter : IDataWriter<IxvaroImportDocument[]>
{
    /// <summary>
    /// Subscribers hear about case creation, upload progress and upload completion through the
    /// three events below.
    /// </summary>
    event CaseCreationProgressDelegate CaseCreationProgress;

    event UploadCompleteDelegate UploadComplete;

    event UploadProgressDelegate UploadProgress;
}
