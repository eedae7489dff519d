namespace Ixvaro.EdaIntegration.Exceptions
{
    using System.Collections.Generic;

    using EdaIntegrationContract.Exceptions;

    /// <summary>
    /// Represents a participating category in exception enumeration
    /// </summary>
    public class UnifiedExceptionCategoryData
    {
        /// <summary>
        /// Gets or sets the document count for this category.
        /// </summary>
        /// <value>
        /// The count.
        /// </value>
        public int Count { get; set; }

        /// <summary>
        /// Gets the child categories (if any).
        /// </summary>
        /// <value>
        /// The children.
        /// </value>
        public List<UnifiedExceptionCategoryData> Children { get; } = new List<UnifiedExceptionCategoryData>();

        /// <summary>
        /// Gets or sets the processing sub type.
        /// </summary>
        /// <value>
        /// The processing sub type.
        /// </value>
        public ExceptionType? ProcessingSubType { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public UnifiedExceptionType Type { get; set; }

        /// <summary>
        /// Returns a string representing either the UnifiedExceptionType or the ExceptionType for the participant
        /// </summary>
        public string TypeString
        {
            // The sub type is shown only when no unified type is set; otherwise the unified type
            // wins even if a sub type exists.
            get
            {
                // With Type None and no sub type, the result is the string None.
                if (Type == UnifiedExceptionType.None && ProcessingSubType != null)
                {
                    return ProcessingSubType.Value.ToString();
                }
                return Type.ToString();
            }
        }
    }
}
