/*
 * Exposes load-file operations over HTTP under api/loadfile. Each action passes its query or body
 * values to one injected LoadFileManager and returns the result wrapped in Ok. The short preview
 * overload fills in the manager's default delimiters and date format, then hands off to the full
 * overload. The native and text endpoints call the same manager methods and differ only in which
 * field name they pass. Saving mappings writes a file only when overwriting is allowed or no file
 * exists yet.
 */
using DiscoveryPortal.Api.Infrastructure;
using DiscoveryPortal.Api.LoadFiles.Requests;
using DiscoveryPortal.Api.LoadFiles.Responses;
using DiscoveryPortal.LoadFile;
using System.Collections.Generic;
using System.IO;
using System.Web.Http;

namespace DiscoveryPortal.Api.LoadFiles
{
    [RoutePrefix("api/loadfile")]
    public sealed class LoadFileController : PortalController
    {
        /// <summary>
        /// The controller's only state; every action calls this manager.
        /// </summary>
        private readonly LoadFileManager loadFileManager;

        public LoadFileController(LoadFileManager loadFileManager)
        {
            this.loadFileManager = loadFileManager;
        }

        [Route("dat/defaults")]
        [HttpGet]
        public IHttpActionResult DefaultDelimiters()
        {
            // Clients use these values to fill in delimiter settings. The date format default is
            // not part of this response, although the short preview overload uses it.
            var result = new DefaultDelimitersResponse
            {
                Column = loadFileManager.ColumnDefault,
                Newline = loadFileManager.NewlineDefault,
                Quote = loadFileManager.QuoteDefault
            };
            return Ok(result);
        }

        [Route("mappings/load")]
        [HttpGet()]
        public IHttpActionResult LoadFieldMappings(string fieldMappingsFilePath)
        {
            // The manager returns the mappings as a read-only collection, which is sent back
            // unchanged.
            IReadOnlyCollection<DatToReviewFieldMapping> result = loadFileManager.LoadFieldMappings(fieldMappingsFilePath);
            return Ok(result);
        }

        [Route("dat/premap")]
        [HttpPost()]
        public IHttpActionResult PreMapDatToReviewFields([FromBody] PreMapDatToReviewFieldsRequest preMapRequest)
        {
            // The request's DAT field names are matched against its review fields, and the
            // manager's proposed mapping is returned as is.
            IReadOnlyCollection<DatToReviewFieldMapping> result = loadFileManager.MapDatToReviewFields(preMapRequest.DatFieldNames, preMapRequest.ReviewFields);
            return Ok(result);
        }

        [Route("dat/preview")]
        [HttpGet]
        public IHttpActionResult PreviewDatFile(string loadFilePath, int numRows, int newLineDelim, int columnDelim, int quoteDelim, int requestedEncoding, string dateFormat)
        {
            // The manager reports an encoding through the out parameter, and it is returned next
            // to the preview rows. The client therefore gets both the rows and the encoding that
            // was used.
            IList<IList<string>> preview = loadFileManager.RetrieveDatFile(loadFilePath, numRows, newLineDelim, columnDelim, quoteDelim, requestedEncoding, dateFormat, out int detectedEncoding);

            var response = new GetDatFilePreviewResponse(preview, detectedEncoding);

            return Ok(response);
        }

        [Route("dat/preview")]
        [HttpGet]
        public IHttpActionResult PreviewDatFile(string loadFilePath, int numRows, int requestedEncoding)
        {
            // Both actions share the GET route dat/preview, and Web API picks between them by
            // which query parameters are supplied. A request carrying only loadFilePath, numRows
            // and requestedEncoding lands here. It then runs the full overload with the manager's
            // newline, column and quote defaults and its default date format.
            return PreviewDatFile(loadFilePath, numRows, loadFileManager.NewlineDefault, loadFileManager.ColumnDefault, loadFileManager.QuoteDefault, requestedEncoding, loadFileManager.DateFormatDefault);
        }

        [Route("dat/fieldnames")]
        [HttpGet()]
        public IHttpActionResult RetrieveDatFileFieldNames(string loadFilePath, int columnDelim, int quoteDelim)
        {
            // Like the preview, this sends the detected encoding back along with the field names.
            IList<string> fieldNames = loadFileManager.RetrieveDatFileFieldNames(loadFilePath, columnDelim, quoteDelim, out int detectedEncoding);

            var response = new GetDatFileFieldNamesResponse(fieldNames, detectedEncoding);

            return Ok(response);
        }

