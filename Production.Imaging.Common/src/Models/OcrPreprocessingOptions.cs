/*
 * Preprocessing switches carried by OcrOptions.PreprocessingOptions, with a progress callback kept
 * out of JSON. The flags have private setters, so only the constructor or Json.NET, through their
 * JsonProperty attributes, can set them.
 */
using Newtonsoft.Json;
using Production.Imaging.Common.EventArguments;
using System;

namespace Production.Imaging.Common.Models
{
    public class OcrPreprocessingOptions
    {
        /// <summary>
        /// JsonIgnore keeps the delegate out of serialized output, so a deserialized instance has
        /// no callback until one is assigned.
        /// </summary>
        [JsonIgnore]
        public Action<OcrImagesProgress> ImageProcessingProgress { get; set; }


        [JsonProperty]
        public bool AutoInvert {get;private set;}

        [JsonProperty]
        public bool HalftoneRemoval { get; private set; }

        [JsonProperty]
        public bool ClearBorder { get; private set; }

        [JsonProperty]
        public bool HolePunchRemoval { get; private set; }

        [JsonProperty]
        public bool Despeckle { get; private set; }

        [JsonProperty]
        public bool Deskew { get; private set; }

        [JsonProperty]
        public bool AutoOrientation { get; private set; }

        [JsonProperty]
        public bool AutomaticInvert { get; private set; }

        [JsonProperty]
        public bool Segmentation { get; private set; }

        /// <summary>
        /// Defaults leave autoInvert and halftoneRemoval off and the other seven on; AutoInvert and
        /// AutomaticInvert are separate flags, so accepting defaults gives AutomaticInvert true and
        /// AutoInvert false.
        /// </summary>
        public OcrPreprocessingOptions(bool autoInvert = false,
                                       bool halftoneRemoval = false,
                                       bool clearBorder = true,
                                       bool holePunchRemoval = true,
                                       bool despeckle = true,
                                       bool deskew = true,
                                       bool autoOrientation = true,
                                       bool automaticInvert = true,
                                       bool segmentation = true
                                       )
        {
            AutoInvert = autoInvert;
            HalftoneRemoval = halftoneRemoval;
            ClearBorder = clearBorder;
            HolePunchRemoval = holePunchRemoval;
            Despeckle = despeckle;
            Deskew = deskew;
            AutoOrientation = autoOrientation;
            Segmentation = segmentation;
            AutomaticInvert = automaticInvert;
        }
    }
}
