/*
 * Extracts items and message content from one MIME message file. The file is loaded as a
 * MapiMessage once per file name, and both the loaded message and its S/MIME-unwrapped form are
 * kept. Extraction and content reading use the unwrapped form when unwrapping succeeded.
 */
using Aspose.Email.Mapi;
using IXVARO.Dps.Mail;
using IXVARO.Dps.Mail.Mime;
using IXVARO.Dps.Mail.Outlook;

namespace IXVARO.Dps.Extractors
{
    public class MimeFileExtractor : MailExtractorBase
    {
        #region Constructors
        #endregion

        #region Fields

        private MapiMessage _message;
        private MapiMessage _unwrappedMessage;

        #endregion

        #region Properties

        /// <summary>
        /// The unwrapped message when unwrapping produced one, otherwise the message as loaded.
        /// </summary>
        private MapiMessage CurrentMessage { get { return _unwrappedMessage ?? _message; } }

        #endregion

        #region Methods

        public override void Extract(string fileName, UriNavigator navigator)
        {
            OpenMessage(fileName);
            ExtractFromMessage(CurrentMessage, navigator);
        }

        public override MessageContent ExtractMessageContent(string fileName, UriNavigator navigator)
        {
            OpenMessage(fileName);

            // A signed or encrypted message that could not be unwrapped yields only a flag asking
            // for the native file, with no bodies or images.
            MessageSecurityTypes securityType = PstUtil.GetSecurityType(_message);
            if (securityType == MessageSecurityTypes.SMIME_Encrypted
                || securityType == MessageSecurityTypes.SMIME_Signed)
            {
                if (_unwrappedMessage == null) // We can't unwrap this message
                {
                    return new MessageContent { MustUseNativeFormat = true };
                }
            }

            return MessageContentFromMapiMessage(CurrentMessage, navigator);
        }

        protected override void Close()
        {
            _message = null;
            _unwrappedMessage = null;
        }

        private void OpenMessage(string fileName)
        {
            // Reloads only when the file name changes, so repeated extractions from one file reuse
            // the parsed message. FileName is set last, so a failed load leaves it unchanged.
            if (FileName != fileName)
            {
                _message = AsposeMime.ToMapiMessage(fileName, null); // Load MapiMessage
                try
                {
                    _unwrappedMessage = UnwrapMessage(_message); // Unwrap in case it is signed/encrypted
                }
                catch (EncryptedFileException ex)
                {
                    // An encrypted-file failure is logged and absorbed; other exceptions from
                    // unwrapping propagate to the caller.
                    VELMELIA.Logging.Log.Warning("Encrypted file exception when unwrapping " 
                        + fileName + ": " + ex);

                    _unwrappedMessage = null; // Unwrap failed, we must use the native file unchanged
                }
                FileName = fileName;
            }
        }

        #endregion
    }
}
