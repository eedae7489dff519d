/*
 * Holds the options shared by every handler, from which subclasses read source, target and
 * settings.
 */
using Production.Imaging.Models;

namespace Production.Imaging.FileHandlers
{
    internal abstract class FileHandlerBase
    {
        protected FileHandlerOptions Options;
        
        protected FileHandlerBase(FileHandlerOptions options)
        {
            Options = options;
        }
    }
}
