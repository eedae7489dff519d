/*
 * Produces hit-highlighted HTML for one inventory item. GetHighlightedHtml runs a dtSearch query
 * limited by a filter to that item's single index entry, then feeds the item's stored content to a
 * FileConverter that wraps each hit in a styled span. The helpers choose the converter's input (a
 * file under the case home directory or in-memory text) and its output (a fresh temp file or a
 * size-capped string). GetHighlightedResult then packages the hit count and the output.
 */
namespace IXVARO.Eda.Searches
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Text;
    using dtSearch.Engine;
    using IXVARO.Eda.Models;
    using IXVARO.Eda.Search;
    using IXVARO.EdaCommon;
    using IXVARO.EdaData.Contents;
    using IXVARO.EdaData.Indexing;
    using IXVARO.EdaData.Inventory;
    using IXVARO.EdaData.Search;
    using IXVARO.Eda.Util;

    public class ContentHighlighter
    {
        private const OutputFormats HighlightOutputFormat = (OutputFormats)226;

        private readonly IEdaCase EdaCase;

        public ContentHighlighter(IEdaCase edaCase)
        {
            EdaCase = edaCase;
            // Search options are applied here and again before every highlight, so each run uses
            // the case's current settings.
            DtSearchUtil.ConfigureOptions(EdaCase);
        }

        private void SetFileConverterOutput(FileConverter fc, int inventoryId, bool writeToFile)
        {
            if (writeToFile)
            {
                // A new GUID folder per call keeps output files from separate calls apart; the
                // name is the ID padded to 8 digits, so 42 becomes 00000042.html.
                var outputDir = Path.Combine(Paths.EdaOtfCacheTempDir, Guid.NewGuid().ToString());
                fc.OutputFile = Path.Combine(outputDir, inventoryId.ToString().PadLeft(8, '0') + ".html");
                // The folder must exist before the converter's Execute writes OutputFile into it.
                Directory.CreateDirectory(outputDir);
            }
            else
            {
                fc.OutputToString = true;
                // The threshold is in KB, so 512 allows 524288 characters; GetHighlightedResult
                // compares against this cap to flag truncated output.
                fc.OutputStringMaxSize = EdaCase.Properties.OversizedTextThresholdKB * 1024;
            }
        }

        private void SetFileConverterInput(ContentItem contentItem, FileConverter fileConverter)
        {
            // With file storage, Content holds a path relative to the case home directory;
            // otherwise Content is the text itself, passed as UTF-8 bytes.
            if (contentItem.FileStorage)
            {
                fileConverter.InputFile = Path.Combine(EdaCase.HomeDir, contentItem.Content); ;
            }
            else
            {
                fileConverter.InputBytes = Encoding.UTF8.GetBytes(contentItem.Content);
            }
        }

        /// <summary>
        /// Builds "*name\tvalue\t" for each stored field present on the current result, in
        /// GetStoredFields order; it returns an empty string when the result has no user fields.
        /// </summary>
        private string GetStoredFields(SearchJob searchJob)
        {
            if (searchJob.Results.CurrentItem.UserFields != null)
            {
                var fields = new StringBuilder();
                foreach (var fieldName in from string s in IndexerItem.GetStoredFields() where searchJob.Results.CurrentItem.UserFields.ContainsKey(s) select s)
                {
                    fields.AppendFormat("*{0}\t{1}\t", fieldName,
                                        searchJob.Results.CurrentItem.UserFields[fieldName]);
                }
                return fields.ToString();
            }
            return string.Empty;
        }

        public HighlightedResult GetHighlightedHtml(string searchTerm, InventoryItem item, bool writeToFile, bool useCaseSearchOptions = true, bool skipMetadata = false)
        {
            DtSearchUtil.ConfigureOptions(EdaCase);

            // With useCaseSearchOptions false, flags and fuzziness are 0, so the term is searched
            // without the case's options.
            using (var searchJob = new SearchJob
            {
                Request = searchTerm,
                SearchFlags = useCaseSearchOptions ? EdaCase.SearchOptions.GetSearchFlags() : 0,
                Fuzziness = useCaseSearchOptions ? EdaCase.SearchOptions.GetFuzziness() : 0
            })
            using (var filter = new SearchFilter())
            using (var fileConverter = new FileConverter())
            {
                try
                {
                    Index index = EdaCase.IndexModel.GetIndex(item.IndexStorageId);
                    int indexPathId = filter.AddIndex(index.Path);
                    searchJob.IndexesToSearch.Add(index.Path);

                    // Equal start and end IDs select exactly one document, the item's own entry in
                    // its index.
                    filter.SelectItems(indexPathId, item.IndexId, item.IndexId, true);

                    searchJob.SetFilter(filter);
                    searchJob.Execute();
                    bool hasDoc = searchJob.Results.GetNthDoc(0);

                    // The result's display name holds the inventory ID; a result for any other
                    // item falls through to the empty HighlightedResult.
                    if (hasDoc && Convert.ToInt32(searchJob.Results.CurrentItem.DisplayName) == item.Id)
                    {
                        //Get content item
                        var contentItem = EdaCase.ContentItemModel.GetContentItem(item.Id) ?? new ContentItem { Content = string.Empty };

                        // When skipMetadata is set, no stored fields are passed to the converter
                        // as input fields.
                        if (!skipMetadata)
                        {
                            fileConverter.InputFields = GetStoredFields(searchJob);
                        }

                        // Ties the converter to the first search result, the only one the filter
                        // allows.
                        fileConverter.SetInputItem(searchJob.Results, 0);
                        fileConverter.HtmlHead =
                            @"<style type=""text/css"">
                html,body, table, td {color: #000; font: 11px tahoma;margin:3px;}
                .alert {
                  padding: 8px;
                  margin-bottom: 20px;
                  text-shadow: 0 1px 0 rgba(255, 255, 255, 0.5);
                  background-color: #fcf8e3;
                  border: 1px solid #fbeed5;
                  -webkit-border-radius: 4px;
                     -moz-border-radius: 4px;
                          border-radius: 4px;
                }

                .alert h4 {
                  margin: 0;
                }

                .alert-danger,
                .alert-error {
                  color: #b94a48;
                  background-color: #f2dede;
                  border-color: #eed3d7;
                }

                .alert-danger h4,
                .alert-error h4 {
                  color: #b94a48;
                }
             </style>
            <title></title>";
                        fileConverter.OutputFormat = HighlightOutputFormat;
                        SetFileConverterInput(contentItem, fileConverter);
                        SetFileConverterOutput(fileConverter, item.Id, writeToFile);
                        // dtSearch fills %%ThisHit%% with each hit's number, giving every
                        // highlight its own element id.
                        fileConverter.BeforeHit = "<span id=\"hit_%%ThisHit%%\" style=\"background:#FFFF96;font-weight:bold;\">";
                        fileConverter.AfterHit = "</span>";
                        fileConverter.Execute();
                        if (fileConverter.Errors.Count > 0)
                        {
                            // Only the first converter error is reported; the finally block still
                            // disposes the job's children.
                            throw new Exception(fileConverter.Errors.Message(0));
                        }

                        return GetHighlightedResult(fileConverter, searchJob, writeToFile);
                    }
                }
                finally
                {
                    // Runs on return and on throw, freeing Results, Errors and ResultsAsFilter
                    // before the using blocks dispose the job itself.
                    SearchBase.DisposeSearchJobChildren(searchJob);
                }
            }
            return new HighlightedResult();
        }

        private HighlightedResult GetHighlightedResult(FileConverter fileConverter, SearchJob searchJob, bool writeToFile)
        {
            // In string mode a DOCTYPE is prepended, and output reaching one character below the
            // cap counts as truncated: with a 524288 cap, a length of 524287 or more is flagged.
            var result = new HighlightedResult
                {
                    HitCount = searchJob.Results.DocHitCount
                };
            if (writeToFile)
            {
                result.SetOutputFile(fileConverter.OutputFile, searchJob.Results.CurrentItem.UserFields);
            }
            else
            {
                result.SetContent(
                    "<!DOCTYPE html PUBLIC \"-//W3C//DTD HTML 4.01 Transitional//EN\" \"http://www.w3.org/TR/html4/loose.dtd\">" +
                    fileConverter.OutputString, searchJob.Results.CurrentItem.UserFields,
                    fileConverter.OutputString.Length >= fileConverter.OutputStringMaxSize - 1);
            }
            return result;
        }
    }
}
