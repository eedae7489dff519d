/*
 * Declares a disposable export formatter with one call to initialize an export and one to write an
 * ExportRecord.
 */
namespace ZalsaRen.Analytics.EmailThreading.Processing.Exporting
{
    using System;

    public interface IExportFormattingEngine: IDisposable
    {
        #region functions

        void WriteRecord(ExportRecord record);

        void InitializeExport();

        #endregion functions
    }
}
