using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace IXVARO.Licensing.Sentinel.Ems.Parsers.Revocation
{
    /// <summary>
    /// Represents a <see cref="RevocationProofRequest"/>.
    /// </summary>
    internal sealed record RevocationProofRequest
    {
        /// <summary>
        /// Value of a block representing a revocation proof.
        /// </summary>
        private const string RevocationProofClause =
            @"<revokeProof>{0}</revokeProof>";

        /// <summary>
        /// The string representation of a revocation proof.
        /// </summary>
        private const string ToStringFormat =
            @"<?xml version=""1.0"" encoding=""UTF-8""?><revocation><revokeProofs>{0}</revokeProofs></revocation>";

        /// <summary>
        /// List of revocation proofs
        /// </summary>
        private readonly IList<string> revocationProofs = new List<string>();

        /// <summary>
        /// Gets list of revocation proofs
        /// </summary>
        public IList<string> RevocationProofs => this.revocationProofs;

        /// <summary>
        /// Adds a revocation proof to the request.
        /// </summary>
        /// <param name="revocationProof">A revocation proof as a string from <see cref="XmlElement.OuterXml"/>.</param>
        public void AddRevocationProof(string revocationProof)
        {
            // Proofs are inserted as raw XML without escaping, so each one must already be a
            // well-formed element.
            this.revocationProofs.Add(revocationProof);
        }

        /// <summary>
        /// Returns the string representation of this <see cref="RevocationProofRequest"/>.
        /// </summary>
        /// <returns>The string represenation of this <see cref="RevocationProofRequest"/>.</returns>
        public override string ToString()
        {
            // Return empty if there are no RevocationProofs included in this request.
            if (!this.RevocationProofs.Any())
            {
                return string.Empty;
            }

            // Each proof is wrapped in its own revokeProof element, in the order it was added.
            string revokeProofString =
                string.Concat(this.RevocationProofs.Select(p => string.Format(RevocationProofClause, p)));
            return string.Format(ToStringFormat, revokeProofString);
        }
    }
}
