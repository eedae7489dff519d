using System.Threading.Tasks;

namespace VELMELIA.GenUtils.Util
{
    /// <summary>
    /// Queues messages for a handler that runs them one at a time in the background.
    /// </summary>
    public interface IBackgroundMessageProcessor<T>
    {
        void AddMessage(T message);

        void StopProcessing();

        bool WaitUntilProcessingDone(int timeout = int.MaxValue);

        Task<bool> WaitUntilProcessingDoneAsync(int timeout = int.MaxValue);
    }
}
