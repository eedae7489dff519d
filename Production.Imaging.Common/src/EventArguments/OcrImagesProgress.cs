/*
 * Progress report that adds a file name and a state to the page and total counters, serializable
 * to JSON through its base class.
 */
using Newtonsoft.Json;
using Production.Imaging.Common.Enums;
using Production.Imaging.Common.Results;
using Production.Imaging.Common.Serializers;

namespace Production.Imaging.Common.EventArguments
{
    public class OcrImagesProgress : ProgressEventArgsBase
    {
        private OcrEventStates _state;

        [JsonProperty] public string FileName { get; set; }

        [JsonProperty]
        public OcrEventStates State
        {
            get { return _state; }
            set
            {
                _state = value;
                // Reaching End wipes FileName, Total and Page, so a finished report carries no
                // stale position; other states leave them untouched.
                if (_state == OcrEventStates.End)
                {
                    FileName = string.Empty;
                    Total = 0;
                    Page = 0;
                }
            }
        }

        public OcrImagesProgress(int page, int total) : base(page, total)
        {
        }
    }
}
