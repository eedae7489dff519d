/*
 * Pairs an optional exception with optional source and target document identifiers; any of the
 * three may be left null.
 */
using System;
using VELMELIA.Communicator;

namespace DiscoveryPortal.Domain.Jobs {
    public sealed record DocumentError {
        public Exception? Exception {
            get;
            init;
        }

        public IDocumentIdentifier? SourceDocumentId {
            get;
            init;
        }

        public IDocumentIdentifier? TargetDocumentId {
            get;
            init;
        }
    }
}
