/*
 * Declares a disposable engine that produces an export through GenerateExport and reports how many
 * records it exported.
 */
namespace ZalsaRen.Analytics.EmailThreading.Processing.Exporting
{
    using System;

    public interface IExportGenerationEngine : IDisposable
    {
        #region functions

        void GenerateExport();

        #endregion functions

        #region properties

        int RecordsExported { get; }

        #endregion properties
    }
}
