namespace VELMELIA.GenUtils.Util
{
    /// <summary>
    /// A one-shot timer whose callback returns the seconds until its next firing.
    /// </summary>
    public interface ITimer
    {
        void EndTimer();

        void SetCallbackTime(int dueTime);
    }
}
