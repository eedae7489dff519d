/*
 * Carries one document group's counts and size under its descriptor, and child groups of the same
 * shape form a tree.
 */
using System.Collections.Generic;

namespace IXVARO.Eda.DocumentGrouping
{
    public class DocumentGroup : iDocumentGroup
    {
        public DocumentGroupDescriptor DocumentGroupDescriptor { get; set; }
        public int Count { get; set; }
        public int FamilyCount { get; set; }
        public double Size { get; set; }
        public List<DocumentGroup> Children { get; set; }
    }
}
