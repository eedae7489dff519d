/*
 * Whether an option applies globally, to input or to output.
 */
namespace OutsideIn.Options
{
    internal enum OptionScopeValue
    {
        Global = 0,
        Input = 1,
        Output = 2
    }
}
