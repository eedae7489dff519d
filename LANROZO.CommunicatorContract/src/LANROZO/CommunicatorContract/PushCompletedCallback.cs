/*
 * Handler signature for PushCompleted, which receives the push result.
 */
namespace LANROZO.CommunicatorContract
{
    public delegate void PushCompletedCallback(IPushResult pushResult);
}
