/*
 * Immutable horizontal and vertical resolution pair; TargetFileOptions.ValidateProperties falls
 * back to 300 by 300.
 */
using Newtonsoft.Json;

namespace Production.Imaging.Common.Models
{
    public class ImageResolution
    {
        [JsonProperty]
        public int Horizontal { get; }

        [JsonProperty]
        public int Vertical { get; }

        public ImageResolution(int horizontal, int vertical)
        {
            Horizontal = horizontal;
            Vertical = vertical;
        }
    }
}
