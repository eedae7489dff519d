/*
 * Describes one input document: id, text, whether the text is full, and an optional timestamp.
 */
using System;

namespace ZalsaRen.Analytics.NearDuplicate
{
    public interface IDocumentInfo
    {
        string DocumentId { get; }

        string DocumentText { get; }

        bool ContainsFullText { get; }

        DateTime? TimeStamp { get; }
    }
}
