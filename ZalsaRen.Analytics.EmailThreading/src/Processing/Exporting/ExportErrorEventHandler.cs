/*
 * Defines the handler signature for events carrying ExportErrorEventArgs.
 */
namespace ZalsaRen.Analytics.EmailThreading.Processing.Exporting
{
    public delegate void ExportErrorEventHandler(object sender, ExportErrorEventArgs e);
}
