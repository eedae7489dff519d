/*
 * Thrown with a fixed message when the near-duplicate schema is missing.
 */
namespace ZalsaRen.Analytics.NearDuplicate.Exceptions
{
    public class SchemaNotFoundException : System.Exception
    {
        internal SchemaNotFoundException() : base("Near-duplicate schema is not installed")
        {

        }
    }
}
