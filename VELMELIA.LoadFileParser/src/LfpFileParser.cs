/*
 * Reads an LFP file or stream line by line and builds documents from its image lines, attaching
 * OCR, annotation and field records to the document being built. An image line either starts a new
 * document or adds a page, depending on its field break; each finished document goes into
 * Documents and into the shared combinedRecords dictionary under its BegBates or EndBates value.
 * OCR, annotation and field records are read only when their flag is set. Field records are
 * matched against DAT data already stored in combinedRecords, so DAT parsing must run first for
 * names to be found.
 */
using VELMELIA.LoadFileParser.DataObjects;
using VELMELIA.LoadFileParser.Interfaces;
using VELMELIA.Logging;

#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

#endregion

// ReSharper disable InconsistentNaming

namespace VELMELIA.LoadFileParser
{
    internal class LfpFileParser : ILfpFileParser
    {
        /// <summary>
        /// Flags from the latest ParseFile call, tested bit by bit to decide which optional record
        /// types are read.
        /// </summary>
        private LfpRecordTypes recordTypes;

        /// <summary>
        /// Selects which Bates value keys combinedRecords; see GetKeyPropertyValue.
        /// </summary>
        private string keyPropertyName = string.Empty;

        /// <summary>
        /// Reset to zero at the start of each parse; counts every image line that parses, including
        /// pages dropped because no document is open yet.
        /// </summary>
        public long ImagePageCount { get; private set; }

        public bool ParseFile(string lfpFilePath, IDictionary<string, CombinedRecordData> combinedRecords,
            LfpRecordTypes lfpRecordTypes, string keyProperty, int yResolution)
        {
            // Validate file path exists.
            if (!FileValidator.ValidateFile(lfpFilePath, out var detectedEncoding))
            {
                ErrorMessage = $"Unable to validate LFP file in path '{lfpFilePath}'.";
                return false;
            }

            var lines = File.ReadAllLines(lfpFilePath, FileValidator.ToEncoding(detectedEncoding));
            recordTypes = lfpRecordTypes;
            keyPropertyName = keyProperty;
            return GetLfpDocuments(lines, combinedRecords, yResolution);
        }

        public bool ParseFile(Stream lfpFileStream, IDictionary<string, CombinedRecordData> combinedRecords,
            LfpRecordTypes lfpRecordTypes, string keyProperty, int yResolution)
        {
            var detectedEncoding = FileValidator.GetEncoding(lfpFileStream);
            var lines = new List<string>();

            // Disposing the StreamReader also closes the caller's stream.
            using (var sr = new StreamReader(lfpFileStream, FileValidator.ToEncoding(detectedEncoding)))
            {
                while (sr.Peek() >= 0) lines.Add(sr.ReadLine() ?? string.Empty);

                recordTypes = lfpRecordTypes;
                keyPropertyName = keyProperty;
                return GetLfpDocuments(lines, combinedRecords, yResolution);
            }
        }

        public IReadOnlyCollection<LfpDocument> Documents { get; private set; } = new List<LfpDocument>();

        public string ErrorMessage { get; private set; } = string.Empty;

        private static string GetRecordType(string line)
        {
            // Returns the text before the first comma; a line without commas returns the whole
            // line, which matches no case and is skipped.
            return line.Split(',').First();
        }


        private void AddDocument(LfpDocument newDocument, ICollection<LfpDocument> documents,
            IDictionary<string, CombinedRecordData> combinedRecords)
        {
            var keyPropertyValue = GetKeyPropertyValue(newDocument);
            documents.Add(newDocument);
            // A repeated key replaces the LfpData of the existing record, while Documents keeps
            // both documents.
            if (combinedRecords.ContainsKey(keyPropertyValue))
            {
                combinedRecords[keyPropertyValue].AddLfpDocument(newDocument);
            }
            else
            {
                var newCombinedRecordData = new CombinedRecordData();
                newCombinedRecordData.AddLfpDocument(newDocument);
                combinedRecords.Add(keyPropertyValue, newCombinedRecordData);
            }
        }

        private LfpDocument AddImageDocument(string line, LfpDocument document, ICollection<LfpDocument> documents,
            IDictionary<string, CombinedRecordData> combinedRecords, ref long lastParentIndex)
        {
            var newPage = LfpDocPage.Create(line);
            if (newPage == null) return document;

            // D, F or P in any case starts a new top-level document; A or C starts a document that
            // points at the last top-level one; anything else, blank included, adds the page to
            // the current document.
            switch (newPage.FieldBreak.ToLower())
            {
                case "d":
                case "f":
                case "p":
                    {
                        if (document != null) AddDocument(document, documents, combinedRecords);
                        document = new LfpDocument(newPage);
                        // Read after AddDocument, so it equals the index this document gets when
                        // it is closed: with three documents stored it becomes 3.
                        lastParentIndex = documents.Count;
                        break;
                    }

                case "a":
                case "c":
                    if (document != null) AddDocument(document, documents, combinedRecords);
                    // ParentIndex stays -1 when no D, F or P page has been seen yet.
                    document = new LfpDocument
                    {
                        ParentIndex = lastParentIndex
                    };
                    document.AddLfpPage(newPage);
                    break;
                default:
                    // With no open document the page is lost, yet it is still counted below.
                    document?.AddLfpPage(newPage);
                    break;
            }

            // Example: breaks D, blank, A give one two-page document, then one document with
            // ParentIndex 0, and a count of 3.
            ImagePageCount++;
            return document;
        }

