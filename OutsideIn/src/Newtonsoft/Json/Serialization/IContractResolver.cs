/*
 * Declares one lookup, from a runtime Type to its JsonContract.
 */
using System;

namespace Newtonsoft.Json.Serialization
{
    internal interface IContractResolver
    {
        JsonContract ResolveContract(Type type);
    }
}
