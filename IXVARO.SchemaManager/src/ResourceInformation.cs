/*
 * Immutable result of parsing an embedded script resource name: the full name, the application
 * version from its first three segments, the script's name, and its leading number.
 */
using System;

namespace IXVARO.SchemaManager
{
    internal struct ResourceInformation
    {
        public ResourceInformation(string scriptName, string fullPath, Version applicationVersion, int scriptVersion)
        {
            ScriptVersion = scriptVersion;
            ApplicationVersion = applicationVersion;
            FullPath = fullPath;
            ScriptName = scriptName;
        }

        public string FullPath { get; }
        public Version ApplicationVersion { get; }
        public int ScriptVersion { get; }
        public string ScriptName { get; }
    }
}
