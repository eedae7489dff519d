using System;

namespace Imaging.CustomAnnotations
{
    /// <summary>
    /// Represent a reasone for redacting
    /// </summary>
    public interface IRedactionReason
    {
        /// <summary>
        /// Links an item to a reason text in the reasons dictionary passed to Redact.
        /// </summary>
        Guid ReasonId { get; set; }
    }
}