        private string GetKeyPropertyValue(LfpDocument newDocument)
        {
            // The names are matched exactly and case-sensitively; any other setting, empty
            // included, falls back to BegBates.
            return keyPropertyName switch
            {
                "BegBates" => newDocument.BegBates,
                "EndBates" => newDocument.EndBates,
                _ => newDocument.BegBates,
            };
        }

        private bool GetLfpDocuments(IEnumerable<string> lines,
            IDictionary<string, CombinedRecordData> combinedRecords, int yResolution)
        {
            var documents = new List<LfpDocument>();
            // Stays -1 until the first D, F or P image line sets a real index.
            long lastParentIndex = -1;

            LfpDocument currentDocument = null;
            ImagePageCount = 0;

            var lineCount = 0;
            foreach (var line in lines)
            {
                // Counted before the empty check, so the logged number is the 1-based line
                // position in the input.
                lineCount++;
                // Check if the line is empty.
                if (string.IsNullOrWhiteSpace(line))
                {
                    Log.Warning($"Line {lineCount} of LFP file is empty.");
                    continue;
                }

                var recordType = GetRecordType(line);
                switch (recordType)
                {
                    case "FT":
                    {
                        if ((recordTypes & LfpRecordTypes.OcrData) != LfpRecordTypes.OcrData)
                            continue;

                        // Add OCR text to the current imaging page.
                        var lfpOcrPageData = LfpOcrPageData.Create(line);
                        if (lfpOcrPageData == null || currentDocument == null)
                            continue;
                        // OCR text is attached only when the last page of the current document has
                        // the same Bates number; otherwise the record is dropped without a log
                        // entry.
                        if (currentDocument.DocumentPages.Last().BatesNumber != lfpOcrPageData.PageId)
                            continue;

                        currentDocument.DocumentPages.Last().OcrPageData = lfpOcrPageData;
                        continue;
                    }
                    case "IM":
                        // Returns the same document, a new one, or null until the first usable
                        // image line.
                        currentDocument =
                            AddImageDocument(line, currentDocument, documents, combinedRecords,
                                ref lastParentIndex);
                        continue;
                    case "AN":
                        if ((recordTypes & LfpRecordTypes.AnnotationData) != LfpRecordTypes.AnnotationData)
                            continue;

                        // Add annotation data to the current imaging page.
                        var lfpAnnotationPageData = LfpAnnotationData.Create(line, yResolution);
                        if (lfpAnnotationPageData == null || currentDocument == null)
                            continue;
                        // Same page check as for OCR; a later annotation for the same page
                        // replaces an earlier one.
                        if (currentDocument.DocumentPages.Last().BatesNumber != lfpAnnotationPageData.PageId)
                            continue;

                        currentDocument.DocumentPages.Last().AnnotationData = lfpAnnotationPageData;
                        continue;
                    case "IS":
                    case "IO":
                    {
                        // Only parse this record type if there is a current document to add it to.
                        if ((recordTypes & LfpRecordTypes.FieldData) != LfpRecordTypes.FieldData ||
                            currentDocument == null)
                            continue;

                        var fieldData = LfpFieldData.Create(line, recordType, currentDocument.BegBates);
                        // Field records of unknown type are dropped.
                        if (fieldData.FieldType == GarsaVikFieldTypes.Unknown)
                            continue;

                        var keyPropertyValue = GetKeyPropertyValue(currentDocument);

                        if (combinedRecords.ContainsKey(keyPropertyValue))
                        {
                            var datFileData = combinedRecords[keyPropertyValue].DatRecordData;
                            var matchedFieldName = string.Empty;
                            // A field value in 'MM/dd/yyyy HH mm ss' form, with spaces between the
                            // time parts, is compared as a date; anything else is compared as
                            // text.
                            var isValidDate =
                                DateTime.TryParseExact(fieldData.FieldValue, "MM/dd/yyyy HH mm ss",
                                    CultureInfo.InvariantCulture, DateTimeStyles.None,
                                    out var matchDate);

                            // The first match in the DAT record's key order wins; if nothing
                            // matches, FieldName is set to empty.
                            foreach (var fieldName in datFileData.Keys)
                            {
                                // A parsed date compares only with DateTime fields; against other
                                // field types it falls back to the string comparison below.
                                if (isValidDate && datFileData[fieldName].DataType == DataTypes.DateTime)
                                {
                                    // The cast requires Value to hold a DateTime whenever DataType
                                    // is DateTime.
                                    if ((DateTime)datFileData[fieldName].Value != matchDate) continue;
                                }
                                else if (datFileData[fieldName].ValueString != fieldData.FieldValue) continue;

                                // Found a match.
                                matchedFieldName = fieldName;
                                break;
                            }

                            // Set only when a combined record exists for the key; otherwise
                            // FieldName keeps the value it got from LfpFieldData.Create.
                            fieldData.FieldName = matchedFieldName;
                        }

                        currentDocument.FieldInformation.Add(fieldData);
                        continue;
                    }
                }
            }

            // No later image line closes the last document, so it is stored here.
            if (currentDocument != null) AddDocument(currentDocument, documents, combinedRecords);

            // Replaces the previous parse's documents; empty input gives an empty collection and
            // still returns true.
            Documents = documents;
            return true;
        }
    }
}
