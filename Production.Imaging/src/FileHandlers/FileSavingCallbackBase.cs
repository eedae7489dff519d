/*
 * Base for save callbacks that report progress: FireEvent packs a page number and total into
 * FileConverterEventArgs and passes it to the progress action, if one was given.
 */
using System;
using Production.Imaging.Common.EventArguments;

namespace Production.Imaging.FileHandlers
{
    public abstract class FileSavingCallbackBase
    {
        private readonly Action<FileConverterEventArgs> _onProgressEvent;

        protected FileSavingCallbackBase(Action<FileConverterEventArgs> progressEvent)
        {
            _onProgressEvent = progressEvent;
        }

        protected void FireEvent(int page, int total)
        {
            _onProgressEvent?.Invoke(new FileConverterEventArgs(page, total));
        }        
    }
}
