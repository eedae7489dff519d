using System.IO;

namespace IXVARO.Dps.Content
{
    /// <summary>
    /// How recognised text reaches the document: the text file the engine wrote is read into the
    /// item's content, with the content headers inside it (IncludeMetadata) or kept apart, as the
    /// dtSearch provider does.
    /// </summary>
    public partial class OcrContentProvider
    {
        public bool IncludeMetadata { get; set; }

        public int MaxContentBuffer { get; set; }

        private void UpdateDpsDocument(DpsDocument item, string outputFile)
        {
            var content = File.Exists(outputFile) ? File.ReadAllText(outputFile) : string.Empty;
            item.HasValidContent = !string.IsNullOrWhiteSpace(content);
            item.Content = content;

            if (IncludeMetadata)
                item.Content = ContentHeaders.AddHeaderToContent(item.Content, ContentHeaders.GetContentHeaders(item));
            else if (!(item is DpsEmail))
                item.ContentHeaders = ContentHeaders.GetContentHeaders(item);

            item.ContentSize = item.Content.Length;
            item.IsContentInStorage = false;
        }
    }
}
