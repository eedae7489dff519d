/*
 * Collects hidden text from word-processing documents and writes it grouped by page. The loaded
 * document is walked recursively, and hiddenNodeList gathers runs that are marked hidden or whose
 * font color matches the background beneath them or their highlight. A hidden PAGE field is then
 * inserted at each gathered run, or at a node found for runs inside shapes. After the layout and
 * fields are updated, each run's text is written, with a "Page No." header whenever the page
 * number changes. tmpnodeList lets runs that map to the same node share one field.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using Aspose.Words;
using Aspose.Words.Drawing;
using Aspose.Words.Fields;
using Aspose.Words.Tables;
using System.IO;

namespace IxvaroHiddenTextExtractor;

internal partial class Word : HiddenTextExtractorBase
{
    #region Static Members
    static Word()
    {
        var license = new License();
        license.SetLicense("Aspose.Total.NET.lic");
    }
    #endregion

    #region Constructors and Deconstructors
    internal Word()
    {

    }
    #endregion

    #region Overriden Functions
    public override void ReadHiddenText()
    {
        // check if you can open document file or not    
        if (!File.Exists(DocumentFile))
        {
            throw new FileNotFoundException("Unable to locate the specified file.", DocumentFile);
        }

        // Open the document file.
        using var fs = File.OpenRead(DocumentFile);
        ReadHiddenTextFromMemoryStream(fs);
    }

    public override void ReadHiddenTextFromStream()
    {
        // check if document buffer exists    
        if (DocumentBuffer!.Length == 0)
        {
            throw new Exception("Unable to read from the specified file.");
        }

        using var ms = new MemoryStream(DocumentBuffer);
        ReadHiddenTextFromMemoryStream(ms);
    }
    #endregion

    #region private Functions
    private void ReadHiddenTextFromMemoryStream(Stream ms)
    {
        try
        {
            mainDoc = new(ms);
            hiddenNodeList = new();
            tmpnodeList = new();

            foreach (Section sect in mainDoc.Sections)
            {
                // Arabic, continuous numbering makes each PAGE field result a plain integer that
                // keeps rising across sections, which is what ParseFieldResult expects.
                sect.PageSetup.PageNumberStyle = NumberStyle.Arabic;
                sect.PageSetup.RestartPageNumbering = false;
                processNodes(sect, Color.Empty, ref hiddenNodeList);
            }
            GenerateHiddenTextFile();
        }
        catch (Exception ex)
        {
            throw new Exception("Unable to Extract Hidden text from the source document. Error: " + ex.Message, ex);
        }
    }


    private void processNodes(Node node, Color bckColor, ref List<NodeFieldPair> nodelist)
    {
        Run run = null;
        Shape shp = null;
        Cell cell = null;
        var highlightColor = Color.Empty;
        if (node.NodeType == NodeType.Run)
        {
            run = (Run)node;
            if (!run.Font.HighlightColor.IsEmpty)
            {
                highlightColor = run.Font.HighlightColor;
            }

            // The background is resolved only when a run has none inherited: it is the page color
            // if the document has a background shape, and white otherwise.
            if (bckColor.IsEmpty)
                if (mainDoc.BackgroundShape != null)
                    bckColor = mainDoc.PageColor;
                else
                    bckColor = Color.White;

            if (run.Font.Hidden)
            {
                nodelist.Add(new(node, null));
                return;
            }
            // Equality compares RGB only. For example, white text over the white default, or
            // yellow text on a yellow highlight, is collected.
            if (run.Font.Color.IsRgbEquivalentTo(bckColor) || (!highlightColor.IsEmpty && run.Font.Color.IsRgbEquivalentTo(highlightColor)))
            {
                nodelist.Add(new(node, null));
                return;
            }
        }
        else if (node is CompositeNode cNode)
        {
            foreach (Node nd in cNode.GetChildNodes(NodeType.Any, false))
            {
                var childBckColor = bckColor;
                // Shapes and cells reset the inherited background. A filled, fully opaque shape
                // supplies its fill color, and a cell supplies its shading color unless that
                // color's Name is "0"; otherwise the run falls back to the page default.
                if (nd.NodeType == NodeType.Shape)
                {
                    childBckColor = Color.Empty;
                    shp = (Shape)nd;
                    if (shp.Filled && CheckOpacity(shp))
                        childBckColor = shp.Fill.ForeColor;
                }
                else if (nd.NodeType == NodeType.Cell)
                {
                    childBckColor = Color.Empty;
                    cell = (Cell)nd;
                    if (cell.CellFormat.Shading.BackgroundPatternColor.Name != "0")
                        childBckColor = cell.CellFormat.Shading.BackgroundPatternColor;
                }

                processNodes(nd, childBckColor, ref nodelist);
            }
        }
    }


    private void GenerateHiddenTextFile()
    {
        Paragraph prvParagraph = null;
        Run run = null;
        int pageno;
        int prvPno = 0;

        try
        {
            Updatepageno();
            foreach (NodeFieldPair nf in hiddenNodeList)
            {
                run = (Run)nf.PageNode;
                pageno = 0;
                if (nf.PageField != null)
                    pageno = ParseFieldResult(nf.PageField);

                // Trace: runs a and b on page 1 in two paragraphs, then c on page 2, give the
                // lines "Page No. 1", " a ", " b", "Page No. 2", " c". Runs without a page field
                // count as page 0, so any that come before the first numbered page get no header.
                if (prvPno != pageno)
                {
                    if (prvParagraph != null)
                        WriteLineToFile("");
                    WriteLineToFile("Page No. " + pageno.ToString());
                }
                else if (prvParagraph != null && prvParagraph != run.ParentParagraph)
                    WriteLineToFile(" ");
                WriteToFile(" " + run.GetText().Trim());

                prvPno = pageno;
                prvParagraph = run.ParentParagraph;
            }
            if (prvParagraph != null)
                WriteLineToFile("");

            hiddenNodeList.Clear();
            tmpnodeList.Clear();
        }
        catch (Exception ex)
        {
            throw new Exception("Unable to Extract Hidden text from source file. Error: " + ex.Message, ex);

        }
    }

    private void Updatepageno()
    {
        DocumentBuilder builder = null;
        Node nd = null;
        int i = 0;
        builder = new(mainDoc);

        foreach (NodeFieldPair nf in hiddenNodeList)
        {
            nd = nf.PageNode;
            // A run whose paragraph sits directly in a shape is mapped through Findpageno, with i
            // counting such runs. A null result leaves the run without a field, so it is listed
            // under page 0.
            if (nd.ParentNode.ParentNode.NodeType == NodeType.Shape)
            {
                i++;
                nd = Findpageno((Shape)nd.ParentNode.ParentNode, i);
            }
            if (nd != null)
            {
                // Runs that map to the same node reuse one inserted field instead of adding
                // another.
                if (!tmpnodeList.ContainsKey(nd))
                {
                    builder.MoveTo(nd);
                    // The field is inserted as hidden text; the modified document is not saved
                    // here.
                    builder.Font.Hidden = true;
                    Field fld = builder.InsertField("page", "1");
                    nf.PageField = fld;
                    tmpnodeList.Add(nd, fld);
                }
                else
                    nf.PageField = tmpnodeList[nd];
            }
        }
        // Page layout is rebuilt before the fields are updated, so PAGE results come from the
        // current pagination. If updating the fields throws, the error is ignored and the fields
        // keep whatever results they already had.
        if (hiddenNodeList.Count > 0)
        {
            mainDoc.UpdatePageLayout();
            try
            {
                mainDoc.UpdateFields();
            }
            catch
            {

            }
        }
    }


    /// <summary>
    /// An empty result gives 0; a non-numeric one makes int.Parse throw, and GenerateHiddenTextFile
    /// wraps that exception.
    /// </summary>
    private int ParseFieldResult(Field field)
    {
        if (string.IsNullOrEmpty(field.Result))
        {
            return 0;
        }

        return int.Parse(field.Result, NumberStyles.Integer, CultureInfo.InvariantCulture);
    }


    /// <summary>
    /// Only full opacity counts; an error while reading Opacity is treated as not opaque.
    /// </summary>
    private bool CheckOpacity(Shape shape)
    {

        try
        {
            return shape.Fill.Opacity >= 1.0;
        }
        catch
        {
            return false;
        }
    }

    private Document mainDoc;
    private List<NodeFieldPair>? hiddenNodeList;
    private Dictionary<Node, Field>? tmpnodeList;

    /// <summary>
    /// Pairs a collected hidden run with the PAGE field that Updatepageno assigns to it later; the
    /// field stays null until then.
    /// </summary>
    private class NodeFieldPair
    {
        private Field? m_pageField;
        private Node m_pageNode;

        public NodeFieldPair(Node PageNode, Field? PageField)
        {
            m_pageNode = PageNode;
            m_pageField = PageField;
        }

        public Node PageNode
        {
            get { return m_pageNode; }
            set { m_pageNode = value; }
        }

        public Field? PageField
        {
            get { return m_pageField; }
            set { m_pageField = value; }
        }

        public int Pageno
        {
            get
            {
                if (m_pageField != null)
                {
                    return Convert.ToInt16(m_pageField.Result);
                }

                return 0;
            }
        }
    }
    #endregion
}
