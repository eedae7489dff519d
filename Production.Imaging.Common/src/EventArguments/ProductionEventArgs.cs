/*
 * Concrete page/total progress report; all behavior comes from ProgressEventArgsBase.
 */
namespace Production.Imaging.Common.EventArguments
{
    public class ProductionEventArgs:ProgressEventArgsBase
    {
        public ProductionEventArgs(int page, int total) : base(page, total)
        {
        }
    }
}
