/*
 * One highlight to apply: its annotation, comment, key-value properties and highlight type.
 */
using System.Collections.Generic;

namespace OutsideIn.Annotations
{ 
    public interface IHighlightData
    {

        Annotation Annotation { get; }

        string Comment { get; }

        Dictionary<string, string> Properties { get; }

        HighlightType HiliteType { get; }
    }
}
