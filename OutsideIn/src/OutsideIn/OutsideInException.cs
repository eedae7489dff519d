using System;
using OILink;

namespace OutsideIn
{
    /// <summary>
    /// The error the public API raises. When it wraps an engine error it carries the engine's
    /// error code and description.
    /// </summary>
    public class OutsideInException : Exception
    {
        public int ErrorCode { get; protected set; }

        public string ErrorDescription { get; protected set; }

        public OutsideInException(string message) : base(message)
        {
            ErrorDescription = message;
        }

        public OutsideInException(string message, Exception inner) : base(message, inner)
        {
            ErrorDescription = message;
            TakeErrorCode(inner);
        }

        public OutsideInException(Exception inner) : base(inner?.Message, inner)
        {
            ErrorDescription = inner?.Message;
            TakeErrorCode(inner);
        }

        public OutsideInException(Exception inner, OILinkSccErr sccErr) : base(sccErr.getDescription(), inner)
        {
            ErrorCode = sccErr.getId();
            ErrorDescription = sccErr.getDescription();
        }

        private void TakeErrorCode(Exception inner)
        {
            OILinkSccErr sccErr = (inner as OILinkErrorCodeException)?.getSccErr();
            if (sccErr != null)
            {
                ErrorCode = sccErr.getId();
                ErrorDescription = sccErr.getDescription();
            }
        }
    }

    /// <summary>
    /// The engine did not finish within the export (or identify) time allowed.
    /// </summary>
    public class OutsideInTimeOutException : OutsideInException
    {
        public OutsideInTimeOutException(Exception inner) : base(inner, OILinkSccErr.OILINK_EXPORTTIMEOUT)
        {
        }
    }

    /// <summary>
    /// The engine stopped sending its pulse before the pulse time-out ran out.
    /// </summary>
    public class OutsideInPulseTimeOutException : OutsideInTimeOutException
    {
        public OutsideInPulseTimeOutException(Exception inner) : base(inner)
        {
        }
    }

    /// <summary>
    /// A feature meant only for test applications (ApplicationName "OITesting.*") was used.
    /// </summary>
    public class OutsideInTestOnlyFeatureException : OutsideInException
    {
        public OutsideInTestOnlyFeatureException(string feature) : base(feature + " is available only for testing")
        {
        }
    }

    /// <summary>
    /// An option value could not be converted to the option's type.
    /// </summary>
    public class OutsideInCastException : OutsideInException
    {
        public OutsideInCastException(Type expected, Type given)
            : base("Cannot convert a value of type " + given + " to " + expected)
        {
        }
    }
}
