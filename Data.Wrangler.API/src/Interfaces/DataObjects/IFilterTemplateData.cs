/*
 * Filter settings that SaveFilterTemplateFile writes and RetrieveFilterTemplateFileContents reads:
 * file types to exclude plus an optional start and end date.
 */
using System;
using System.Collections.Generic;
using Data.Wrangler.API.Enums;


namespace Data.Wrangler.API.Interfaces.DataObjects
{
    // ReSharper disable once InconsistentNaming
    public interface IFilterTemplateData
    {
        #region Public Properties

        IList<Filetype> FiletypesToExclude { get; set; }

        DateTime? EndDate { get; set; }

        DateTime? StartDate { get; set; }

        #endregion Public Properties
    }
}
