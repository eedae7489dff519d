/*
 * Parses one OPT image line into page data and lets a page collect further pages; whether the line
 * starts a document is returned through an out flag, not stored.
 */
using VELMELIA.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
namespace VELMELIA.LoadFileParser.DataObjects;

public sealed class OptPageData
{
    public IReadOnlyCollection<OptPageData> AdditionalPages { get; set; } = new List<OptPageData>();

    public bool HasAdditionalPages => AdditionalPages.Any();

    public string ImagePath { get; set; } = string.Empty;

    public int OptPageCount { get; set; }

    public string PageId { get; set; } = string.Empty;

    public string VolumeName { get; set; } = string.Empty;

    public static OptPageData? Create(string line, out bool isFirstPage)
    {
        isFirstPage = false;
        var arrDelims = new[] { ',' };
        // Empty fields are kept, so a line needs exactly seven comma-separated fields, and
        // 'B1,VOL1,img.tif,Y,,,3' yields a first page with count 3.
        var parts = line.Split(arrDelims);

        if (parts.Length != 7) return null;

        var pageId = parts[0];
        var volumeName = parts[1];
        var imagePath = parts[2];
        isFirstPage = parts[3] == "Y";
        // The count stays 1 when the seventh field is empty or not a number; a parse failure is
        // only logged.
        var optPageCount = 1;

        if (!string.IsNullOrEmpty(parts[6]))
            try
            {
                optPageCount = int.Parse(parts[6]);
            }
            catch
            {
                Log.Warning($"Could not parse last field in the line '{line}' of the OPT file as a valid page count value.");
            }

        return new OptPageData { ImagePath = imagePath, OptPageCount = optPageCount, PageId = pageId, VolumeName = volumeName };
    }

    public void AddAdditionalPage(OptPageData newPage)
    {
        // Copies the current list plus the new page and swaps it in, so collections already handed
        // out stay unchanged.
        var updatedAdditionalPages = new List<OptPageData>(AdditionalPages) { newPage };

        AdditionalPages = updatedAdditionalPages;
    }
}
