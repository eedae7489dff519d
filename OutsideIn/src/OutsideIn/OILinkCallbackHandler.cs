/*
 * Adapts an application's Callback object to the IOILinkCallback interface that OILink calls into.
 * Each method converts integer format ids with FileFormat.ForId and casts the OILink enums to
 * Callback's enums. It then forwards the call to the matching Callback virtual method and wraps
 * the returned object in OILink.API response types. When no handler was supplied, the methods that
 * return values return null and the notification methods do nothing. A null response from the
 * handler also comes back as null.
 */
using OILink.API;
using OutsideIn.Common; 
using OutsideIn.Common.Interface;
using OutsideIn.Options;

namespace OutsideIn
{
    internal class OILinkCallbackHandler : IOILinkCallback
    {
        private Callback m_CBHandler;
        internal OILinkCallbackHandler(Callback CallbackHandler)
        {
            m_CBHandler = CallbackHandler;
        }
        public ICreateNewFileResponse createNewFile(int parentOutputId, int outputId, OILink.API.NewFileAssociation association, string path)
        {
            ICreateNewFileResponse retFile = null;
            
            if (m_CBHandler == null)
                return null;

            // The association enum is cast by its numeric value, so a value of 3 arrives as
            // AssociationValue.Child.
            var cbResponse = m_CBHandler.CreateNewFile(FileFormat.ForId(parentOutputId) , FileFormat.ForId(outputId), (global::OutsideIn.Callback.AssociationValue)association, path);

            if (cbResponse != null)
            {
                // The branch is picked by UsesStreams, because each Callback response constructor
                // sets only one of SinkStream or Sink.
                if (cbResponse.UsesStreams) 
                    retFile = new CreateNewFileResponse(cbResponse.SinkStream, cbResponse.Url, cbResponse.CloseFileOnCompletion);
                else
                    retFile = new CreateNewFileResponse(cbResponse.Sink, cbResponse.Url);
            }
            return retFile;
        }

        public void newFileInfo(int parentOutputId, int outputId, OILink.API.NewFileAssociation association, string path, string url)
        {
            if (m_CBHandler != null)
                m_CBHandler.NewFileInfo(FileFormat.ForId(parentOutputId), FileFormat.ForId(outputId), (global::OutsideIn.Callback.AssociationValue)association, path, url);
        }

        public IOpenFileResponse OpenFile(OILink.API.OpenFileType fileType, string fileName)
        {
            IOpenFileResponse response = null;
            if (m_CBHandler != null)
            {
                // The file type is cast by its numeric value, so a value of 2 arrives as
                // FileTypeValue.Template.
                var cbResponse = m_CBHandler.OpenFile((global::OutsideIn.Callback.FileTypeValue)fileType, fileName);
                if (cbResponse != null)
                {
                    if (cbResponse.UsesStreams)
                        response = new CallbackOpenFileResponse(cbResponse.SinkStream);
                    else
                        response = new CallbackOpenFileResponse(cbResponse.Sink);
                }
            }
            return response;
        }

        public MarginText NewPage(long PageNumber)
        {
            if (m_CBHandler != null)
            {
                // Returns the margin text from the handler's NewPageResponse, or null when there
                // is no handler or the handler returns no response.
                var cbResponse = m_CBHandler.PrepareNewPage(PageNumber);
                if (cbResponse != null)
                {
                    return cbResponse.marginText;
                }
                else
                {
                    return null;
                }
            }
            return null;
        }

        public void PageInfoSlideNotes(long PageNumber, string[] SlideNotes)
        {
            if (m_CBHandler != null)
            {
                m_CBHandler.PageInfoSlideNotes(PageNumber, SlideNotes);
            }
        }

        public void PageInfoVisibility(long PageNumber, bool IsVisible)
        {
            if (m_CBHandler != null)
            {
                m_CBHandler.PageInfoVisibility(PageNumber, IsVisible);
            }
        }


        public ICreateTempFileResponse createTempFile()
        {
            ICreateTempFileResponse retFile = null;

            if (m_CBHandler == null)
                return null;

            var cbResponse = m_CBHandler.CreateTempFile();

            if (cbResponse != null)
            {
                // Only the stream from the handler's response is passed on, because
                // CreateTempFileResponse carries nothing else.
                retFile = new CreateTempFileResponse(cbResponse.SinkStream);
            }
            return retFile;
        }
    }
}
