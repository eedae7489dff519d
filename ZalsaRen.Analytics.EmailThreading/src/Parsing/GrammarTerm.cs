using System.Linq;
using ZalsaRen.Analytics.EmailThreading.Parsing.Rules;
using ZalsaRen.Analytics.EmailThreading.Parsing.Terminals;
using ZalsaRen.Analytics.EmailThreading.Parsing.ParseTree;

namespace ZalsaRen.Analytics.EmailThreading.Parsing
{
    /// <summary>
    /// A fragment of a grammar.
    /// </summary>
    public abstract class GrammarTerm
    {
        /// <summary>
        /// On failure, callers expect a null node; terms shown here also reset nextState to the
        /// input scanner.
        /// </summary>
        public abstract ParseNode TryMatch(StringScanner scanner, out StringScanner nextState,
                                           ParseTrace trace = null);

        /// <summary>
        /// Concatenates two grammar terms together
        /// </summary>
        /// <param name="t1"></param>
        /// <param name="t2"></param>
        /// <returns></returns>
        public static Expression operator +(GrammarTerm t1, GrammarTerm t2)
        {
            // Chaining onto an existing AndExpression keeps a + b + c as one flat sequence rather
            // than nested pairs.
            var t1AsAnd = t1 as AndExpression;
            if (t1AsAnd == null)
            {
                return new AndExpression(t1, t2);
            }
            else
            {
                // Append is called on t1, so whether t1 itself is changed depends on
                // AndExpression; a shared sequence should not be reused as the left side.
                return t1AsAnd.Append(t2);
            }
        }

        /// <summary>
        /// Concatenates a grammar term and a string
        /// </summary>
        /// <param name="t1"></param>
        /// <param name="t2"></param>
        /// <returns></returns>
        public static Expression operator +(GrammarTerm t1, string t2)
        {
            // A bare string on the right becomes a case-insensitive Keyword.
            return t1 + new Keyword(t2);
        }

        /// <summary>
        /// Ors two grammar terms together
        /// </summary>
        /// <param name="t1"></param>
        /// <param name="t2"></param>
        /// <returns></returns>
        public static Expression operator |(GrammarTerm t1, GrammarTerm t2)
        {
            // Flattening a | b | c into one OrExpression keeps the alternatives in written order.
            var t1AsOr = t1 as OrExpression;
            if (t1AsOr != null)
            {
                return t1AsOr.Append(t2);
            }
            else
            {
                return new OrExpression(t1, t2);
            }
        }

        /// <summary>
        /// Ors a grammar term and a string
        /// </summary>
        /// <param name="t1"></param>
        /// <param name="t2"></param>
        /// <returns></returns>
        public static Expression operator |(GrammarTerm t1, string t2)
        {
            // A string alternative becomes a Keyword; this lets "monday" | "tuesday" style lists
            // follow a single Key(...).
            return t1 | new Keyword(t2);
        }
    }
}
