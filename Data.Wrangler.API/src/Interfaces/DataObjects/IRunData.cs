/*
 * Record of one run: when it was created and a string-keyed map of times. Earlier runs feed
 * MergePreviousProcessedFileData.
 */
using System;
using System.Collections.Generic;
using Data.Wrangler.API.Enums;


namespace Data.Wrangler.API.Interfaces.DataObjects
{
    // ReSharper disable once InconsistentNaming
    public interface IRunData
    {
        #region Public Properties

        DateTime CreatedDate { get; set; }

        IDictionary<string, DateTime> ProcessedFiles { get; set; }

        #endregion Public Properties
    }
}
