/*
 * Exception that OcrContentProvider's conversion methods throw when they are called before an OCR
 * configuration is set. It has the usual exception constructors, including the protected one used
 * for serialization.
 */
using System;
using System.Runtime.Serialization;

namespace IXVARO.Dps.Content
{
    [Serializable]
    public class OcrSettingsNotSetException : Exception
    {
        public OcrSettingsNotSetException()
        {
        }

        public OcrSettingsNotSetException(string message) : base(message)
        {
        }

        public OcrSettingsNotSetException(string message, Exception inner) : base(message, inner)
        {
        }

        protected OcrSettingsNotSetException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
