/*
 * Gathers the ordered pages of one LFP document with its field data and metadata, keeping the
 * first and last page Bates numbers current as AddLfpPage adds pages.
 */
using System.Collections.Generic;

namespace VELMELIA.LoadFileParser.DataObjects;

public sealed class LfpDocument
{
    public LfpDocument() { }

    public LfpDocument(LfpDocPage newPage) => AddLfpPage(newPage);

    public string BegBates { get; set; } = string.Empty;

    public int CsvCodingIndex { get; set; } = -1;

    public string DocBreak { get; set; } = string.Empty;

    public long DocNumber { get; set; } = -1;

    public IList<LfpDocPage> DocumentPages { get; } = new List<LfpDocPage>();

    public string EndBates { get; set; } = string.Empty;

    public string FieldBreak { get; set; } = string.Empty;

    public IList<LfpFieldData> FieldInformation { get; } = new List<LfpFieldData>();

    public string FileType { get; set; } = string.Empty;

    public string NativePath { get; set; } = string.Empty;

    public int PageCount => DocumentPages.Count;

    public long ParentIndex { get; set; } = -1;

    /// <summary>
    /// BegBates is set only from the first page added while it is still empty, but EndBates is
    /// overwritten on every add, so adding pages P1 then P2 gives BegBates P1 and EndBates P2.
    /// </summary>
    public void AddLfpPage(LfpDocPage newPage)
    {
        DocumentPages.Add(newPage);

        if (string.IsNullOrEmpty(BegBates)) BegBates = newPage.BatesNumber;

        EndBates = newPage.BatesNumber!;
    }

    public LfpDocPage GetPage(int page) => DocumentPages[page];
}
