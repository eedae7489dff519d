/*
 * Two Document kinds, each carrying its own typed identifier plus the identifier of a counterpart
 * document. A source document records its target, and a target document records its source. The
 * counterpart is held as the untyped IDocumentIdentifier, so it may be of any identifier type.
 */
using System.Collections.Generic;

namespace VELMELIA.Communicator
{
    public record SourceDocument<TIdentifier> : Document<TIdentifier>, ISourceDocument
        where TIdentifier : IDocumentIdentifier
    {
        public SourceDocument( TIdentifier identifier, IDocumentIdentifier targetIdentifier, IEnumerable<FieldDefinition> fieldDefinitions )
            : base( identifier, fieldDefinitions )
        {
            this.TargetIdentifier = targetIdentifier;
        }

        public IDocumentIdentifier TargetIdentifier { get; }
    }

    public record TargetDocument<TIdentifier> : Document<TIdentifier>, ITargetDocument
        where TIdentifier : IDocumentIdentifier
    {
        public TargetDocument( TIdentifier identifier, IDocumentIdentifier sourceIdentifier, IEnumerable<FieldDefinition> fieldDefinitions )
            : base( identifier, fieldDefinitions )
        {
            SourceIdentifier = sourceIdentifier;
        }
        public IDocumentIdentifier SourceIdentifier { get; }
    }

}
