/*
 * Chooses a handler by source extension. The first FileMappings entry whose mapping list holds the
 * extension, compared case-insensitively, gives the handler type, which is built with the options
 * by reflection.
 */
using System;
using System.Linq;
using Production.Imaging.Helpers;
using Production.Imaging.Models;

namespace Production.Imaging.FileHandlers
{
    internal class FileHandlerFactory
    {
        public static IFileHandler Get(FileHandlerOptions options)

        {
            var ext = FilePathHelpers.GetFileExtension(options.SourceFile);

            var match = ProductionManager.FileMappings
                .FirstOrDefault(l => l.Value.Mappings.FirstOrDefault(e => e.Equals(ext, StringComparison.OrdinalIgnoreCase)) != null);

            var targType = match.Key;

            // When nothing matches, FirstOrDefault yields a default entry with a null key.
            if (targType == null)
            {
                throw new NotSupportedException("File type not supported");
            }

            return (IFileHandler)Activator.CreateInstance(targType, options);            
        }
    }    
}
