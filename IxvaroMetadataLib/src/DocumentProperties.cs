using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace IxvaroMetadataLib
{
    /// <summary>
    /// The properties a reader found, in the order it added them.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class DocumentProperties : List<DocumentProperty>
    {
    }
}
