/*
 * Describes keys by their required length and the characters they may contain.
 */
using System.Collections.Generic;

namespace IXVARO.Eda.Licensing.ZodiacCrypt.Config
{
    internal interface IKeyConfig
    {
        int KeyLength { get; }
        IEnumerable<char> ValidCharacters { get; }
    }
}
