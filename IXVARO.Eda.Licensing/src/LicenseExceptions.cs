/*
 * Defines the licensing exception hierarchy, rooted in LicenseException. That base derives from
 * AggregateException, so one exception can carry several inner failures and list their messages.
 * The subtypes mark separate failures: not connected, cannot connect, lost key, temporary license,
 * no keys, unverifiable date, expired subscription, and native checkout or release errors whose
 * text comes from SuperproNativeApi.GetErrorMessage. Every class keeps a protected serialization
 * constructor for [Serializable] round trips. Most subtypes expose their message-building
 * constructors only as internal.
 */
using IXVARO.Eda.Licensing.Clients.SuperPro;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace IXVARO.Eda.Licensing
{
    /// <summary>
    /// Represents an exception as a result of a situation where licensing is not connected.
    /// </summary>
    [Serializable]
    public class NotConnectedException : LicenseException
    {
        /// <summary>
        /// The message is left to the base default. CompositeLicenseManager throws this from
        /// ThrowIfNotConnected while no client has connected.
        /// </summary>
        public NotConnectedException()
        {
        }

        public NotConnectedException(string message)
            : base(message)
        {
        }

        public NotConnectedException(string message, Exception inner)
            :base(message, inner)
        {
        }

        protected NotConnectedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// A class representing exceptions related to not being able to connect to the licensing engine.
    /// </summary>
    [Serializable]
    public class CannotConnectException : LicenseException
    {
        protected CannotConnectException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        internal CannotConnectException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Connect passes the failure recorded for each client type, and either argument is null
        /// when that type recorded none. The message is built from both before they are stored as
        /// properties.
        /// </summary>
        internal CannotConnectException(LicenseException softwareLicensingException, LicenseException temporaryLicensingException)
            : base(GetLicenseMessages(softwareLicensingException, temporaryLicensingException))
        {
            this.SoftwareLicensingException = softwareLicensingException;

            this.TemporaryLicensingException = temporaryLicensingException;
        }

        public Exception SoftwareLicensingException { get; private set; }

        public Exception TemporaryLicensingException { get; private set; }

        /// <summary>
        /// For example, with only a software failure "X" the message is the header line, then a
        /// newline, then "Software Licensing - X". With both arguments null only the header
        /// remains. The two exceptions are not passed as inner exceptions, so the overridden
        /// Message adds no further lines.
        /// </summary>
        private static string GetLicenseMessages(Exception softwareLicensingException, Exception temporaryLicensingException)
        {
            List<string> messages = new List<string>
            {
                "Cannot connect to license client(s):"
            };

            if (softwareLicensingException != null)
            {
                messages.Add("Software Licensing - " + softwareLicensingException.Message);
            }

            if (temporaryLicensingException != null)
            {
                messages.Add("Temporary Licensing - " + temporaryLicensingException.Message);
            }

            return string.Join(Environment.NewLine, messages);
        }
    }

    /// <summary>
    /// An exception that is thrown when a license key can no longer be pinged.
    /// </summary>
    [Serializable]
    public class KeyConnectionLostException : LicenseException
    {
        /// <summary>
        /// {0} is the key's serial number and {1} is the caller's reason. {2} to {6} are the in-use
        /// counts for Primary, Worker, OcrAbbyy, OcrExpervision and NearDup, in that order, and the
        /// last one is labelled Analytics in the text.
        /// </summary>
        private const string MessageFormat = "Key {0} cannot be pinged ({1}).\n" +
                                             "   - Licenses Lost: Primary (UI):{2}, Worker: {3}, OCR ABBYY: {4}, OCR Expervision: {5}, Analytics: {6}";

        protected KeyConnectionLostException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        internal KeyConnectionLostException()
        {
        }

        /// <summary>
        /// The in-use counts are read from the key when the exception is built, so the message
        /// records the figures of that moment.
        /// </summary>
        internal KeyConnectionLostException(SuperproKey key, string message)
            : base(string.Format(MessageFormat, key.SerialNumber, message,
                                 key.GetLicensesInUse(EdaLicense.Primary),
                                 key.GetLicensesInUse(EdaLicense.Worker),
                                 key.GetLicensesInUse(EdaLicense.OcrAbbyy),
                                 key.GetLicensesInUse(EdaLicense.OcrExpervision),
                                 key.GetLicensesInUse(EdaLicense.NearDup)))
        {
        }

        internal KeyConnectionLostException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    [Serializable]
    public class TemporaryLicenseException : LicenseException
    {
        protected TemporaryLicenseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// The license code is kept in its own property, apart from the message text.
        /// </summary>
        internal TemporaryLicenseException(string licenseCode, string message)
            : base(message)
        {
            LicenseCode = licenseCode;
        }

        public string LicenseCode { get; private set; }
    }

    [Serializable]
    public class NoKeysException : LicenseException
    {
        protected NoKeysException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        internal NoKeysException()
            : base("No license keys were located on the specified server.")
        {
        }
    }

    [Serializable]
    public class LicenseException : AggregateException
    {
        /// <summary>
        /// A newline followed by " - " puts each inner message on its own dash-prefixed line below
        /// the base message.
        /// </summary>
        private readonly string AggregateMessageSeparator = Environment.NewLine + " - ";

        public LicenseException(Exception[] exceptions) : base(exceptions)
        {
        }

        public LicenseException(IEnumerable<Exception> exceptions) : base(exceptions)
        {
        }

        public LicenseException(string message, Exception[] exceptions) : base(message, exceptions)
        {
        }

        public LicenseException(string message, IEnumerable<Exception> exceptions) : base(message, exceptions)
        {
        }

        public LicenseException()
        { }

        public LicenseException(string message)
            : base(message)
        {
        }

        public LicenseException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected LicenseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Each inner exception's Message is appended after base.Message, separated by
        /// AggregateMessageSeparator. Inner LicenseExceptions go through this same override, so
        /// nested failures are listed too. With no inner exceptions the base message is returned
        /// unchanged.
        /// </summary>
        public override string Message
        {
            get
            {
                if (InnerExceptions.Any())
                {
                    return base.Message + AggregateMessageSeparator +
                           string.Join(AggregateMessageSeparator,
                                       InnerExceptions.Select(e => e.Message));
                }
                return base.Message;
            }
        }
    }

    [Serializable]
    public class InvalidDateException : LicenseException
    {
        protected InvalidDateException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// The serial is placed into a fixed message about the system time failing verification.
        /// </summary>
        internal InvalidDateException(string serial)
            : base(string.Format("The system time could not be verified. Unable to validate the subscription expiration of the specified key ({0}).", serial))
        {
        }
    }

    [Serializable]
    public class LicenseCheckoutException : LicenseSentinelException
    {
        protected LicenseCheckoutException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Checkout and release failures share LicenseSentinelException and differ only by type, so
        /// a catch block can tell them apart.
        /// </summary>
        internal LicenseCheckoutException(int errorCode) : base(errorCode)
        {
        }
    }

    /// <summary>
    /// Exception class for any failures while checking a license back in.
    /// </summary>
    [Serializable]
    public class LicenseReleaseException : LicenseSentinelException
    {
        protected LicenseReleaseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        internal LicenseReleaseException(int errorCode)
            : base(errorCode)
        {
        }
    }

    [Serializable]
    public class LicenseSentinelException : LicenseException
    {
        protected LicenseSentinelException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Joins the caller's message and the native error text for the code with ", ".
        /// </summary>
        internal LicenseSentinelException(string message, int errorCode)
            : base(string.Format("{0}, {1}", message, SuperproNativeApi.GetErrorMessage(errorCode)))
        {
        }

        internal LicenseSentinelException(int errorCode)
            : base(SuperproNativeApi.GetErrorMessage(errorCode))
        {
        }
    }

    [Serializable]
    public class LicenseRenewalException : LicenseException
    {
        protected LicenseRenewalException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Carries a fixed message that tells the user the subscription has expired.
        /// </summary>
        internal LicenseRenewalException()
            : base("The subscription has expired. Please use the IXVARO Profile Manager to refresh the subscription or contact ZalsaRen for renewal.")
        {
        }
    }
}
