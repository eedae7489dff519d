/*
 * Converts a diagram file to PDF by loading it with Aspose.Diagram and saving it to the target
 * path with default settings.
 */
using Production.Imaging.Models;

namespace Production.Imaging.FileHandlers
{
    internal class DiagramFileHandler : FileHandlerBase, IFileHandler
    {
        public DiagramFileHandler(FileHandlerOptions options) : base(options)
        {

        }
        public void Execute()
        {
            var diagram = new Aspose.Diagram.Diagram(Options.SourceFile);
            diagram.Save(Options.TargetFile, Aspose.Diagram.SaveFileFormat.PDF);
        }
    }
}
