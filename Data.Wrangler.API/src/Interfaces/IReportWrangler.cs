/*
 * Writes reports on duplicate files, selected versus unselected files, PST folder trees, file-type
 * and metadata summaries, and unusable PSTs. Every method ends with the same parameters: a target
 * folder, a file-name template, whether the name carries a timestamp, and whether to overwrite.
 * Every method returns a CreateReportResult.
 */
using System.Collections.Generic;
using Data.Wrangler.API.Enums;
using Data.Wrangler.API.Interfaces.DataObjects;
using Data.Wrangler.API.Results;

namespace Data.Wrangler.API.Interfaces
{
    public interface IReportWrangler
    {
        #region Public Methods

        /// <summary>
        /// Takes a flat list of paths, while the file-based reports below group IFileData records
        /// by Filetype.
        /// </summary>
        CreateReportResult CreateDuplicateFilesReport(
            IList<string> duplicateFilePaths,
            string reportPath,
            string reportFileNameTemplate,
            bool fileNameContainsTimestamp,
            bool overwrite);

        /// <summary>
        /// Both maps group files by Filetype, so the report can set what was chosen against what
        /// was left, type by type.
        /// </summary>
        CreateReportResult CreateFileSelectionReport(
            IDictionary<Filetype, IList<IFileData>> selectedFiles,
            IDictionary<Filetype, IList<IFileData>> unselectedFiles,
            string reportPath,
            string reportFileNameTemplate,
            bool fileNameContainsTimestamp,
            bool overwrite);

        /// <summary>
        /// Takes one folder list for each PST, keyed by string.
        /// </summary>
        CreateReportResult CreatePstFolderTreeReport(
            IDictionary<string, IList<IPstFolder>> pstFoldersByFilePath,
            string reportPath,
            string reportFileNameTemplate,
            bool fileNameContainsTimestamp,
            bool overwrite);

        /// <summary>
        /// The filetype and metadata reports take the same Filetype-grouped input and differ in
        /// what they write out.
        /// </summary>
        CreateReportResult CreateSourceSelectionFiletypeReport(
            IDictionary<Filetype, IList<IFileData>> files,
            string reportPath,
            string reportFileNameTemplate,
            bool fileNameContainsTimestamp,
            bool overwrite);

        CreateReportResult CreateSourceSelectionMetadataReport(
            IDictionary<Filetype, IList<IFileData>> files,
            string reportPath,
            string reportFileNameTemplate,
            bool fileNameContainsTimestamp,
            bool overwrite);

        /// <summary>
        /// Groups unusable PST paths by PstStatus, so paths with different statuses appear under
        /// separate statuses.
        /// </summary>
        CreateReportResult CreateUnusablePstsReport(
            IDictionary<PstStatus, IList<string>> unusablePsts,
            string reportPath,
            string reportFileNameTemplate,
            bool fileNameContainsTimestamp,
            bool overwrite);

        #endregion Public Methods
    }
}
