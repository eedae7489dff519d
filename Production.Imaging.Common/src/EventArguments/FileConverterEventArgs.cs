/*
 * Concrete page/total progress report; all behavior comes from ProgressEventArgsBase.
 */
namespace Production.Imaging.Common.EventArguments
{
    public class FileConverterEventArgs:ProgressEventArgsBase
    {
        public FileConverterEventArgs(int page, int total) : base(page, total)
        {
        }
    }
}
