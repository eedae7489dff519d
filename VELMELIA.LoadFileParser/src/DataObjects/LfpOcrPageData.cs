/*
 * Parses one FT line of OCR text into page size, confidence and word boxes, and returns null when
 * the line is blank or its header does not fit. The expected shape is
 * FT,id,width,height:confidence,words, where words are separated by carets and each word is
 * text|left|top|width|height.
 */
using VELMELIA.Logging;
using System;
using System.Collections.Generic;

namespace VELMELIA.LoadFileParser.DataObjects;

public sealed class LfpOcrPageData
{
    public int Confidence { get; set; }

    public int PageHeight { get; set; }

    public string PageId { get; set; } = string.Empty;

    public int PageWidth { get; set; }

    public IReadOnlyCollection<OcrWordData> WordDataCollection { get; set; } = new List<OcrWordData>();

    public static LfpOcrPageData? Create(string line)
    {
        if (string.IsNullOrWhiteSpace(line)) return null;

        // Empty entries are dropped, so a blank field or any extra comma changes the part count
        // and the line is rejected by the check below.
        var parts = line.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

        if (parts.Length != 5 || parts[0] != "FT") return null;

        var pageId = parts[1];

        if (!int.TryParse(parts[2], out var pageWidth)) return null;

        var dimensionParts = parts[3].Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);

        if (dimensionParts.Length != 2) return null;

        if (!int.TryParse(dimensionParts[0], out var pageHeight)) return null;

        if (!int.TryParse(dimensionParts[1], out var confidence)) return null;

        var wordDataCollection = new List<OcrWordData>();
        var ocrDataParts = parts[4].Split(new[] { '^' }, StringSplitOptions.RemoveEmptyEntries);

        foreach (var ocrDataPart in ocrDataParts)
        {
            var ocrWordParts = ocrDataPart.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

            // A word entry without exactly five parts, or with a non-numeric coordinate, is
            // skipped rather than failing the page, so 'Hi|10|20|50|12^x|1' keeps only Hi.
            if (ocrWordParts.Length != 5) continue;

            var word = ocrWordParts[0].Trim();

            if (!int.TryParse(ocrWordParts[1], out var left) ||
                !int.TryParse(ocrWordParts[2], out var top) ||
                !int.TryParse(ocrWordParts[3], out var width) ||
                !int.TryParse(ocrWordParts[4], out var height)) continue;

            wordDataCollection.Add(new OcrWordData(word, left, top, width, height));
        }

        return new LfpOcrPageData
        {
            Confidence = confidence,
            PageHeight = pageHeight,
            PageId = pageId,
            PageWidth = pageWidth,
            WordDataCollection = wordDataCollection,
        };
    }
}
