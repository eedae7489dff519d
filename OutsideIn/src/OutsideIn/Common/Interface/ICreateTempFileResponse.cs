/*
 * The host's answer to createTempFile, giving the sink to write to.
 */
namespace OutsideIn.Common.Interface
{
    public interface ICreateTempFileResponse
    {
        IBasicIO getSink();
    }
}
