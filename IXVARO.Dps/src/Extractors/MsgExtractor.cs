/*
 * Handles a standalone Outlook .msg file. OpenMessage loads and tries to unwrap the message once
 * per file name. Extract and ExtractMessageContent both call it first and then work on the cached
 * message. Close drops both cached messages.
 */
using IXVARO.Dps.Mail.Outlook;
using IXVARO.Dps.Mail;
using Aspose.Email;
using Aspose.Email.Mapi;
using System.IO;

namespace IXVARO.Dps.Extractors {
    public class MsgExtractor : MailExtractorBase
    {
        private Aspose.Email.Mapi.MapiMessage _message;
        private Aspose.Email.Mapi.MapiMessage _unwrappedMessage;
        /// <summary>
        /// Falls back to the loaded message when unwrapping yielded nothing or failed.
        /// </summary>
        private Aspose.Email.Mapi.MapiMessage CurrentMessage => _unwrappedMessage ?? this._message;
        #region Base Class Implementations

        public override void Extract(string fileName, UriNavigator navigator) {
            this.OpenMessage(fileName);
            this.ExtractFromMessage(CurrentMessage, navigator);
        }

        public override IXVARO.Dps.Mail.MessageContent ExtractMessageContent(string fileName, UriNavigator navigator) {
            this.OpenMessage(fileName);
            MessageSecurityTypes messageSecurityType = PstUtil.GetSecurityType(this._message);
            // A signed or encrypted message that could not be unwrapped returns an empty content
            // object flagged to use the native file.
            if (messageSecurityType == MessageSecurityTypes.SMIME_Encrypted || messageSecurityType == MessageSecurityTypes.SMIME_Signed) {
                if (_unwrappedMessage == null) {
                    var cantUseContent = new MessageContent();
                    cantUseContent.MustUseNativeFormat = true;
                    return cantUseContent;
                }
            }
            return MessageContentFromMapiMessage(CurrentMessage, navigator);
        }
        protected override void Close() {
            this._message = null;
            this._unwrappedMessage = null;
        }
        private void OpenMessage(string fileName) {
            // Loading is skipped when the same file is requested again, so repeated calls reuse
            // the cached messages.
            if (FileName != fileName) {
                // The stream is disposed as soon as the message is loaded; nothing after this
                // reads from the file.
                using (Stream inputStream = VELMELIA.GenUtils.Windows.FileExtensions.OpenRead(fileName, null, 8096)) {
                    _message = Aspose.Email.Mapi.MapiMessage.Load(inputStream);
                }
                try
                {
                    _unwrappedMessage = UnwrapMessage(_message);
                }
                catch (EncryptedFileException exception)
                {
                    VELMELIA.Logging.Log.Warning("Encrypted file exception when unwrapping " + fileName + ": " + exception);
                    _unwrappedMessage = null;
                }
                // FileName is recorded last, so if loading throws, the next call with this file
                // loads it again.
                FileName = fileName;
            }
        }
        #endregion
    }
}
