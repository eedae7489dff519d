/*
 * Carries another exception's message and stack trace text. StackTrace then reports the trace
 * captured in Create, not where this exception is later thrown.
 */
using System.Runtime.Serialization;

namespace DiscoveryPortal.Ixvaro;

[Serializable]
public class NonUniqueIdentityValueException : Exception
{
    #region Fields/Consts

    private readonly string stackTrace;

    #endregion

    #region Constructors

    public NonUniqueIdentityValueException(string message) : base(message)
    {
        stackTrace = string.Empty;
    }

    public NonUniqueIdentityValueException(string message, string stackTrace) :
        base(message)
    {
        this.stackTrace = stackTrace;
    }

    protected NonUniqueIdentityValueException(
        SerializationInfo info,
        StreamingContext context) : base(info, context)
    {
    }

    #endregion

    public override string StackTrace
    {
        get { return stackTrace; }
    }

    /// <summary>
    /// The given exception is not kept as InnerException; only its Message and StackTrace strings
    /// are copied.
    /// </summary>
    public static Exception Create(Exception exception)
    {
        return new NonUniqueIdentityValueException(
            exception.Message,
            exception.StackTrace);
    }
}
