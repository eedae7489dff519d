using System;

namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Indicates that the attributed type is for embedding into an assembly.
    /// </summary>
    internal sealed class EmbeddedAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EmbeddedAttribute"/> class.
        /// </summary>
        public EmbeddedAttribute()
        {
        }
    }
}
