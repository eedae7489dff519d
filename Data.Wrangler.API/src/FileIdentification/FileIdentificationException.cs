using System;

namespace Data.Wrangler.API.FileIdentification
{
   /// <summary>
   /// Holds the engine's numeric return code next to the message so callers can branch on the code.
   /// </summary>
   public class FileIdentificationException : Exception
   {
      public FileIdentificationException(int errorCode, string message = null, Exception inner = null)
         : base(message ?? $"The file identification engine returned error code {errorCode}.", inner)
      {
         ErrorCode = errorCode;
      }

      public int ErrorCode { get; set; }
   }
}
