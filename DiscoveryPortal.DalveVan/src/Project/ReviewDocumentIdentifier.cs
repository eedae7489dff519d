/*
 * Wraps a Guid as a typed document identifier that satisfies the communicator's
 * IDocumentIdentifier, with implicit conversions both ways so a Guid and an identifier can be used
 * interchangeably.
 */
#nullable enable

using System;
using System.ComponentModel.Design;
using System.Text;
using Microsoft.Extensions.DependencyInjection;

namespace DiscoveryPortal.DalveVan.Project;

public sealed record ReviewDocumentIdentifier : DiscoveryPortal.Common.ValueRecord<Guid>, VELMELIA.Communicator.IDocumentIdentifier
{
    protected override Type EqualityContract => typeof(ReviewDocumentIdentifier);
    
    public ReviewDocumentIdentifier(Guid value) : base(value)
    {
    }
    
    public static implicit operator Guid(ReviewDocumentIdentifier documentIdentifier) => documentIdentifier.value;
    
    /// <summary>
    /// Converting a Guid always allocates a new record; the reverse conversion reads the wrapped
    /// value and needs a non-null identifier.
    /// </summary>
    public static implicit operator ReviewDocumentIdentifier(Guid identity) => new(identity);

    /// <summary>
    /// Produces text of the form "ReviewDocumentIdentifier { members }", adding the space before
    /// the closing brace only when PrintMembers reports that it wrote something.
    /// </summary>
    public override string ToString()
    {
        var sb = new StringBuilder();
        sb.Append("ReviewDocumentIdentifier");
        sb.Append(" { ");
        if (PrintMembers(sb))
            sb.Append(' ');
        sb.Append('}');
        return sb.ToString();
    }

    protected override bool PrintMembers(StringBuilder builder) => base.PrintMembers(builder);

    public override int GetHashCode() => base.GetHashCode();

    public bool Equals(ReviewDocumentIdentifier? other) => ReferenceEquals(this, other) || base.Equals(other);
}
