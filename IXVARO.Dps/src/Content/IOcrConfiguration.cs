using System.Collections.Generic;

namespace IXVARO.Dps.Content
{
    /// <summary>
    /// Engine-specific OCR settings; integer settings take keys from the matching dictionaries.
    /// </summary>
    public interface IOcrConfiguration
    {
        /// <summary>
        /// Returns true if the current configuration supports automatic deskewing of OCR'ed images.
        /// </summary>
        bool SupportsAutoDeskew { get; }
        /// <summary>
        /// Returns true if the engine is installed on this machine.
        /// </summary>
        bool Installed { get; }
        /// <summary>
        /// Returns the name of the OCR Engine
        /// </summary>
        string Name { get; }
        /// <summary>
        /// Returns the IXVARO.Dps.Content.OcrEngine enum value
        /// </summary>
        OcrEngines EngineId { get; }
        /// <summary>
        /// We always want to deskew, even when we're disabling things like autorotate since a skewed image would significantly impact the accuracy
        /// of the OCR content.
        /// </summary>
        bool AutoDeskew { get; set; }
        /// <summary>
        /// Image rotation angle
        /// </summary>
        int AutoRotate { get; set; }
        /// <summary>
        /// The selectable autorotate values for the engine. Allows some engines to define specific values that they support. The Key provided is the engine
        /// specific enum value for the given setting and the value of the dictionary is the text that will be included in the auto rotate engine options
        /// listing.
        /// </summary>
        IDictionary<int, string> AutoRotateSettings { get; }
        /// <summary>
        /// A specific integer language constant which we use to pass the value back to the requested object for proper operation
        /// The generic Dps Contant specification doesn't provide any.
        /// </summary>
        int Language { get; set; }
        /// <summary>
        /// An enumeration of all supported languages by this engine. Key is the engine specific language constant and the Value
        /// is text to be included in a language selection listing.
        /// </summary>
        IDictionary<int, string> Languages { get; }
        /// <summary>
        /// An integer page layout constant which we use to send the value back to the requested content provider.
        /// </summary>
        int PageLayout { get; set; }
        /// <summary>
        /// An enumeration of all supported page layout instances for this engine. Key is an engine specific page layout.  Value
        /// is the name of the layout which can be included in a selection listing.
        /// </summary>
        IDictionary<int, string> PageLayouts { get; }
        /// <summary>
        /// A power point quality layout constant which we use to pass the value back to the requested object for proper operation
        /// The generic Dps Contant specification doesn't provide any.
        /// </summary>
        int PageQuality { get; set; }
        /// <summary>
        /// An enumeration of all supported page quality instances for a specific engine.  Key is an engine specific page layout. 
        /// Value is the name of the page quality setting which can be included in a selection listing.        
        /// </summary>
        IDictionary<int, string> PageQualities { get; }
    }
}
