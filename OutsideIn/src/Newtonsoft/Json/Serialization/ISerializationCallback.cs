/*
 * Delegate shape for callbacks that take the target object and a StreamingContext.
 */
using System.Runtime.Serialization;

namespace Newtonsoft.Json.Serialization
{
    internal delegate void SerializationCallback(object o, StreamingContext context);
}
