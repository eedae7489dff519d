/*
 * Contract that returns a comment string for each kind of licensing operation listed in
 * CommentType.
 */
using IXVARO.Licensing.Services.Config;

namespace IXVARO.Licensing.Services.Comment
{
    internal interface ICommentGenerator
    {
        string GetComment(CommentType commentType);
    }
    /// <summary>
    /// Not marked internal, but a top-level enum is internal by default.
    /// </summary>
    enum CommentType
    {
        CheckOut,
        CheckIn,
        ValidationFailure,
        UnDock,
        ReDock
    }
}
