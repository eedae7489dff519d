namespace IXVARO.Dps
{
    /// <summary>
    /// Exceptions implementing this carry their own retry count.
    /// </summary>
    public interface IRetryableException
    {
        // The retry limit for this class of exceptions. When set to zero, the exceptions should be ignored.
        int RetryLimit { get; set; }
    }
}
