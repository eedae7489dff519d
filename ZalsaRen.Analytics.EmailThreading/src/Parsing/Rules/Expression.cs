/*
 * Base for composite grammar terms, holding the ordered sub-terms that AndExpression and
 * OrExpression combine.
 */
namespace ZalsaRen.Analytics.EmailThreading.Parsing.Rules
{
    /// <summary>
    /// Represents composed grammar terms.
    /// </summary>
    public abstract class Expression : GrammarTerm
    {
        protected readonly GrammarTerm[] Terms;

        protected Expression(GrammarTerm[] terms)
        {
            Terms = terms;
        }
    }
}
