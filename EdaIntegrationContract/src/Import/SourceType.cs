/*
 * Lists the two kinds of import source, each with display text from a Description attribute.
 */
using System.ComponentModel;

namespace EdaIntegrationContract.Import
{
    /// <summary>
    /// Members have no explicit values, so Folder is 0 and Files is 1; reordering them changes
    /// those numbers.
    /// </summary>
    public enum SourceType
    {
        [Description("Folder")]
        Folder,

        [Description("Files")]
        Files
    }
}
