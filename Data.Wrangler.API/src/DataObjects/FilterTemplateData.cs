/*
 * Holds filter settings: the file types to exclude and an optional start and end date. A new
 * instance excludes no types and leaves both dates null, which the nullable properties use to mean
 * that the bound is not set.
 */
using System;
using System.Collections.Generic;
using Data.Wrangler.API.Enums;
using Data.Wrangler.API.Interfaces.DataObjects;

namespace Data.Wrangler.API.DataObjects
{
    public class FilterTemplateData : IFilterTemplateData
    {
        /// <inheritdoc />
        public FilterTemplateData()
        {
            FiletypesToExclude = new List<Filetype>();
            EndDate = null;
            StartDate = null;
        }

        /// <inheritdoc />
        public IList<Filetype> FiletypesToExclude { get; set; }

        /// <inheritdoc />
        public DateTime? EndDate { get; set; }

        /// <inheritdoc />
        public DateTime? StartDate { get; set; }
    }
}
