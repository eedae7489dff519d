using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using IXVARO.Dps;
using IXVARO.Dps.Mail;
using IXVARO.Dps.Mail.Outlook;

namespace IXVARO.Dps.Extractors
{
    /// <summary>
    /// Reads messages out of an Outlook PST/OST. Extract hands the navigator to the PST expander of
    /// the configured ingestion tool; ExtractMessageContent opens the store (kept open while the
    /// file stays the same) and reads the message its entry id (the point's locator) names.
    /// </summary>
    public class PstExtractor : MailExtractorBase
    {
        private PersonalStorage _store;

        public override void Extract(string fileName, UriNavigator navigator)
        {
            var expander = CreatePstExpander();
            expander.TempDirectoryRoot = TempDirectory;
            expander.ExtractFile(fileName, null, navigator);
            (expander as System.IDisposable)?.Dispose();
        }

        public override MessageContent ExtractMessageContent(string fileName, UriNavigator navigator)
        {
            if (_store == null || FileName != fileName)
            {
                Close();
                _store = PersonalStorage.FromFile(fileName);
                FileName = fileName;
            }

            MapiMessage message = _store.ExtractMessage(EntryIdToByteArray(navigator.CurrentPoint.Locator));
            return MessageContentFromMapiMessage(UnwrapMessage(message) ?? message, navigator);
        }

        protected override void Close()
        {
            _store?.Dispose();
            _store = null;
            FileName = "";
        }

        // The same choice the DPS expander mappings make for a PST.
        private PstExpander CreatePstExpander()
        {
            switch (PstIngestionTool)
            {
                case PstIngestionTools.CustomEngine:
                    return new CustomEnginePstExpander();
                case PstIngestionTools.Aspose:
                    return new AsposePstExpander();
                default:
                    return new PstNetPstExpander();
            }
        }
    }
}
