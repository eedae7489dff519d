/*
 * Defines an exception type that derives from FileNotFoundException, and therefore from
 * IOException, so handlers that catch either base type also catch it. Its four constructors pass
 * the message, an optional file name and an optional inner exception straight to the matching base
 * constructors.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Data.Wrangler.API.Exceptions
{
    [ExcludeFromCodeCoverage]
    public class FileFormatException : FileNotFoundException
    {
        public FileFormatException(string message) : base(message)
        {
            
        }

        public FileFormatException(string message, Exception ex) : base(message, ex)
        {
        }

        public FileFormatException(string message, string fileName) : base(message, fileName)
        {
        }

        public FileFormatException(string message, string fileName, Exception ex) : base(message, fileName, ex)
        {
        }
    }
}
