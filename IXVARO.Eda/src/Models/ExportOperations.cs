/*
 * Export stages, each with a progress label. Generate and Export are steps 1 and 2, while the last
 * three members all carry a step 3 of 3 label, so the step number alone does not tell which final
 * stage ran.
 */
using System.ComponentModel;

namespace IXVARO.Eda.Models
{
    public enum ExportOperations
    {
        [Description("Step 1 of 3: Generating export set")]
        Generate,
        [Description("Step 2 of 3: Processing export set")]
        Export,
        [Description("Step 3 of 3: Generating load files")]
        GenerateLoadFiles,

        /// <summary>
        /// Populate IXVARO case
        /// </summary>
        [Description("Step 3 of 3: Populating IXVARO case")]
        PopulateIxvaroCase,

        /// <summary>
        /// Populate PriviDor case
        /// </summary>
        [Description("Step 3 of 3: Populating PriviDor case")]
        PopulatePriviDorCase
    }
}
