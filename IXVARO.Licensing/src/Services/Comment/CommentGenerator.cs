/*
 * Maps each CommentType to a fixed English comment string; the UnDock and ReDock texts end in a
 * colon.
 */
using System;

namespace IXVARO.Licensing.Services.Comment
{
	internal class CommentGenerator : ICommentGenerator
	{
		public string GetComment(CommentType commentType)
		{
			switch(commentType) {
				case CommentType.CheckIn:
					return "Generic check in comment";
				case CommentType.CheckOut:
					return "Generic check out comment";
				case CommentType.ValidationFailure:
					return "Validation failed, all licenses to be removed";
				case CommentType.UnDock:
					return "Undock Feature:";
				case CommentType.ReDock:
					return "Redock Feature:";
				default:
					// Any other value, including a cast undefined number, throws
					// ArgumentOutOfRangeException.
					throw new ArgumentOutOfRangeException(nameof(commentType));
			}
		}
	}
}
