/*
 * Declares the calls an export makes back through the callback given to EXOpenExport or
 * SetCallback. These calls create output and temp files, report new file details, supply margin
 * text for each page, open files, and pass on each page's visibility and slide notes.
 */
using OutsideIn.Common.Interface;
using OutsideIn.Options;

namespace OILink.API
{
    public delegate void RootFileCreated();

    public interface IOILinkCallback
    {
        ICreateNewFileResponse createNewFile(int parentOutputId, int outputId, NewFileAssociation association, string path);

        ICreateTempFileResponse createTempFile();

        void newFileInfo(int parentOutputId, int outputId, NewFileAssociation association, string path, string url);

        MarginText NewPage(long PageNumber);

        IOpenFileResponse OpenFile(OpenFileType fileType, string fileName);

        void PageInfoSlideNotes(long PageNumber, string[] SlideNotes);

        void PageInfoVisibility(long PageNumber, bool IsVisible);
    }
}
