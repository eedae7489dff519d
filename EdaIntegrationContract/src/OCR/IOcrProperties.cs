/*
 * Holds the OCR settings shared across engines: the file types listed for analysis OCR, a text
 * size switch with its int limit, and the agent count.
 */
using System.Collections.Generic;

namespace EdaIntegrationContract.OCR
{
    public interface IOcrProperties
    {
        List<string> AnalysisOcrFileTypes { get; set; }
        /// <summary>
        /// LimitOcrTextSize is the switch and MaxOcrableTextSize the accompanying int limit.
        /// </summary>
        bool LimitOcrTextSize { get; set; }
        int MaxOcrableTextSize { get; set; }
        int MaxOcrAgents { get; set; }
        bool QueueForOcrDuringAnalysis { get; set; }
    }
}
