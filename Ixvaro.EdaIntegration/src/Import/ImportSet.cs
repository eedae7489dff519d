/*
 * Represents an import set, which the engine calls an import session, by its Id, label and
 * creation time, and holds the label rule applied before label lookups.
 */
using System;

using VELMELIA.GenUtils;
using VELMELIA.GenUtils.Extensions;
using EdaIntegrationContract;
using EdaIntegrationContract.Import;

namespace Ixvaro.EdaIntegration.Import
{
    public class ImportSet : IImportSet
    {
        internal ImportSet()
        {
        }

        internal ImportSet(IXVARO.EdaData.Import.ImportSession session)
        {
            Id = session.Id;
            Label = session.Label;
            Created = session.Created;
        }

        public DateTime? Created { get; internal set; }

        public int Id { get; internal set; }

        public string Label { get; internal set; }

        internal static string ValidateLabel(string label)
        {
            // Null, blank or non-standard-ASCII labels throw ArgumentException, not
            // EdaApiException; a valid 120-character label comes back as its first 100 characters.
            return string.IsNullOrWhiteSpace(label) || !label.IsStandardASCII()
                ? throw new ArgumentException("The Import Set label provided is invalid.")
                // If the label is more than 100 chars, truncate the string.
                : label.Left(100);
        }
    }
}
