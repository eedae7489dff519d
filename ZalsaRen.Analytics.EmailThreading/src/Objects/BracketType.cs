/*
 * Lists two bracket kinds, square and angle, as enum values.
 */
namespace ZalsaRen.Analytics.EmailThreading.Objects
{
    public enum BracketType
    {
        Square,
        Angle
    }
}
