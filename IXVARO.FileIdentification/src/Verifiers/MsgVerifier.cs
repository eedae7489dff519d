/*
 * Accepts content as a MailFileMsg file when Independentsoft.Msg can build a Message from the
 * stream that fileName.OpenRead(buffer) returns.
 */
namespace IXVARO.FileIdentification.Verifiers
{
    using Independentsoft.Msg;
    using VELMELIA.GenUtils.Windows;

    internal class MsgVerifier : IFileTypeVerifier
    {
        public FileCategory AssociatedCategory => FileCategory.MailFileMsg;

        public bool Verify(string filename, byte[] buffer)
        {
            Message msgMessage = null;

            try
            {
                using (var s = filename.OpenRead(buffer))
                    msgMessage = new Message(s);
            }
            catch { /* ignored */ }

            // Every exception while opening or parsing is swallowed, so a failure gives false.
            return msgMessage != null;
        }
    }
}
