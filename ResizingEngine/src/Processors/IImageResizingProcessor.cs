using ResizingEngine.DataObjects;

namespace ResizingEngine.Processors;

/// <summary>
/// Implementations report every failure through the ResultStatus they return instead of throwing,
/// so callers only need to check Error.
/// </summary>
internal interface IImageResizingProcessor
{
    // This is the only interface method that we need.
    // This method should return a ResultStatus, and should
    // never actually throw any exceptions externally. To enforce
    // this, each implementation should add a try..catch block
    // for each method called, and should always return a new
    // ResultStatus. This should only return a new ResultStatus
    // for the resizing operation, and not pass any exception
    // that is thrown from a child method.

    ResultStatus ProcessFile(ResizingOptions options);
}
