/*
 * Bit flags for the subprocesses applied to an item, each on its own bit from 1 to 32768.
 * All_Listing is 1+2+4+8+16 = 31, and All_Extraction adds Extract for 63. ContainerInventory and
 * every flag from Decrypt upward are left out of both masks.
 */
#region

using System;

#endregion

namespace IXVARO.Dps
{
    [Flags]
    public enum SubProcessFlags
    {
        None = 0,
        Identify = 1,
        Hash = 2,
        Meta = 4,
        Content = 8,
        Expand = 16,
        Extract = 32,
        ContainerInventory = 64,
        // Steps the engine (IXVARO.Eda) runs or records beside the ones above.
        Decrypt = 128,
        LaIdentify = 256,
        ExtractedByParent = 512,
        NotApplied = 1024,
        NSRL = 2048,
        CULLING = 4096,
        DETAILEDCULLING = 8192,
        IMAGING = 16384,
        IMAGINGCLEANUP = 32768,

        //Convenience Masks
        All_Listing = Identify | Hash | Meta | Content | Expand,
        All_Extraction = Identify | Hash | Meta | Content | Expand | Extract
    }
}
