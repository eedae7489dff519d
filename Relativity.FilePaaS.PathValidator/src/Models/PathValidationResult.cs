using System.Collections.Generic;
using System.Linq;

namespace Relativity.FilePaaS.PathValidator.Models
{
    /// <summary>
    /// The outcome of a validation: every broken rule with the segment that broke it (a null
    /// segment for rules on the whole path).
    /// </summary>
    public class PathValidationResult
    {
        private readonly List<PathViolation> _violations = new List<PathViolation>();

        public bool IsValid => _violations.Count == 0;

        public IReadOnlyList<PathViolation> Violations => _violations;

        public void AddViolation(ViolationRule rule, PathSegment segment)
        {
            _violations.Add(new PathViolation(rule, segment));
        }

        public override string ToString()
        {
            return IsValid
                ? "Path is valid."
                : "Path is not valid: " + string.Join(", ", _violations.Select(v => v.ToString()));
        }
    }

    /// <summary>
    /// A broken rule and the segment it was found in.
    /// </summary>
    public class PathViolation
    {
        public PathViolation(ViolationRule rule, PathSegment segment)
        {
            Rule = rule;
            Segment = segment;
        }

        public ViolationRule Rule { get; }

        public PathSegment Segment { get; }

        public override string ToString()
        {
            return Segment == null ? Rule.ToString() : $"{Rule} in segment {Segment.Index} '{Segment.Value}'";
        }
    }
}
