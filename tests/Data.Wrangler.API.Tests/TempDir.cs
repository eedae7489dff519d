using System;
using System.IO;

namespace Data.Wrangler.API.Tests
{
    internal sealed class TempDir : IDisposable
    {
        public TempDir()
        {
            // A GUID suffix gives every test its own folder, so parallel tests never share files.
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "dw054_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        public string Path { get; }

        public string Sub(params string[] parts)
        {
            // Creates every missing level and returns the full path. An existing folder is
            // returned as it is.
            var p = System.IO.Path.Combine(Path, System.IO.Path.Combine(parts));
            Directory.CreateDirectory(p);
            return p;
        }

        public void Dispose()
        {
            // Cleanup failures, such as a file still held open, are swallowed so they cannot fail
            // a test.
            try { Directory.Delete(Path, true); } catch { }
        }
    }
}
