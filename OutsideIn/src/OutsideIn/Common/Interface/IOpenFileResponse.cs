/*
 * The host's answer to OpenFile, giving the sink to use.
 */
namespace OutsideIn.Common.Interface
{
    public interface IOpenFileResponse
    {
        IBasicIO getSink();
    }
}
