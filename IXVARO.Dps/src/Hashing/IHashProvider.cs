#region

using System.IO;
using System.Threading.Tasks;

#endregion

namespace IXVARO.Dps.Hashing
{
    /// <summary>
    ///     Provides a unified interface for hashing files or strings or generic streams of data
    /// </summary>
    public interface IHashProvider : IHashProviderConfig
    {
        /// <summary>
        /// Results are read from Md5Hash and Sha1Hash after one of these calls.
        /// </summary>
        void HashBytes(byte[] input);

        void HashFile(string fileName);

        Task HashFileAsync(string fileName);

        void HashStream(Stream stream);

        void HashString(string input);
    }
}
