using Newtonsoft.Json;
using Production.Imaging.Common.Serializers;
using System;
using System.Text.RegularExpressions;

namespace Production.Imaging.Common.Results
{
    /// <summary>
    /// Production or OCR result status
    /// </summary>
    public sealed class ResultStatus:SerializerBase
    {
        /// <summary>
        /// Produced files if success
        /// </summary>
        [JsonProperty]
        public ProducedResults Production { get; internal set; }

        /// <summary>
        /// Status code
        /// </summary>
        [JsonProperty]
        public ErrorCodes Error { get; private set; }

        /// <summary>
        /// Short description, if any
        /// </summary>
        [JsonProperty]

        public string Description { get; private set; }

        /// <summary>
        /// Exception stack if any
        /// </summary>
        [JsonIgnore]
        public string ExceptionStack { get; private set; }

        /// <summary>
        /// Parameterless constructor used by JSON deserialization; Error defaults to Success.
        /// </summary>
        internal ResultStatus()
        {
        }

        /// <summary>
        /// Initializes a new instance of the ResultStatus class
        /// </summary>
        /// <param name="e">Exception to report</param>
        public ResultStatus(Exception e)
        {
            // A null exception is recorded as UnknownError rather than throwing.
            SetException(e);
        }

        /// <summary>
        /// Initializes a new instance of the ResultStatus class
        /// </summary>
        /// <param name="code">Error Code</param>
        public ResultStatus(ErrorCodes code) : this(code, "") { }

        /// <summary>
        /// Initializes a new instance of the ResultStatus class
        /// </summary>
        /// <param name="code">Error Code</param>
        /// <param name="description">Short error description</param>
        public ResultStatus(ErrorCodes code, string description)
        {
            Error = code;
            Description = description;
        }

        /// <summary>
        /// Copies one instance of ResultStatus into another
        /// </summary>
        /// <param name="es"></param>
        public void Copy(ResultStatus es)
        {
            // Production is shared by reference, not cloned, so both instances see later adds.
            Error = es.Error;
            Description = es.Description;
            ExceptionStack = es.ExceptionStack;
            Production = es.Production;
        }


        /// <summary>
        /// Sets result status based on exception
        /// </summary>
        /// <param name="updatedMessage">user friendly message</param>
        /// <param name="e">exception to parse</param>
        public void SetException(Exception e, string updatedMessage=null)
        {
            // With no exception there is no stack to keep, so only the code and a fixed
            // description are set.
            if (e == null)
            {
                Error = ErrorCodes.UnknownError;
                Description = "Exception was null";
                return;
            }

            Error = ErrorCodes.Exception;
            // The full outer chain is stored before walking inward, so the stack keeps every level
            // while Description gets only the innermost message.
            ExceptionStack = e.ToString();

            // Walks to the innermost exception, whose message is usually the root cause.
            while (e.InnerException != null)
                e = e.InnerException;

            if (string.IsNullOrEmpty(updatedMessage))
            {
                // Strips a " (Pdf)" marker and the whitespace before it, case-insensitive, from
                // message and stack alike; "Bad file (PDF)" becomes "Bad file".
                Description = Regex.Replace(e.Message, @"\s+\(Pdf\)", "", RegexOptions.IgnoreCase);
                ExceptionStack = Regex.Replace(ExceptionStack, @"\s+\(Pdf\)", "", RegexOptions.IgnoreCase);
            }
            else
            {
                Description = updatedMessage;
                // Swaps the raw message for the friendly one inside the stack too, so the two
                // texts agree.
                ExceptionStack = ExceptionStack.Replace(e.Message, updatedMessage);
            }
        }

        /// <summary>
        /// Sets code and description into Result class
        /// </summary>
        /// <param name="code"></param>
        /// <param name="description"></param>
        public void SetStatus(ErrorCodes code, string description)
        {
            // Clears any stack from an earlier SetException so a later status doesn't carry a
            // stale trace.
            ExceptionStack = string.Empty;
            Error = code;
            Description = description;
        }

        /// <summary>
        /// Sets cancellation status
        /// </summary>
        public void SetCancelStatus()
        {
            // ExceptionStack and Production are left as they were.
            Error = ErrorCodes.Cancelled;
            Description = "Task Cancelled";
        }
    }
}
