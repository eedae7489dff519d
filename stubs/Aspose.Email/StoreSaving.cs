// Part of the stand-in for Aspose.Email.Storage.Pst (paid, not served), for the members the
// engine's EDL compatibility process (016) calls: opening a store read-only and saving one of its
// messages, named by the Base64 of its entry id bytes, to a stream as a .msg.
using System;
using System.IO;

namespace Aspose.Email.Storage.Pst
{
    public partial class PersonalStorage
    {
        /// <summary>The stand-in's stores are read the same way whether or not writes are allowed.</summary>
        public static PersonalStorage FromFile(string path, bool writable)
        {
            return FromFile(path);
        }

        public void SaveMessageToStream(string entryId, Stream stream)
        {
            ExtractMessage(Convert.FromBase64String(entryId)).Save(stream);
        }
    }
}
