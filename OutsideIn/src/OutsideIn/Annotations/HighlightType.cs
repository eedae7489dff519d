/*
 * Highlight kinds: text, area or stamp. The values start at 1, not 0.
 */
namespace OutsideIn.Annotations
{
    public enum HighlightType
    {
        Text = 1,
        Area = 2,
        Stamp = 3
    }
}
