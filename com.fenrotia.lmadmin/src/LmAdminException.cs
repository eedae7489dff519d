using System;

namespace com.fenrotia.lmadmin
{
    /// <summary>
    /// Carries the native status code, which can be compared with fenrotia_lmadmin_status_codes.
    /// The parameterless form uses 0.
    /// </summary>
    public class LmAdminException : Exception
    {
        private int statusCode;

        public LmAdminException(int statusCode, string errorMessage) : base(errorMessage)
        {
            this.statusCode = statusCode;
        }

        public LmAdminException() : this(0, "")
        {
        }

        public int getStatusCode()
        {
            return statusCode;
        }

        public string getMessage()
        {
            return Message;
        }
    }
}
