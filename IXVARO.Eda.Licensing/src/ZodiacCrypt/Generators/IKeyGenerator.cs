/*
 * Produces a key string on each call, taking no input.
 */
namespace IXVARO.Eda.Licensing.ZodiacCrypt.Generators
{
    internal interface IKeyGenerator
    {
        string GenerateKey();
    }
}
