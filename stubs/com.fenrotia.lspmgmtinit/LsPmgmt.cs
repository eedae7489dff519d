// Stand-in for the vendor's .NET wrapper over the native licence-service persistence manager
// (com.fenrotia.lspmgmtinit). The native library can't be had, so creating persistence is always
// refused with status 510007, the status the manager gives a caller without administrator rights.
using System;

namespace com.fenrotia.lspmgmtinit
{
    public class LsPmgmtException : Exception
    {
        private readonly int statusCode;

        public LsPmgmtException(int statusCode, string message) : base(message)
        {
            this.statusCode = statusCode;
        }

        public int getStatusCode()
        {
            return statusCode;
        }
    }

    public class LsPmgmtContext : IDisposable
    {
        public LsPmgmtContext(int mode, string name)
        {
        }

        public void create(string arguments)
        {
            throw new LsPmgmtException(510007, "Persistence refused: the licence-service persistence manager is not available here.");
        }

        public void Dispose()
        {
        }
    }

    public static class LsPmgmtAPI
    {
        public static void cleanup()
        {
        }
    }
}
