/*
 * Pairs a named path with its base path string, with an optional id. Both strings must be
 * non-null, and no property can change after construction.
 */
namespace VELMELIA.WorkflowEngine.Common
{
    using System;
    using System.Diagnostics;
    using VELMELIA.GenUtils;

    [DebuggerDisplay("{Id}, Name: {PathName, nq}")]
    public sealed class BaseAgentLibraryPath
    {
        /// <summary>
        /// Public constant path name; nothing in this class compares against it.
        /// </summary>
        public const String NoBasePathName = "BasePathIsNotUsed";

        public BaseAgentLibraryPath(String pathName, String basePath)
        {
            this.PathName = pathName ?? throw new ArgumentNullException(nameof(pathName));
            this.BasePath = basePath ?? throw new ArgumentNullException(nameof(basePath));
        }

        /// <summary>
        /// Runs the null checks of the two-string constructor first, then sets Id; the two-argument
        /// form leaves Id at its type's default value.
        /// </summary>
        public BaseAgentLibraryPath(BaseAgentLibraryPathId id, String pathName, String basePath) :
            this(pathName, basePath) =>
            this.Id = id;

        public String BasePath { get; }

        public BaseAgentLibraryPathId Id { get; }

        public String PathName { get; }

        public override String ToString() =>
            $"BaseAgentLibraryPath: Id: {this.Id}, PathName: {this.PathName}, BasePath: {this.BasePath}";
    }
}
