/*
 * Message filter on the sent date, with an optional start and an optional end. Two flags choose
 * whether times of day and UTC are used.
 */
using System;

namespace Data.Wrangler.API.Interfaces.MessageFilters
{
    // ReSharper disable once InconsistentNaming
    public interface IDateSentFilter : IMessageFilter
    {
        #region Public Properties

        DateTime? EndDate { get; set; }

        DateTime? StartDate { get; set; }

        bool UseTimeValues { get; set; }

        bool UseUtc { get; set; }

        #endregion Public Properties
    }
}
