/*
 * Holds the static service provider that Parser uses to create the DAT, LFP and OPT parsers.
 */
using VELMELIA.LoadFileParser.Interfaces;
using System;
using Microsoft.Extensions.DependencyInjection;

namespace VELMELIA.LoadFileParser
{
    internal class Services
    {
        /// <summary>
        /// Null until ConfigureServices runs, which Parser's constructor calls.
        /// </summary>
        public static IServiceProvider ServiceProvider { get; private set; }

        public static void ConfigureServices()
        {
            var serviceCollection = new ServiceCollection();

            // Transient registration gives every parse a fresh parser.
            serviceCollection.AddTransient<IDatFileParser, DatFileParser>();
            serviceCollection.AddTransient<ILfpFileParser, LfpFileParser>();
            serviceCollection.AddTransient<IOptFileParser, OptFileParser>();
            // Each call builds a new provider and replaces the previous one.
            ServiceProvider = serviceCollection.BuildServiceProvider();
        }
    }
}
