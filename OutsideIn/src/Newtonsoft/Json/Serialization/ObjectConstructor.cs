/*
 * Delegate that produces an object from a variable-length params argument array.
 */
namespace Newtonsoft.Json.Serialization
{
    internal delegate object ObjectConstructor<T>(params object[] args);
}
