/*
 * Implements IPath by passing each call straight to the matching static System.IO.Path method,
 * adding no checks of its own; GetTempFileName therefore also creates an empty temporary file on
 * disk.
 */
using Newtonsoft.Json;

namespace VELMELIA.GenUtils.Util
{
    public class PathImpl : IPath
    {
        #region IPath

        public string Combine(params string[] parts)
        {
            return System.IO.Path.Combine(parts);
        }

        public string GetDirectoryName(string casePath)
        {
            return System.IO.Path.GetDirectoryName(casePath);
        }

        public string GetTempFileName()
        {
            return System.IO.Path.GetTempFileName();
        }

        public string GetTempPath()
        {
            return System.IO.Path.GetTempPath();
        }
        #endregion IPath
    }
}
