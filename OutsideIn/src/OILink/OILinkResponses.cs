using System.Collections.Generic;
using OILink.API;
using OutsideIn;
using OutsideIn.Options;

namespace OILink
{
    /// <summary>
    /// A handle (document, export, object) the engine gave out.
    /// </summary>
    public class OIHandle : IOIHandle
    {
        /// <summary>
        /// An engine-issued value, fixed at construction.
        /// </summary>
        public long handle { get; }

        public OIHandle(long handle)
        {
            this.handle = handle;
        }
    }

    /// <summary>
    /// Result of a file identification: the normalized and the raw format id.
    /// </summary>
    public class OILinkFileIdResult : IOILinkFileIdResult
    {
        public int RawId { get; }

        public int NormalId { get; }

        public OILinkFileIdResult(int rawId, int normalId)
        {
            RawId = rawId;
            NormalId = normalId;
        }
    }

    /// <summary>
    /// The status the engine reports for one run export.
    /// </summary>
    public class ExportStatusResponse : IExportStatus
    {
        public int PageCount { get; }

        public ExportStatusFlags StatusFlags { get; }

        public int SubDocsFailed { get; }

        public int SubDocsPassed { get; }

        public ExportStatusResponse(oilinkmessages.EXRunExportResponse resp)
        {
            PageCount = (int)resp.DwPageCount;
            // -1 means the engine sent no sub-document counts. Both counts stay -1 unless
            // BSubDocCountsAvailable is set.
            SubDocsFailed = -1;
            SubDocsPassed = -1;
            if (resp.BSubDocCountsAvailable)
            {
                SubDocsFailed = (int)resp.DwFailedSubDocs;
                SubDocsPassed = (int)resp.DwSucceededSubDocs;
            }
            // Without status info, StatusFlags keeps the enum's default (zero) value, and no flag
            // below is read.
            if (!resp.BStatusInfoAvailable)
                return;
            // Each set boolean ORs its bit onto NoInformationAvailable. If none is set, the result
            // is NoInformationAvailable alone.
            ExportStatusFlags flags = ExportStatusFlags.NoInformationAvailable;
            if (resp.BMissingMap) flags |= ExportStatusFlags.MissingMap;
            if (resp.BVerticalText) flags |= ExportStatusFlags.VerticalText;
            if (resp.BTextEffects) flags |= ExportStatusFlags.TextEffects;
            if (resp.BUnsupportedCompression) flags |= ExportStatusFlags.UnsupportedCompression;
            if (resp.BUnsupportedColorSpace) flags |= ExportStatusFlags.UnsupportedColorSpace;
            if (resp.BForms) flags |= ExportStatusFlags.Forms;
            if (resp.BRightToLeftTables) flags |= ExportStatusFlags.RightToLeftTables;
            if (resp.BEquations) flags |= ExportStatusFlags.Equations;
            if (resp.BAliasedFont) flags |= ExportStatusFlags.AliasedFont;
            if (resp.BMissingFont) flags |= ExportStatusFlags.MissingFont;
            if (resp.BSubDocFailed) flags |= ExportStatusFlags.SubDocFailed;
            if (resp.BTypeThreeFont) flags |= ExportStatusFlags.TypeThreeFont;
            if (resp.BUnsupportedShading) flags |= ExportStatusFlags.UnsupportedShading;
            if (resp.BInvalidHTML) flags |= ExportStatusFlags.InvalidHTML;
            if (resp.BVectorObjectLimit) flags |= ExportStatusFlags.VectorObjectLimit;
            if (resp.BInvalidAnnotationNotApplied) flags |= ExportStatusFlags.InvalidAnnotationNotApplied;
            StatusFlags = flags;
        }
    }

    /// <summary>
    /// One entry of an archive's table of contents.
    /// </summary>
    public class TreeNode : ITreeNode
    {
        public bool isDirectory { get; }

        public string name { get; }

        public int size { get; }

        public int time { get; }

        public TreeNode(oilinkmessages.DATreeNode node)
        {
            isDirectory = node.IsDirectory;
            name = node.Name;
            size = node.Size;
            time = node.Time;
        }
    }

    /// <summary>
    /// An archive's table of contents.
    /// </summary>
    public class GetTreeResponse : IGetTreeResponse
    {
        /// <summary>
        /// Starts empty, so a response with no nodes gives an empty list. Entries keep the
        /// response's order.
        /// </summary>
        public List<ITreeNode> Nodes { get; set; } = new List<ITreeNode>();

        public GetTreeResponse(oilinkmessages.DAGetTreeResponse resp)
        {
            foreach (oilinkmessages.DATreeNode node in resp.TreeNodes)
            {
                Nodes.Add(new TreeNode(node));
            }
        }
    }

    /// <summary>
    /// What the engine knows about an embedded object.
    /// </summary>
    public class GetObjectInfoResponse : IObjectInfo
    {
        public CompressionValue Compression { get; }

        public ObjectInfoFlagsValue Flags { get; }

        public int OIFormatId { get; }

        public string Name { get; }

        public GetObjectInfoResponse(oilinkmessages.DAGetObjectInfoResponse resp)
        {
            // These are plain casts with no range check. A value with no named member passes
            // through as an unnamed enum value.
            Compression = (CompressionValue)resp.CompressionType;
            Flags = (ObjectInfoFlagsValue)resp.Flags;
            OIFormatId = resp.FiId;
            Name = resp.Name;
        }
    }

    /// <summary>
    /// The callback a link uses when the caller gives none: every request is left to the
    /// engine's defaults (null answers).
    /// </summary>
    public class OILinkCallback : IOILinkCallback
    {
        private OILink m_oilink;

        public void setOILink(OILink oilink)
        {
            m_oilink = oilink;
        }

        /// <summary>
        /// Null leaves the new file to the engine's default handling.
        /// </summary>
        public OutsideIn.Common.Interface.ICreateNewFileResponse createNewFile(int parentOutputId, int outputId, NewFileAssociation association, string path)
        {
            return null;
        }

        public OutsideIn.Common.Interface.ICreateTempFileResponse createTempFile()
        {
            return null;
        }

        /// <summary>
        /// Notifications that need no answer are dropped.
        /// </summary>
        public void newFileInfo(int parentOutputId, int outputId, NewFileAssociation association, string path, string url)
        {
        }

        public MarginText NewPage(long PageNumber)
        {
            return null;
        }

        public OutsideIn.Common.Interface.IOpenFileResponse OpenFile(OpenFileType fileType, string fileName)
        {
            return null;
        }

        public void PageInfoSlideNotes(long PageNumber, string[] SlideNotes)
        {
        }

        public void PageInfoVisibility(long PageNumber, bool IsVisible)
        {
        }
    }
}
