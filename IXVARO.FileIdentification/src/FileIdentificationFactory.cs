/*
 * Hands out one shared FiEngineProvider, created on the first request through Lazy, whose default
 * mode makes that creation thread-safe, so every caller gets the same instance.
 */
using System;
using IXVARO.FileIdentification.FiEngine;

namespace IXVARO.FileIdentification
{
    public class FileIdentificationFactory
    {
        private static readonly Lazy<IFileIdentificationProvider> provider =
            new Lazy<IFileIdentificationProvider>(() => new FiEngineProvider());

        public static IFileIdentificationProvider CreateFileIdentificationProvider()
        {
            return provider.Value;
        }
    }
}
