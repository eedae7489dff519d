/*
 * Snapshot of a case's general OCR settings: the agent count, whether to queue OCR during
 * analysis, which file types to OCR, and the text size limit. The constructor reads them from the
 * case properties, and CopyTo writes them back. Values are checked only as they are assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EdaIntegrationContract;
using EdaIntegrationContract.OCR;
using IXVARO.Eda;
using Ixvaro.EdaIntegration.Case;

namespace Ixvaro.EdaIntegration.Ocr
{
    public class OcrProperties : CasePropertiesGroup, IOcrProperties
    {
        internal OcrProperties(CaseProperties caseProperties)
        {
            // The case stores the agent count as text. Convert.ToInt32 gives 0 for null and throws
            // on non-numeric text, and the setter then rejects values outside 0 to 999.
            MaxOcrAgents = Convert.ToInt32(caseProperties.MaxOcrAgents);
            QueueForOcrDuringAnalysis = caseProperties.QueueForOcrDuringAnalysis;
            AnalysisOcrFileTypes = caseProperties.AnalysisOcrFileTypes;
            LimitOcrTextSize = caseProperties.OcrLimitOcrWithTextAndImages;
            MaxOcrableTextSize = caseProperties.OcrMaxAllowableTextSize;
        }

        private int _maxOcrAgents;
        private List<string> _analysisOcrFileTypes = new List<string>();

        public List<string> AnalysisOcrFileTypes
        {
            get
            {
                return _analysisOcrFileTypes;
            }
            set
            {
                // Duplicates are dropped into a new list, so pdf, tif, pdf becomes pdf, tif; a
                // null value throws.
                _analysisOcrFileTypes = value.Distinct().ToList();
            }
        }

        public bool LimitOcrTextSize { get; set; } 
        public int MaxOcrableTextSize { get; set; } 

        public int MaxOcrAgents
        {
            get
            {
                return _maxOcrAgents;
            }
            set
            {
                // Assigning the current value does nothing.
                if (value == _maxOcrAgents)
                    return;

                if (value < 0 || value > 999)
                    throw new EdaApiException("MaxOcrAgents value must be between 0 and 999");

                _maxOcrAgents = value;

            }
        }

        public bool QueueForOcrDuringAnalysis { get; set; }

        internal override void CopyTo(CaseProperties caseProperties)
        {
            // Stored back as text, so 8 becomes "8".
            caseProperties.MaxOcrAgents = MaxOcrAgents.ToString();
            caseProperties.QueueForOcrDuringAnalysis = QueueForOcrDuringAnalysis;
            // The case properties receive this same list instance.
            caseProperties.AnalysisOcrFileTypes = AnalysisOcrFileTypes;
            caseProperties.OcrLimitOcrWithTextAndImages = LimitOcrTextSize;
            caseProperties.OcrMaxAllowableTextSize = MaxOcrableTextSize;
        }
    }
}
