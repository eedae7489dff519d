/*
 * Field shape returned by the fields endpoint, with Type given as a format name.
 */
using System;

namespace DiscoveryPortal.Api.Review
{
    public sealed class ReviewFieldDefinition
    {
        public string DisplayName { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
    }
}
