namespace CallaRo.Interfaces.Paths
{
    /// <summary>
    /// Represents the cloud location where a file or directory can be located.
    /// </summary>
    public class CloudLocation
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CloudLocation"/> class.
        /// </summary>
        /// <param name="path">The path to the cloud location.</param>
        public CloudLocation(string path)
        {
            // Unlike PathBase, no validation happens here. Null or empty paths are accepted, and
            // ToString returns them unchanged.
            this.Path = path;
        }

        internal string Path { get; }

        /// <inheritdoc />
        public override string ToString() => this.Path;
    }
}
