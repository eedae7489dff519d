using System.Collections.Generic;

namespace IXVARO.Eda.DocumentGrouping
{
    /// <summary>
    /// Plain data holder. GroupCount is set apart from DocumentGroupDescriptors, and nothing here
    /// keeps the two in step.
    /// </summary>
    public class CategoryInfo
    {
        /// <summary>
        /// Indicates whether a category is suitable for direct use in a search request.  The possible reason it is not are that the design and implementation of a category could lead to performance problems.
        /// </summary>
        public bool IsSearchable { get; set; }
        /// <summary>
        /// <div>Indicates whether a category provides a complete set of all possible document group descriptors.  There are two expectations for Categories: 
        /// <ol>
        /// <li>If a Category IsExhaustive, it should provide the complete set of document descriptors. For example, for the Source Category</li>  
        /// <li> If a Category is Not Exhaustive, the number of document descriptors provided is merely the subset of all possible descriptor for to be consumed by some other processing e.g. NOT(Layer 3 filtering)</li>
        /// </ol>
        /// </div>
        /// </summary>
        public bool IsExhaustive { get; set; }
        public int GroupCount { get; set; }
        public DocumentGroupTypes DocumentGroupType { get; set; }
        /// <summary>
        /// Not initialised, so this is null until assigned. When IsExhaustive is false, this holds
        /// only part of the descriptors.
        /// </summary>
        public IEnumerable<DocumentGroupDescriptor> DocumentGroupDescriptors { get; set; }
    }
}
