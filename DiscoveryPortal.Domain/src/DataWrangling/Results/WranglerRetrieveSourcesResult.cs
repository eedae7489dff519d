/*
 * Result of retrieving source files: the shared success, errors and warnings outcome, plus the
 * files and their metadata keyed by an int file id.
 */
using System.Collections.Generic;
using DiscoveryPortal.Domain.DataWrangling.DataObjects;

namespace DiscoveryPortal.Domain.DataWrangling.Results;

public sealed record WranglerRetrieveSourcesResult(
	bool Success,
	string Errors,
	IEnumerable<string> Warnings,
	IEnumerable<WranglerFile> Files,
	IDictionary<int, FileMetadata> FileMetadataByFileId
) : BaseResult(Success, Errors, Warnings);