        [Route("imagefiles/count")]
        [HttpGet()]
        public IHttpActionResult RetrieveImageFileCount(string imageLoadFilePath)
        {
            // The manager's raw count is wrapped through the response's Create factory, not
            // returned as a bare value.
            GetImageFilesCountsResponse response = GetImageFilesCountsResponse.Create(loadFileManager.RetrieveImageFileCount(imageLoadFilePath));
            return Ok(response);
        }

        [Route("imagefiles")]
        [HttpGet()]
        public IHttpActionResult RetrieveImageFileDirectories(string imageLoadFilePath)
        {
            return Ok(loadFileManager.RetrieveImageDirectoryPaths(imageLoadFilePath));
        }

        [Route("dat/natives/count")]
        [HttpGet()]
        public IHttpActionResult RetrieveNativeFileCount(string datFilePath, string nativePathFieldName, int columnDelim, int quoteDelim, int requestedEncoding)
        {
            // The text file count endpoint calls this same method; the two differ only by passing
            // the native path field name or the text path field name.
            int nativeFileCount = loadFileManager.RetrieveNativeOrTextFileCountEx(datFilePath, nativePathFieldName, columnDelim, quoteDelim, requestedEncoding);
            return Ok(nativeFileCount);
        }

        [Route("dat/natives")]
        [HttpGet()]
        public IHttpActionResult RetrieveNativeFileDirectories(string datFilePath, string nativePathFieldName, int columnDelim, int quoteDelim, int requestedEncoding)
        {
            // Shares its manager call with the text directory endpoint, with the native path field
            // name selecting the column.
            return Ok(loadFileManager.RetrieveNativeOrTextDirectoryPaths(datFilePath, nativePathFieldName, columnDelim, quoteDelim, requestedEncoding));
        }

        [Route("files/counts")]
        [HttpGet()]
        public IHttpActionResult RetrieveProcessedFilesCounts(string datFilePath, string imageLoadFilePath, string nativePathFieldName, string textFilePathFieldName, int columnDelim, int quoteDelim, int requestedEncoding)
        {
            // A single call gathers counts using both the DAT file and the image load file, and
            // its result is wrapped through Create.
            GetProcessedFilesCountsResponse response = GetProcessedFilesCountsResponse.Create(loadFileManager.RetrieveProcessedFileCounts(datFilePath, imageLoadFilePath, nativePathFieldName, textFilePathFieldName, columnDelim, quoteDelim, requestedEncoding));

            return Ok(response);
        }

        [Route("dat/textfiles/count")]
        [HttpGet()]
        public IHttpActionResult RetrieveTextFileCount(string datFilePath, string textFilePathFieldName, int columnDelim, int quoteDelim, int requestedEncoding)
        {
            int textFileCount = loadFileManager.RetrieveNativeOrTextFileCountEx(datFilePath, textFilePathFieldName, columnDelim, quoteDelim, requestedEncoding);
            return Ok(textFileCount);
        }

        [Route("dat/textfiles")]
        [HttpGet()]
        public IHttpActionResult RetrieveTextFileDirectories(string datFilePath, string textFilePathFieldName, int columnDelim, int quoteDelim, int requestedEncoding)
        {
            return Ok(loadFileManager.RetrieveNativeOrTextDirectoryPaths(datFilePath, textFilePathFieldName, columnDelim, quoteDelim, requestedEncoding));
        }

        [Route("mappings/save")]
        [HttpPost()]
        public IHttpActionResult SaveFieldMappings([FromBody] SaveFieldMappingsRequest request)
        {
            // Stays 0 when the save is skipped, since only the manager call sets it through the
            // out parameter.
            long fileSize = 0;
            // Writes only when overwriting is requested or no file exists at the path. With
            // OverwriteExistingFile false and the file present, nothing is written. The response
            // then has an empty path and size 0 but is still a 200 OK. Clients can tell it was
            // skipped by the empty path.
            string fieldMappingsFilePath = request.OverwriteExistingFile || !File.Exists(request.FieldMappingsFilePath)
                ? loadFileManager.SaveFieldMappings(request.FieldMappingList, request.FieldMappingsFilePath, out fileSize)
                : string.Empty;

            Responses.SaveFieldMappingsResponse response = new Responses.SaveFieldMappingsResponse
            {
                FieldMappingsFilePath = fieldMappingsFilePath,
                FileSize = fileSize
            };

            return Ok(response);
        }
    }
}
