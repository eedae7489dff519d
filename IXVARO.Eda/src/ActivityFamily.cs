/*
 * Kinds of processing activity, each with a Description attribute giving its display label;
 * members take implicit values from 0 (Import) to 14 (EDLCompatibility).
 */
using System.ComponentModel;

namespace IXVARO.Eda
{
    public enum ActivityFamily
    {
        [Description("Import")]
        Import,

        [Description("Filtering")]
        Filtering,

        [Description("OCR")]
        Ocr,

        [Description("Indexing")]
        Indexing,

        [Description("Analytics")]
        Analytics,

        [Description("Search")]
        Search,

        [Description("Export")]
        Export,

        [Description("Hashing")]
        Hashing,

        [Description("Language Identification")]
        LanguageIdentification,

        /// <summary>
        /// Labels differ from member names for several members, such as Admin shown as
        /// Administrative Work, so display text should come from the Description.
        /// </summary>
        [Description("Administrative Work")]
        Admin,

        [Description("Finalize Processing")]
        FinalizeProcessing,

        [Description("Delete")]
        Delete,

        [Description("Near Native Imaging")]
        NearNativeImaging,

        [Description("Image Resizing")]
        Resizing,

        [Description("ED Loader Compatibility")]
        EDLCompatibility
        
    }
}
