/*
 * Result of retrieving PST folders: the shared success flag, error text and warnings passed to
 * BaseResult, plus the folders found.
 */
using System.Collections.Generic;
using DiscoveryPortal.Domain.DataWrangling.DataObjects;

namespace DiscoveryPortal.Domain.DataWrangling.Results;

public sealed record WranglerRetrievePstFoldersResult(
	bool Success,
	string Errors,
	IEnumerable<string> Warnings,
	IEnumerable<WranglerPstFolder> Folders
) : BaseResult(Success, Errors, Warnings);
