/*
 * Pulls single messages out of MBOX or DBX mail stores and either writes one out or hands it on
 * for further extraction or content conversion. NavigateToMessage runs first in every public entry
 * point. It picks a store expander when the file changes and reloads the message when the
 * navigator's locator changes. It caches the raw MIME bytes, the parsed MapiMessage and an
 * optional unwrapped form in fields that Extract and ExtractMessageContent then read.
 */
using System;
using IxvaroMimeStoreExpander;
using IXVARO.Dps.Mail;
using IXVARO.Dps.Mail.Outlook;
using Aspose.Email.Mapi;
using System.IO;
using IXVARO.Dps.Mail.Mime;
using Aspose.Email;
using Aspose;

namespace IXVARO.Dps.Extractors
{
    public class MimeStoreExtractor : MailExtractorBase {
        // local fields and properties
        private readonly IXVARO.Dps.Mail.Outlook.AsposePstItemExpander _pstItemExpander = new AsposePstItemExpander();
        private IMimeStoreExpander _mimeExpander;
        private Aspose.Email.Mapi.MapiMessage _message;
        private Aspose.Email.Mapi.MapiMessage _unwrappedMessage;
        /// <summary>
        /// Prefers the unwrapped message so that content comes from the inner message when
        /// unwrapping succeeded.
        /// </summary>
        private Aspose.Email.Mapi.MapiMessage CurrentMessage => _unwrappedMessage ?? this._message;
        private byte[] _mimeBuffer;
        #region Base Class Implementations
        public override string TempDirectory {
            get {
                return base.TempDirectory;
            }
            set {
                base.TempDirectory = value;
                // Keeps the PST item expander's temp directory in step with this extractor's, so
                // nested extraction writes to the same place.
                this._pstItemExpander.TempDirectory = value;
            }
        }
        public override PstIngestionTools PstIngestionTool {
            get {
                return base.PstIngestionTool;
            }
            set {
                base.PstIngestionTool = value;
                _pstItemExpander.PstExpanderOptions.PstIngestionTool = value;
            }
        }
        public override void Extract(string fileName, UriNavigator navigator) {
            this.NavigateToMessage(fileName, navigator);
            // At the final navigation point the raw MIME bytes are written unchanged; otherwise
            // the index moves past this item and the original message, not the unwrapped one, is
            // passed on for deeper extraction.
            if (navigator.IsEndPoint) {
                File.WriteAllBytes(navigator.OutputFile, this._mimeBuffer);
            }
            else {
                navigator.CurrentPointIndex++;
                this._pstItemExpander.ExtractFile(this._message, navigator, true);
            }
        }

        public override IXVARO.Dps.Mail.MessageContent ExtractMessageContent(string fileName, UriNavigator navigator)
        {
            // load into _message
            this.NavigateToMessage(fileName, navigator);

            // if the type is smime/signed or smime/encrypted and cannot be unwrapped,
            // then we can't return content; flag that the native file must be used
            MessageSecurityTypes messageSecurityType;
            // The security type is read from the original message, because the unwrapped message
            // no longer carries the S/MIME wrapping.
            messageSecurityType = PstUtil.GetSecurityType(_message);
            if (messageSecurityType == MessageSecurityTypes.SMIME_Encrypted |
                messageSecurityType == MessageSecurityTypes.SMIME_Signed)
            {
                if (this._unwrappedMessage == null)
                {
                    MessageContent cantUseContent = new MessageContent();
                    cantUseContent.MustUseNativeFormat = true;
                    return cantUseContent;
                }
            }

            // Now convert to MessageContent
            MessageContent messageContent = MessageContentFromMapiMessage(CurrentMessage, navigator);

            return messageContent;
        }



        private void NavigateToMessage(string fileName, UriNavigator navigator)
        {
            // The expander is chosen only when the store file changes; clearing CurrentItemKey
            // then forces the item to reload even if the new file's locator equals the old one's.
            if (fileName != FileName) {
                this._mimeExpander = MimeStoreExtractor.GetExpander(navigator);
                if (this._mimeExpander == null) {
                    throw new ArgumentNullException(string.Format("Unable to resolve mime store provider for item.\n{0}", navigator.ToString()));
                }
                FileName = fileName;
                CurrentItemKey = "";
            }
            string newItemKey = navigator.CurrentPoint.Locator;
            if (CurrentItemKey != newItemKey) {
                // Cleared first so a failed unwrap never leaves the previous item's unwrapped
                // message in place.
                _unwrappedMessage = null;
                // The locator holds two comma-separated numbers: "12345,678" becomes
                // MimeStoreItem(12345, 678), with the first parsed as Int64 and the second as
                // Int32.
                string[] itemKeys = newItemKey.Split(new char[] {
                    ','
                });
                MimeStoreItem item = new MimeStoreItem(System.Convert.ToInt64(itemKeys[0]), System.Convert.ToInt32(itemKeys[1]));
                item.MimeStoreFile = fileName;
                this._mimeBuffer = this._mimeExpander.ExtractItemToStream(item);
                this._message = AsposeMime.ToMapiMessage(null, this._mimeBuffer);
                try {
                    _unwrappedMessage = UnwrapMessage(_message);
                }
                catch (EncryptedFileException exception)
                {
                    // An encrypted message that cannot be unwrapped is logged rather than thrown,
                    // and ExtractMessageContent later reports it as needing the native format.
                    VELMELIA.Logging.Log.Warning("Encrypted file exception when unwrapping " + fileName + ": " + exception);
                    _unwrappedMessage = null;
                }

                // The key is stored only after loading succeeds, so an exception above makes the
                // next call try this item again.
                CurrentItemKey = newItemKey;
            }
        }
        protected override void Close() {
            if (this._mimeExpander != null) {
                this._mimeExpander = null;
            }
        }
        /// <summary>
        /// Only the MBOX and DBX providers map to an expander; any other provider returns null,
        /// which NavigateToMessage turns into an exception.
        /// </summary>
        private static IMimeStoreExpander GetExpander(UriNavigator navigator) {
            MimeStoreExpanderFactory factory = new MimeStoreExpanderFactory();
            if (navigator.CurrentPoint.Provider == Expanders.MboxExpander) {
                return factory.GetMimeStoreExpander(IxvaroMimeStoreExpanderType.MboxExpander);
            }
            if (navigator.CurrentPoint.Provider == Expanders.DbxExpander) {
                return factory.GetMimeStoreExpander(IxvaroMimeStoreExpanderType.DbxExpander);
            }
            return null;
        }
        #endregion
    }
}
