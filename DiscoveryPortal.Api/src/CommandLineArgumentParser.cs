/*
 * Turns command-line arguments into a listening port and a development-mode flag; Parse runs the
 * option set, whose callbacks fill the properties.
 */
using VELMELIA.GenUtils.Util;



namespace DiscoveryPortal.Api
{
    internal sealed class CommandLineArgumentParser
    {
        private readonly OptionSet optionSet;

        /// <summary>
        /// Stays 9667 unless the port option supplies a value, which is kept as text and not
        /// checked as a number.
        /// </summary>
        public string Port { get; private set; } = "9667";

        public CommandLineArgumentParser()
        {
            optionSet = new OptionSet
            {
                { "p|port=", p => Port = p },
                { "d|dev-mode", p => DevMode = true }
            };
        }

        public bool DevMode { get; private set; }

        public void Parse(string[] args)
        {
            optionSet.Parse(args);
        }
    }
}
