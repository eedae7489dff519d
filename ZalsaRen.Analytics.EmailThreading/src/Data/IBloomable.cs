/*
 * Declares a contract for types that supply a string through GetBloomString.
 */
namespace ZalsaRen.Analytics.EmailThreading.Data
{
    public interface IBloomable
    {
        string GetBloomString();
    }
}
