/*
 * Carries the outcome of a resizing run: an error code, a readable description, optional exception
 * text and the count of resized pages. The setter methods keep it mutable, so a processor can
 * update one status as work proceeds and then return it.
 */
using System;

namespace ResizingEngine.DataObjects;

public sealed class ResultStatus
{
    public ResultStatus(Exception e)
    {
        SetException(e);
    }

    public ResultStatus(ResizingErrorCodes code)
        : this(code, "")
    {
    }

    public ResultStatus(ResizingErrorCodes code, string description)
    {
        Error = code;
        Description = description;
    }

    public string Description { get; private set; }
    public ResizingErrorCodes Error { get; private set; }
    public string ExceptionStack { get; private set; }
    public int ResizedPageCount { get; private set; }

    public void Copy(ResultStatus es)
    {
        Error = es.Error;
        Description = es.Description;
        ExceptionStack = es.ExceptionStack;
        ResizedPageCount = es.ResizedPageCount;
    }

    /// <summary>
    /// A null exception is reported as UnknownError without touching ExceptionStack; otherwise the
    /// full exception text, inner exceptions included, goes to ExceptionStack while Description
    /// takes the innermost exception's message.
    /// </summary>
    public void SetException(Exception? e)
    {
        if (e == null)
        {
            Error = ResizingErrorCodes.UnknownError;
            Description = "Exception was null";
            return;
        }

        Error = ResizingErrorCodes.Exception;
        ExceptionStack = e.ToString();

        while (e.InnerException != null)
        {
            e = e.InnerException;
        }

        Description = e.Message;
    }

    public void SetPageCount(int pageCount)
    {
        ResizedPageCount = pageCount;
    }

    /// <summary>
    /// Clears any earlier exception text but leaves ResizedPageCount as it was.
    /// </summary>
    public void SetStatus(ResizingErrorCodes code, string description)
    {
        ExceptionStack = string.Empty;
        Error = code;
        Description = description;
    }

    public override string ToString()
    {
        string output = $"ResizedPageCount: {ResizedPageCount}; ErrorCode: {Error}";

        if (!string.IsNullOrEmpty(Description))
        {
            output += $"; Description: '{Description}'";
        }

        if (!string.IsNullOrEmpty(ExceptionStack))
        {
            output += $"; ExceptionStack: '{ExceptionStack}'";
        }

        return output;
    }
}
