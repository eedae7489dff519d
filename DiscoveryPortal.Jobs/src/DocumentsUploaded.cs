/*
 * Message pairing a job definition id, also passed to the base record, with identifiers of
 * uploaded documents.
 */
using System.Collections.Generic;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Messages;
using VELMELIA.Communicator;

namespace DiscoveryPortal.Jobs;

public sealed record DocumentsUploaded(
    JobDefinitionId JobDefinitionId,
    IEnumerable<IDocumentIdentifier> UploadedDocumentIdentifiers)
    : FilterableMessageRecord<JobDefinitionId>(JobDefinitionId);
